/*
 * Inserts a function box onto a page so that it sits on existing lines and splits them.
 * GetConnectablePoints pairs each of the box's connection points with one endpoint of a line
 * passing under it. CanInPlaceInsert only reports the matched positions. InsertFBoxInstance uses
 * the same pairs to add the box and delete the split lines. It then adds shortened clones that end
 * on the box, deletes endpoints nobody uses any more, and reroutes lines the box now covers. Every
 * model change is appended to the caller's modelActionInfos list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRIVO.PG5.Fupla.Application.CollisionHandling;
using ZALRIVO.PG5.Fupla.Application.Definitions;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.Helpers;
using ZALRIVO.PG5.Fupla.Router;
using ZALRIVO.PG5.Fupla.Router.Model;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;

using Helpers = ZALRIVO.PG5.Fupla.Application.Helpers;
using Actions = ZALRIVO.PG5.Fupla.Application.Actions;
using ElementLocator = ZALRIVO.PG5.Fupla.Application.CollisionHandling.FuplaElementLocator;
using ModelHelper = ZALRIVO.PG5.Fupla.Model.Helpers;


namespace ZALRIVO.PG5.Fupla.Application.FBoxProcess.Insert
{
	public class FBoxInsertHelper
	{
		/// <summary>
		/// Used to look up pages and for every element addition made here.
		/// </summary>
		private readonly IFuplaModel model;

        public FBoxInsertHelper(IFuplaModel model)
		{
			this.model = model;
		}

		/// <summary>
		/// Check if we can do an in-place insertion of "newFBox".
		/// </summary>
        public bool CanInPlaceInsert(FBox newFBox, FuplaId pageId, out ICollection<Point> connectablePositions)
        {
            // The list is created before any early return, so the out value is never null; on
            // failure it stays empty.
            connectablePositions = new List<Point>();
            FuplaPage page = model.GetElement<FuplaPage>(pageId);
			if (page == null)
			{
                return false;
			}

            ICollection<Tuple<ConnectionPoint, Line, ConnectionPoint>> connectablePoints;
            if (GetConnectablePoints(newFBox, page, out connectablePoints))
            {
                // -- return positions as result
                foreach (var tuple in connectablePoints)
                {
                    // Item1 is the box's own connection point, so the positions are where the box
                    // would connect.
                    connectablePositions.Add(tuple.Item1.Position);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates 'newFBox' by splitting an existing line into two and connecting the splits to the original inputs and outputs of 'newFBox' respectively.
        /// Any overlapped lines are rerouted.
        /// </summary>
        public GridProcessStatus InsertFBoxInstance(FBox newFBox, FuplaId pageId, ICollection<Actions.ModelActionInfo> modelActionInfos)
        {
            FuplaPage page = model.GetElement<FuplaPage>(pageId);
            if (page == null)
            {
                // Nothing has been changed in the model at this point, so failing here leaves the
                // page as it was.
                return GridProcessStatus.Failure;
            }

            ICollection<Tuple<ConnectionPoint, Line, ConnectionPoint>> connectablePoints;
            if (!GetConnectablePoints(newFBox, page, out connectablePoints))
            {
                return GridProcessStatus.Failure;
            }

            // A line can appear in two pairs, one for its start and one for its end, so a set
            // keeps each line id once.
            HashSet<FuplaId> connectableLines = new HashSet<FuplaId>();
            // Every endpoint of a split line is first marked for deletion. Endpoints reused by a
            // new line are removed from this set further down.
            HashSet<ConnectionPoint> oldConnectionPoints = new HashSet<ConnectionPoint>();
            foreach (var it in connectablePoints)
            {
                Line currentLine = it.Item2;
                connectableLines.Add(currentLine.Id);
                foreach (ConnectionPoint connectionPoint in currentLine.EnumerateConnectionPoints())
                {
                    oldConnectionPoints.Add(connectionPoint);
                }
            }

            var locator = new ElementLocator(page);
            // Lines found at the box's points are gathered for rerouting, with the split line ids
            // also passed to the locator.
            List<Line> unRoutedLines = locator.EnumerateOverlaps(newFBox, default(Point), OverlappingDetectionMode.OverlappingPoint, connectableLines).Where(elt => elt is Line).Cast<Line>().ToList();

            // -- ADD
            if (model.AddElement(pageId, newFBox))
            {
                modelActionInfos.Add(new Actions.ModelActionInfo(newFBox.Id, Actions.ModelActionType.Add));
            }

            // -- DELETE the lines to split
            foreach (FuplaId lineId in connectableLines)
            {
                // Every pair for a given line holds the same Line object, so the first match is
                // enough to delete it.
                var info = connectablePoints.FirstOrDefault(inf => inf.Item2.Id == lineId);
                if (info != null)
                {
                    Line oldLine = info.Item2;
                    Helpers.NetworkManagementHelper.DeleteLine(model, oldLine, true, false, null, null, null, modelActionInfos);
                }
            }

            foreach (var it in connectablePoints)
            {
                ConnectionPoint point = it.Item1;
                Line oldLine = it.Item2;
                ConnectionPoint existingConnectionPoint = it.Item3;
                FuplaId networkId = existingConnectionPoint.NetworkId;
                // A network id of 0 means the surviving endpoint has no network. A new Network is
                // added to the page and used as the parent of the new line.
                if (networkId == 0)
                {
                    Network newNetwork = new Network();
                    if (model.AddElement(pageId, newNetwork))
                    {
                        modelActionInfos.Add(new Actions.ModelActionInfo(newNetwork.Id, Actions.ModelActionType.Add));
                    }
                    networkId = newNetwork.Id;
                }

                // Suppose a line runs from A to B, and the box's input matched A while its output
                // matched B. For the input pair, otherEnd is B and the clone becomes A to input.
                // For the output pair, otherEnd is A and the clone becomes output to B.
                ConnectionPoint otherEnd = (ReferenceEquals(oldLine.ConnectionStart, existingConnectionPoint) ? oldLine.ConnectionEnd : oldLine.ConnectionStart);
                Line newLine = oldLine.Clone();
                newLine.Delete(false);
                // If the swap returns null, the clone is discarded. The existing endpoint then
                // stays in oldConnectionPoints and is deleted below.
                if (newLine.ReplaceConnectionPoint(otherEnd, point) != null)
                {
                    if (model.AddElement(networkId, newLine))
                    {
                        modelActionInfos.Add(new Actions.ModelActionInfo(newLine.Id, Actions.ModelActionType.Add));
                    }

                    // A new segment that crosses the box border also has to be routed around it.
                    if (locator.EnumerateOverlaps(newFBox, default(Point), OverlappingDetectionMode.OverlappingBorder, connectableLines).Any(elt => elt.Id == newLine.Id))
                    {
                        unRoutedLines.Add(newLine);
                    }
                    // This endpoint is now the far end of a live line, so it must not be deleted.
                    oldConnectionPoints.Remove(existingConnectionPoint);
                }
            }

            // -- DELETE any obsolete ConnectionPoint
            foreach (ConnectionPoint connectionPoint in oldConnectionPoints)
            {
                // What remains are endpoints of deleted lines that no new line uses.
                Helpers.NetworkManagementHelper.DeletePoint(model, connectionPoint, modelActionInfos);
            }

            if (unRoutedLines.Any())
            {
                // -- ROUTING needed
                var router = new FuplaRouter(page);
                // The router works on the page's current state, after all additions and deletions
                // above.
                IEnumerable<RoutedNetwork> results = router.RouteLines(unRoutedLines);
                if (results == null)
                {
                    // The additions and deletions made so far stay in the model and are already
                    // listed in modelActionInfos.
                    return GridProcessStatus.CannotRoute;
                }

                Helpers.RouteResultHelper.UpdateModelNetworks(model, unRoutedLines.Select(l => l.Id).ToList(), results, modelActionInfos);
            }

            return GridProcessStatus.Success;
        }

        /// <summary>
        /// Get all pairs of 'ConnectionPoint,Line' that are connectable to a connection point of 'newFBox'.
        /// </summary>
        private static bool GetConnectablePoints(FBox newFBox, FuplaPage page, out ICollection<Tuple<ConnectionPoint, Line, ConnectionPoint>> connectablePoints)
        {
            connectablePoints = new List<Tuple<ConnectionPoint, Line, ConnectionPoint>>();

            // -- ANALYZE
            ElementLocator locator = new ElementLocator(page);
            // Gathers everything found at the box's connection points.
            List<IModelElement> overlappingElements = locator.EnumerateOverlaps(newFBox, default(Point), OverlappingDetectionMode.OverlappingPoint).ToList();
            // only lines accepted
            if (!overlappingElements.All(elt => (elt is Line)))
            {
                return false;
            }

            List<ConnectionPoint> connectionPoints = newFBox.ConnectionPoints.EnumerateElements().ToList();
            List<Tuple<ConnectionPoint, Line>> availableLines = new List<Tuple<ConnectionPoint, Line>>();
            foreach (Line line in overlappingElements.Cast<Line>())
            {
                // Each line offers both of its endpoints as candidates.
                availableLines.Add(new Tuple<ConnectionPoint, Line>(line.ConnectionStart, line));
                availableLines.Add(new Tuple<ConnectionPoint, Line>(line.ConnectionEnd, line));
            }
            // False sorts before true, so non-input endpoints come first, then by Y and then X.
            // Each box point takes the first compatible candidate in this order.
            availableLines = availableLines.OrderBy(ulp => ulp.Item1.IsInput).ThenBy(ulp => ulp.Item1.Position.Y).ThenBy(ulp => ulp.Item1.Position.X).ToList();

            // -- Inputs and Outputs processing
            int nbInput = 0;
            int nbOutput = 0;

            foreach (ConnectionPoint newConnectionPoint in connectionPoints)
            {
                foreach (var pair in availableLines)
                {
                    var candidateConnectionPoint = pair.Item1;
                    Line candidateLine = pair.Item2;
                    // compare position
                    if (candidateLine.Contains(newConnectionPoint.Position))
                    {
                        // Compatibility Rule
                        if (!ModelHelper.ConnectionPointHelper.AreCompatible(ModelHelper.NetworkHelper.FindNetworkMediaType(newConnectionPoint), ModelHelper.NetworkHelper.FindNetworkMediaType(candidateConnectionPoint)))
                        {
                            continue;
                        }
                        // Check IOType only if the connection has to be made from an Input to an Input or an Output to an Output
                        if (!Helpers.GridPageHelper.AreIoTypesCompatible(newConnectionPoint, candidateConnectionPoint, new List<FuplaId> { candidateLine.Id }))
                        {
                            continue;
                        }

                        // this pair is a candidate
                        connectablePoints.Add(new Tuple<ConnectionPoint, Line, ConnectionPoint>(newConnectionPoint, candidateLine, candidateConnectionPoint));
                        // Removing the used endpoint stops a second box point from claiming it,
                        // while the same line's other endpoint stays available. The break right
                        // after keeps the loop from going on over the changed list.
                        availableLines.Remove(pair);

                        // A point is counted as an input, an output, or both, according to its
                        // flags.
                        if (newConnectionPoint.IsInput)
                        {
                            nbInput++;
                        }
                        if (newConnectionPoint.IsOutput)
                        {
                            nbOutput++;
                        }
                        //Found the one that fits, to the next connection point
                        break;
                    }
                }
            }

            // At least 1 input and 1 output
            if (nbInput == 0 || nbOutput == 0)
            {
                return false;
            }

            return true;
        }
		
    }
}
