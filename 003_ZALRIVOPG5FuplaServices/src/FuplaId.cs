/*
 * Gives model elements integer ids that compare by value. The parameterless constructor takes the
 * next number from a static counter shared by all instances. An int converts straight into an id
 * without touching the counter, and an id converts back to its int. The constant-like properties
 * all hold 0.
 */
using System;
using System.Diagnostics;

namespace ZALRIVO.PG5.Fupla.Services
{
    /// <summary>
    /// Identifier of a Fupla model element. <c>new FuplaId()</c> allocates the next id; an int
    /// converts to a FuplaId holding that value without allocating one.
    /// </summary>
    [DebuggerDisplay( "Id = {_id}" )]
    public class FuplaId
    {
        private int _id;
        /// <summary>
        /// Starts at 1, above the 0 that Empty, InvalidId and Undefined hold.
        /// </summary>
        private static int _nextId = 1;
        private static readonly object _classLock = new object();

        /// <summary>
        /// The value 0, used for "no element".
        /// </summary>
        public static FuplaId Empty { get { return new FuplaId( 0 ); } }
        /// <summary>
        /// These three properties are equal to Empty, but each call builds a new object, so compare
        /// them with == and not by reference.
        /// </summary>
        public static FuplaId InvalidId { get { return new FuplaId( 0 ); } }
        public static FuplaId Undefined { get { return new FuplaId( 0 ); } }

        public FuplaId()
        {
            // The lock keeps two threads from reading the same counter value before it is
            // incremented.
            lock ( _classLock ) {
                _id = _nextId++;
            }
        }

        private FuplaId( int id )
        {
            _id = id;
        }

        public static implicit operator int( FuplaId fuplaId )
        {
            // A null id converts to 0, the same number as Empty.
            return ( fuplaId == null ? 0 : fuplaId._id );
        }

        public static implicit operator FuplaId( int id )
        {
            // Each conversion builds a new object and leaves the counter unchanged, so 5 converted
            // here equals an allocated id 5.
            return new FuplaId( id );
        }

        public static bool operator ==( FuplaId left, FuplaId right )
        {
            // Object.Equals is used here, because comparing with == would call this operator
            // again.
            if ( Object.Equals( left, null ) ) {
                return Object.Equals( right, null );
            }
            return left.Equals( right );
        }

        public static bool operator !=( FuplaId left, FuplaId right )
        {
            return !( left == right );
        }

        public override string ToString()
        {
            return _id.ToString();
        }

        public override bool Equals( object obj )
        {
            FuplaId fuplaId = obj as FuplaId;
            // The cast to object makes this a reference check instead of a call to the overloaded
            // ==.
            if ( (object)fuplaId == null ) {
                return false;
            }
            return _id == fuplaId._id;
        }

        public override int GetHashCode()
        {
            // The hash comes from the same int that Equals compares.
            return _id.GetHashCode();
        }
    }
}
