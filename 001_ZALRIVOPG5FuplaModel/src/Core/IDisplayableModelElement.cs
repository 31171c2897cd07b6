/*
 * Model element that is drawn: its CollisionLayer ranks it for display and collision, and
 * IsUserSelectable tells whether the user may pick it.
 */
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling;
using ZALRIVO.PG5.Fupla.Model.Core.Serialization;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.Symbols;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
	public interface IDisplayableModelElement : IModelElement, ISymbolsContainer, INetworkLabelsContainer, IMacroIdContainer
	{
		#region IDisplayableModelElement implementation

		CollisionLayer Layer { get; }

		bool IsUserSelectable { get; }

		#endregion
	}
}
