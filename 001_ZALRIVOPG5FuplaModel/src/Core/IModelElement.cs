using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling;
using ZALRIVO.PG5.Fupla.Model.Core.Serialization;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.Symbols;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
	/// <summary>
	/// This is the minimal interface of any element of the modeling framework
	/// It allows to get an identifier and to update a specific "parent"
	/// </summary>
	public interface IModelElement : IElement, ISymbolsContainer, INetworkLabelsContainer, IMacroIdContainer, IVisitableFuplaModel, System.IDisposable
	{
		#region Properties

		FuplaId ParentId { get; set; }

		/// <summary>
		/// Tells whether the element belongs to the content of a page.
		/// </summary>
		bool RelatesToPageContent { get; }

		#endregion

		#region Methods

		/// <summary>
		/// The context is shared across one copy operation.
		/// </summary>
		IModelElement DeepCopy(DeepCopyContext context);

		#endregion
	}
}
