/*
 * Connects pairs of grid positions on a page with lines, choosing or building a network for each
 * pair and resolving each end to a connection point. ConnectPoints turns each pair into a
 * LineDefinition via GenerateLineDefinition, which uses GetConnectionPointFromGridPoint to add
 * construction points or split lines as needed. Definitions whose two ends sit at different
 * positions are routed by FuplaRouter and written back through RouteResultHelper; those with equal
 * positions become null lines added directly. Afterwards, construction points closed to new
 * connections are merged away by SinkConstructionPoint. Model changes made here are appended to
 * the shared modelActionInfos collection passed through every method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRIVO.PG5.Fupla.Application.Actions;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.Helpers;
using ZALRIVO.PG5.Fupla.Router;
using ZALRIVO.PG5.Fupla.Router.Model;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.Logging;

namespace ZALRIVO.PG5.Fupla.Application.Helpers
{
    /// <summary>
    /// Stateless helper; all members are static and work only on the model and collections passed
    /// in.
    /// </summary>
    public class LineInstanciationHelper
    {
        /// <summary>
        /// Returns false when no pair yields a definition; otherwise true unless routing, adding a
        /// null line or sinking a construction point fails, in which case processing stops at that
        /// failure.
        /// </summary>
        public static bool ConnectPoints(IFuplaModel model, FuplaId pageId, ICollection<Tuple<GridPartInfo, GridPartInfo>> lineEndsList, ICollection<Line> existingLinesToRoute, ICollection<ModelActionInfo> modelActionInfos)
        {
            // Definitions with distinct end positions go to the router; zero-length ones go to the
            // second list and are added as null lines.
            var lineDefinitionList = new List<LineDefinition>();
            var nullLineDefinitionList = new List<LineDefinition>();

            foreach (var item in lineEndsList)
            {
                var lineDef = GenerateLineDefinition(model, pageId, item.Item1, item.Item2, modelActionInfos);
                if (lineDef == null)
                {
                    // A null definition means network or endpoint creation failed for this pair;
                    // actions already recorded for it stay in the list.
                    continue;
                }

                // Equal start and end positions give a zero-length line that is not routed.
                if (lineDef.ConnectionStart.Position.Equals(lineDef.ConnectionEnd.Position))
                {
                    nullLineDefinitionList.Add(lineDef);
                }
                else
                {
                    lineDefinitionList.Add(lineDef);
                }
            }
            // Returns false only when every pair failed.
            if (lineDefinitionList.Count == 0 && nullLineDefinitionList.Count == 0)
            {
                return false;
            }
            var result = true;

            if (lineDefinitionList.Count != 0)
            {
                // Existing lines are handed to RouteNewLines together with the new definitions.
                var router = new FuplaRouter(model.GetElement<FuplaPage>(pageId));
                var routeResult = router.RouteNewLines(lineDefinitionList, existingLinesToRoute);
                if (routeResult == null)
                {
                    result = false;
                }
                else
                {
                    // Applies the route result to the model, passing the ids of the existing lines
                    // and the shared action list.
                    RouteResultHelper.UpdateModelNetworks(model, existingLinesToRoute.Select(line=>line.Id).ToList(), routeResult, modelActionInfos);
                    // Both ends of every routed line are checked; the first failed sink ends the
                    // loop and leaves result false.
                    foreach (var line in routeResult.SelectMany(rn => rn.Lines))
                    {
                        if (IsRemovableConstructionPoint(line.ConnectionStart))
                        {
                            result = SinkConstructionPoint(model, line.ConnectionStart, modelActionInfos);
                            if (!result)
                            {
                                break;
                            }
                        }
                        if (IsRemovableConstructionPoint(line.ConnectionEnd))
                        {
                            result = SinkConstructionPoint(model, line.ConnectionEnd, modelActionInfos);
                            if (!result)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            // Null lines are only added when the routing step, if it ran, succeeded.
            if (result && nullLineDefinitionList.Count != 0)
            {
                foreach (var lineDef in nullLineDefinitionList)
                {
                    var line = Line.CreateNullLine(lineDef.ConnectionStart, lineDef.ConnectionEnd);
                    // The null line goes into the network chosen for its definition in
                    // GenerateLineDefinition.
                    result = model.AddElement(lineDef.NetworkId, line, true);
                    if (!result)
                    {
                        break;
                    }
                    modelActionInfos.Add(new ModelActionInfo(line.Id,ModelActionType.Add));

                    if (IsRemovableConstructionPoint(lineDef.ConnectionStart))
                    {
                        result = SinkConstructionPoint(model, lineDef.ConnectionStart, modelActionInfos);
                        if (!result)
                        {
                            break;
                        }
                    }
                    if (IsRemovableConstructionPoint(lineDef.ConnectionEnd))
                    {
                        result = SinkConstructionPoint(model, lineDef.ConnectionEnd, modelActionInfos);
                        if (!result)
                        {
                            break;
                        }
                    }
                }

                // When there were no routable definitions, RouteNewLines never ran, so the
                // existing lines are routed here on their own.
                if (lineDefinitionList.Count == 0 && existingLinesToRoute.Any())
                {
                    var router = new FuplaRouter(model.GetElement<FuplaPage>(pageId));
                    var routeResult = router.RouteLines(existingLinesToRoute);
                    if (routeResult == null)
                    {
                        result = false;
                    }
                    else
                    {
                        // Generate model actions and update the model networks
                        RouteResultHelper.UpdateModelNetworks(model, existingLinesToRoute.Select(line => line.Id).ToList(), routeResult, modelActionInfos);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// A null point is never removable.
        /// </summary>
        private static bool IsRemovableConstructionPoint(ConnectionPoint connPoint)
        {
            return connPoint != null && connPoint.IsConstructionPoint && !connPoint.AcceptsNewConnections;
        }

        /// <summary>
        /// Merges every line attached to the point into one line, deletes the originals, adds the
        /// merged line and then deletes the point's owner. Example with lines L1, L2, L3: merged =
        /// TryMerge(TryMerge(L1, L2), L3); a null from any TryMerge returns false before the model
        /// is touched.
        /// </summary>
        private static bool SinkConstructionPoint(IFuplaModel model, ConnectionPoint connPoint, ICollection<ModelActionInfo> modelActionInfos)
        {
            var connectedLines = connPoint.ConnectedElements.EnumerateElements<Line>().ToList();
            Line mergedLine = null;
            foreach (var line in connectedLines)
            {
                if (mergedLine != null)
                {
                    var mergeResult = Line.TryMerge(mergedLine, line);
                    if (mergeResult == null)
                    {
                        return false;
                    }
                    mergedLine = mergeResult;
                }
                else
                {
                    mergedLine = line;
                }
            }

            // A point with no connected lines cannot be sunk, so this returns false.
            if (mergedLine == null)
            {
                return false;
            }
            // The original lines are removed before the merged line is added; any failed delete
            // stops the method with false.
            foreach (var line in connectedLines)
            {
                if (model.DeleteElement(line.Id, null, true))
                {
                    modelActionInfos.Add(new ModelActionInfo(line.Id,ModelActionType.Delete));
                }
                else
                {
                    return false;
                }
            }
            
            if (model.AddElement(mergedLine.NetworkId, mergedLine, false))
            {
                modelActionInfos.Add(new ModelActionInfo(mergedLine.Id,ModelActionType.Add));
            }
            else
            {
                return false;
            }

            // The owning element of the point is deleted last, after its lines are gone.
            if (model.DeleteElement(connPoint.Owner.Id, null, true))
            {
                modelActionInfos.Add(new ModelActionInfo(connPoint.Owner.Id,ModelActionType.Delete));
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Picks the network the new line belongs to, then resolves both ends; returns null if the
        /// network or either connection point cannot be created.
        /// </summary>
        private static LineDefinition GenerateLineDefinition(IFuplaModel model, FuplaId pageId, GridPartInfo fromPart, GridPartInfo toPart, ICollection<ModelActionInfo> modelActionInfos)
        {
            FuplaId targetNetworkId;
            // Zero stands for "no network" in the checks below.
            FuplaId gpNetwork = 0;
            FuplaId connNetwork = 0;
            // An end's network comes from its connection point if it has one, otherwise from the
            // parent of the line it lies on.
            if (fromPart.ConnectionPoint != null)
            {
                gpNetwork = fromPart.ConnectionPoint.NetworkId;
            }
            else if (fromPart.Line != null)
            {
                gpNetwork = fromPart.Line.ParentId;
            }

            if (toPart.ConnectionPoint != null)
            {
                connNetwork = toPart.ConnectionPoint.NetworkId;
            }
            else if (toPart.Line != null)
            {
                connNetwork = toPart.Line.ParentId;
            }
            
            if (gpNetwork == 0 && connNetwork == 0)
            {
                // neither end belongs to a network. Create a target network.
                var network = new Network();
                if (!model.AddElement(pageId, network, true))
                {
                    return null;
                }
                modelActionInfos.Add(new ModelActionInfo(network.Id,ModelActionType.Add));
                targetNetworkId = network.Id;
            }
            else if (gpNetwork != 0 && connNetwork != 0)
            {
                // move all the elements of the end network into the start network.
                var connNetworkEl = model.GetElement<Network>(connNetwork);
                // The child list is copied before moving so the loop does not enumerate the
                // network while it changes; only successful moves are recorded.
                var sourceElements = connNetworkEl.EnumerateChildElements<IDisplayableModelElement>().ToList();
                foreach (var el in sourceElements)
                {
                    if (model.MoveElement(gpNetwork, el.Id))
                    {
                        modelActionInfos.Add(new MoveActionInfo(connNetwork,gpNetwork,el.Id));
                    }
                }
                targetNetworkId = gpNetwork;
            }
            else
            {
                // Exactly one id is nonzero here and Max picks it, e.g. gpNetwork 0 and
                // connNetwork 7 give 7.
                targetNetworkId = (FuplaId)Math.Max((int)gpNetwork, (int)connNetwork);
            }

            // The start end is resolved before the end end.
            var fromCp = GetConnectionPointFromGridPoint(model, targetNetworkId, fromPart, modelActionInfos);
            if (fromCp == null)
            {
                return null;
            }
            var toCp = GetConnectionPointFromGridPoint(model, targetNetworkId, toPart, modelActionInfos);
            if (toCp == null)
            {
                return null;
            }
            return new LineDefinition(targetNetworkId, fromCp, toCp);
        }
        

        /// <summary>
        /// Resolves a grid position to a connection point in the target network according to what
        /// lies there; returns null when creation fails or the element type matches no case.
        /// </summary>
        internal static ConnectionPoint GetConnectionPointFromGridPoint(IFuplaModel model, FuplaId targetNetworkId, GridPartInfo logicalInfo, ICollection<ModelActionInfo> modelActionInfos)
        {
            ConnectionPoint connPointResult = null;
            switch (logicalInfo.ElementType)
            {
                case LogicalElement.None:
                    // An empty grid position gets a new construction point, whose connection point
                    // becomes the result.
                    var constructionPoint = new ConstructionPoint(logicalInfo.GridPosition);
                    if (model.AddElement(targetNetworkId, constructionPoint, false))
                    {
                        modelActionInfos.Add(new ModelActionInfo(constructionPoint.Id,ModelActionType.Add));
                        connPointResult = constructionPoint.ConnectionPoint;
                    }
                    break;
                case LogicalElement.Line:
                    var splittableElements = new List<IConnectableModelElement>();
                    var nonSplittableElements = new List<IConnectedModelElement>();
                    // A line at the position is split there; the split fills the two lists with
                    // the elements to add.
                    var splitResult = LineHelper.TrySplit(logicalInfo.Line, logicalInfo.GridPosition, splittableElements, nonSplittableElements);
                    if (splitResult)
                    {
                        foreach (var newEl in splittableElements)
                        {

                            if (model.AddElement(targetNetworkId, newEl, false))
                            {
                                modelActionInfos.Add(new ModelActionInfo(newEl.Id,ModelActionType.Add));
                            }
                            else
                            {
                                return null;
                            }
                            // Overwritten on each pass, so the result is the first connection
                            // point of the last splittable element added.
                            connPointResult = newEl.ConnectionPoints.FindFirst<ConnectionPoint>();
                        }
                        // Failed additions of these elements are not recorded and do not stop the
                        // method.
                        foreach (var newEl in nonSplittableElements)
                        {
                            if (model.AddElement(targetNetworkId, newEl, false))
                            {
                                modelActionInfos.Add(new ModelActionInfo(newEl.Id,ModelActionType.Add));
                            }
                        }

                        // The line that was split is deleted after its replacements are added.
                        if (model.DeleteElement(logicalInfo.Line.Id, null, true))
                        {
                            modelActionInfos.Add(new ModelActionInfo(logicalInfo.Line.Id,ModelActionType.Delete));
                        }
                    }
                    break;
                case LogicalElement.FreeConnectionPoint:
                    // A free connection point is used as it is, with no model change.
                    connPointResult = logicalInfo.ConnectionPoint;
                    break;
            }

            return connPointResult;
        }
    }

    /// <summary>
    /// Holds a line segment with its rectangle and collects the points where it meets other network
    /// segments.
    /// </summary>
    internal class MovedSegmentInfo
    {
        public LineSegment Segment { get; private set; }

        /// <summary>
        /// Each entry is a triple of intersection point, the segment met there and a
        /// NetworkNeighborhood.
        /// </summary>
        private readonly List<Tuple<Point, LineSegment, NetworkNeighborhood>> NetworkIntersections;

        public Rect SegmentRect { get; private set; }

        public MovedSegmentInfo(Rect segmentRect, LineSegment segment)
        {
            SegmentRect = segmentRect;
            Segment = segment;
            NetworkIntersections = new List<Tuple<Point, LineSegment, NetworkNeighborhood>>();
        }

        /// <summary>
        /// Returns the internal list itself, so entries added later are visible through the
        /// returned sequence.
        /// </summary>
        public IEnumerable<Tuple<Point, LineSegment, NetworkNeighborhood>> EnumerateNetworkIntersections()
        {
            return NetworkIntersections;
        }

        public void AddIntersection(Point point, LineSegment segment, NetworkNeighborhood neighborhood)
        {
            NetworkIntersections.Add(new Tuple<Point, LineSegment, NetworkNeighborhood>(point, segment, neighborhood));
        }
    }
}
