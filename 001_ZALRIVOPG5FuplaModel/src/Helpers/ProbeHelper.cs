/*
 * Finds where a probe is attached in a Fupla model and the point its marker should connect to. A
 * probe bound to a connection point reports that point's owner and position directly. Otherwise
 * the probe's network is looked up, and every horizontal and vertical segment of its lines is
 * searched for the point closest to the probe's position. Distances are compared as squared
 * values, so no square root is needed.
 */
using System;
using System.Collections.Generic;

using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;

namespace ZALRIVO.PG5.Fupla.Model.Helpers
{
    public class ProbeHelper
    {
        /// <summary>
        /// Returns false, with id 0 and empty points, when the probe has no test point and its
        /// network is not found in the model.
        /// </summary>
        public static bool FindAttachment(IFuplaModel model, Probe probe, out FuplaId testedEltId,
            out Point testedEltPoint, out Point attachedEltPoint)
        {
            // A test point takes priority over TestNetworkId; both point outputs then hold the
            // same position.
            if (probe.TestPoint != null)
            {
                testedEltId = probe.TestPoint.Owner.Id;
                testedEltPoint = probe.TestPoint.Position;
                attachedEltPoint = probe.TestPoint.Position;
                return true;
            }

            var network = model.GetElement<Network>(probe.TestNetworkId);
            if (network != null)
            {
                testedEltId = network.Id;
                // The tested point stays empty for a network, and only the attachment point is
                // computed.
                testedEltPoint = Point.Empty;
                attachedEltPoint = findNetworkNearestPoint(probe.Position, network);
                return true;
            }

            testedEltId = (FuplaId)0;
            testedEltPoint = Point.Empty;
            attachedEltPoint = Point.Empty;
            return false;
        }

        static Point findNetworkNearestPoint(Point fromPosition, Network inNetwork)
        {
            var horizontalLinesSegments = new HashSet<Tuple<Point, Point>>();
            var verticalLinesSegments = new HashSet<Tuple<Point, Point>>();
            Point nearestPoint = Point.Empty;
            // Starts at the maximum so that the first finite distance wins; if no line yields
            // segments, Point.Empty is returned.
            long shortestSquareDist = Int64.MaxValue;
            foreach(var line in inNetwork.EnumerateChildElements<Line>())
            {
                // The sets are reused and cleared for each line, so segments of one line are not
                // checked again with the next.
                horizontalLinesSegments.Clear();
                verticalLinesSegments.Clear();
                if (LineHelper.ComputeSegmentsAbsCoord(line, ref horizontalLinesSegments, ref verticalLinesSegments, true))
                {
                    foreach(var segment in horizontalLinesSegments)
                    {
                        Point nearestCandidate;
                        long squareDist = getSquareDistance(fromPosition, segment, out nearestCandidate);
                        if (squareDist < shortestSquareDist)
                        {
                            shortestSquareDist = squareDist;
                            nearestPoint = nearestCandidate;
                        }
                    }
                    foreach(var segment in verticalLinesSegments)
                    {
                        Point nearestCandidate;
                        long squareDist = getSquareDistance(fromPosition, segment, out nearestCandidate);
                        if (squareDist < shortestSquareDist)
                        {
                            shortestSquareDist = squareDist;
                            nearestPoint = nearestCandidate;
                        }
                    }
                }
          }

          return nearestPoint;
        }

        static long getSquareDistance(Point fromPosition, Tuple<Point, Point> toSegment, out Point nearestSegmentPoint)
        {
            long squareDist = Int64.MaxValue;
            nearestSegmentPoint = Point.Empty;
            // Example for a horizontal segment from (0,10) to (8,10): a probe at (5,3) projects to
            // (5,10) with squared distance 49, while a probe at (12,3) is clamped to (8,10),
            // giving 16 + 49 = 65. The clamping treats Item1 as the lower end and Item2 as the
            // upper end.
            if (toSegment.Item1.Y == toSegment.Item2.Y)
            {
                // horizontal segment
                if (fromPosition.X < toSegment.Item1.X)
                    nearestSegmentPoint.X = toSegment.Item1.X;
                else if (fromPosition.X > toSegment.Item2.X)
                    nearestSegmentPoint.X = toSegment.Item2.X;
                else
                    nearestSegmentPoint.X = fromPosition.X;
                nearestSegmentPoint.Y = toSegment.Item1.Y;
            }else{
                // vertical segment
                if (toSegment.Item1.X == toSegment.Item2.X)
                {
                    if (fromPosition.Y < toSegment.Item1.Y)
                        nearestSegmentPoint.Y = toSegment.Item1.Y;
                    else if (fromPosition.Y > toSegment.Item2.Y)
                        nearestSegmentPoint.Y = toSegment.Item2.Y;
                    else
                        nearestSegmentPoint.Y = fromPosition.Y;
                    nearestSegmentPoint.X = toSegment.Item1.X;
                }
            }
            // A segment that is neither horizontal nor vertical leaves the candidate at
            // Point.Empty and its distance at Int64.MaxValue, so it never becomes the nearest.
            if (nearestSegmentPoint != Point.Empty)
                squareDist = (long)(Math.Pow((fromPosition.Y - nearestSegmentPoint.Y), 2) + Math.Pow((fromPosition.X - nearestSegmentPoint.X), 2));

            return squareDist;
        }
    }
}
