/*
 * Stores model elements in order, keyed by their Id, and keeps deleted elements in place but
 * hidden. Lookups can include or skip deleted elements, and navigation and positional queries skip
 * them. The move methods reorder the raw list in place. Positions from GetElementAt and
 * GetElementIndex count only undeleted elements, but MoveElementUp and MoveElementDown step over
 * raw neighbours, deleted ones included. Reordering works on Items directly and no element leaves
 * the collection, so the id-to-element dictionary stays unchanged.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZALRIVO.PG5.Fupla.Model.Helpers;
using ZALRIVO.PG5.Fupla.Services;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
    public class ModelElementCollection : KeyedCollection<FuplaId,IModelElement>
    {
        public const int UNDEFINED = -1;

        /// <summary>
        /// Every element is keyed by its Id, so adding a second element with an equal Id throws, as
        /// KeyedCollection does on a duplicate key.
        /// </summary>
        protected override FuplaId GetKeyForItem(IModelElement item) { return item.Id; }

        /// <summary>
        /// Counts elements not marked deleted, and an element that does not implement IDeletable is
        /// always counted.
        /// </summary>
        public int GetElementsCount()
        {
            return Items.Count(element => !(element is IDeletable) || !((IDeletable)element).IsDeleted);
        }

        /// <summary>
        /// With the default threshold, Dictionary stays null until the first item is added, so this
        /// check covers an empty collection. A deleted element is returned only when
        /// includeDeletedElement is true.
        /// </summary>
        public IModelElement GetElement(FuplaId elementId, bool includeDeletedElement)
        {
            if ((elementId == null) || (Dictionary == null))
            {
                return null;
            }
            IModelElement element;
            return !Dictionary.TryGetValue(elementId, out element) ? null : (!includeDeletedElement && element.IsDeleted() ? null : element);
        }

        /// <summary>
        /// Unlike GetElement, this also finds deleted elements, and it returns false only for a
        /// null id, an empty collection or an unknown id.
        /// </summary>
        public bool TryGetElement(FuplaId elementId, out IModelElement element)
        {
            element = null;
            if ((elementId == null) || (Dictionary == null))
            {
                return false;
            }
            return Dictionary.TryGetValue(elementId, out element);
        }

        /// <summary>
        /// Returns true for any known id but sets element to null when that element is deleted, so
        /// callers must test both the result and element, as the move methods do.
        /// </summary>
        public bool TryGetValidElement(FuplaId elementId, out IModelElement element)
        {
            if (!TryGetElement(elementId, out element))
            {
                return false;
            }
            if (element.IsDeleted())
            {
                element = null;
            }
            return true;
        }

        /// <summary>
        /// Walks forward in raw order from the given element and returns the first undeleted one.
        /// It returns null when the id is null, unknown or deleted, or when no undeleted element
        /// follows. Example: with A, B (deleted), C, the next element after A is C.
        /// </summary>
        public IModelElement GetNextElement(FuplaId elementId)
        {
            if (elementId == null)
            {
                return null;
            }
            if (!Contains(elementId))
            {
                return null;
            }
            var element = this[elementId];
            if (element.IsDeleted())
            {
                return null;
            }
            var index = IndexOf(element);
            while (++index < Count)
            {
                var nextElt = Items[index];
                if (!nextElt.IsDeleted())
                {
                    return nextElt;
                }
            }
            return null;
        }

        /// <summary>
        /// Mirrors GetNextElement but walks backwards; with A, B (deleted), C, the element before C
        /// is A.
        /// </summary>
        public IModelElement GetPreviousElement(FuplaId elementId)
        {
            if (elementId == null)
            {
                return null;
            }
            if (!Contains(elementId))
            {
                return null;
            }
            var element = this[elementId];
            if (element.IsDeleted())
            {
                return null;
            }
            var index = IndexOf(element);
            while (--index >= 0)
            {
                var prevElt = Items[index];
                if (!prevElt.IsDeleted())
                {
                    return prevElt;
                }
            }
            return null;
        }

        /// <summary>
        /// The bound check uses the raw count, deleted items included, so an index past the
        /// undeleted count passes it and then falls through the loop to null. Example: with A, B
        /// (deleted), C, index 1 returns C and index 2 returns null.
        /// </summary>
        public IModelElement GetElementAt(int index)
        {
            if ((index < 0) || (index >= Items.Count))
            {
                return null;
            }
            // find the right element in the collection
            var position = 0;
            foreach (var item in Items.Where(item => !item.IsDeleted()))
            {
                if (position == index)
                {
                    return item;
                }
                position++;
            }
            // at this point, the index is greater than the total number of items
            return null;
        }

        public bool MoveElementBefore(FuplaId elementBeforeId, FuplaId elementToMoveId)
        {
            IModelElement elementBefore, elementToMove;
            if (!TryGetValidElement(elementBeforeId, out elementBefore) || !TryGetValidElement(elementToMoveId, out elementToMove) || elementBefore == null || elementToMove == null)
            {
                return false;
            }
            // Removing first and only then reading the reference's index keeps the position right
            // when the moved element sat before the reference. Moving C before B in A, B, C
            // removes C, finds B at index 1 and inserts there, giving A, C, B.
            Items.Remove(elementToMove);
            // ReSharper disable once SuggestVarOrType_Elsewhere
            var index = Items.IndexOf(elementBefore);
            Items.Insert(index, elementToMove);
            return true;
        }

        /// <summary>
        /// Inserts before the next undeleted element after the reference, so deleted elements right
        /// behind the reference stay between it and the moved element. When there is no such next
        /// element, the moved one goes to the end.
        /// </summary>
        public bool MoveElementAfter(FuplaId elementAfterId, FuplaId elementToMoveId)
        {
            IModelElement elementToMove;
            if (!IsValid(elementAfterId) || !TryGetValidElement(elementToMoveId, out elementToMove) || elementToMove == null)
            {
                return false;
            }
            var nextElt = GetNextElement(elementAfterId);
            if (nextElt == null)
            {
                Items.Remove(elementToMove);
                Items.Add(elementToMove);
            }
            else
            {
                Items.Remove(elementToMove);
                var index = Items.IndexOf(nextElt);
                Items.Insert(index, elementToMove);
            }
            return true;
        }

        public bool MoveElementUp(FuplaId elementToMoveId)
        {
            IModelElement elementToMove;
            if (!TryGetValidElement(elementToMoveId, out elementToMove) || elementToMove == null)
            {
                return false;
            }
            // Steps over the raw predecessor, which may be a deleted element; an element already
            // in first position makes the method return false.
            var index = Items.IndexOf(elementToMove);
            index--;
            if(index < 0)
            {
                return false;
            }
            Items.Remove(elementToMove);
            Items.Insert(index, elementToMove);
            return true;
        }

        public bool MoveElementDown(FuplaId elementToMoveId)
        {
            IModelElement elementToMove;
            if (!TryGetValidElement(elementToMoveId, out elementToMove) || elementToMove == null)
            {
                return false;
            }
            // The target index is taken before removal. Moving A in A, B, C gives index 1, removal
            // leaves B, C, and inserting at 1 gives B, A, C. When the target equals the shrunken
            // count, as for A in A, B, the element is appended.
            var index = Items.IndexOf(elementToMove);
            index++;
            if (index >= Items.Count)
            {
                return false;
            }
            Items.Remove(elementToMove);
            if (index == Items.Count)
            {
                Items.Add(elementToMove);
            }
            else
            {
                Items.Insert(index, elementToMove);
            }
            return true;
        }

        public bool MoveElementInPlaceOf(FuplaId refElementId, FuplaId elementToMoveId)
        {
            IModelElement elementBefore, elementToMove;
            if (!TryGetValidElement(refElementId, out elementBefore) || !TryGetValidElement(elementToMoveId, out elementToMove) || elementBefore == null || elementToMove == null)
            {
                return false;
            }
            // The reference index is read before removal, so the moved element takes the
            // reference's old slot. Moving A in place of C in A, B, C gives B, C, A, while moving
            // C in place of A gives C, A, B.
            var index = Items.IndexOf(elementBefore);
            Items.Remove(elementToMove);
            Items.Insert(index, elementToMove);
            return true;
        }

        /// <summary>
        /// Returns the position among undeleted elements, or -1 when the id is missing or the
        /// element is deleted. Example: in A, B (deleted), C, element C has index 1.
        /// </summary>
        public int GetElementIndex(FuplaId elementId)
        {
            // count only undeleted items
            var position = 0;
            foreach (var item in Items)
            {
                if (item.Id.Equals(elementId))
                {
                    return item.IsDeleted() ? -1 : position;
                }
                if (!item.IsDeleted())
                {
                    position++;
                }
            }
            return -1;
        }

        /// <summary>
        /// Defined means present in the collection, deleted or not, whereas IsValid also requires
        /// that the element is not deleted.
        /// </summary>
        public bool IsDefined(FuplaId elementId)
        {
            if (elementId == null)
            {
                return false;
            }
            if (Dictionary == null)
            {
                return false;
            }
            return Dictionary.ContainsKey(elementId);
        }

        public bool IsValid(FuplaId elementId)
        {
            IModelElement element;
            if (!TryGetElement(elementId, out element))
            {
                return false;
            }
            return !element.IsDeleted();
        }
    }
}
