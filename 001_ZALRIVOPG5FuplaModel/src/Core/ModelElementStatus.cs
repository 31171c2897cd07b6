namespace ZALRIVO.PG5.Fupla.Model.Core
{
	/// <summary>
	/// Gives model element status
	/// For the moment it only tells whether the element model has been removed from page content or not (as the element might still be present in render world)
	/// </summary>
	public class ModelElementStatus
	{
		/// <summary>
		/// Links the element with its removal state, since an element can still be rendered after
		/// it has left the page content.
		/// </summary>
		public IModelElement Element { get; private set; }
		public bool IsRemoved { get; private set; }

		public ModelElementStatus(IModelElement element, bool isRemoved)
		{
			Element = element;
			IsRemoved = isRemoved;
		}

		/// <summary>
		/// Only sets the flag to true; this class offers no way to clear it.
		/// </summary>
		internal void SetAsRemoved()
		{
			IsRemoved = true;
		}
	}
}
