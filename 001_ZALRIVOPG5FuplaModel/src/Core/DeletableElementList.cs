/*
 * A list that hides deleted elements without removing them: items whose IsDeleted flag is set stay
 * in the backing list but are skipped by Count, FindFirst, the public enumerations, the enumerator
 * and the cast to List. GetAny and the internal EnumerateAllElements still see every stored item.
 * ShallowCopy gives a new list holding the same element references, and DeepCopy gives a new list
 * filled by a caller-supplied clone function.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
    public class DeletableElementList<T> : Services.IConnectableList
        where T : IDeletable
    {
        #region Private properties
        private List<T> _elements = new List<T>();
        #endregion

        #region List Management operations
        public void Add( T element )
        {
            _elements.Add( element );
        }

        public void Remove( T element )
        {
            _elements.Remove( element );
        }


        public bool Contains( T element )
        {
            return _elements.Contains( element );
        }

        public T FindFirst<TF>()
        {
            // Returns default(T) when no live element is of type TF; the result is still typed as
            // T, not TF.
            return ( from elt in _elements where ( ( ! elt.IsDeleted ) && ( elt is TF ) ) select elt ).FirstOrDefault();
        }

        /// <summary>
        /// The index counts deleted elements as well, so it can differ from positions in the
        /// filtered views: with three stored items where the second is deleted, Count is 2 but
        /// GetAny(1) returns the deleted item.
        /// </summary>
        public T GetAny( uint index )
        {
            // An out-of-range index returns default(T) instead of throwing.
            if ( index >= ( uint )_elements.Count ) {
                return default( T );
            }
            return _elements[ ( int )index ];
        }
        #endregion

        #region Design-time helper members

        public int Count
        {
            get
            {
                // Recounts on every call by scanning the whole backing list.
                return ( from elt in _elements where ! elt.IsDeleted select elt ).Count();
            }
        }

        public IEnumerable<T> EnumerateElements()
        {
            return ( from elt in _elements where ( ! elt.IsDeleted ) select elt );
        }

        System.Collections.IEnumerable Services.IConnectableList.EnumerateElements()
        {
            return EnumerateElements();
        }

        public IEnumerable<TT> EnumerateElements<TT>()
        {
            return ( from elt in _elements where ( ( ! elt.IsDeleted ) && ( elt is TT ) ) select elt ).Cast<TT>();
        }

        /// <summary>
        /// Unlike the public enumerations, this includes deleted elements.
        /// </summary>
        internal IEnumerable<T> EnumerateAllElements()
        {
            return _elements;
        }

        internal IEnumerable<TT> EnumerateAllElements<TT>()
        {
            return ( _elements.Where( e => e is TT ) ).Cast<TT>();
        }

        /// <summary>
        /// Builds a new List snapshot of the live elements only, so later changes to this list are
        /// not reflected in it.
        /// </summary>
        public static explicit operator List<T>( DeletableElementList<T> source )
        {
            return ( from elt in source.EnumerateElements() select elt ).ToList();
        }

        #endregion

        #region Enumerator

        public IEnumerator<T> GetEnumerator()
        {
            return ( from element in _elements where ! element.IsDeleted select element ).GetEnumerator();
        }

        #endregion

        #region Copy control methods

        /// <summary>
        /// Returns a copy (shallow copy) of the objects...
        /// </summary>
        /// <returns>The shallow copy of the objects...</returns>
        public DeletableElementList<T> ShallowCopy()
        {
            // MemberwiseClone copies the _elements reference, so the clone must get its own list;
            // otherwise Add or Remove on either list would change both.
            DeletableElementList<T> retval = ( DeletableElementList<T> )( this.MemberwiseClone() );
            retval._elements = new List<T>();

            foreach ( T element in this._elements ) {
                retval._elements.Add( element );
            }
            return retval;
        }

        /// <summary>
        /// Returns a copy (deep copy) of all the objects...
        /// </summary>
        /// <returns>The deep copy of the objects...</returns>
        public DeletableElementList<T> DeepCopy( Func<T, T> cloneElementFunc )
        {
            DeletableElementList<T> retval = ( DeletableElementList<T> )( this.MemberwiseClone() );
            retval._elements = new List<T>();

            foreach ( T element in this._elements ) {
                // Deleted elements are passed to cloneElementFunc too, so the copy holds the same
                // number of items as the source.
                retval._elements.Add( cloneElementFunc.Invoke( element ) );
            }
            return retval;
        }
        #endregion
    }
}
