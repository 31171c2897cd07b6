namespace ZALRIVO.PG5.Fupla.Services.BasicTypes
{
    /// <summary>
    /// A range of versions, written "n" (one version), "n-m" (n to m), "n-" (from n on), "-m" (up
    /// to m) or "*" (every version).
    /// </summary>
    public class Range
    {
        private readonly int _min;
        private readonly int _max;

        private Range( int min, int max )
        {
            _min = min;
            _max = max;
        }

        /// <summary>
        /// Parses the text of a range; null when it is not one.
        /// </summary>
        public static Range CreateRange( string text )
        {
            text = ( text ?? string.Empty ).Trim();
            if ( text == "*" ) {
                return new Range( int.MinValue, int.MaxValue );
            }
            int dash = text.IndexOf( '-' );
            string from = dash < 0 ? text : text.Substring( 0, dash ).Trim();
            string to = dash < 0 ? text : text.Substring( dash + 1 ).Trim();
            int min = int.MinValue, max = int.MaxValue;
            if ( ( from.Length == 0 && to.Length == 0 )
                || ( from.Length > 0 && !int.TryParse( from, out min ) )
                || ( to.Length > 0 && !int.TryParse( to, out max ) )
                || min > max ) {
                return null;
            }
            return new Range( min, max );
        }

        public bool IsInRange( int version )
        {
            return version >= _min && version <= _max;
        }
    }
}
