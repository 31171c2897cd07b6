/*
 * Compares strings for sorting by walking both at once: where both reach a digit, the whole digit
 * runs are compared by value, otherwise single characters are compared ignoring case; the first
 * difference decides.
 */
using System;
using System.Collections.Generic;

namespace ZALRIVO.PG5.Fupla.Services.Tools
{
    /// <summary>
    /// Orders strings with their runs of digits compared as numbers: "L9" before "L10".
    /// </summary>
    public class NaturalComparer : IComparer<string>
    {
        public int Compare( string x, string y )
        {
            // Null sorts before any string, and two nulls are equal.
            if ( x == null || y == null ) {
                return x == null ? ( y == null ? 0 : -1 ) : 1;
            }
            int i = 0, j = 0;
            while ( i < x.Length && j < y.Length ) {
                if ( char.IsDigit( x[i] ) && char.IsDigit( y[j] ) ) {
                    int startX = i, startY = j;
                    while ( i < x.Length && char.IsDigit( x[i] ) ) i++;
                    while ( j < y.Length && char.IsDigit( y[j] ) ) j++;
                    string runX = x.Substring( startX, i - startX ).TrimStart( '0' );
                    string runY = y.Substring( startY, j - startY ).TrimStart( '0' );
                    // With leading zeros trimmed, the longer run is the larger number and runs of
                    // equal length compare digit by digit, so no run can overflow: "9" against
                    // "10" is 1 < 2, and "007" equals "7".
                    int result = runX.Length != runY.Length ? runX.Length.CompareTo( runY.Length ) : string.CompareOrdinal( runX, runY );
                    if ( result != 0 ) {
                        return result;
                    }
                }
                else {
                    int result = string.Compare( x[i].ToString(), y[j].ToString(), StringComparison.OrdinalIgnoreCase );
                    if ( result != 0 ) {
                        return result;
                    }
                    i++;
                    j++;
                }
            }
            // Only the characters left unread count here, so "L1" sorts before "L1a" (0 against 1
            // left).
            return ( x.Length - i ).CompareTo( y.Length - j );
        }
    }
}
