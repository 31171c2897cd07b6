/*
 * Events a Fupla container raises when elements are added, deleted, moved, have a property updated
 * or change on display. Add, delete and move handlers receive only the affected element ids.
 */
using System.Collections.Generic;
using ZALRIVO.PG5.Fupla.Services;

namespace ZALRIVO.PG5.Fupla.Model
{
	public delegate void AddedElementsEventHandler(IEnumerable<FuplaId> eltIds);

	public delegate void DeletedElementsEventHandler(IEnumerable<FuplaId> eltIds);

	public interface IFuplaNotifier
	{
		#region Events

		event AddedElementsEventHandler AddedElements;

		event DeletedElementsEventHandler DeletedElements;
	
		event UpdatedElementsPropertyEventHandler UpdatedElementsProperty;
			
		event MovedElementsEventHandler MovedElements;

		event DisplayableElementsChangeEventHandler ChangedDisplayableElements;

		#endregion
	}
}
