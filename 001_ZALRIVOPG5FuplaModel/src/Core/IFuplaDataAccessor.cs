/*
 * Reads and writes element properties addressed by element id, item id and CorePropertyTag, and
 * also moves elements and replaces line paths. Every method returns a bool, and GetPropertyValue
 * hands back its value through an out parameter.
 */
using System.Collections.Generic;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
	public interface IFuplaDataAccessor
	{
		#region Methods

		bool SetPropertyValue(FuplaId eltId, ItemId itemId, CorePropertyTag property, object value);

		bool GetPropertyValue(FuplaId eltId, ItemId itemId, CorePropertyTag property, out object value);

		bool HasProperty(FuplaId eltId, ItemId itemId, CorePropertyTag property);
		
		bool ShiftPosition(FuplaId eltId, Point offset, bool shiftChildElements = true);

		bool UpdateLinePath(FuplaId lineId, IEnumerable<Point> points);

		#endregion
	}
}
