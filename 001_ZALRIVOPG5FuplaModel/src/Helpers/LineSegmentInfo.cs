/*
 * Pairs a line segment with the coordinates of its two ends and the connection points at those
 * ends, and tests whether a grid point lies on the segment.
 */
using System.Collections.Generic;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services;

namespace ZALRIVO.PG5.Fupla.Model.Helpers
{
    public class LineSegmentInfo
    {
        #region Propriétés

        public LineSegment Segment { get; private set; }
        public Point CoordPoint1 { get; private set; }
        public Point CoordPoint2 { get; private set; }
        public List<ConnectionPoint> ConnectionPoints { get; private set; }
        #endregion

        #region Constructeur

        /// <summary>
        /// Null connection points are skipped, so the list holds zero, one or two entries.
        /// </summary>
        public LineSegmentInfo(Point coordPoint1, Point coordPoint2, ConnectionPoint connPoint1, ConnectionPoint connPoint2, LineSegment segment)
        {
            CoordPoint1 = coordPoint1;
            CoordPoint2 = coordPoint2;
            Segment = segment;
            ConnectionPoints = new List<ConnectionPoint>();
            if (connPoint1 != null) ConnectionPoints.Add(connPoint1);
            if (connPoint2 != null) ConnectionPoints.Add(connPoint2);
        }

        #endregion

        #region Méthodes publiques

        public bool Contains(Point point)
        {
            // The ends may be given in either order. The point must match the fixed coordinate and
            // lie between the ends, inclusive. For a horizontal segment from (5,2) to (1,2), the
            // points (3,2) and (1,2) are contained, but (0,2) and (3,3) are not. Any other
            // direction gives false.
            switch (Segment.Direction)
            {
                case Direction.Horizontal:
                    return CoordPoint1.Y == point.Y && ((CoordPoint1.X < CoordPoint2.X) ? CoordPoint1.X <= point.X && point.X <= CoordPoint2.X : CoordPoint2.X <= point.X && point.X <= CoordPoint1.X);
                case Direction.Vertical:
                    return CoordPoint1.X == point.X && ((CoordPoint1.Y < CoordPoint2.Y) ? CoordPoint1.Y <= point.Y && point.Y <= CoordPoint2.Y : CoordPoint2.Y <= point.Y && point.Y <= CoordPoint1.Y);
                default:
                    return false;
            }
        }

        #endregion
    }
}
