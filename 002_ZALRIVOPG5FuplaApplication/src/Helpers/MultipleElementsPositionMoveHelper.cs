using System;
using System.Collections.Generic;
using System.Linq;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Application.Actions;
using ZALRIVO.PG5.Fupla.Application.CollisionHandling;
using ZALRIVO.PG5.Fupla.Router;
using ZALRIVO.PG5.Fupla.Model.Helpers;
using ZALRIVO.PG5.Fupla.Router.Model;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;

namespace ZALRIVO.PG5.Fupla.Application.Helpers
{
    /// <summary>
    ///  Helper class handling the element move and the line reroute for multiple selected elements
    /// </summary>
    public class MultipleElementsPositionMoveHelper
    {
        /// <summary>
        /// Moves the position of all elements identified by an id in <paramref name="connectableElements"/>
        /// and <paramref name="positionableElements"/>. The parameters <paramref name="connectableElements"/> and 
        /// <paramref name="positionableElements"/> must be disjunctive.
        /// Networks and lines affected by the move are rerouted or stretched.
        /// </summary>
        /// <param name="model">model containing the elements</param>
        /// <param name="connectableElements">elements of model that are connectable</param>
        /// <param name="positionableElements">elements of model that are positionable</param>
        /// <param name="offset">offset of elements</param>
        /// <param name="modelActionInfos">collection receiving the performed model actions</param>
        /// <returns>model operation result</returns>
        public static bool MoveMultipleElementsPosition(
            IFuplaModel model, 
            ICollection<IConnectableModelElement> connectableElements,
            IEnumerable<IPositionableModelElement> positionableElements,
            Point offset,
            ICollection<ModelActionInfo> modelActionInfos)
        {
            // Get page of first element (all elements are on the same page and belong to the same parent container)
            var movedElementIds = new HashSet<FuplaId>(positionableElements.Select(elt => elt.Id).Concat(connectableElements.Select(elt => elt.Id)));
            // Duplicate ids collapse in the set, so each element is shifted exactly once. First()
            // throws if both collections are empty, so callers must pass at least one element;
            // PrepareElementLists returns false in that case.
            var page = FuplaContextHelper.GetAnyElementPage(model, movedElementIds.First());

            if (page == null)
            {
                return false;
            }

            var networksToRoute = new HashSet<FuplaId>();
            var linesToRoute = new HashSet<FuplaId>();
            var movedOriginalLinesConnectionPoints = new Dictionary<FuplaId, ConnectionPoint>();

            // Store anchor points that must be shifted after routing networks
            var movedAttachedElementIds = new List<FuplaId>();

            #region Pre-analysis of elements to move

            // With only positionable elements the analysis is skipped, and the elements are simply
            // shifted.
            if (connectableElements.Any())
            {
                // Get all the connection points of the connectable elements to collect related networks and lines ids
                var connectableElementsCps = connectableElements.SelectMany(elt => elt.ConnectionPoints.EnumerateElements()).ToList();
                // A set is used so that each network is analysed once, even when several moved
                // connection points share it.
                var networksIds = new HashSet<FuplaId>(connectableElementsCps.Select(cp => cp.NetworkId).Distinct());
                var connectedLinesIds = new HashSet<FuplaId>(connectableElementsCps.SelectMany(cp => cp.ConnectedElements.EnumerateElements<Line>()).Select(l => l.Id));

                // 1. Networks analysis: networks must be splitted in such a way they have 1) entirely moved or 2) entirely not moved
                // To avoid back and forth calculations store whole moved networks in a dictionary of network id <=> network element
                var wholeMovedNetworks = new Dictionary<FuplaId, Network>();

                var collisionControlExcludedElts = new HashSet<FuplaId>();
                
                // Get connectable moved elements of concerned networks and check whether all of these belong to the collection of moved elements
                foreach (var nid in networksIds)
                {
                    // Getting the entire network is fastest
                    var network = page.GetElement<Network>(nid);
                    if (network == null)
                    {
                        continue;
                    }

                    var selectableConnectableElements = network.EnumerateLinkedConnectableElements().Where(connectableElement => connectableElement.IsUserSelectable);
                    // All() is true on an empty sequence. A network with no user-selectable
                    // connectable elements therefore counts as wholly moved.
                    if (selectableConnectableElements.All(connectableElt => movedElementIds.Contains(connectableElt.Id)))
                    {
                        wholeMovedNetworks.Add(network.Id, network);
                        foreach (var elt in network.EnumerateChildElements<INetworkModelElement>())
                        {
                            // Every element of a wholly moved network travels with the selection,
                            // so none of them may count as an obstacle.
                            collisionControlExcludedElts.Add(elt.Id);
                        }
                    }
                }

                // Exclude all the moved elements from checking of overlapping
                foreach (var eltId in movedElementIds)
                {
                    collisionControlExcludedElts.Add(eltId);
                }

                // 2. Get elements that collide with moved elements => these elements must be rerouted
                var locator = new FuplaElementLocator(page);
                // Only the bounding rectangles of connectable elements are tested, each at its
                // target position (current rect plus offset).
                var collidingElts = locator.EnumerateOverlaps(connectableElements.Select(ce => ce.BoundingRect.OffsetRect(offset)).ToList(), CollisionLayer.Layer0, OverlappingDetectionMode.OverlappingPoint, collisionControlExcludedElts);

                // 2.a Networks and lines to reroute
                // For all elements that collide with one of the moved elements:
                // - all anchor points must be rerouted
                // - all lines that are not connected to moved elements must be rerouted
                foreach (var ap in collidingElts.Where(elt => elt is AnchorPoint).Cast<AnchorPoint>())
                {
                    networksToRoute.Add(ap.NetworkId);
                }
                foreach (var l in collidingElts.Where(elt => elt is Line).Cast<Line>())
                {
                    // A line of a network that is rerouted as a whole needs no separate reroute.
                    // Lines attached to moved elements are dealt with in step 2.b.
                    if (!networksToRoute.Contains(l.NetworkId) && !connectedLinesIds.Contains(l.Id))
                    {
                        linesToRoute.Add(l.Id);
                    }
                }
                
                // 2.b Lines of networks that are concerned by a move, but which belongs to a part of the network that don't have to move: these lines must be rerouted because they are partially connected (not moved)
                foreach (var rn in networksIds.Where(nid => !networksToRoute.Contains(nid) && !wholeMovedNetworks.ContainsKey(nid)))
                {
                    var network = page.GetElement<Network>(rn);
                    if (network == null)
                    {
                        continue;
                    }

                    var connectionPoints = network.EnumerateAllConnectionPoints();
                    // Only connection points owned by moved elements matter. Their attached lines
                    // have one end moving and the other fixed.
                    foreach (var networkCp in connectionPoints.Where(cp => movedElementIds.Contains(cp.Owner.Id)).ToList())
                    {
                        foreach (var attachedLine in networkCp.ConnectedElements.EnumerateElements<Line>().ToList())
                        {
                            bool rerouteLine = true;
                            // Stretching is tried only for purely horizontal moves (offset.Y ==
                            // 0); any vertical component sends the line to rerouting. A line
                            // already queued for rerouting is never stretched, nor one already
                            // recorded from its other end: both its ends move, so it is rerouted.
                            if (offset.Y == 0 && !linesToRoute.Contains(attachedLine.Id) && !movedOriginalLinesConnectionPoints.ContainsKey(attachedLine.Id) && attachedLine.CanStretchOrShrinkConnectionPointSegment(networkCp, offset))
                            {
                                // This stretched line is only a trial copy for overlap checks. The
                                // real stretch is redone on the model after the positions have
                                // been shifted.
                                var stretchedAttachedLine = attachedLine.StretchOrShrinkConnectionPointSegment(networkCp, offset);
                                if (stretchedAttachedLine != null)
                                {
                                    // Check if there are overlaps with non moved elements after stretch
                                    rerouteLine = false;
                                    // The line being stretched is added to the exclusions so the
                                    // trial copy does not report its own original as an overlap.
                                    foreach (var collidingElt in locator.EnumerateOverlaps(stretchedAttachedLine, new Point(), new List<FuplaId>(collisionControlExcludedElts) { attachedLine.Id}))
                                    {
                                        // Lines and anchor points may be crossed. Another element
                                        // counts as a collision only if the stretched line is not
                                        // connected to it.
                                        if (!(collidingElt is Line) && !(collidingElt is AnchorPoint))
                                        {
                                            var collidingConnectionPoints = stretchedAttachedLine.EnumerateConnectionPoints();
                                            if (!collidingConnectionPoints.Any(cp => cp.Owner.Id == collidingElt.Id))
                                            {
                                                rerouteLine = true;
                                                break;
                                            }
                                        }
                                    }
                                    // Check if there are overlaps with moved elements after stretch
                                    foreach (var collidingElt in locator.EnumerateOverlaps(stretchedAttachedLine, movedElementIds, offset))
                                    {
                                        if (!(collidingElt is Line) && !(collidingElt is AnchorPoint))
                                        {
                                            var collidingConnectionPoints = stretchedAttachedLine.EnumerateConnectionPoints();
                                            if (!collidingConnectionPoints.Any(cp => cp.Owner.Id == collidingElt.Id))
                                            {
                                                rerouteLine = true;
                                                break;
                                            }
                                        }
                                    }
                                    // The trial line is detached so it does not stay linked to the
                                    // connection points of the real elements.
                                    stretchedAttachedLine.Disconnect();
                                }

                                if (!rerouteLine)
                                {
                                    // No reroute needed, stretch may be done after moving
                                    movedOriginalLinesConnectionPoints.Add(attachedLine.Id, networkCp);
                                }
                            }
                            if (rerouteLine)
                            {
                                linesToRoute.Add(attachedLine.Id);
                                // A line reached through another moved connection point may have
                                // been recorded for stretching earlier. Removing it here keeps a
                                // line from being both stretched and rerouted.
                                movedOriginalLinesConnectionPoints.Remove(attachedLine.Id);
                            }
                        }
                    }
                }

                // 3. Check whole moved networks
                // . These networks must be entirely routed or rerouted
                foreach (var network in wholeMovedNetworks.Values)
                {
                    // Traces crossing networks must be rerouted
                    var apNetworkIds = network.EnumerateChildElements<AnchorPoint>().SelectMany(ap => locator.EnumerateOverlaps(ap, offset, OverlappingDetectionMode.OverlappingPoint, collisionControlExcludedElts)).Where(elt => elt is INetworkModelElement).Cast<INetworkModelElement>();
                    // If a moved anchor point lands on an element of another network, the whole
                    // network is rerouted. The continue also keeps its anchor points out of the
                    // later shift, because routing rebuilds them.
                    if (apNetworkIds.Any(nme => nme.NetworkId != network.Id))
                    {
                        networksToRoute.Add(network.Id);
                        continue;
                    }

                    // If entire network doesn't have to be rerouted, check non-anchor point elements
                    foreach (var l in network.EnumerateChildElements<Line>())
                    {
                        foreach (var overlappingElt in locator.EnumerateOverlaps(l, offset, collisionControlExcludedElts))
                        {
                            var collidingNetworkElt = overlappingElt as INetworkModelElement;
                            if (collidingNetworkElt != null)
                            {
                                // Other network's elements that are connected => reroute these lines
                                if (collidingNetworkElt.NetworkId != network.Id && !linesToRoute.Contains(collidingNetworkElt.Id) && !wholeMovedNetworks.ContainsKey(collidingNetworkElt.NetworkId))
                                {
                                    linesToRoute.Add(l.Id);
                                }
                            }
                            else
                            {
                                // Non moved element that is connected => reroute lines attached to moved connectable elements
                                if (!movedElementIds.Contains(overlappingElt.Id))
                                {
                                    linesToRoute.Add(l.Id);
                                }
                            }
                        }
                    }
                   
                    // Store anchor points of whole moved networks for networks adjustement after positions update (network network anchor point connection)
                    movedAttachedElementIds.AddRange(network.EnumerateChildElements<AnchorPoint>().Select(ap => ap.Id));
                }
            }
            #endregion

            #region Move

            // Shift positions of all moved elements
            foreach (var eltId in movedElementIds)
            {
                // All shifts happen before any routing, so the router works from the new
                // positions.
                model.ShiftPosition(eltId, offset);
                modelActionInfos.Add(new ShiftPositionActionInfo(offset, eltId));
            }

            bool result = true;

            // Update networks
            var router = new FuplaRouter(page);

            // A null result from the router means routing failed. The elements stay shifted, their
            // shift actions stay recorded, and the later steps are skipped.
            if (networksToRoute.Any())
            {
                var newNetworks = router.RouteNetworks(networksToRoute);
                if (newNetworks == null)
                {
                    // Unable to route networks
                    result = false;
                }
                else
                {
                    var updateInfo = RouteResultHelper.UpdateModelNetworks(newNetworks, model);

                    foreach (var addedNetwork in updateInfo.NewElementIds)
                    {
                        modelActionInfos.Add(new ModelActionInfo(addedNetwork, ModelActionType.Add));
                    }
                    foreach (var deletedNetwork in updateInfo.DeletedElementIds)
                    {
                        modelActionInfos.Add(new ModelActionInfo(deletedNetwork, ModelActionType.Delete));
                    }
                }
            }

            // Update elements that area attached to things moved
            if (result && movedAttachedElementIds.Any())
            {
                foreach(var eltId in movedAttachedElementIds)
                {
                    model.ShiftPosition(eltId, offset);
                    modelActionInfos.Add(new ShiftPositionActionInfo(offset, eltId));
                }
            }

            // Update line of moved stretched elements
            if (result && movedOriginalLinesConnectionPoints.Any())
            {
                // Each stretch adds a new line to the same network and deletes the original. Both
                // steps are recorded as an add and a delete.
                foreach (var line in movedOriginalLinesConnectionPoints)
                {
                    var originalLine = model.GetElement<Line>(line.Key);
                    // The line may no longer be in the model after the networks were updated; in
                    // that case it is skipped.
                    if (originalLine != null)
                    {
                        var stretchedLine = originalLine.StretchOrShrinkConnectionPointSegment(line.Value, offset);
                        if (stretchedLine != null)
                        {
                            model.AddElement(originalLine.NetworkId, stretchedLine, true);
                            modelActionInfos.Add(new ModelActionInfo(stretchedLine.Id, ModelActionType.Add));
                            model.DeleteElement(originalLine.Id);
                            modelActionInfos.Add(new ModelActionInfo(originalLine.Id, ModelActionType.Delete));
                        }
                    }
                }
                
            }

            // Lines are rerouted last, after the network updates and stretches have changed the
            // model.
            if (result && linesToRoute.Any())
            {
                // Lines are fetched from the model again by id, so the router sees their current
                // state after the shifts.
                var newLines = router.RouteLines(linesToRoute.Select(id => model.GetElement<Line>(id)).ToList());
                if (newLines == null)
                {
                    result = false;
                }
                else 
                {
                    RouteResultHelper.UpdateModelNetworks(model, linesToRoute.ToList(), newLines, modelActionInfos);
                }
            }
            #endregion

            return result;
        }

        /// <summary>
        /// Distributes element IDs of <paramref name="elementIds"/> to <paramref name="connectableElements"/> and <paramref name="positionableElements"/>
        /// </summary>
        /// <param name="model">model containing the elements</param>
        /// <param name="elementIds">ids of the elements to distribute</param>
        /// <param name="connectableElements">receives the connectable elements</param>
        /// <param name="positionableElements">receives the positionable, non connectable elements</param>
        /// <returns>true if elements have been filled</returns>
        public static bool PrepareElementLists(IFuplaModel model, IEnumerable<FuplaId> elementIds, ICollection<IConnectableModelElement> connectableElements, ICollection<IPositionableModelElement> positionableElements)
        {
            // Elements are not removed from either collection first, so callers should pass empty
            // collections.
            foreach (var eltId in elementIds)
            {
                var anyElt = model.GetAnyElement(eltId);
                var cElt = anyElt as IConnectableModelElement;
                // Connectable is tested first, so an element that is both goes only into
                // connectableElements. This keeps the two collections disjoint, as
                // MoveMultipleElementsPosition requires.
                if (cElt != null)
                {
                    connectableElements.Add(cElt);
                }
                else
                {
                    // Ids whose element is neither connectable nor positionable, or cannot be
                    // found, are silently skipped.
                    var pElt = anyElt as IPositionableModelElement;
                    if (pElt != null)
                    {
                        positionableElements.Add(pElt);
                    }
                }
            }

            // False means nothing movable was found. Callers must then not call
            // MoveMultipleElementsPosition, whose First() would throw on an empty id set.
            return connectableElements.Any() || positionableElements.Any();
        }
    }
}
