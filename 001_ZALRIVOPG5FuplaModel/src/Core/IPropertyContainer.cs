using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Services;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
	/// <summary>
	/// Definisce come una classe del modello Core possa gestire un collezione di proprietà.
	/// </summary>
	public interface IPropertyContainer
	{
		/// <summary>
		/// The itemId overloads address one sub-item of the element; the overloads without it
		/// address the element as a whole.
		/// </summary>
		void SetPropertyValue( CorePropertyTag property, ItemId itemId, object value );
		void SetPropertyValue( CorePropertyTag property, object value );
		object GetPropertyValue(CorePropertyTag property, ItemId itemId);
		object GetPropertyValue( CorePropertyTag property );
		bool HasProperty( CorePropertyTag property, ItemId itemId );
		bool HasProperty( CorePropertyTag property );
		/// <summary>
		/// The handler gets itemId as a plain int, while the setters take an ItemId, so subscribers
		/// see the numeric form only.
		/// </summary>
		event UpdatedPropertyEventHandler UpdatedProperty;
		
	}

	/// <summary>
	/// Notifica che una proprietà è stata modificata.
	/// </summary>
	/// <param name="elementId"></param>
	/// <param name="property"></param>
	/// <param name="itemId"></param>
	public delegate void UpdatedPropertyEventHandler(FuplaId elementId, CorePropertyTag property, int itemId);
}
