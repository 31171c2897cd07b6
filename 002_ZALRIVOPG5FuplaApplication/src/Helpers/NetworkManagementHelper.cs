/*
 * Removes connection points and lines from a network graph in the model while keeping the graph
 * consistent, and records every accepted add, delete and move in the caller's action list.
 * DeletePoint chooses by how many lines touch a point: two lines are merged into one replacement,
 * one line is deleted along with a check of its far point, and none just drops the point.
 * DeleteLine and DeletePoint call each other, so a deletion spreads along dangling chains until it
 * reaches a network end or a point still in use. Cutting a line whose two ends are both removable
 * moves the part reachable from its end point into a new network on the same page. A network left
 * with no network elements is deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ZALRIVO.PG5.Fupla.Application.Actions;
using ZALRIVO.PG5.Fupla.Model;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.Helpers;
using ZALRIVO.PG5.Fupla.Services;

namespace ZALRIVO.PG5.Fupla.Application.Helpers
{
    public class NetworkManagementHelper
    {
        /// <summary>
        /// Passes no pending-deletion set and no managed scopes, so any point with exactly two
        /// lines is a candidate for merging.
        /// </summary>
        public static void DeletePoint(IFuplaModel model, ConnectionPoint connPt, ICollection<ModelActionInfo> modelActionInfos)
        {
            DeletePoint(model, connPt, null, null, modelActionInfos);
        }

        public static void DeletePoint(IFuplaModel model, ConnectionPoint connPoint, HashSet<FuplaId> elementsToBeDeleted, List<SymbolScope> managedScopes, ICollection<ModelActionInfo> modelActionInfos)
        {
            // Network ends are never removed here; only intermediate points are.
            if (connPoint == null || connPoint.IsNetworkEnd)
                return;            

            List<Line> lines = connPoint.ConnectedElements.EnumerateElements<Line>().ToList();

            bool deleteConnectionPoint = false;

            if (lines.Count == 2) //The connectionpoint has no function - check if the connectionpoint can be deleted
            {
                bool canDelete = true;

                if (elementsToBeDeleted != null)
                {
                    foreach (Line l in lines) //If one of the two lines is deleted do not delete this connectionpoint
                    {
                        if (elementsToBeDeleted.Contains(l.Id))
                        {
                            canDelete = false;
                            break;
                        }
                    }
                }

                if (canDelete) //Delete Connectionpoint
                {
                    // With lines A and B, merged starts as a clone of A and then becomes
                    // TryMerge(cloneOfA, B). The clone is disconnected either way, and a null
                    // result means the lines cannot be joined.
                    Line merged = null;
                    foreach (Line l in lines) //Merge the attributes of both lines
                    {
                        if (merged == null)
                        {
                            merged = (Line)l.Clone();
                        }
                        else
                        {
                            Line mergedLine = Line.TryMerge(merged, l);
                            merged.Disconnect();
                            merged = mergedLine;
                        }
                    }

                    if (merged == null) //The lines cannot be merged - keep both lines and the connectionpoint
                        return;

                    // The replacement goes under the same parent as the first line, and an Add
                    // entry is recorded only when the model accepts it.
                    if (model.AddElement(merged.ParentId, merged, false))
                    {
                        modelActionInfos.Add(new ModelActionInfo((int)merged.Id, ModelActionType.Add));
                    }

                    foreach (Line l in lines) //Delete Lines
                    {
                        // The originals are deleted with controlEndPoints false, so nothing
                        // spreads to their ends, which the merged line now spans.
                        DeleteLine(model, l, false, false, null, elementsToBeDeleted, managedScopes, modelActionInfos);
                    }

                    deleteConnectionPoint = true; //Delete both Connectionpoints
                }
            }
            else if (lines.Count == 1)
            {
                Line line = lines[0];

                if (elementsToBeDeleted == null || !elementsToBeDeleted.Contains(line.Id))
                {
                    // The far point is the line's other end; DeleteLine examines only that point,
                    // so a chain of points left dangling is removed one step at a time.
                    ConnectionPoint nextConn = connPoint == line.ConnectionStart ? line.ConnectionEnd : line.ConnectionStart;

                    DeleteLine(model, line, true, true, nextConn, elementsToBeDeleted, managedScopes, modelActionInfos);
                }

                // The point is removed even when the caller already has its line scheduled for
                // deletion and it is skipped here.
                deleteConnectionPoint = true; //delete both Connectionpoints
            }
            else if (lines.Count == 0)
            {
                deleteConnectionPoint = true;
            }

            // It is the point's owner that is deleted from the model. A point with three or more
            // lines is a junction and is left unchanged.
            if (deleteConnectionPoint && model.DeleteElement(connPoint.Owner.Id, null, true))
            {
                modelActionInfos.Add(new ModelActionInfo((int)connPoint.Owner.Id, ModelActionType.Delete)); //Delete Connectionpoint
            }
        }

        public static void DeleteLine(IFuplaModel model, Line line, bool controlEndPoints, bool deleteRemovableEndPoints, ConnectionPoint nextConnPointToCheck, HashSet<FuplaId> elementsToBeDeleted, List<SymbolScope> managedScopes, ICollection<ModelActionInfo> modelActionInfos)
        {
            // If the model refuses the deletion, nothing is recorded and no further cleanup
            // happens.
            if (!model.DeleteElement(line.Id, managedScopes, true))
                return;

            modelActionInfos.Add(new ModelActionInfo((int)line.Id, ModelActionType.Delete));

            if (controlEndPoints)
            {
                // When a next point is given, only that point is examined, and only while it still
                // has an owner and is not a network end.
                if (nextConnPointToCheck != null)
                {
                    if (nextConnPointToCheck.Owner != null && !nextConnPointToCheck.IsNetworkEnd)
                        DeletePoint(model, nextConnPointToCheck, elementsToBeDeleted, managedScopes, modelActionInfos);
                }
                else
                {
                    bool isStartPointRemovable = !line.ConnectionStart.IsNetworkEnd;
                    bool isEndPointRemovable = !line.ConnectionEnd.IsNetworkEnd;

                    if (isStartPointRemovable)
                    {
                        if (deleteRemovableEndPoints)
                        {
                            DeletePoint(model, line.ConnectionStart, elementsToBeDeleted, managedScopes, modelActionInfos);
                        }
                    }
                    // Zero means no network was split off; the end-point branch below checks it
                    // before moving the end point's owner.
                    FuplaId newNetworkId = 0;
                    // Only a line between two intermediate points can leave the network in two
                    // disconnected parts once it is gone. By this point the start point may
                    // already have been deleted.
                    if (isStartPointRemovable && isEndPointRemovable)
                    {
                        FuplaPage parentPage = FuplaContextHelper.GetAnyElementPage(model, line.Id);
                        FuplaId parentId = line.ParentId;
                        if (parentPage != null) //Divide network into two networks
                        {
                            HashSet<FuplaId> newNetworkElementIds = new HashSet<FuplaId>();
                            // The walk starts at the end point, so the end side moves and the
                            // start side stays in the original network.
                            CollectNetworkElementIds(line.ConnectionEnd, newNetworkElementIds);
                            if (newNetworkElementIds.Count > 0)
                            {
                                Network newNetwork = new Network();
                                // The id is taken before AddElement, so later moves target it even
                                // when the add is not recorded.
                                newNetworkId = newNetwork.Id;
                                if (model.AddElement(parentPage.Id, newNetwork, true))
                                {
                                    modelActionInfos.Add(new ModelActionInfo((int)newNetwork.Id, ModelActionType.Add));
                                }

                                foreach (FuplaId id in newNetworkElementIds)
                                {
                                    if (model.MoveElement(newNetwork.Id, id))
                                    {
                                        // Each move records the cut line's parent as the source.
                                        modelActionInfos.Add(new MoveActionInfo((int)parentId, (int)newNetwork.Id, (int)id));
                                    }
                                }
                            }
                        }
                    }

                    if (isEndPointRemovable)
                    {
                        if (deleteRemovableEndPoints)
                        {
                            DeletePoint(model, line.ConnectionEnd, elementsToBeDeleted, managedScopes, modelActionInfos);
                        }
                        else if (newNetworkId != 0)
                        {                            
                            // The walk adds only the owners of points reached through lines, never
                            // the owner of the starting point, so that owner is moved here. Its
                            // parent is read before the move so the record holds the old parent.
                            FuplaId originalParentId = line.ConnectionEnd.Owner.ParentId;
                            if (model.MoveElement(newNetworkId, line.ConnectionEnd.Owner.Id))
                            {
                                modelActionInfos.Add(new MoveActionInfo((int)originalParentId, (int)newNetworkId, (int)line.ConnectionEnd.Owner.Id));
                            }
                        }
                    }
                }
            }

            // Runs after every accepted line deletion, whichever branch ran above, so a network
            // left with no network elements is removed too.
            Network parentNetwork = model.GetElement<Network>(line.ParentId);
            if (parentNetwork != null && !parentNetwork.EnumerateChildElements<INetworkModelElement>().Any())
            {
                if (model.DeleteElement(parentNetwork.Id, managedScopes, true))
                {
                    modelActionInfos.Add(new ModelActionInfo((int)parentNetwork.Id, ModelActionType.Delete));
                }
            }
        }

        /// <summary>
        /// Recursive depth-first walk; HashSet.Add returning false stops revisiting lines, so
        /// cycles end. Network ends are boundaries and are not crossed.
        /// </summary>
        private static void CollectNetworkElementIds(ConnectionPoint from, ISet<FuplaId> elementIds)
        {
            foreach (var element in from.ConnectedElements.EnumerateElements<Line>())
            {
                if (elementIds.Add(element.Id))
                {
                    // The walk steps to whichever end of the line it did not arrive from.
                    ConnectionPoint nextPoint = (from == element.ConnectionStart) ? element.ConnectionEnd : element.ConnectionStart;
                    
                    if (!nextPoint.IsNetworkEnd)
                    {
                        // The owner id is added without checking the result; revisits are cut off
                        // only by the line ids added above.
                        elementIds.Add(nextPoint.Owner.Id);
                        CollectNetworkElementIds(nextPoint, elementIds);
                    }
                }
            }
        }
    }
}
