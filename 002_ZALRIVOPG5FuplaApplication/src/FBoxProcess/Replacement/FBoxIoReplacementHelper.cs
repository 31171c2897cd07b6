/*
 * Matches the connection points of an old box with those of a new one, moves the connected
 * elements onto the new points, and then repairs the lines attached to them.
 * UpdateConnectionPoints runs the steps in order. FindConnectionPointsMatching builds an
 * old-to-new map, ExecuteConnectionPointsMigration rewires the elements, a
 * MigrateConnectionPointActionInfo records the map, and UpdateConnectionPointsRouting fixes lines
 * whose endpoint moved. A line shifted only horizontally is stretched or shrunk in place, and any
 * other affected line is rerouted. RevertConnectionPointsMigration applies the inverted map to
 * undo a migration.
 */
using System;
using System.Collections.Generic;
using ZALRIVO.PG5.Fupla.Application.Actions;
using ZALRIVO.PG5.Fupla.Application.Helpers;
using ZALRIVO.PG5.Fupla.Model.Core;
using System.Linq;
using ZALRIVO.PG5.Fupla.Router;
using ZALRIVO.PG5.Fupla.Application.Definitions;
using ZALRIVO.PG5.Fupla.Model.Helpers;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;



namespace ZALRIVO.PG5.Fupla.Application.FBoxProcess.Replacement
{
    public class FBoxIoReplacementHelper
    { 
        public static bool AreConnectionPointsMatching(
            IEnumerable<ConnectionPoint> oldConnectionPoints,
            IEnumerable<ConnectionPoint> newConnectionPoints)
        {
            // Matching runs without a map, so nothing is recorded, but matched new points still
            // receive the old inverted flag.
            return FindConnectionPointsMatching(oldConnectionPoints, newConnectionPoints);
        }

        public static GridProcessStatus UpdateConnectionPoints(
            IFuplaModel model,
            IEnumerable<ConnectionPoint> oldConnectionPoints,
            IEnumerable<ConnectionPoint> newConnectionPoints,
            ICollection<ModelActionInfo> modelActionInfos)
        {
            Dictionary<ConnectionPoint, ConnectionPoint> connPointsMigration = new Dictionary<ConnectionPoint, ConnectionPoint>();
            
            if (!FindConnectionPointsMatching(oldConnectionPoints, newConnectionPoints, connPointsMigration))
            {
                // Nothing has been migrated at this point, though some new points may already
                // carry a copied inverted flag.
                return GridProcessStatus.CannotMatch;
            }

            ExecuteConnectionPointsMigration(connPointsMigration);
            modelActionInfos.Add(new MigrateConnectionPointActionInfo(connPointsMigration));

            return UpdateConnectionPointsRouting(model, connPointsMigration, modelActionInfos);
        }
        
        public static void ExecuteConnectionPointsMigration(Dictionary<ConnectionPoint, ConnectionPoint> connPointsMigration)
        {
            // Distinct makes an element that touches several old points update only once.
            var connectedElements = connPointsMigration.Keys.SelectMany((ConnectionPoint cp) => cp.ConnectedElements.EnumerateElements()).Distinct().ToList();
            foreach (IConnectedModelElement model in connectedElements)
            {
                model.UpdateConnectionPoints(connPointsMigration);
            }
        }


        public static void RevertConnectionPointsMigration(Dictionary<ConnectionPoint, ConnectionPoint> connPointsMigration)
        {
            // Swaps keys and values so elements now attached to new points are moved back.
            // Matching uses each new point at most once, so its maps have distinct values and
            // ToDictionary cannot hit a duplicate key.
            Dictionary<ConnectionPoint, ConnectionPoint> migrationMap = connPointsMigration.ToDictionary((KeyValuePair<ConnectionPoint, ConnectionPoint> kvp) => kvp.Value, (KeyValuePair<ConnectionPoint, ConnectionPoint> kvp) => kvp.Key);
            var connectedElements = migrationMap.Keys.SelectMany((ConnectionPoint cp) => cp.ConnectedElements.EnumerateElements()).Distinct().ToList();
            foreach (IConnectedModelElement model in connectedElements)
            {
                model.UpdateConnectionPoints(migrationMap);
            }
        }

        /// <summary>
        /// Matches in two passes: first by case-insensitive name plus equal media type, then any
        /// leftover old point takes the first remaining new point with the same media type. For
        /// example, old A and B and new A and C, all of one media type, give A to A and B to C. The
        /// result is false if a leftover finds no candidate, and the map may then be partly filled.
        /// Extra new points are allowed.
        /// </summary>
        private static bool FindConnectionPointsMatching(
           IEnumerable<ConnectionPoint> oldConnectionPoints,
           IEnumerable<ConnectionPoint> newConnectionPoints,
           Dictionary<ConnectionPoint, ConnectionPoint> connPointsMigration = null)
        {
            // Sorting by Index makes the fallback pairing follow index order.
            List<ConnectionPoint> oldConnectionPointsCopy = oldConnectionPoints.OrderBy((ConnectionPoint cp) => cp.Index).ToList();
            List<ConnectionPoint> newConnectionPointsCopy = newConnectionPoints.OrderBy((ConnectionPoint cp) => cp.Index).ToList();
            List<ConnectionPoint> unmatchedPoints = new List<ConnectionPoint>();
            foreach (ConnectionPoint oldPt in oldConnectionPointsCopy)
            {
                ConnectionPoint connectionPoint = (from cp in newConnectionPointsCopy
                                                   where cp.Name.Equals(oldPt.Name, StringComparison.InvariantCultureIgnoreCase) && cp.MediaType == oldPt.MediaType
                                                   select cp).FirstOrDefault();
                if (connectionPoint == null)
                {
                    unmatchedPoints.Add(oldPt);
                    continue;
                }
                // Removing the chosen point keeps each new point from being matched twice.
                newConnectionPointsCopy.Remove(connectionPoint);
                // The new point inherits the old point's inversion.
                connectionPoint.SetInverted(oldPt.Inverted);
                if (connPointsMigration != null)
                {
                    connPointsMigration.Add(oldPt, connectionPoint);
                }
            }
            foreach (ConnectionPoint oldPt in unmatchedPoints)
            {
                // Only points still unmatched after the name pass are candidates here.
                ConnectionPoint fallbackPoint = newConnectionPointsCopy.FirstOrDefault((ConnectionPoint cp) => cp.MediaType == oldPt.MediaType);
                if (fallbackPoint == null)
                {
                    return false;
                }
                newConnectionPointsCopy.Remove(fallbackPoint);
                fallbackPoint.SetInverted(oldPt.Inverted);
                if (connPointsMigration != null)
                {
                    connPointsMigration.Add(oldPt, fallbackPoint);
                }
            }
            return true;
        }

        private static GridProcessStatus UpdateConnectionPointsRouting(
            IFuplaModel model,
            Dictionary<ConnectionPoint, ConnectionPoint> connPointsMigration,
            ICollection<ModelActionInfo> modelActionInfos)
        {
            HashSet<FuplaId> linesToRoute = new HashSet<FuplaId>();
            Dictionary<FuplaId, Tuple<ConnectionPoint, Point>> changedCPs = new Dictionary<FuplaId, Tuple<ConnectionPoint, Point>>();
            foreach (KeyValuePair<ConnectionPoint, ConnectionPoint> migration in connPointsMigration)
            {
                ConnectionPoint value = migration.Value;
                // This is the offset from the old to the new position: old (10,20) and new (10,30)
                // give (0,10). Because Y is nonzero, the line will be rerouted.
                Point point = value.Position - (Size)migration.Key.Position;
                if (point.IsEmpty)
                {
                    // Points that did not move leave their lines untouched.
                    continue;
                }
                foreach (Line line in value.ConnectedElements.EnumerateElements<Line>())
                {
                    bool requiresUnroute = true;
                    // A line may be stretched only for a purely horizontal shift and only once. If
                    // a line is met again, for example with both ends moved, or the segment cannot
                    // change, it goes to the router.
                    if (point.Y == 0 && line.CanStretchOrShrinkConnectionPointSegment(value, point) && !linesToRoute.Contains(line.Id) && !changedCPs.ContainsKey(line.Id))
                    {
                        changedCPs.Add(line.Id, new Tuple<ConnectionPoint, Point>(value, point));
                        requiresUnroute = false;
                    }
                    if (requiresUnroute)
                    {
                        linesToRoute.Add(line.Id);
                        // Dropping an earlier stretch request ensures the line is handled only by
                        // routing.
                        changedCPs.Remove(line.Id);
                    }
                }
            }
            if (changedCPs.Any())
            {
                foreach (KeyValuePair<FuplaId, Tuple<ConnectionPoint, Point>> changedCP in changedCPs)
                {
                    Line element = model.GetElement<Line>(changedCP.Key);
                    if (element != null)
                    {
                        // A stretch yields a new line object, so the original is replaced by an
                        // add and a delete, and both are recorded. A null result leaves the line
                        // as it is.
                        Line newLine = element.StretchOrShrinkConnectionPointSegment(changedCP.Value.Item1, changedCP.Value.Item2);
                        if (newLine != null)
                        {
                            model.AddElement(element.NetworkId, newLine, true);
                            modelActionInfos.Add(new ModelActionInfo((int)newLine.Id, ModelActionType.Add));
                            model.DeleteElement(element.Id, null, true);
                            modelActionInfos.Add(new ModelActionInfo((int)element.Id, ModelActionType.Delete));
                        }
                    }
                }
            }
            // The status stays Success when no line needs routing or no page is found.
            GridProcessStatus result = GridProcessStatus.Success;
            if (linesToRoute.Any<FuplaId>())
            {
                // The router works on the page of the first line id and is given every line to
                // route.
                FuplaPage elementPage = FuplaContextHelper.GetElementPage(model, linesToRoute.First<FuplaId>());
                if (elementPage != null)
                {
                    FuplaRouter router = new FuplaRouter(elementPage);
                    IEnumerable<Router.Model.RoutedNetwork> source = router.RouteLines(linesToRoute.Select((FuplaId id) => model.GetElement<Line>(id)).ToList<Line>());
                    if (source == null)
                    {
                        // A null result means routing failed. The migration and any stretches
                        // already applied stay in place.
                        result = GridProcessStatus.CannotRoute;
                    }
                    else
                    {
                        // The routed networks are written back to the model, which adds to the
                        // action infos.
                        RouteResultHelper.UpdateModelNetworks(model, linesToRoute.ToList<FuplaId>(), source, modelActionInfos);
                    }
                }
            }
            return result;
        }
    }
}
