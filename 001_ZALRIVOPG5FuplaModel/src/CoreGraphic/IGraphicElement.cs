/*
 * Extends IElement with one read-only flag, IsUserSelectable, which every implementer must
 * provide.
 */
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.Utils;

namespace ZALRIVO.PG5.Fupla.Model.CoreGraphic
{
	public interface IGraphicElement : IElement
	{
		bool IsUserSelectable { get; }
	}
}
