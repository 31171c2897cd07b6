namespace ZALRIVO.PG5.Fupla.Services.BasicTypes
{
    /// <summary>
    /// An extent or an offset on the page grid. X and Y are the same values as Width and Height.
    /// </summary>
    public struct Size
    {
        public int Width { get; set; }
        public int Height { get; set; }

        public int X { get { return Width; } }
        public int Y { get { return Height; } }

        public Size( int width, int height )
        {
            Width = width;
            Height = height;
        }

        /// <summary>
        /// A point read as the offset from the origin.
        /// </summary>
        public static implicit operator Size( Point point )
        {
            return new Size( point.X, point.Y );
        }

        public static Size operator +( Size left, Size right )
        {
            return new Size( left.Width + right.Width, left.Height + right.Height );
        }

        public override string ToString()
        {
            return string.Format( "{{Width={0}, Height={1}}}", Width, Height );
        }
    }
}
