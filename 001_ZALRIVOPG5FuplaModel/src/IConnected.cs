/*
 * Lets an element list its connection points and swap them through an old-to-new point map.
 */
using System.Collections.Generic;
using ZALRIVO.PG5.Fupla.Model.Core;

namespace ZALRIVO.PG5.Fupla.Model
{
	public interface IConnected
	{
		void UpdateConnectionPoints(Dictionary<ConnectionPoint, ConnectionPoint> newConnectionPoints);

		IEnumerable<ConnectionPoint> EnumerateConnectionPoints();
	}
}
