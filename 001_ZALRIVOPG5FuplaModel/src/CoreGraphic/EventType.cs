/*
 * Internal enum with HSegment 0 and VSegment 1, distinct from the Visitors enum of the same name.
 */
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.Utils;

namespace ZALRIVO.PG5.Fupla.Model.CoreGraphic
{
	internal enum EventType
	{
		HSegment = 0,
		VSegment = 1
	}
}
