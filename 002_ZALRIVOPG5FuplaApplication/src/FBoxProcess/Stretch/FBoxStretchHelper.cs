using System;
using System.Collections.Generic;
using System.Linq;

using ZALRIVO.PG5.Fupla.Application.Actions;
using ZALRIVO.PG5.Fupla.Application.CollisionHandling;
using ZALRIVO.PG5.Fupla.Application.Definitions;
using ZALRIVO.PG5.Fupla.Application.Helpers;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.Helpers;
using ZALRIVO.PG5.Fupla.Router;
using ZALRIVO.PG5.Fupla.Router.Model;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.Definitions;

namespace ZALRIVO.PG5.Fupla.Application.FBoxProcess.Stretch
{
    public class FBoxStretchHelper
    {
        /// <summary>
        /// Stretches the block by stretchOffset (negative shrinks), removes what was attached to
        /// connection points that disappear, and reroutes networks that now overlap the block or
        /// whose connection point moved. Every change is appended to modelActionInfos so it can be
        /// undone. A routing failure overrides CannotFindSpace, so only the later problem is
        /// reported.
        /// </summary>
        public static GridProcessStatus StretchFBox(IFuplaModel model, FBox fbox, int stretchOffset, ICollection<ModelActionInfo> modelActionInfos)
        {
            var page = FuplaContextHelper.GetElementPage(model, fbox);
            if (page == null) return GridProcessStatus.Failure;

            var status = GridProcessStatus.Success;

            // record initial positions of the connection points
            var initialCps = fbox.ConnectionPoints.EnumerateElements().ToDictionary(cp => cp, cp => cp.Position);

            // The magnitude is cast to byte, so an offset beyond 255 wraps; for example 300
            // becomes 44. A shrink stops at 0.
            var offset = (byte)Math.Abs(stretchOffset);
            if (stretchOffset < 0)
                fbox.StretchValue -= Math.Min(offset, fbox.StretchValue);
            else
                fbox.StretchValue += offset;

            // record the stretch so that the operation can be undone
            modelActionInfos.Add(new StretchFBoxActionInfo(fbox.Id, stretchOffset));

            // store connection points in a hash set before deleting the connected lines because they may receive a 
            // new position
            var fboxCps = new HashSet<ConnectionPoint>(fbox.ConnectionPoints.EnumerateElements());

            // if the stretch is negative delete all lines connected to connection points that are being removed
            if (stretchOffset < 0)
            {
                Line line;
                // A point present before the stretch but missing from fboxCps is one that the
                // stretch removed.
                foreach (var removedFBoxCp in initialCps.Keys)
                {
                    if (!fboxCps.Contains(removedFBoxCp))
                    {
                        // Each connected element is deleted as it is enumerated; the loop relies
                        // on ConnectedElements tolerating that.
                        foreach (var element in removedFBoxCp.ConnectedElements)
                        {
                            line = element as Line;
                            if (line != null)
                            {
                                NetworkManagementHelper.DeleteLine(model, line, true, true, null, null, null, modelActionInfos);
                            }
                            else
                            {
                                // Anything attached that is not a line is deleted directly and
                                // recorded as a single delete.
                                model.DeleteElement(element.Id, null, true);
                                modelActionInfos.Add(new ModelActionInfo((int) element.Id, ModelActionType.Delete));
                            }
                        }
                    }
                }
            }

            Point oldCpPos;

            // prepare a hash set containing the networks to reroute
            var reroutedNetworkIds = new HashSet<FuplaId>();

            /*************************/
            /* First determine which networks must be routed because they must avoid
             * the fbox.
             */
            if (stretchOffset > 0)
            {
                // Searched only when growing, since only then can the larger bounding rectangle
                // cover other elements. The block itself is excluded from the search.
                var locator = new FuplaElementLocator(page);
                var elementsInStretchSpace = locator.EnumerateOverlaps(new List<Rect> { fbox.BoundingRect }, CollisionLayer.Layer0, OverlappingDetectionMode.OverlappingPoint,
                    new List<FuplaId> { fbox.Id }).ToList();

                // check if any element has been captured in the stretch space to report it to the caller
                if (elementsInStretchSpace.Any(elt => elt is IConnectableModelElement || elt is FuplaPage))
                {
                    // raise error because space is not enough (elements overlapped must be connectable or page)
                    status = GridProcessStatus.CannotFindSpace;
                }

                // get a list of networks that will consider the fbox as an obstacle
                var connectedNetworks = new HashSet<FuplaId>(fbox.ConnectionPoints.EnumerateElements().Select(cp => cp.NetworkId).Distinct());
                // Lines of the block's own networks are skipped here; they are picked up below
                // only if their connection point moved.
                var networkIdsToReroute = elementsInStretchSpace.Where(element => {
                    var l = element as Line;
                    if (l == null) return false;
                    return !connectedNetworks.Contains(l.NetworkId);
                }).Cast<Line>().Select(l => l.NetworkId);
                foreach (var networkId in networkIdsToReroute)
                    reroutedNetworkIds.Add(networkId);
            }

            /*******************************/
            /* Then determine which networks need to be rerouted because
             * a connection point got offsetted.
             */
            foreach (var cp in fboxCps)
            {
                // Points created by the stretch are not in initialCps and are skipped; only moved
                // existing points trigger a reroute.
                if (initialCps.TryGetValue(cp, out oldCpPos))
                {
                    if (cp.Position != oldCpPos)
                    {
                        reroutedNetworkIds.Add(cp.NetworkId);
                    }
                }
            }

            /***********************************/
            /* Proceed with the routing operation
             * if some has been identified.
             */
            if (reroutedNetworkIds.Any())
            {
                var router = new FuplaRouter(page);
                var routerResults = router.RouteNetworks(reroutedNetworkIds);
                // A null result means routing failed; the model stays unrouted and nothing further
                // is recorded.
                if (routerResults == null)
                {
                    status = GridProcessStatus.CannotRoute;
                }
                else
                {
                    // The ids the router added and deleted are recorded so that undo can reverse
                    // them.
                    var info = RouteResultHelper.UpdateModelNetworks(routerResults, model);
                    foreach (var newElementId in info.NewElementIds)
                        modelActionInfos.Add(new ModelActionInfo((int)newElementId, ModelActionType.Add));
                    foreach (var deletedElementId in info.DeletedElementIds)
                        modelActionInfos.Add(new ModelActionInfo((int)deletedElementId, ModelActionType.Delete));
                }
            }
            return status;
        }
    }
}
