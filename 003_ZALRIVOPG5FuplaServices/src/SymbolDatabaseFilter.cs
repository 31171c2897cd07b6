using System.Collections.Generic;
using System.Linq;

using ZALRIVO.PG5.Fupla.Services.Helpers;

namespace ZALRIVO.PG5.Fupla.Services
{
    /// <summary>
    /// A search in the symbol database by name, or by media type and address. Its filter string is
    /// a data table expression over the columns FullName, Type and Expression.
    /// </summary>
    public class SymbolDatabaseFilter
    {
        private readonly string _name;
        private readonly SymbolMediaType[] _types;
        private readonly string _addressExpression;
        private readonly bool _matchTypeOrAddress;

        public SymbolDatabaseFilter( string name )
            : this( name, null, null, false )
        {
        }

        /// <param name="matchTypeOrAddress">true: a symbol of one of the types or at the address
        /// matches; false: it must have both</param>
        public SymbolDatabaseFilter( string name, SymbolMediaType[] types, string addressExpression, bool matchTypeOrAddress )
        {
            _name = name;
            _types = types;
            _addressExpression = addressExpression;
            _matchTypeOrAddress = matchTypeOrAddress;
        }

        public string GetFilterString()
        {
            var conditions = new List<string>();
            if ( _types != null && _types.Length > 0 ) {
                conditions.Add( "Type IN (" + string.Join( ", ", _types.Select( t => quote( SymbolTypesConverter.GetDefaultSymbolMediaString( t ) ) ) ) + ")" );
            }
            if ( !string.IsNullOrEmpty( _addressExpression ) ) {
                conditions.Add( "Expression = " + quote( _addressExpression ) );
            }
            string filter = string.Join( _matchTypeOrAddress ? " OR " : " AND ", conditions );
            if ( !string.IsNullOrEmpty( _name ) ) {
                string nameCondition = "FullName = " + quote( _name );
                filter = filter.Length == 0 ? nameCondition : nameCondition + " AND (" + filter + ")";
            }
            return filter;
        }

        private static string quote( string value )
        {
            return "'" + value.Replace( "'", "''" ) + "'";
        }
    }
}
