using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Model.Core.Serialization;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
	/// <summary>
	/// Definisce come le classi del modello Core esprimano il concetto di rete come figlia di un elemento di rete.
	/// </summary>
	public interface INetworkModelElement : IDisplayableModelElement, IModelElement, IElement, System.IDisposable, IVisitableFuplaModel, 
		ISymbolsContainer, 
		ZALRIVO.PG5.Fupla.Model.Core.IdAllocators.IMacroIdContainer, 
		ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling.INetworkLabelsContainer,
		IDeletable
	{
		/// <summary>
		/// Kept apart from the general element identity, so the network can be found by this id on
		/// its own.
		/// </summary>
		FuplaId NetworkId { get; }
	} 
}
