using System.Collections;
using System.Collections.Generic;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Model.Core.Serialization;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.Symbols;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
	/// <summary>
	/// Selected per container through EnableEvents.
	/// </summary>
	public enum EventsMode
	{
		/// <summary>
		/// Events produced by the container are emitted as soon as available
		/// </summary>
		Emit,
		/// <summary>
		/// Container is in batch update mode : events produced by the container are consolidated and emitted at the time the mode is switched to 'Emit'
		/// </summary>
		Suspend,
		/// <summary>
		/// Events produced by the container are discarded
		/// </summary>
		Discard
	}

	/// <summary>
	/// Interface for containers of modeling elements (uml2)
	/// </summary>
	public interface IFuplaContainer : IFuplaNotifier
	{
		#region Methods

		/// <summary>
		/// When manageSymbols is true, symbol references of the added element are counted in the
		/// symbol manager.
		/// </summary>
		bool AddElement(IModelElement newElement, bool manageSymbols = true);

		bool AddElement(FuplaId containerId, IModelElement newElement, bool manageSymbols = true);

		bool InsertElement(FuplaId containerId, IModelElement newElement, bool manageSymbols);
		
		bool InsertElementBefore(FuplaId elementBeforeId, IModelElement newElement, bool manageSymbols);

		bool InsertElementAfter(FuplaId elementAfterId, IModelElement newElement, bool manageSymbols);

		bool MoveElement(FuplaId containerId, FuplaId elementToMoveId);

		bool MoveElementBefore(FuplaId elementBeforeId, FuplaId elementToMoveId);
		
		bool MoveElementAfter(FuplaId elementAfterId, FuplaId elementToMoveId);

		bool MoveElementUp(FuplaId elementToMoveId);
		
		bool MoveElementDown(FuplaId elementToMoveId);
		
		bool MoveElementInPlaceOf(FuplaId refElementId, FuplaId elementToMoveId);
		
		IModelElement GetElementBefore(FuplaId elementId);
		
		IModelElement GetElementAfter(FuplaId elementId);

		int GetElementsCount(FuplaId containerId);
		
		int GetElementIndex(FuplaId elementId);

		IModelElement GetElement(FuplaId containerId, int elementIndex);

		IModelElement GetElement(FuplaId eltId);

		T GetElement<T>(FuplaId eltId);
		
		IModelElement GetAnyElement(FuplaId eltId);

		T GetAnyElement<T>(FuplaId eltId);
		
		IEnumerable<T> EnumerateElements<T>(FuplaId containerId);
		
		IEnumerable<T> EnumerateElements<T>();
		
		IEnumerable<ModelElementStatus> EnumerateElementsStatus<T>();

		IEnumerable<T> EnumerateChildElements<T>(FuplaId containerId);
		
		IEnumerable<T> EnumerateChildElements<T>();
		
		IEnumerable<ModelElementStatus> EnumerateChildElementsStatus<T>();
		
		/// <summary>
		/// With delete set to false the elements are restored; only scopes listed in deletedScopes
		/// have their symbol use counts changed.
		/// </summary>
		bool DeleteElements(IEnumerable<FuplaId> eltIds, IEnumerable<SymbolScope> deletedScopes, bool delete = true);
		
		bool DeleteElement(FuplaId eltId, IEnumerable<SymbolScope> deletedScopes = null, bool delete = true);

		/// <summary>
		/// Returns the previous mode so a caller can restore it after a batch update.
		/// </summary>
		EventsMode EnableEvents(EventsMode newMode);

		#endregion
	}
}
