/*
 * Holds a position on the page grid as two integers and does value arithmetic with it. Adding or
 * subtracting a Size moves a point, and subtracting two points gives the offset between them as a
 * Point. Equality compares both coordinates, and the hash code is built from the same two values
 * so that equal points hash alike.
 */
using System;

namespace ZALRIVO.PG5.Fupla.Services.BasicTypes
{
    /// <summary>
    /// A point on the page grid; Y grows downwards.
    /// </summary>
    public struct Point
    {
        public int X { get; set; }
        public int Y { get; set; }

        public Point( int x, int y )
        {
            X = x;
            Y = y;
        }

        public Point( Point source )
        {
            X = source.X;
            Y = source.Y;
        }

        /// <summary>
        /// This is the default struct value (0, 0), so IsEmpty is true for it.
        /// </summary>
        public static Point Empty { get { return new Point(); } }

        /// <summary>
        /// True at the origin, which callers use as "no offset".
        /// </summary>
        public bool IsEmpty { get { return X == 0 && Y == 0; } }

        /// <summary>
        /// The distance between two points along each axis.
        /// </summary>
        public static Size GetAbsDiff( Point a, Point b )
        {
            // Both differences are taken before the absolute value, so the order of the points
            // does not matter: (1, 5) and (4, 2) give Size(3, 3).
            return new Size( Math.Abs( a.X - b.X ), Math.Abs( a.Y - b.Y ) );
        }

        /// <summary>
        /// Because Size converts implicitly from Point, a Point can also be added here as an
        /// offset.
        /// </summary>
        public static Point operator +( Point point, Size size )
        {
            return new Point( point.X + size.Width, point.Y + size.Height );
        }

        public static Point operator -( Point point, Size size )
        {
            return new Point( point.X - size.Width, point.Y - size.Height );
        }

        public static Point operator -( Point left, Point right )
        {
            return new Point( left.X - right.X, left.Y - right.Y );
        }

        public static bool operator ==( Point left, Point right )
        {
            return left.X == right.X && left.Y == right.Y;
        }

        public static bool operator !=( Point left, Point right )
        {
            return !( left == right );
        }

        public override bool Equals( object obj )
        {
            // Any non-Point, including null, gives false.
            return obj is Point && this == (Point)obj;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine( X, Y );
        }

        public override string ToString()
        {
            // The doubled braces produce literal braces, so (1, 2) prints as {X=1, Y=2}.
            return string.Format( "{{X={0}, Y={1}}}", X, Y );
        }
    }
}
