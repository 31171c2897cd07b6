using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using System;
using System.Collections.Generic;

namespace ZALRIVO.PG5.Fupla.Model.CoreGraphic
{
    /// <summary>
    /// Internal structure used for bridging management.
    /// This structure just record left or right extremity of any horizontal segment...
    /// Useful to emulate path motion.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("(({Pt1.X}, {Pt1.Y}), ({Pt2.X}, {Pt2.Y}))")]
    internal class BridgeSegment
    {
        internal LinkedListNode<PointGraphic> Pt1 { get; set; }
        internal LinkedListNode<PointGraphic> Pt2 { get; set; }
        internal LineGraphic Line { get; set; }

        public BridgeSegment( LinkedListNode<PointGraphic> pt1, LinkedListNode<PointGraphic> pt2, LineGraphic line )
        {
            this.Pt1 = pt1;
            this.Pt2 = pt2;
            this.Line = line;
        }
    }

    /// <summary>
    /// Internal structure used for bridging management.
    /// This structure records any point motion (kind of scanline) or end of horizontal segment.
    /// Useful to emulate path motion.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("(Pt=({Pt.X}, {Pt.Y}), EventType={EventType}, IsLeftEndPoint={IsLeftEndPoint}, ConnectionPoint={ConnectionPoint})")]
    internal class BridgeSweepEvent : IComparable<BridgeSweepEvent>
    {
        internal Point Pt { get; set; }
        internal EventType EventType { get; set; }
        internal BridgeSegment Segment { get; set; }
        internal bool IsLeftEndPoint { get; set; }

        #region Constructors

        /// <summary>
        /// Horizontal-segment event; isLeftEndPoint tells which extremity of the segment Pt is.
        /// </summary>
        internal BridgeSweepEvent( Point pt, BridgeSegment segment, bool isLeftEndPoint )
        {
            this.Pt = pt;
            this.Segment = segment;
            this.IsLeftEndPoint = isLeftEndPoint;
            this.EventType = EventType.HSegment;
        }

        /// <summary>
        /// Vertical-segment event; never marked as a left end, so it ranks with right ends in
        /// CompareTo.
        /// </summary>
        internal BridgeSweepEvent( Point pt, BridgeSegment segment )
        {
            this.Pt = pt;
            this.Segment = segment;
            this.IsLeftEndPoint = false;
            this.EventType = EventType.VSegment;
        }
        #endregion

        #region IComparable Interface implementation
        /// <summary>
        /// Sweep order: by X first, then non-left-end events before left ends, then
        /// vertical-segment events before horizontal ones at the same X and side.
        /// </summary>
        public int CompareTo( BridgeSweepEvent event2 )
        {
            // Priority to the event sweeping the vertical line...
            int cmp = this.Pt.X.CompareTo( event2.Pt.X );
            if ( cmp != 0 ) {
                return cmp;
            }

            // Priority to the right end of horizontal segment and the top of any vertical segment
            cmp = this.IsLeftEndPoint.CompareTo( event2.IsLeftEndPoint );
            if ( cmp != 0 ) {
                return cmp;
            }

            bool isThisVSegment = this.EventType == EventType.VSegment;
            bool isEvent2VSegment = event2.EventType == EventType.VSegment;
            // Swapped so a vertical event (true) sorts before a horizontal one (false).
            cmp = isEvent2VSegment.CompareTo( isThisVSegment );
            if ( cmp != 0 ) {
                return cmp;
            }

            // Events tied on all three keys compare equal, so their relative order after sorting
            // is not guaranteed.
            return 0; // same priority...
        }
        #endregion
    }

    /// <summary>
    /// Represents a graphic segment
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("LineSegmentGraphic ({StartPoint.X}, {StartPoint.Y})->({EndPoint.X}, {EndPoint.Y})")]
    public class LineSegmentGraphic
    {
        public Point StartPoint;
        public Point EndPoint;

        public LineSegmentGraphic( Point startPoint, Point endPoint )
        {
            this.StartPoint = startPoint;
            this.EndPoint = endPoint;
        }

        /// <summary>
        /// Return the bounding rectangle of the segment
        /// </summary>
        /// <returns>Rectangle bounding the segment</returns>
        public Rect GetRect()
        {
            Rect result = Rect.Empty;

            if ( this.StartPoint.X == this.EndPoint.X ) {
                int top = Math.Min( this.StartPoint.Y, this.EndPoint.Y );
                int bottom = Math.Max( this.StartPoint.Y, this.EndPoint.Y );
                result = new Rect( this.StartPoint.X, top, 0, bottom - top );
            } else if ( this.StartPoint.Y == this.EndPoint.Y ) {
                int left = Math.Min( this.StartPoint.X, this.EndPoint.X );
                int right = Math.Max( this.StartPoint.X, this.EndPoint.X );
                result = new Rect( left, this.StartPoint.Y, right - left, 0 );
            }

            return result;
        }
    }

    /// <summary>
    /// Represents a graphic point which may be a point of a line, a bridge point representing the intersection of two lines or a null point.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("PointGraphic ({Point.X}, {Point.Y}), IsBridge = {IsBridge}")]
    public class PointGraphic
    {
        public Point Point { get; private set; }
        public bool IsBridge { get; private set; }

        /// <summary>
        /// isBridge marks a point inserted where this line crosses another.
        /// </summary>
        public PointGraphic( Point point, bool isBridge = false )
        {
            this.Point = point;
            this.IsBridge = isBridge;
        }
    }
}
