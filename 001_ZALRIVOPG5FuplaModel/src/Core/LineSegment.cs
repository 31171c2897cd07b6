/*
 * Models one straight piece of a line as a compass way plus a length, owned by a parent line and
 * given its own item id. The constructor and TryMerge both go through normalize, so a negative
 * length from them becomes its absolute value with the way reversed. GetOffset turns the segment
 * into an x/y displacement in which Down and Right are positive, and TryMerge folds another
 * segment on the same axis into this one.
 */
namespace ZALRIVO.PG5.Fupla.Model.Core
{
    using System.Diagnostics;
    using IdAllocators;
    using ZALRIVO.PG5.Fupla.Services;
    using ZALRIVO.PG5.Fupla.Services.BasicTypes;

    [DebuggerDisplay("Segment: {Way}, Len {Length}")]
    public class LineSegment
    {
        /// <summary>
        /// Goes through CopyDirectionData so a negative length given here is normalized at once,
        /// e.g. Up with -4 is stored as Down with 4.
        /// </summary>
        internal LineSegment(Line parentLine, Way way, int length)
        {
            ItemId = new ItemId();
            ParentLine = parentLine;
            CopyDirectionData(way, length);
        }

        private void CopyDirectionData(Way way, int length)
        {
            Way = way;
            Length = length;

            normalize();
        }

        /// <summary>
        /// The copy gets a fresh ItemId and the target line as parent; only way and length are
        /// carried over.
        /// </summary>
        public LineSegment Clone(Line targetLine)
        {
            var clone = new LineSegment(targetLine, Way, Length);
            return clone;
        }

        public ItemId ItemId { get; private set; }

        public Line ParentLine { get; private set; }

        public Direction Direction
        {
            get
            {
                if (Way == Way.Down || Way == Way.Up) return Direction.Vertical;
                if (Way == Way.Right || Way == Way.Left) return Direction.Horizontal;

                return Direction.None;
            }
        }

        public Way Way { get; private set; }

        public int Length { get; private set; }

        public bool IsPositiveWay
        {
            get { return Way == Way.Right || Way == Way.Down; }
        }

        /// <summary>
        /// Up yields a negative y and Left a negative x, matching IsPositiveWay; a Way outside the
        /// four cases gives an empty Size.
        /// </summary>
        public Size GetOffset()
        {
            switch (Way)
            {
                case Way.Up: return new Size(0, -Length);
                case Way.Down: return new Size(0, Length);
                case Way.Left: return new Size(-Length, 0);
                case Way.Right: return new Size(Length, 0);
            }

            return new Size();
        }

        public void AdjustLength(int offset)
        {
            if (offset <= Length)
            {
                Length += offset;
                return;
            }

            Length = offset - Length;
            InvertWay();
        }

        /// <summary>
        /// Returns false only when both segments have length and lie on different axes; a
        /// zero-length argument leaves this segment unchanged, and a zero-length receiver takes
        /// over the argument's way and length.
        /// </summary>
        public bool TryMerge(LineSegment segment)
        {
            if (segment.Length == 0)
            {
                return true;
            }

            if (Length == 0)
            {
                CopyDirectionData(segment.Way, segment.Length);
                return true;
            }

            if (Direction != segment.Direction)
            {
                return false;
            }

            if (Way == segment.Way)
            {
                Length += segment.Length;
            }
            else
            {
                // Opposite ways cancel: Right 5 merged with Left 8 gives -3 here, which normalize
                // turns into Left 3.
                Length -= segment.Length;
            }

            normalize();
            return true;
        }

        internal void InvertWay()
        {
            Way = invert(Way);
        }

        public static Way GetOppositeWay(Way way)
        {
            return invert(way);
        }

        private static Way invert(Way way)
        {
            switch (way)
            {
                case Way.Left:
                    return Way.Right;
                case Way.Right:
                    return Way.Left;
                case Way.Down:
                    return Way.Up;
                case Way.Up:
                    return Way.Down;
            }

            // Ways other than the four listed fall back to Right.
            return Way.Right;
        }

        private void normalize()
        {
            if (Length < 0)
            {
                Length = System.Math.Abs(Length);
                Way = invert(Way);
            }
        }
    }
}
