using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALRIVO.PG5.Fupla.Services.Helpers
{
    /// <summary>
    /// Converts between the symbol database's texts and ids (type names, scope ids, block types)
    /// and the Fupla enums, and between symbol and network media types. A symbol type is written
    /// as its resource letter (I, O, F, R, K, X, DB) where it has one, else as its media name;
    /// CONST, the type templates give constants, is read as Constant too.
    /// </summary>
    public static class SymbolTypesConverter
    {
        private static readonly Dictionary<string, SymbolMediaType> _typeLetters = new Dictionary<string, SymbolMediaType> {
            { "I", SymbolMediaType.BitInput }, { "O", SymbolMediaType.BitOutput }, { "F", SymbolMediaType.BitMarker },
            { "R", SymbolMediaType.Register }, { "K", SymbolMediaType.Constant }, { "X", SymbolMediaType.TextDb },
            { "DB", SymbolMediaType.IntTableDb }, { "CONST", SymbolMediaType.Constant } };

        private static readonly SymbolMediaType[] _binaryMedia = {
            SymbolMediaType.BitInput, SymbolMediaType.BitOutput, SymbolMediaType.BitMarker, SymbolMediaType.BOOL,
            SymbolMediaType.BBit, SymbolMediaType.BNetwork };

        private static readonly SymbolMediaType[] _analogMedia = {
            SymbolMediaType.WordInput, SymbolMediaType.WordOutput, SymbolMediaType.WordMarker, SymbolMediaType.Register,
            SymbolMediaType.Number, SymbolMediaType.Constant, SymbolMediaType.Analog, SymbolMediaType.BNumber,
            SymbolMediaType.FConst, SymbolMediaType.FSymbol, SymbolMediaType.LImm, SymbolMediaType.LSymbol,
            SymbolMediaType.Index, SymbolMediaType.TE };

        /// <summary>
        /// The media type named by a symbol type text; Unknown for any other text.
        /// </summary>
        public static SymbolMediaType GetSymbolMediaType( string typeName )
        {
            SymbolMediaType type;
            if ( typeName != null && _typeLetters.TryGetValue( typeName.Trim().ToUpperInvariant(), out type ) ) {
                return type;
            }
            if ( string.IsNullOrEmpty( typeName ) || char.IsDigit( typeName[0] ) || typeName[0] == '-'
                || !Enum.TryParse( typeName.Trim(), true, out type ) ) {
                return SymbolMediaType.Unknown;
            }
            return type;
        }

        public static string GetDefaultSymbolMediaString( SymbolMediaType type )
        {
            foreach ( KeyValuePair<string, SymbolMediaType> letter in _typeLetters.Where( l => l.Value == type ) ) {
                return letter.Key;
            }
            return type.ToString();
        }

        /// <summary>
        /// The network media type that a symbol of this media type carries; None for media that
        /// wires don't carry (comments, labels, tables and texts...).
        /// </summary>
        public static NetworkMediaType ConvertToNetworkMediaType( this SymbolMediaType type )
        {
            if ( _binaryMedia.Contains( type ) ) {
                return NetworkMediaType.Binary;
            }
            if ( _analogMedia.Contains( type ) ) {
                return NetworkMediaType.Analog;
            }
            switch ( type ) {
                case SymbolMediaType.Channel:
                    return NetworkMediaType.Channel;
                case SymbolMediaType.Address:
                    return NetworkMediaType.Address;
                case SymbolMediaType.Unknown:
                case SymbolMediaType.Ukn:
                case SymbolMediaType.NotDefined:
                case SymbolMediaType.INVALID:
                    return NetworkMediaType.UNDEFINED;
                default:
                    return NetworkMediaType.None;
            }
        }

        /// <summary>
        /// The symbol media type proposed for a network of this media type; None when there is none.
        /// </summary>
        public static SymbolMediaType GetDefaultSymbolMediaType( this NetworkMediaType type )
        {
            switch ( type ) {
                case NetworkMediaType.Binary:
                    return SymbolMediaType.BitMarker;
                case NetworkMediaType.Analog:
                    return SymbolMediaType.Register;
                case NetworkMediaType.Channel:
                    return SymbolMediaType.Channel;
                case NetworkMediaType.Address:
                    return SymbolMediaType.Address;
                default:
                    return SymbolMediaType.None;
            }
        }

        /// <summary>
        /// The first accepted media type; None when none is accepted.
        /// </summary>
        public static SymbolMediaType GetDefaultSymbolMediaType( ICollection<SymbolMediaType> accepted )
        {
            return accepted == null ? SymbolMediaType.None : accepted.FirstOrDefault();
        }

        public static BlockType GetBlockType( string type )
        {
            BlockType blockType;
            return !string.IsNullOrEmpty( type ) && !char.IsDigit( type[0] ) && Enum.TryParse( type, true, out blockType ) ? blockType : BlockType.Normal;
        }

        public static string GetBlockType( BlockType type )
        {
            return type.ToString();
        }

        /// <summary>
        /// The scope of a scope id, given as a number or as a scope name.
        /// </summary>
        public static SymbolScope GetScope( string scope )
        {
            int id;
            SymbolScope named;
            if ( int.TryParse( scope, out id ) ) {
                return GetScope( id );
            }
            return Enum.TryParse( scope, true, out named ) ? named : SymbolScope.None;
        }

        public static SymbolScope GetScope( int scopeId )
        {
            return Enum.IsDefined( typeof( SymbolScope ), scopeId ) ? (SymbolScope)scopeId : SymbolScope.None;
        }

        /// <summary>
        /// The scope id stored in the symbol database.
        /// </summary>
        public static int GetScope( SymbolScope scope )
        {
            return (int)scope;
        }
    }
}
