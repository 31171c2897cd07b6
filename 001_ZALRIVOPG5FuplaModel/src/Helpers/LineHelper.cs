/*
 * Helpers that turn a Line into absolute geometry. A Line is stored as a start ConnectionPoint
 * plus a path of relative LineSegment offsets. Every walk begins at ConnectionStart.Position and
 * adds each segment's GetOffset in path order. EnumerateSegmentInfo is the shared core: Contains,
 * TrySplit, ComputeSegmentsAbsCoord and the way lookup in ConnectionPointHelper all consume its
 * output. TrySplit writes a new anchor point and replacement lines into collections supplied by
 * the caller.
 */
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.CoreGraphic;
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRIVO.PG5.Fupla.Services;

namespace ZALRIVO.PG5.Fupla.Model.Helpers
{
	public static class LineHelper
	{
		/// <summary>
		/// Yields the start point and then one point per segment end, so N segments give N+1
		/// points. Example: start (0,0) with offsets (10,0) and (0,5) yields (0,0), (10,0), (10,5).
		/// A line without a start yields nothing.
		/// </summary>
		public static IEnumerable<Point> EnumerateLinePoints(this Line line)
		{
			if(line.ConnectionStart != null)
			{
				Point p1 = line.ConnectionStart.Position;
				yield return p1;
				foreach(LineSegment segment in line.LinePath)
				{
					p1 += segment.GetOffset();
					yield return p1;
				}
			}
		}

		/// <summary>
		/// Pairs each pair of consecutive absolute points into a LineSegmentGraphic, giving one
		/// graphic per path segment.
		/// </summary>
		public static IEnumerable<LineSegmentGraphic> EnumerateLineSegmentsAbsCoord(this Line line)
		{
			if(line.ConnectionStart != null)
			{
				Point p1 = line.ConnectionStart.Position;
				foreach(LineSegment segment in line.LinePath)
				{
					Point p2 = new Point(p1.X, p1.Y);
					p2 += segment.GetOffset();

					yield return new LineSegmentGraphic(p1, p2);

					p1 = p2;
				}
			}
		}

		/// <summary>
		/// Gives absolute endpoints for each segment. Only the first segment carries
		/// ConnectionStart and only the last carries ConnectionEnd; the others get null. With
		/// reorderSegmentPoints true, the endpoints are swapped so that CoordPoint1 has the smaller
		/// X for a horizontal segment or the smaller Y otherwise. Example: a horizontal run from
		/// (10,0) to (2,0) comes out as (2,0)-(10,0).
		/// </summary>
		public static IEnumerable<LineSegmentInfo> EnumerateSegmentInfo(this Line line, bool reorderSegmentPoints)
		{
			Point p1 = line.ConnectionStart.Position;
			ConnectionPoint connPt1 = line.ConnectionStart;
			LineSegment lastSegment = line.LinePath.LastOrDefault();
			foreach(LineSegment segment in line.LinePath)
			{
				Point p2 = new Point(p1.X, p1.Y);
				p2 += segment.GetOffset();

				ConnectionPoint connPt2 = (segment == lastSegment) ? line.ConnectionEnd : null;

				if(segment.Direction == Direction.HORIZONTAL)
				{
					LineSegmentInfo segCoord;
					if(reorderSegmentPoints && p1.X > p2.X)
						segCoord = new LineSegmentInfo(p2, p1, connPt1, connPt2, segment);
					else
						segCoord = new LineSegmentInfo(p1, p2, connPt1, connPt2, segment);
					yield return segCoord;
				}
				else
				{
					LineSegmentInfo segCoord;
					if(reorderSegmentPoints && p1.Y > p2.Y)
						segCoord = new LineSegmentInfo(p2, p1, connPt1, connPt2, segment);
					else
						segCoord = new LineSegmentInfo(p1, p2, connPt1, connPt2, segment);
					yield return segCoord;			
				}

				p1 = p2;
				// The start connection point belongs only to the first segment.
				connPt1 = null;
			}
		}

		public class SegmentCoord
		{
			public Point P1 { get; private set; }
			public Point P2 { get; private set; }
			public LineSegment Segment { get; private set; }

			public SegmentCoord(Point p1, Point p2, LineSegment segment)
			{
				P1 = p1;
				P2 = p2;
				Segment = segment;
			}

			/// <summary>
			/// Inclusive test on an axis-aligned segment whose ends may be in either order.
			/// Example: P1 (10,0), P2 (2,0) and point (5,0) fail the first branch but pass
			/// 2&lt;=5&lt;=10. Any direction other than HORIZONTAL or VERTICAL returns false.
			/// </summary>
			public bool Contains(Point point)
			{
				switch(Segment.Direction)
				{
					case Direction.HORIZONTAL:
						return P1.Y == point.Y &&
							   ((P1.X < P2.X && P1.X <= point.X && point.X <= P2.X) ||
								(P2.X <= point.X && point.X <= P1.X));
					case Direction.VERTICAL:
						return P1.X == point.X &&
							   ((P1.Y < P2.Y && P1.Y <= point.Y && point.Y <= P2.Y) ||
								(P2.Y <= point.Y && point.Y <= P1.Y));
					default:
						return false;
				}
			}
		}

		public static bool Contains(this Line line, Point point)
		{
			// Passes false, so each segment's ends stay in walk order.
			return line.EnumerateSegmentInfo(false).Any(segmentInfo => segmentInfo.Contains(point));
		}

		private enum SplitState
		{
			BeforeSplit,
			Split,
			AfterSplit,
		}
		
		/// <summary>
		/// Returns false when splitPosition equals either end of the line. Otherwise the path is
		/// copied segment by segment. The first segment that contains the point is cut there and a
		/// new AnchorPoint is added. Earlier segments end the first new line at that anchor; the
		/// rest of the path goes into a second line that keeps the original ConnectionEnd. If no
		/// segment contains the point, one full copy is added and the method returns true.
		/// </summary>
		public static bool TrySplit(Line line, Point splitPosition,
									ICollection<IConnectableModelElement> newConnectableElts, 
									ICollection<IConnectedModelElement> newConnectedElts)
		{
			Point linePos1 = line.ConnectionStart.Position;
			Point linePos2 = line.ConnectionEnd.Position;
			if(linePos1.Equals(splitPosition) || linePos2.Equals(splitPosition))
				return false;

			bool result = true;

			SplitState splitState = SplitState.BeforeSplit;

			Line newLine = new Line();
			newLine.ConnectionStart = line.ConnectionStart;

			foreach(LineSegmentInfo segment in line.EnumerateSegmentInfo(false))
			{
				if(splitState == SplitState.BeforeSplit && segment.Contains(splitPosition))
				{
					splitState = SplitState.Split;
				}

				switch(splitState)
				{
					case SplitState.BeforeSplit:
					case SplitState.AfterSplit:
						newLine.AddSegment(segment.CoordPoint1, segment.CoordPoint2);
						break;

					case SplitState.Split:
						// New split element
						AnchorPoint anchorPoint = new AnchorPoint(splitPosition);
						newConnectableElts.Add(anchorPoint);

						// Skipped when the split falls on the segment's first point, which avoids
						// a zero-length segment.
						if(segment.CoordPoint1 != splitPosition)
						{
							if(!newLine.AddSegment(segment.CoordPoint1, splitPosition))
							{
								result = false;
								// This break leaves only the switch, not the foreach; result stays
								// false.
								break;
							}
							newLine.ConnectionEnd = anchorPoint.ConnectionPoint;
							newConnectedElts.Add(newLine);
						}

						// The second line starts at the anchor and collects the rest of the cut
						// segment plus every later one.
						newLine = new Line();
						newLine.ConnectionStart = anchorPoint.ConnectionPoint;

						if(splitPosition != segment.CoordPoint2)
						{
							if(!newLine.AddSegment(splitPosition, segment.CoordPoint2))
							{
								result = false;
								break;
							}
						}

						splitState = SplitState.AfterSplit;
						break;
				}
			}

			// Whichever line is open last takes the original end point and is always added.
			newLine.ConnectionEnd = line.ConnectionEnd;
			newConnectedElts.Add(newLine);

			return result;
		}

		public static LinkedList<PointGraphic> ComputeLinePointPath(Line line)
		{
			return new LinkedList<PointGraphic>(
				EnumerateLinePoints(line)
				.Select(pt => new PointGraphic(pt, false)));
		}

		/// <summary>
		/// Adds absolute segments to the caller's sets, one set for horizontals and one for
		/// verticals; equal point pairs collapse through Tuple equality. Returns true once any
		/// segment is stored, so a line made only of zero-length vertical segments returns false.
		/// </summary>
		public static bool ComputeSegmentsAbsCoord(Line line,
						ref HashSet<Tuple<Point, Point>> horizontalSegments,
						ref HashSet<Tuple<Point, Point>> verticalSegments,
						bool reorderSegmentPoints)
		{
			bool result = false;

			foreach(LineSegmentInfo segment in line.EnumerateSegmentInfo(reorderSegmentPoints))
			{
				if(segment.Segment.Direction == Direction.HORIZONTAL)
				{
					Tuple<Point, Point> horizontalSegment = new Tuple<Point, Point>(segment.CoordPoint1, segment.CoordPoint2);
					horizontalSegments.Add(horizontalSegment);
				}
				else
				{
					// If we want to use the concept of continuous segments (clic) we need to remove the vertical
					// segments with 0 size (only for those with start and end ConnectionPoint for not restricting movements)
					if(segment.CoordPoint1.Equals(segment.CoordPoint2))
						continue;
					
					Tuple<Point, Point> verticalSegment = new Tuple<Point, Point>(segment.CoordPoint1, segment.CoordPoint2);
					verticalSegments.Add(verticalSegment);
				}

				result = true;
			}

			return result;
		}

		public static Direction GetSegmentDirectionUnderPosition(Point position, Line line)
		{
			HashSet<Tuple<Point, Point>> horizontalSegments = new HashSet<Tuple<Point, Point>>();
			HashSet<Tuple<Point, Point>> verticalSegments = new HashSet<Tuple<Point, Point>>();
			// Reordering makes each pair run from low to high, so the range tests below can use
			// Item1 <= pos <= Item2.
			bool result = ComputeSegmentsAbsCoord(line, ref horizontalSegments, ref verticalSegments, true);

			if(!result)
				return Direction.UNKNOWN;

			// Horizontal is checked first, so a point on both kinds of segment, such as a corner,
			// reports HORIZONTAL.
			if(horizontalSegments.Where(segment => (segment.Item1.Y == position.Y))
								 .Where(segment => (segment.Item1.X <= position.X) && (position.X <= segment.Item2.X))
								 .Any())
			{
				return Direction.HORIZONTAL;
			}

			if(verticalSegments.Where(segment => (segment.Item1.X == position.X))
							   .Where(segment => (segment.Item1.Y <= position.Y) && (position.Y <= segment.Item2.Y))
							   .Any())
			{
				return Direction.VERTICAL;
			}

			// The position lies on no stored segment.
			return Direction.UNKNOWN;
		}
	}
}
