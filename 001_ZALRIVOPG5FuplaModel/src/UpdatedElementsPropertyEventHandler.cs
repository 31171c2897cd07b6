/*
 * Handler for UpdatedElementsProperty; each tuple pairs an element id with a CorePropertyTag and
 * an int.
 */
using System;
using System.Collections.Generic;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Services;

namespace ZALRIVO.PG5.Fupla.Model
{
	public delegate void UpdatedElementsPropertyEventHandler(IEnumerable<Tuple<FuplaId, CorePropertyTag, int>> eltsInfo);
}
