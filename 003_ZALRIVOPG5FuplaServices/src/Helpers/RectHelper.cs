using System;

using ZALRIVO.PG5.Fupla.Services.BasicTypes;

namespace ZALRIVO.PG5.Fupla.Services.Helpers
{
    /// <summary>
    /// Squared distances between rectangles, exact in integers.
    /// </summary>
    public static class RectHelper
    {
        /// <summary>
        /// The squared distance between the nearest borders; 0 when the rectangles overlap or touch.
        /// </summary>
        public static long SquareDistanceFromBorder( Rect reference, Rect other )
        {
            long dx = Math.Max( 0, Math.Max( reference.Left - other.Right, other.Left - reference.Right ) );
            long dy = Math.Max( 0, Math.Max( reference.Top - other.Bottom, other.Top - reference.Bottom ) );
            return dx * dx + dy * dy;
        }

        /// <summary>
        /// The squared distance between the centres (rounded down).
        /// </summary>
        public static long SquareDistanceFromCenter( Rect reference, Rect other )
        {
            long dx = ( 2L * other.X + other.Width ) - ( 2L * reference.X + reference.Width );
            long dy = ( 2L * other.Y + other.Height ) - ( 2L * reference.Y + reference.Height );
            return ( dx * dx + dy * dy ) / 4;
        }
    }
}
