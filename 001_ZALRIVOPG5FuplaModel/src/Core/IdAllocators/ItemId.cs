using System;
using System.Diagnostics;

namespace ZALRIVO.PG5.Fupla.Model.Core.IdAllocators
{
    /// <summary>
    /// Item Identifier providing methods/operators to allocate identifier if null
    /// Should be the most efficient way to allocate Uniq identifier for <see cref="PredefinedSymbolRef"/>...
    /// </summary>
    [DebuggerDisplay( "Id = {_id}" )]
    public class ItemId
    {
        private int _id;
        /// <summary>
        /// Shared across all instances; ids start at 1 and are never reused.
        /// </summary>
        private static int _nextItemId = 1;
        private static readonly object _classLock = new object();

        /// <summary>
        /// The id 0, standing for no item: the container as a whole.
        /// </summary>
        public static ItemId Invalid { get { return new ItemId( 0 ); } }

        #region Constructors
        public ItemId()
        {
            // Locked so concurrent constructions never receive the same id.
            lock ( _classLock ) {
                _id = _nextItemId++;
            }
        }
        #endregion

        #region ToInt operator
        public static implicit operator int( ItemId itemId )
        {
            // A null ItemId converts to 0.
            return ( itemId == null ? 0 : itemId._id );
        }
        #endregion

        #region ToItemId operator
        /// <summary>
        /// Wraps an existing value without consuming a new id, so equal values compare equal.
        /// </summary>
        public static implicit operator ItemId( int id )
        {
            return new ItemId( id );
        }
        
        private ItemId( int id )
        {
            this._id = id;
        }
        #endregion

        #region Comparison operators
        /// <summary>
        /// Value equality on the id; two nulls are equal, null and non-null are not.
        /// </summary>
        public static bool operator ==( ItemId left, ItemId right )
        {
            // If left is null, then it cannot be user Equals method (cf microsoft programiing warning code 3115).
            // It is required to handle this explicitely in the code...
            if ( Object.Equals( left, null ) ) {
                return Object.Equals( right, null );
            }

            return left.Equals( right );
        }

        public static bool operator !=( ItemId left, ItemId right )
        {
            return !( left == right );
        }
        #endregion

        #region Object Overriders
        public override string ToString()
        {
            return this._id.ToString();
        }

        public override bool Equals( object obj )
        {
            ItemId itemId = ( obj as ItemId );

            // Casting to object here avoids recursion into operator ==.
            if ( itemId == null ) {
                return false;
            }

            return ( this._id == itemId._id );
        }

        public override int GetHashCode()
        {
            return this._id.GetHashCode();
        }
        #endregion
    }
}
