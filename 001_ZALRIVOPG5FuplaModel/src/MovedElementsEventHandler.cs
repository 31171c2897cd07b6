/*
 * Handler for IFuplaNotifier.MovedElements; it receives the moved elements' ids.
 */
using System.Collections.Generic;
using ZALRIVO.PG5.Fupla.Services;

namespace ZALRIVO.PG5.Fupla.Model
{
	public delegate void MovedElementsEventHandler(IEnumerable<FuplaId> eltIds);
}
