using System.Collections.Generic;

namespace ZALRIVO.PG5.Fupla.Services.DataStructures
{
    /// <summary>
    /// A dictionary holding a list of values for each key. A key whose list becomes empty is removed.
    /// </summary>
    public class ListDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, List<TValue>> _lists = new Dictionary<TKey, List<TValue>>();

        public void Add( TKey key, TValue value )
        {
            GetValueList( key ).Add( value );
        }

        public void Remove( TKey key, TValue value )
        {
            List<TValue> values;
            if ( _lists.TryGetValue( key, out values ) && values.Remove( value ) && values.Count == 0 ) {
                _lists.Remove( key );
            }
        }

        public bool TryGetValue( TKey key, out List<TValue> values )
        {
            return _lists.TryGetValue( key, out values );
        }

        public bool ContainsKey( TKey key )
        {
            return _lists.ContainsKey( key );
        }

        /// <summary>
        /// The list of the key, created empty when the key has none.
        /// </summary>
        public List<TValue> GetValueList( TKey key )
        {
            List<TValue> values;
            if ( !_lists.TryGetValue( key, out values ) ) {
                values = new List<TValue>();
                _lists.Add( key, values );
            }
            return values;
        }

        public IEnumerable<KeyValuePair<TKey, List<TValue>>> Enumerate()
        {
            return _lists;
        }
    }
}
