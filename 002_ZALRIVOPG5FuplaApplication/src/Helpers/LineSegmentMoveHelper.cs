/*
 * Works out whether a wire segment under the pointer can be dragged, keeps only the part of a drag
 * offset that runs across that segment, and carries out the move. MoveLineSegment gets a moved
 * copy of the line from Line.MoveSegment and checks it in turn: against self-overlap (IsLooping),
 * the page bounds, other elements on the same layer and lines of other networks. It then puts the
 * copy into the model in place of the old line. Where an end of the moved line now runs along
 * lines of its own network, GetOverlappingInfo records those overlaps, and that end is reconnected
 * to an anchor or line point there. The segment id given out by GetPossibleMoveDirection is the
 * kind of ItemId that the other two public methods look up on the line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRIVO.PG5.Fupla.Application.Actions;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Model.CoreGraphic;
using ZALRIVO.PG5.Fupla.Model.Helpers;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;

namespace ZALRIVO.PG5.Fupla.Application.Helpers
{
    /// <summary>
    /// Provides specific methods for line segments
    /// </summary>
    public class LineSegmentMoveHelper
    {
        /// <summary>
        /// Checks which line segment can be moved to this position.
        /// If more than one exists, only one is chosen.
        /// </summary>
        /// <param name="line"> The line to check</param>
        /// <param name="fromPosition"> The position that must be contained by the line segment</param>
        /// <param name="segmentId"> Out - The moving segment id</param>
        /// <returns> The direction wich the user can drag this line segment</returns>
        public static MoveDirection GetPossibleMoveDirection(Line line, Point fromPosition, out ItemId segmentId)
        {
            // segmentId stays null on every path that returns MoveDirection.None, including a
            // segment direction that the switch below does not handle.
            segmentId = null;
			// The first segment whose span from CoordPoint1 to CoordPoint2 holds the position,
			// borders included, is chosen. The test only matches when CoordPoint1 is the smaller
			// corner in both X and Y, and where two segments meet at a corner the earlier one in
			// enumeration order wins.
			LineSegmentInfo segmentInfo = line.EnumerateSegmentInfo(true).FirstOrDefault(segInfo => segInfo.CoordPoint1.X <= fromPosition.X &&
																									fromPosition.X <= segInfo.CoordPoint2.X &&
																									segInfo.CoordPoint1.Y <= fromPosition.Y &&
																									fromPosition.Y <= segInfo.CoordPoint2.Y);
			if (segmentInfo == null) return MoveDirection.None;

			//we check if there are free connections 
            int freeEndingConnection = segmentInfo.ConnectionPoints.Count(cp => cp.IsNetworkEnd);

            //we check if the segment contains the 2 free connection points
            if (segmentInfo.Segment.Length <= freeEndingConnection)
            {
                // A segment whose length is not greater than its count of network-end connection
                // points cannot move. For example, length 2 with two free ends gives 2 <= 2 and
                // None, while length 3 with the same two ends goes on.
                return MoveDirection.None;
            }

            //we check the segment type
			MoveDirection moveDirection = MoveDirection.None;
            // A horizontal (East) segment can only be dragged up or down and a vertical (South)
            // one only sideways, so the move direction is across the segment.
            switch (segmentInfo.Segment.Direction)
            {
                case Direction.East:
                    moveDirection = MoveDirection.Vertical;
                    segmentId = segmentInfo.Segment.ItemId;
                    break;
                case Direction.South:
                    moveDirection = MoveDirection.Horizontal;
                    segmentId = segmentInfo.Segment.ItemId;
                    break;
            }

            return moveDirection;
        }

        /// <summary>
        /// Keeps only the part of a drag that runs across the segment: with xOffset 3 and yOffset
        /// -2, an East segment gives -2 and a South segment gives 3. A missing line or segment, a
        /// zero across-component or any other direction gives 0.
        /// </summary>
        public static int GetApplicableOffset(IFuplaModel model, FuplaId lineId, ItemId segmentId, int xOffset, int yOffset)
        {
            Line currentLine = model.GetElement<Line>(lineId);
            if (currentLine == null) return 0;

            LineSegment segmentToMove = currentLine.GetSegment(segmentId);
            if (segmentToMove == null) return 0;

            switch (segmentToMove.Direction)
            {
                case Direction.East:
                    if (yOffset != 0)
                        return yOffset;
                    break;
                case Direction.South:
                    if (xOffset != 0)
                        return xOffset;
                    break;
            }

            return 0;
        }

        /// <summary>
        /// Returns true only when the moved line passes every check and its ends could be
        /// reconnected; the out ids then name the new line and its moved segment, and otherwise
        /// they stay 0. Once MoveSegment succeeds, the copy is swapped into the model whatever the
        /// checks say, and on failure it is removed again at the end.
        /// </summary>
        public static bool MoveLineSegment(IFuplaModel model, FuplaId lineId, ItemId segmentId, Point clickPoint, int offset, ICollection<ModelActionInfo> modelActionInfos, 
										   out FuplaId movedLineId, out ItemId movedSegmentId)
        {
            movedLineId = 0;
            movedSegmentId = 0;

			// The InstanciationContext supplies the page that holds the line; a missing page, line
			// or segment returns false before the model is touched.
			InstanciationContext ic = new InstanciationContext(model, lineId);
			if (ic.Page == null) return false;

			Line currentLine = ic.Page.GetElement<Line>(lineId);
            if (currentLine == null) return false;

            LineSegment segmentToMove = currentLine.GetSegment(segmentId);
            if (segmentToMove == null) return false;

			// movedLine & movedLinesegment are in page coordinate system
			LineSegment movedLineSegment;
			// MoveSegment gives a separate Line, movedLine, which is later added to the model
			// while currentLine is deleted; movedLineSegment is its counterpart of the dragged
			// segment.
			Line movedLine = currentLine.MoveSegment(segmentId, offset, out movedLineSegment);
            if (movedLine == null || movedLineSegment == null)
			{
				return false;
			}

			// we check if the wire stays in the surface (using the width and height of the page)			
			bool result = true;

			// Each segment of the moved line becomes a MovedSegmentInfo whose rectangle starts at
			// CoordPoint1 and spans to CoordPoint2; for example, (2,5) to (10,5) gives a rectangle
			// at (2,5) of size 8 by 0. This list feeds the loop test, the bounds union, the
			// collision checks and the intersection analysis.
			List<MovedSegmentInfo> movedSegmentInfos = new List<MovedSegmentInfo>();
            foreach (LineSegmentInfo segmentInfo in movedLine.EnumerateSegmentInfo(true))
			{
				MovedSegmentInfo movedSegInfo = new MovedSegmentInfo(new Rect(segmentInfo.CoordPoint1, (Size)(segmentInfo.CoordPoint2 - (Size)segmentInfo.CoordPoint1)), segmentInfo.Segment);					
				movedSegmentInfos.Add(movedSegInfo);

				if (segmentInfo.Segment == movedLineSegment)
				{
					// If the dragged segment now passes over the line's own start or end position,
					// that connection must be one of the segment's own connection points;
					// otherwise the segment has been pushed over its own end and the move is
					// rejected.
					if (segmentInfo.Contains(movedLine.ConnectionStart.Position) || segmentInfo.Contains(movedLine.ConnectionEnd.Position))
					{
                        List<ConnectionPoint> segmentCP = segmentInfo.ConnectionPoints;
                        if (!segmentCP.Any(cp => cp == movedLine.ConnectionStart || cp == movedLine.ConnectionEnd))
						{
							result = false;
						}
					}
				}
			}

			// Rejects positions where two parallel segments of the moved line would overlap each
			// other.
			if (IsLooping(movedSegmentInfos))
			{
				result = false;
			}

			// we do not check at network level if the line stays inside its own network
			// because the part that is not inside the network can be take apart later during the line adaptation
			// The part that is outside the page will be deleted

			Rect lineRectFilter = Rect.Empty;
			if (result)
			{
				// The union of all segment rectangles is the moved line's bounding box, and
				// Aggregate without a seed needs at least one segment here. The box must fit in
				// the page grid from (0,0) to GridWidth by GridHeight, and it is reused below as a
				// coarse filter for collisions.
				lineRectFilter = movedSegmentInfos.Select(lsi=>lsi.SegmentRect).Aggregate((curRect, segRect) => curRect.UnionRect(segRect));

                Rect pageRect = new Rect(0, 0, ic.Page.GridWidth, ic.Page.GridHeight);
                if (!pageRect.Contains(lineRectFilter))
                {
                    result = false;
                }
            }

			//we check if the moved line crosses other elements of the same layer
			if (result)
			{
				// The only candidates are elements on the same layer, other than anchor points,
				// whose bounding box has a non-null intersection with the line's bounding box.
				// Each candidate is then tested against every moved segment.
				IEnumerable<ISurfaceModelElement> surfaceElts = ic.Page.EnumerateElements<ISurfaceModelElement>();
				foreach (ISurfaceModelElement surfaceElt in surfaceElts.Where(elt =>
					                                                              {
						                                                              if (elt is AnchorPoint)
						                                                              {
							                                                              return false;
						                                                              }

						                                                              if (elt.Layer == movedLine.Layer)
						                                                              {
							                                                              Rect eltRect = elt.BoundingRect;
							                                                              return !eltRect.IntersectRect(lineRectFilter).IsNull();
						                                                              }

						                                                              return false;
					                                                              }))
				{
					IConnectableModelElement cme = surfaceElt as IConnectableModelElement;
					
					Rect eltRect = surfaceElt.BoundingRect;
					foreach (MovedSegmentInfo movedSegmentInfo in movedSegmentInfos)
					{
						Rect intersectRect = eltRect.IntersectRect(movedSegmentInfo.SegmentRect);

						// Elements that own the line's start or end connection are treated apart.
						// If their connection point is not a network end, the segment is ignored
						// for them. Otherwise a South segment must not intersect them at all,
						// while an East segment may meet them only in an empty intersection.
						if (surfaceElt.Id == movedLine.ConnectionStart.Owner.Id || surfaceElt.Id == movedLine.ConnectionEnd.Owner.Id)
                        {
                            if (cme != null && cme.ConnectionPoint != null && !cme.ConnectionPoint.IsNetworkEnd)
                            {
                                continue;
                            }

							if (movedSegmentInfo.Segment.Direction == Direction.South)
                            {
                                if (intersectRect.IsNull())
                                    continue;
                            }
                            else
                            {
                                if (intersectRect.IsEmpty())
                                    continue;
                            }

							result = false;
							break;
						}

						// Any other element rejects the move as soon as one moved segment has a
						// non-null intersection with its bounding box.
						if (!intersectRect.IsNull())
                        {
							result = false;
							break;
						}
					}

					// The first failure ends the scan; nothing sets result back to true.
					if (!result)
					{
						break;
					}
				}
			}

			if (result)
			{
				// Only lines of other networks on the page are checked here; crossings with lines
				// of movedLine's own network are left to the reconnection analysis further down.
				IEnumerable<Network> networks = ic.Page.EnumerateChildElements<Network>().Where(net => net.Id != movedLine.NetworkId);
				foreach (Line line in networks.SelectMany(net => net.EnumerateChildElements<Line>()))
				{
					IEnumerable<Rect> lineSegmentRects = line.EnumerateSegmentInfo(true).Select(inf => new Rect(inf.CoordPoint1, (Size)(inf.CoordPoint2 - (Size)inf.CoordPoint1)));

					foreach (Rect lineRect in lineSegmentRects.Where(rect => !rect.IntersectRect(lineRectFilter).IsNull()))
					{
						foreach (Rect movedSegmentRect in movedSegmentInfos.Select(lsi=>lsi.SegmentRect))
						{
							Rect intersectRect = lineRect.IntersectRect(movedSegmentRect);
							// A non-empty intersection means the moved segment runs along a
							// foreign line and rejects the move. An empty but non-null one is
							// tolerated unless an end corner of one rectangle equals an end corner
							// of the other, as when both segments end on the same grid point.
							if (!intersectRect.IsEmpty())
							{
								result = false;
								break;
							}

                            if (!intersectRect.IsNull())
                            {
                                if (lineRect.TopLeft == movedSegmentRect.TopLeft || lineRect.TopLeft == movedSegmentRect.RightBottom ||
                                    lineRect.RightBottom == movedSegmentRect.TopLeft || lineRect.RightBottom == movedSegmentRect.RightBottom)
                                {
                                    result = false;
                                    break;
                                }
                            }
						}

						if (!result)
						{
							break;
						}
					}

					if (!result)
					{
						break;
					}
				}
			}
			
			// i - we add the moved line to the current network
			if (!model.AddElement(currentLine.NetworkId, movedLine, true))
			{
				// The swap into the model runs whether or not the checks passed; if adding
				// movedLine to currentLine's network fails, false is returned before currentLine
				// is deleted.
				return false;
			}

			// ii - we remove the old line
			if (!model.DeleteElement(currentLine.Id, null, true))
			{
				return false;
			}

            // At this stage we are sure that the line is not out of the surface/page,
            // but its segments may cross other lines of its network, so its ends may have to be reconnected.

            Tuple<Point, LineSegment, NetworkNeighborhood> newLineStart = null;
            // When set, newLineStart and newLineEnd hold a grid point, the network segment met
            // there and how the moved line meets it; they decide where the start and end get
            // reconnected.
            Tuple<Point, LineSegment, NetworkNeighborhood> newLineEnd = null;
            if (result)
            {
                // GetOverlappingInfo attaches to each moved segment the places where it runs along
                // the other lines of its network, which are first gathered as rectangle and
                // segment pairs.
                if (!movedLine.ConnectionStart.IsNetworkEnd || !movedLine.ConnectionEnd.IsNetworkEnd) // ... only for non-anchored lines!
                {
                    Network network = model.GetElement<Network>(movedLine.NetworkId);
                    if (network != null)
                    {
                        List<Tuple<Rect, LineSegment>> networkSegmentsInfos = new List<Tuple<Rect, LineSegment>>();
                        // movedLine already belongs to the network after the add above, so it is
                        // left out by id.
                        IEnumerable<Line> lines = network.EnumerateChildElements<Line>().Where(l => l.Id != movedLine.Id);
                        foreach (Line line in lines)
                        {
							foreach (var si in line.EnumerateSegmentInfo(true).Select(inf => new Tuple<Rect, LineSegment>(new Rect(inf.CoordPoint1, (Size)(inf.CoordPoint2 - (Size)inf.CoordPoint1)), inf.Segment)))
							{
								networkSegmentsInfos.Add(si); // Rect: segment rectangle in network, LineSegment: network segment
							}
                        }

						foreach (MovedSegmentInfo movedSegmentInfo in movedSegmentInfos)
						{
							GetOverlappingInfo(movedSegmentInfo, networkSegmentsInfos);
						}

                        // For each intersection, we need to know whether
                        //      a new line should be generated or not, 
                        //      a line should be broken or not
                        // To do this, we analyze each network intersection of all moving segments
						Tuple<Point, LineSegment, NetworkNeighborhood> previousIntersection = null;
						// isSegmentStart stays true until the first moved segment with no
						// intersection away from its line's start and end positions. Overlaps seen
						// before then belong to the start side and later ones to the end side, and
						// the flag is never set back to true.
						bool isSegmentStart = true;
						// The counter goes up for each EnterNetwork or EnterLeaveNetwork at a new
						// point on a new segment that is not an anchor end. It goes down for each
						// LeaveNetwork that is an anchor end, and a positive total rejects the
						// move.
						int enterLeaveNetworkCounter = 0;
						foreach (MovedSegmentInfo currentSegInfo in movedSegmentInfos)
						{
							Line parentLine = currentSegInfo.Segment.ParentLine;
							IEnumerable<Tuple<Point, LineSegment, NetworkNeighborhood>> networkIntersections = currentSegInfo.EnumerateNetworkIntersections();
							// The segment's index in LinePath lets only the first and last
							// segments treat an intersection at the line's start or end position
							// as an anchor end.
							int segIndex = parentLine.LinePath.FindIndex(seg => seg == currentSegInfo.Segment);
							bool isFirstOrLastSegment = segIndex == 0 || segIndex == parentLine.LinePath.Count - 1;

							if (!networkIntersections.Any(ni => ni.Item1 != parentLine.ConnectionStart.Position && ni.Item1 != parentLine.ConnectionEnd.Position))
							{
								isSegmentStart = false;
                                if (previousIntersection == null)
                                {
									// previousIntersection takes this segment's first intersection
									// only if none was seen yet; it stays null when the segment
									// has none.
									previousIntersection = networkIntersections.FirstOrDefault();
                                }
							}
							else
							{
								foreach (Tuple<Point, LineSegment, NetworkNeighborhood> currentIntersection in networkIntersections)
								{
									// if previous intersection is equal to current one, we do nothing
									bool differentNeighborhood = previousIntersection == null || (previousIntersection.Item1 != currentIntersection.Item1 && previousIntersection.Item2 != currentIntersection.Item2);

									// if the intersection is an anchor end then we do nothing, except if the network is leaved.
									bool isAnchorEndAndIsAlreadyLeaved	= (currentIntersection.Item1 == parentLine.ConnectionStart.Position || currentIntersection.Item1 == parentLine.ConnectionEnd.Position) &&
																		  isFirstOrLastSegment;


									// Example: an East segment running along a network segment
									// from (4,5) to (7,5), away from the line's ends, gives
									// EnterNetwork at (4,5), which raises the counter to 1. The
									// LeaveNetwork at (7,5) does not lower it, so the move fails
									// unless one of the two points is an anchor end.
									switch (currentIntersection.Item3)
									{
										case NetworkNeighborhood.EnterNetwork:
											if (!isAnchorEndAndIsAlreadyLeaved)
											{
												if (differentNeighborhood)
												{
													enterLeaveNetworkCounter++;
												}
											}
											break;
										case NetworkNeighborhood.LeaveNetwork:
											if (isAnchorEndAndIsAlreadyLeaved)
											{
												enterLeaveNetworkCounter--;
											}
											break;
										case NetworkNeighborhood.EnterLeaveNetwork:
											if (!isAnchorEndAndIsAlreadyLeaved)
											{
												if (differentNeighborhood)
												{
													enterLeaveNetworkCounter++;
												}
											}
											break;
									}

                                    // The first intersection that differs from the previous one in
                                    // both point and segment becomes newLineEnd. Otherwise, while
                                    // no end is set, the intersection goes to newLineStart on the
                                    // start side, where later ones overwrite it, or to newLineEnd
                                    // on the end side. Once set, newLineEnd is never replaced.
                                    bool isNewEndNeighborhood = (previousIntersection != null && (previousIntersection.Item1 != currentIntersection.Item1 && previousIntersection.Item2 != currentIntersection.Item2));
                                    if (isNewEndNeighborhood)
									{
										if (newLineEnd == null)
										{
											newLineEnd = currentIntersection;
										}
									}
									else
									{
										if (newLineEnd == null)
										{
											if (isSegmentStart)
											{
												newLineStart = currentIntersection;
											}
											else
											{
												newLineEnd = currentIntersection;
											}
										}
									}

									previousIntersection = currentIntersection;
								}
							}
						}

						if (enterLeaveNetworkCounter > 0)
						{
							result = false;
						}

                        if (result)
                        {
                            // A reconnection point found for an end that is a network end makes
                            // the move fail.
                            if (newLineStart != null && movedLine.ConnectionStart.IsNetworkEnd)
                            {
                                result = false;
                            }
                            else if (newLineEnd != null && movedLine.ConnectionEnd.IsNetworkEnd)
                            {
                                result = false;
                            }
                        }
                    }
                }
            }

            if (result)
            {
                if (newLineStart != null)
                {
                    // The target is an anchor point of the network at exactly that position if one
                    // exists, otherwise the first other line of the network whose segment
                    // rectangles hold the point, border included. LineInstanciationHelper turns
                    // the target into a connection point, which replaces the line's start, and the
                    // old start point is then deleted.
                    GridPartInfo anchorStart = model.EnumerateChildElements<AnchorPoint>(movedLine.NetworkId).
                        Where(anchorPt => anchorPt.Position == newLineStart.Item1).
                        Select(anchorPt => new GridPartInfo(anchorPt.ConnectionPoint)).
                        FirstOrDefault();
                    if (anchorStart == null)
                    {
                        Line networkLine = model.EnumerateChildElements<Line>(movedLine.NetworkId).Where(l => l != movedLine). // not movedLine
                            Where(l => l.EnumerateSegmentsRects().Any(r => r.ContainsIncludingBorder(newLineStart.Item1))).FirstOrDefault();
                        anchorStart = new GridPartInfo(networkLine, newLineStart.Item1);
                    }

                    ConnectionPoint cpStart = LineInstanciationHelper.GetConnectionPointFromGridPoint(model, movedLine.NetworkId, anchorStart, modelActionInfos);
                    if (cpStart != null)
                    {
                        ConnectionPoint oldCpStart = movedLine.ReplaceConnectionPoint(movedLine.ConnectionStart, cpStart);
                        NetworkManagementHelper.DeletePoint(model, oldCpStart, modelActionInfos);
                    }
                    else
                    {
                        result = false;
                    }
                }

                if (newLineEnd != null)
                {
                    // The end is reconnected the same way as the start, and failing to get a
                    // connection point also fails the move.
                    GridPartInfo anchorEnd = model.EnumerateChildElements<AnchorPoint>(movedLine.NetworkId).
                        Where(anchorPt => anchorPt.Position == newLineEnd.Item1).
                        Select(anchorPt => new GridPartInfo(anchorPt.ConnectionPoint)).
                        FirstOrDefault();
                    if (anchorEnd == null)
                    {
                        Line networkLine = model.EnumerateChildElements<Line>(movedLine.NetworkId).Where(l => l != movedLine). // not movedLine
                            Where(l => l.EnumerateSegmentsRects().Any(r => r.ContainsIncludingBorder(newLineEnd.Item1))).FirstOrDefault();
                        anchorEnd = new GridPartInfo(networkLine, newLineEnd.Item1);
                    }

                    ConnectionPoint cpEnd = LineInstanciationHelper.GetConnectionPointFromGridPoint(model, movedLine.NetworkId, anchorEnd, modelActionInfos);
                    if (cpEnd != null)
                    {
                        ConnectionPoint oldCpEnd = movedLine.ReplaceConnectionPoint(movedLine.ConnectionEnd, cpEnd);
                        NetworkManagementHelper.DeletePoint(model, oldCpEnd, modelActionInfos);
                    }
                    else
                    {
                        result = false;
                    }
                }
            }

            if (!result)
            {
                // On failure movedLine is deleted from the model and DeleteElement is also called
                // for currentLine, this time with false as its last argument; nothing is added to
                // modelActionInfos here.
                model.DeleteElement(movedLine.Id, null, true);
                model.DeleteElement(currentLine.Id, null, false);
            }
            else
            {
                // On success the new line is reported as added and the old one as deleted, and the
                // out ids take the new line's id and the moved segment's item id.
                modelActionInfos.Add(new ModelActionInfo((int)movedLine.Id, ModelActionType.Add));
                modelActionInfos.Add(new ModelActionInfo((int)currentLine.Id, ModelActionType.Delete));

                movedLineId = movedLine.Id;
                movedSegmentId = movedLineSegment.ItemId;
            }

            return result;
        }

		/// <summary>
		/// Records on movedSegmentInfo where it runs along network segments of the same direction;
		/// segments of the other direction are filtered out. They are visited in the moved
		/// segment's direction of travel, so intersections are added in the order it meets them.
		/// That order is ascending Left for East or Top otherwise when IsPositiveWay, and
		/// descending when not.
		/// </summary>
		private static void GetOverlappingInfo(MovedSegmentInfo movedSegmentInfo, IEnumerable<Tuple<Rect, LineSegment>> networkSegmentsInfos)
		{
			IEnumerable<Tuple<Rect, LineSegment>> orderedNetworkSegmentsInfos;
			if (movedSegmentInfo.Segment.IsPositiveWay)
			{
				orderedNetworkSegmentsInfos =	networkSegmentsInfos.
													Where(nsi => nsi.Item2.Direction == movedSegmentInfo.Segment.Direction).
													OrderBy(nsi => movedSegmentInfo.Segment.Direction != Direction.East ? nsi.Item1.Top : nsi.Item1.Left);
			}
			else
			{
				orderedNetworkSegmentsInfos =	networkSegmentsInfos.
													Where(nsi => nsi.Item2.Direction == movedSegmentInfo.Segment.Direction).
													OrderBy(nsi => movedSegmentInfo.Segment.Direction != Direction.East ? -nsi.Item1.Top : -nsi.Item1.Left);
			}

			foreach (Tuple<Rect, LineSegment> networkSegmentInfo in orderedNetworkSegmentsInfos)
			{
				Rect overlappingRect = movedSegmentInfo.SegmentRect.IntersectRect(networkSegmentInfo.Item1);

				if (!overlappingRect.IsNull())
				{
					// An empty but non-null overlap is recorded as one EnterLeaveNetwork point at
					// its Location.
					if (overlappingRect.IsEmpty())
					{
						movedSegmentInfo.AddIntersection(overlappingRect.Location, networkSegmentInfo.Item2, NetworkNeighborhood.EnterLeaveNetwork);
					}
					else
					{
						// Otherwise the overlap's two corners are sorted along the direction of
						// travel and become an EnterNetwork point followed by a LeaveNetwork
						// point. For a non-empty overlap from (4,5) to (7,5) on an East segment,
						// the positive way gives Enter at (4,5) and Leave at (7,5); the negative
						// way gives the reverse.
						bool positiveWay = movedSegmentInfo.Segment.IsPositiveWay;
						List<Point> niLocations = new List<Point>();
						niLocations.Add(overlappingRect.TopLeft);
						niLocations.Add(overlappingRect.RightBottom);
						// We need to order the intersections to analyze them later
						List<Point> orderedNiLocations = niLocations.OrderBy(ni => positiveWay ? ni.X : -ni.X).
							ThenBy(ni => positiveWay ? ni.Y : -ni.Y).
							ToList();

						movedSegmentInfo.AddIntersection(orderedNiLocations[0], networkSegmentInfo.Item2, NetworkNeighborhood.EnterNetwork);
						movedSegmentInfo.AddIntersection(orderedNiLocations[1], networkSegmentInfo.Item2, NetworkNeighborhood.LeaveNetwork);
					}
				}
			}
		}

		/// <summary>
		/// Splits the segments into East ones and all others, sorts the East ones by Y and the
		/// others by X, and reports a loop when a rectangle has a non-null intersection with the
		/// one before it in that order. For example, East segments at Y 5 spanning X 2 to 6 and X 4
		/// to 9 return true. Only neighbours in the sorted order are compared, and segments with
		/// equal keys keep their path order because OrderBy is stable.
		/// </summary>
		private static bool IsLooping(IEnumerable<MovedSegmentInfo> movedLineSegmentInfos)
		{
			List<MovedSegmentInfo> horizontalSegmentsInfo = new List<MovedSegmentInfo>();
			List<MovedSegmentInfo> verticalSegmentsInfo = new List<MovedSegmentInfo>();
			foreach (MovedSegmentInfo movedSegmentInfo in movedLineSegmentInfos)
			{
				if (movedSegmentInfo.Segment.Direction == Direction.East)
				{
					horizontalSegmentsInfo.Add(movedSegmentInfo);
				}
				else
				{
					verticalSegmentsInfo.Add(movedSegmentInfo);
				}
			}

			IOrderedEnumerable<MovedSegmentInfo> orderedHorizontalSegmentsInfo = horizontalSegmentsInfo.OrderBy(lsi => lsi.SegmentRect.Location.Y);
			IOrderedEnumerable<MovedSegmentInfo> orderedVerticalSegmentsInfo = verticalSegmentsInfo.OrderBy(lsi => lsi.SegmentRect.Location.X);

			// If two successive horizontal segments are overlapping then it is a looping position
			Rect previousRect = Rect.Empty;
			foreach (MovedSegmentInfo movedSegmentInfo in orderedHorizontalSegmentsInfo)
			{
				if (!previousRect.IsNull())
				{
					Rect currentRect = movedSegmentInfo.SegmentRect;
					Rect overlappingRect = currentRect.IntersectRect(previousRect);
					if (!overlappingRect.IsNull())
					{
						return true;
					}
				}

				previousRect = movedSegmentInfo.SegmentRect;
			}

			// If two successive vertical segments are overlapping then it is a looping position
			previousRect = Rect.Empty;
			foreach (MovedSegmentInfo movedSegmentInfo in orderedVerticalSegmentsInfo)
			{
				if (!previousRect.IsNull())
				{
					Rect currentRect = movedSegmentInfo.SegmentRect;
					Rect overlappingRect = currentRect.IntersectRect(previousRect);
					if (!overlappingRect.IsNull())
					{
						return true;
					}
				}

				previousRect = movedSegmentInfo.SegmentRect;
			}

			return false;
		}
	}
}
