/*
 * Turns values into the strings of INI sections and reads typed values back out of a key-to-text
 * dictionary. The writers produce invariant numbers, "1"/"0" or "True"/"False" for booleans, enums
 * as their underlying number and points as "x y". Every reader goes through tryParse. tryParse
 * accepts these forms and, for enums and booleans, also names. When text is missing or cannot be
 * parsed, the reader returns the caller's default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

using ZALRIVO.PG5.Fupla.Services.BasicTypes;

namespace ZALRIVO.PG5.Fupla.Services.Helpers
{
    /// <summary>
    /// Converts values to and from the value texts of INI sections: numbers and enums as invariant
    /// decimal numbers, booleans as 1/0 (or True/False in the mini editor style), points as "x y".
    /// </summary>
    public static class IniFileDataHelper
    {
        public enum BooleanFormatStyle
        {
            MiniEditor
        }

        public static string GetString( this int value )
        {
            return value.ToString( CultureInfo.InvariantCulture );
        }

        public static string GetString( this uint value )
        {
            return value.ToString( CultureInfo.InvariantCulture );
        }

        public static string GetString( this string value )
        {
            return value ?? string.Empty;
        }

        public static string GetString( this bool value )
        {
            return value ? "1" : "0";
        }

        /// <summary>
        /// Writes True/False, which tryParse reads back through bool.TryParse.
        /// </summary>
        public static string GetString( this bool value, BooleanFormatStyle style )
        {
            return value ? "True" : "False";
        }

        public static string GetString( this Enum value )
        {
            // The underlying number is written, not the name: SymbolScope.Global becomes "2".
            return Convert.ToInt64( value ).ToString( CultureInfo.InvariantCulture );
        }

        public static string GetString( this Point value )
        {
            // Point(3, -4) becomes "3 -4". tryParse splits it back on the space.
            return value.X.GetString() + " " + value.Y.GetString();
        }

        /// <summary>
        /// The value of a key; empty when the key is missing.
        /// </summary>
        public static string GetString( this Dictionary<string, string> keyValues, string key )
        {
            return GetValue( keyValues, key, string.Empty );
        }

        public static bool IsDefaultValue( string value )
        {
            // Both null and empty count as the default.
            return string.IsNullOrEmpty( value );
        }

        public static bool IsDefaultValue( int value )
        {
            return value == 0;
        }

        public static bool IsDefaultValue( this uint value )
        {
            return value == 0;
        }

        public static bool IsDefaultValue( Enum value )
        {
            return Convert.ToInt64( value ) == 0;
        }

        /// <summary>
        /// The value of a key read as a T; the default value when the key is missing or its value
        /// is not a T.
        /// </summary>
        public static T GetValue<T>( this Dictionary<string, string> keyValues, string key, T defaultValue )
        {
            string text;
            object value;
            // A null dictionary, a missing key and unparseable text all give defaultValue.
            if ( keyValues != null && keyValues.TryGetValue( key, out text ) && tryParse( typeof( T ), text, out value ) ) {
                return (T)value;
            }
            return defaultValue;
        }

        public static T GetValue<T>( this Dictionary<string, string> keyValues, string key )
        {
            return GetValue( keyValues, key, default( T ) );
        }

        /// <summary>
        /// A text read as a T; default(T) when it is not one.
        /// </summary>
        public static T GetValue<T>( string value )
        {
            object result;
            return tryParse( typeof( T ), value, out result ) ? (T)result : default( T );
        }

        /// <summary>
        /// Calls the action with each key that matches the whole pattern, and its value, in the
        /// section's order.
        /// </summary>
        public static void GetValues( this Dictionary<string, string> keyValues, string keyPattern, Action<string, string> action )
        {
            GetValues<string>( keyValues, keyPattern, action );
        }

        public static void GetValues<T>( this Dictionary<string, string> keyValues, string keyPattern, Action<string, T> action )
        {
            // The pattern is a regular expression that must match the whole key. The non-capturing
            // group makes both ends of an alternation anchored: "Pin\d+" matches "Pin12" but not
            // "XPin12".
            Regex regex = new Regex( "^(?:" + keyPattern + ")$" );
            foreach ( KeyValuePair<string, string> pair in keyValues ) {
                object value;
                // Keys that match but whose text cannot be read as a T are skipped silently.
                if ( regex.IsMatch( pair.Key ) && tryParse( typeof( T ), pair.Value, out value ) ) {
                    action( pair.Key, (T)value );
                }
            }
        }

        /// <summary>
        /// A colour written as its decimal RGB value.
        /// </summary>
        public static uint GetForegroundColor( this Dictionary<string, string> keyValues, string key, uint defaultValue )
        {
            return GetValue( keyValues, key, defaultValue );
        }

        public static uint GetBackgroundColor( this Dictionary<string, string> keyValues, string key, uint defaultValue )
        {
            return GetValue( keyValues, key, defaultValue );
        }

        private static bool tryParse( Type type, string text, out object value )
        {
            value = null;
            // A null text fails for every type.
            if ( text == null ) {
                return false;
            }
            // Strings are returned as they are. Only the other types see the trimmed text.
            if ( type == typeof( string ) ) {
                value = text;
                return true;
            }
            text = text.Trim();
            long number;
            // The text is parsed once as a long, and both the bool and enum branches use that
            // result.
            bool isNumber = long.TryParse( text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number );
            if ( type == typeof( bool ) ) {
                bool flag = false;
                if ( !isNumber && !bool.TryParse( text, out flag ) ) {
                    return false;
                }
                // Any nonzero number is true: "2" gives true and "0" false. Non-numeric text must
                // be a bool name such as "True".
                value = isNumber ? number != 0 : flag;
                return true;
            }
            if ( type.IsEnum ) {
                if ( isNumber ) {
                    // Enum.ToObject accepts numbers that no member has, so "99" yields an enum
                    // holding 99.
                    value = Enum.ToObject( type, number );
                    return true;
                }
                // Names are matched ignoring case.
                return Enum.TryParse( type, text, true, out value );
            }
            if ( type == typeof( Point ) ) {
                // Spaces and commas both separate, so "3 4" and "3, 4" each give two parts.
                string[] parts = text.Split( new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries );
                int x, y;
                if ( parts.Length == 2 && int.TryParse( parts[0], out x ) && int.TryParse( parts[1], out y ) ) {
                    value = new Point( x, y );
                    return true;
                }
                return false;
            }
            try {
                // This covers int, uint and other convertible types. Bad text or a number out of
                // range (such as "-1" for a uint) throws, which is caught and reported as failure.
                value = Convert.ChangeType( text, type, CultureInfo.InvariantCulture );
                return true;
            }
            catch ( Exception ) {
                return false;
            }
        }
    }
}
