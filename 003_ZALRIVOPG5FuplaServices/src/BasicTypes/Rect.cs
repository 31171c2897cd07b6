using System;

namespace ZALRIVO.PG5.Fupla.Services.BasicTypes
{
    /// <summary>
    /// A rectangle on the page grid. Zero-width or zero-height rectangles (line segments) are
    /// ordinary values: IsEmpty tells a rectangle without extent (a single point, or nothing),
    /// IsNull one whose values are all 0.
    /// </summary>
    public struct Rect
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public Rect( int x, int y, int width, int height )
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public Rect( Point location, Size size )
            : this( location.X, location.Y, size.Width, size.Height )
        {
        }

        public static Rect Empty { get { return new Rect(); } }

        public int Left { get { return X; } }
        public int Top { get { return Y; } }
        public int Right { get { return X + Width; } }
        public int Bottom { get { return Y + Height; } }

        public Point Location { get { return new Point( X, Y ); } }
        public Point TopLeft { get { return new Point( X, Y ); } }
        public Point RightBottom { get { return new Point( Right, Bottom ); } }
        public Size Size { get { return new Size( Width, Height ); } }

        /// <summary>
        /// True when the rectangle has no extent: neither width nor height (a single point, or nothing).
        /// </summary>
        public bool IsEmpty()
        {
            return Width <= 0 && Height <= 0;
        }

        /// <summary>
        /// True when all four values are 0, as for <see cref="Empty"/>.
        /// </summary>
        public bool IsNull()
        {
            return X == 0 && Y == 0 && Width == 0 && Height == 0;
        }

        /// <summary>
        /// The point lies inside; points on the right and bottom borders are outside.
        /// </summary>
        public bool Contains( Point point )
        {
            return point.X >= Left && point.X < Right && point.Y >= Top && point.Y < Bottom;
        }

        /// <summary>
        /// The rectangle lies inside, borders included.
        /// </summary>
        public bool Contains( Rect rect )
        {
            return rect.Left >= Left && rect.Right <= Right && rect.Top >= Top && rect.Bottom <= Bottom;
        }

        /// <summary>
        /// Points on the rectangle's border count as inside.
        /// </summary>
        public bool ContainsIncludingBorder( Point point )
        {
            return point.X >= Left && point.X <= Right && point.Y >= Top && point.Y <= Bottom;
        }

        public bool ContainsIncludingBorder( Rect rect )
        {
            return Contains( rect );
        }

        /// <summary>
        /// True when the two rectangles share some area.
        /// </summary>
        public bool IntersectsWith( Rect rect )
        {
            return rect.Left < Right && rect.Right > Left && rect.Top < Bottom && rect.Bottom > Top;
        }

        /// <summary>
        /// The common part of both rectangles, kept when it has no area (touching rectangles);
        /// <see cref="Empty"/> when they do not meet at all. This rectangle is not changed.
        /// </summary>
        public Rect IntersectRect( Rect rect )
        {
            int left = Math.Max( Left, rect.Left );
            int top = Math.Max( Top, rect.Top );
            int right = Math.Min( Right, rect.Right );
            int bottom = Math.Min( Bottom, rect.Bottom );
            if ( right < left || bottom < top ) {
                return Empty;
            }
            return new Rect( left, top, right - left, bottom - top );
        }

        /// <summary>
        /// Grows this rectangle to hold the other one too and returns it. A null rectangle
        /// contributes nothing.
        /// </summary>
        public Rect UnionRect( Rect rect )
        {
            if ( rect.IsNull() ) {
                return this;
            }
            if ( !IsNull() ) {
                int left = Math.Min( Left, rect.Left );
                int top = Math.Min( Top, rect.Top );
                rect = new Rect( left, top, Math.Max( Right, rect.Right ) - left, Math.Max( Bottom, rect.Bottom ) - top );
            }
            this = rect;
            return this;
        }

        /// <summary>
        /// A copy moved by the offset.
        /// </summary>
        public Rect OffsetRect( Point offset )
        {
            return new Rect( X + offset.X, Y + offset.Y, Width, Height );
        }

        /// <summary>
        /// Grows this rectangle by dx on the left and right and by dy on the top and bottom.
        /// </summary>
        public void Inflate( int dx, int dy )
        {
            X -= dx;
            Y -= dy;
            Width += 2 * dx;
            Height += 2 * dy;
        }

        public override string ToString()
        {
            return string.Format( "{{X={0}, Y={1}, Width={2}, Height={3}}}", X, Y, Width, Height );
        }
    }
}
