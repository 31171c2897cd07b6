using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
	/// <summary>
	/// This interface can be used to store information about the identifier of the item within the container it is member of
	/// </summary>
	interface IFuplaCollectionItem
	{
		#region Properties

		/// <summary>
		/// Identifies this item only within its containing element, not across the model.
		/// </summary>
		ItemId ItemId { get; }

		#endregion
	}
}
