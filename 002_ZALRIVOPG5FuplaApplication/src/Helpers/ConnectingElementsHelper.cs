using System.Collections.Generic;
using System;
using System.Linq;
using ZALRIVO.PG5.Fupla.Application.CollisionHandling;
using ZALRIVO.PG5.Fupla.Model.Core;
using Point = ZALRIVO.PG5.Fupla.Services.BasicTypes.Point;
using ZALRIVO.PG5.Fupla.Model.CoreGraphic;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Services.Helpers;
using ZALRIVO.PG5.Fupla.Model.Helpers;
using Rect = ZALRIVO.PG5.Fupla.Services.BasicTypes.Rect;

namespace ZALRIVO.PG5.Fupla.Application.Helpers
{
    public static class ConnectingElementsHelper
    {
        private const int DEFAULT_VERTICAL_CONNECTOR_DISTANCE = 1;

        public static bool HasFreeConnectionPoints(IFuplaModel model, FuplaId connectableEltId)
        {
            var connectableElt = model.GetElement<IConnectableModelElement>(connectableEltId);
            if (connectableElt == null)
            {
                return false;
            }

            // The element must exist and have at least one point that still accepts a connection;
            // otherwise false.
            if (!connectableElt.ConnectionPoints.EnumerateElements().Any(connPt => connPt.AcceptsNewConnections))
            {
                return false;
            }

            return true;
        }

        public static bool HasConnectedPoints(IFuplaModel model, FuplaId connectableEltId)
        {
            var connectableElt = model.GetElement<IConnectableModelElement>(connectableEltId);
            if (connectableElt == null)
            {
                return false;
            }

            if (!connectableElt.ConnectionPoints.EnumerateElements().Any(connPt => connPt.IsConnected))
            {
                return false;
            }

            return true;
        }

        public static bool HasFreeInputConnectionPoints(IFuplaModel model, FuplaId connectableEltId)
        {
            var connectableElt = model.GetElement<IConnectableModelElement>(connectableEltId);
            if (connectableElt == null)
            {
                return false;
            }

            if (!connectableElt.ConnectionPoints.EnumerateElements().Any(connPt => connPt.IsInput && connPt.AcceptsNewConnections))
            {
                return false;
            }

            return true;
        }

        public static ICollection<ConnectionPoint> FindFreeOutputConnectorsOnLeftSideOf(
            IConnectableModelElement connectableElt,
            ICollection<ConnectionPoint> excludedPoints,
            IFuplaModel model)
        {
            var connectionPoints = new List<ConnectionPoint>();

            var context = new InstanciationContext(model, connectableElt.Id);
            if (context.Page == null)
            {
                return connectionPoints;
            }

            var elementLocator = new FuplaElementLocator(context.Page);

            // Only Normal-media connectors that still accept connections are offered.
            var connectorsOnLeftSide = elementLocator.GetOutputConnectorsOnLeftSideOf(connectableElt)
                .Where(connector => connector.ConnectionPoint.MediaType == NetworkMediaType.Normal &&
                                                connector.ConnectionPoint.AcceptsNewConnections);

            if (excludedPoints == null)
            {
                return connectorsOnLeftSide.Select(connector => connector.ConnectionPoint).ToList();
            }
            else
            {
                // Except also removes duplicate points from the result.
                return connectorsOnLeftSide.Select(connector => connector.ConnectionPoint).Except(excludedPoints).ToList();
            }
        }

        public static ICollection<ConnectionPoint> FindFreeInputConnectorsOnRightSideOf(
            IConnectableModelElement connectableElt,
            ICollection<ConnectionPoint> excludedPoints,
            IFuplaModel model)
        {
            var connectionPoints = new List<ConnectionPoint>();

            var context = new InstanciationContext(model, connectableElt.Id);
            if (context.Page == null)
            {
                return connectionPoints;
            }

            var elementLocator = new FuplaElementLocator(context.Page);

            var connectorsOnRightSide = elementLocator.GetInputConnectorsOnRightSideOf(connectableElt)
                .Where(connector => connector.ConnectionPoint.MediaType == NetworkMediaType.Normal &&
                                                connector.ConnectionPoint.AcceptsNewConnections);

            if (excludedPoints == null)
            {
                return connectorsOnRightSide.Select(connector => connector.ConnectionPoint).ToList();
            }
            else
            {

return connectorsOnRightSide.Select(connector => connector.ConnectionPoint).Except(excludedPoints).ToList();
            }
        }

        public static ICollection<ConnectionPoint> GetOutputConnectionPointsOf(IConnectableModelElement connectableElt, bool connectedPoints)
        {
            var outputConnPoints = new List<ConnectionPoint>();

            outputConnPoints.AddRange(
                connectableElt.ConnectionPoints.EnumerateElements().Where(cp =>
                    cp.IsOutput && connectedPoints == cp.IsConnected));

            return outputConnPoints;
        }

        public static ICollection<ConnectionPoint> GetInputConnectionPointsOf(IConnectableModelElement connectableElt, bool connectedPoints)
        {
            var inputConnPoints = new List<ConnectionPoint>();

            inputConnPoints.AddRange(
                connectableElt.ConnectionPoints.EnumerateElements().Where(cp =>
                    cp.IsInput && connectedPoints == cp.IsConnected));

            return inputConnPoints;
        }


        /// <summary>
        /// Sort the 2 collections of connection points by their elements vertical positions and pair them.
        /// </summary>
        /// <param name="connectionPointsA">A collection of connection points.</param>
        /// <param name="connectionPointsB">A collection of connection points.</param>
        /// <returns>Returns a collection of pairs of connection points.</returns>
        public static ICollection<Tuple<ConnectionPoint, ConnectionPoint>> PairClosestConnectionPoints(
            ICollection<ConnectionPoint> connectionPointsA,
            ICollection<ConnectionPoint> connectionPointsB)
        {
            var pairedConnectionPoints = new List<Tuple<ConnectionPoint, ConnectionPoint>>();

            // As we need to pair them in the same order we take the collection with fewer connection points as reference for the order
            ICollection<ConnectionPoint> smallerConnColl = connectionPointsA.Count < connectionPointsB.Count
                ? connectionPointsA
                : connectionPointsB;
            // If either collection is empty, no pairs can be formed, so an empty list is returned.
            if (smallerConnColl.Count == 0)
            {
                return pairedConnectionPoints;
            }

            // When the counts are equal, both ternaries pick connectionPointsA as the bigger side,
            // because "<" is false for the smaller side and ">=" is true for the bigger. So B
            // becomes the reference and A is the side that gets sorted.
            ICollection<ConnectionPoint> biggerConnColl = connectionPointsA.Count >= connectionPointsB.Count
                ? connectionPointsA
                : connectionPointsB;

            // We get the middle position (the average of the most upper and most lower element positions) of the reference connection point collection.
            int middleY = smallerConnColl.Aggregate(0, (total, cp) => total + cp.Position.Y) / smallerConnColl.Count;
            int posX = smallerConnColl.First().Position.X;

            // We sort the other connection points to the reference vertically accordingly.
            // We take only as many connection points as there are in the reference connection collection.
            // Sort them according to their position from the middle position outwards and then by their distance to the reference connection points
            // If we would do a simple sort by i.e. upper position then we could have a situation where we take one connection point from a collection which is not in order
            // Imagine c1 and c2 have one point each, c1 point is up left while c2's point is down on the lower right side, c3 has two points on the same level as c2's point
            // If we would take c3's points we would have c3 points index 0's point paired with c1's and c2's point paired with index 1's c3 point
            // But when we take the middle position of c1 there could be a c4 with points lying between the middle position of c1 but with higher Y position which would result in pairing c2 point with c4's point
            var sortedBiggerConnColl =
                biggerConnColl.OrderBy(cp => Math.Abs(cp.Position.Y - middleY)).ThenBy(cp => Math.Abs(cp.Position.X - posX)).Take(smallerConnColl.Count).OrderBy(cp => cp.Position.Y);

            // The reference (smaller) collection keeps its own order, while the other side is
            // trimmed and sorted by Y. Whichever side connectionPointsA was, it stays first in
            // each tuple, so callers can rely on Item1 coming from A and Item2 from B.
            IEnumerator<ConnectionPoint> enumA = smallerConnColl.Equals(connectionPointsA)
                ? smallerConnColl.GetEnumerator()
                : sortedBiggerConnColl.GetEnumerator();
            IEnumerator<ConnectionPoint> enumB = smallerConnColl.Equals(connectionPointsA)
                ? sortedBiggerConnColl.GetEnumerator()
                : smallerConnColl.GetEnumerator();
            while (enumA.MoveNext() && enumB.MoveNext())
            {
                pairedConnectionPoints.Add(new Tuple<ConnectionPoint, ConnectionPoint>(enumA.Current, enumB.Current));
            }

            return pairedConnectionPoints;
        }

        /// <summary>
        /// Sort the 2 collections of connection points by their elements vertical positions and pair them.
        /// </summary>
        /// <param name="connectionPointsA">A collection of connection points.</param>
        /// <param name="connectionPointsB">A collection of connection points.</param>
        /// <returns>Returns a collection of pairs of connection points.</returns>
        public static ICollection<Tuple<ConnectionPoint, ConnectionPoint>> PairConnectionPoints(
            ICollection<ConnectionPoint> connectionPointsA,
            ICollection<ConnectionPoint> connectionPointsB)
        {
            var pairedConnectionPoints = new List<Tuple<ConnectionPoint, ConnectionPoint>>();

            IEnumerator<ConnectionPoint> enumA = connectionPointsA.GetEnumerator();
            IEnumerator<ConnectionPoint> enumB = connectionPointsB.GetEnumerator();

            // Pairing stops at the shorter collection. Extra points on the longer side are
            // dropped, and order follows each collection's own enumeration order.
            while (enumA.MoveNext() && enumB.MoveNext())
            {
                pairedConnectionPoints.Add(new Tuple<ConnectionPoint, ConnectionPoint>(enumA.Current, enumB.Current));
            }

            return pairedConnectionPoints;
        }

        public static ICollection<Tuple<ConnectionPoint, ConnectionPoint>> PairConnectionPointsOnPositionOf(
            IFuplaModel model,
            FuplaId contextPageId,
            IConnectableModelElement connectableElt,
            Point connectableEltsOffset,
            out ConnectabilityStatus connectStatus)
        {
            return PairConnectionPointsOnPositionOf(model, contextPageId,
                new List<IConnectableModelElement>() { connectableElt }, connectableEltsOffset, out connectStatus);
        }

        public static ICollection<Tuple<ConnectionPoint, ConnectionPoint>> PairConnectionPointsOnPositionOf(
            IFuplaModel model,
            FuplaId contextPageId,
            ICollection<FuplaId> connectableEltIds,
            Point connectableEltsOffset,
            out ConnectabilityStatus connectStatus)
        {
            var connectableEltsList = connectableEltIds.Select(id => model.GetElement<IConnectableModelElement>(id)).Where(element => element != null).ToList();
            return PairConnectionPointsOnPositionOf(model, contextPageId, connectableEltsList, connectableEltsOffset, out connectStatus);
        }


        private static ICollection<Tuple<ConnectionPoint, ConnectionPoint>> PairConnectionPointsOnPositionOf(
            IFuplaModel model,
            FuplaId contextPageId,
            ICollection<IConnectableModelElement> connectableElts,
            Point connectableEltsOffset,
            out ConnectabilityStatus connectStatus)
        {
            // The status starts as Valid and stays so when nothing is probed or every probe
            // succeeds.
            connectStatus = ConnectabilityStatus.Valid;

            var pairedConnectionPoints = new List<Tuple<ConnectionPoint, ConnectionPoint>>();

            List<ConnectionPoint> connPointsToMove = connectableElts.
                SelectMany(connElt => connElt.ConnectionPoints.EnumerateElements())
                .Where(cp => cp.AcceptsNewConnections)
                .ToList();
            if (!connPointsToMove.Any())
            {
                return pairedConnectionPoints;
            }


            FuplaPage page = model.GetElement<FuplaPage>(contextPageId);
            if (page == null)
            {
                return pairedConnectionPoints;
            }

            // Points belonging to the elements being moved are left out, so an element is never
            // paired with itself.
            IEnumerable<ConnectionPoint> pageConnPoints = page.EnumerateElements<IConnectableModelElement>()
                    .Where(elt => !connectableElts.Contains(elt))
                    .SelectMany(elt => elt.ConnectionPoints.EnumerateElements())
                    .Distinct()
                    .Where(cp => cp.AcceptsNewConnections);

            // When several free points share a position, only the first one enumerated is kept for
            // that spot.
            var locationToConnectableConn = new Dictionary<Point, ConnectionPoint>();
            foreach (ConnectionPoint cp in pageConnPoints)
            {
                if (!locationToConnectableConn.ContainsKey(cp.Position))
                {
                    locationToConnectableConn.Add(cp.Position, cp);
                }
            }

            if (locationToConnectableConn.Any())
            {
                foreach (ConnectionPoint connToProbe in connPointsToMove)
                {
                    ConnectionPoint connectablePoint;
                    // A moved point at position P is matched against a page point at P plus the
                    // offset. For example, a point at (3,5) with offset (2,0) probes position
                    // (5,5).
                    if (locationToConnectableConn.TryGetValue(connToProbe.Position + (Size)connectableEltsOffset, out connectablePoint))
                    {
                        // A pair is only checked for connectability if at least one side is a
                        // network end; otherwise it is treated as Invalid. Any failure overwrites
                        // connectStatus, so the reported status is the last failure seen, even if
                        // other pairs were accepted.
                        ConnectabilityStatus connStatus = (connectablePoint.IsNetworkEnd || connToProbe.IsNetworkEnd)
                            ? GridPageHelper.AreConnectable(model, new GridPartInfo(connToProbe), new GridPartInfo(connectablePoint))
                            : ConnectabilityStatus.Invalid;

                        if (connStatus == ConnectabilityStatus.Valid)
                        {
                            // We need to keep the order of the conn points who should correspond with the PE of the F_BOX
                            pairedConnectionPoints.Add(new Tuple<ConnectionPoint, ConnectionPoint>(connToProbe, connectablePoint));
                        }
                        else
                        {
                            connectStatus = connStatus;
                        }
                    }
                }
            }

            return pairedConnectionPoints;
        }

        /// <summary>
        /// Returns the connected lines of the connection points of the given element.
        /// </summary>
        /// <param name="connectableElt">A connectable element.</param>
        /// <returns>Returns a collection of the lines.</returns>
        public static ICollection<Line> GetConnectedLines(IConnectableModelElement connectableElt)
        {
            return
                connectableElt.ConnectionPoints.EnumerateElements()
                    .Where(cp => cp.IsConnected)
                    .SelectMany(connPt => connPt.ConnectedElements.EnumerateElements<Line>()).ToList();
        }

        /// <summary>
        /// Generates possible output connectors position which are opposite of the given element. The rule are :
        /// 1. the connectors must not collide with any other element of the model
        /// 2. the connectors are placed on 1 grid spot horizontally from the connection points
        /// 3. they are placed vertically the closest possible to the connection points 
        /// </summary>
        /// <param name="model">Current FuplaModel.</param>
        /// <param name="connectableElt">A connectable element in the grid.</param>
        /// <param name="connectorSize">The size of the connector component.</param>
        /// <param name="outputConn">Tell whether the destination connector will be an output connector or not.</param>
        /// <returns>Returns a collection of new connectors position.</returns>
        public static ICollection<Point> GenerateNewConnectorsPosition(IFuplaModel model, IConnectableModelElement connectableElt, Size connectorSize,
            bool outputConn)
        {
            var connectorsToGenerate = new List<Point>();

            List<ConnectionPoint> connectionPoints = outputConn
                ? connectableElt.ConnectionPoints.EnumerateElements().Where(cp => cp is InputConnectionPoint).ToList()
                    // We consider that the left side are the input connection points and we generate the new connectors from right to left
                : connectableElt.ConnectionPoints.EnumerateElements().Where(cp => cp is OutputConnectionPoint).ToList();
            // we consider that the right side are the output connection points

            List<ConnectionPoint> freeConnectionPoints = connectionPoints.Where(cp => cp.AcceptsNewConnections).ToList();
            if (freeConnectionPoints.Count == 0)
            {
                return connectorsToGenerate;
            }

            InstanciationContext context = new InstanciationContext(model, connectableElt.Id);
            FuplaElementLocator elementLocator = new FuplaElementLocator(context.Page);

            Point referencePos = freeConnectionPoints.First().Position;
            // The connector is placed one grid step outside the first free point: to the left for
            // output connectors, to the right otherwise. The X position of that first free point
            // is used for all the others as well.
            int closestSide = referencePos.X + (outputConn ? -DEFAULT_VERTICAL_CONNECTOR_DISTANCE : DEFAULT_VERTICAL_CONNECTOR_DISTANCE);
            // Room left on that side: the column itself when going left, or the grid width minus
            // the column when going right. If it is smaller than the connector width, nothing
            // fits.
            int distanceFromClosestSide = outputConn ? closestSide : context.Page.GridWidth - closestSide;
            if (distanceFromClosestSide < connectorSize.Width)
            {
                // no place to connect anything on this side
                return connectorsToGenerate;
            }

            // A left-side connector extends leftward, so its rectangle starts one width before
            // closestSide. The returned point, however, is still closestSide.
            int connectorPositionX = closestSide + (outputConn ? -connectorSize.Width : 0);

            foreach (ConnectionPoint connPoint in freeConnectionPoints)
            {
                Rect connectorRect = new Rect(connectorPositionX, connPoint.Position.Y, connectorSize.Width, connectorSize.Height);
                if (!elementLocator.HasCollision(connectorRect, CollisionLayer.Layer0))
                {
                    connectorsToGenerate.Add(new Point(closestSide, connPoint.Position.Y));
                }
            }

            return connectorsToGenerate;
        }

        /// <summary>
        /// Pair the connection points in the area of the given connection point which are free with the matching symbols.
        /// </summary>
        /// <param name="model">The current FuplaModel.</param>
        /// <param name="fromConnectionPoint">The connection point the database element needs to be connected to.</param>
        /// <param name="connectorSize">The size of the connector.</param>
        /// <param name="matchingSymbols">A collection of matching symbols.</param>
        /// <returns>A collection of position, connection point, symbols info triples.</returns>
        public static ICollection<Tuple<Point, ConnectionPoint, SymbolInfo>> PairFreeConnectionPointsAndSymbols(IFuplaModel model,
            ConnectionPoint fromConnectionPoint, Size connectorSize, ICollection<SymbolInfo> matchingSymbols)
        {
            var matchingPoints = new List<Tuple<Point, ConnectionPoint, SymbolInfo>>();

            bool reachedFromConnPoint = false;

            // Get the size according to the element to which the new connector needs to be added
            IConnectableModelElement fromParentElt = fromConnectionPoint.Owner;

            IEnumerator<SymbolInfo> enumSym = matchingSymbols.GetEnumerator();
            if (enumSym.MoveNext())
            {

                // The probe side is chosen by virtual IO type (any input kind counts as input),
                // not by the IsInput flag.
                bool isInputConnPoint = IsVirtualInput(fromConnectionPoint);
                // Get the connection points of the component it is linked to
                var context = new InstanciationContext(model, fromParentElt.Id);
                FuplaElementLocator elementLocator = new FuplaElementLocator(context.Page);

                IEnumerable<ConnectionPoint> connectionPointsToProbe = null;
                if (fromConnectionPoint.IsConstructionPoint)
                {
                    // Only explore further to up or down ;)
                    connectionPointsToProbe = elementLocator.EnumerateConnectionPointsVerticallyFrom(fromConnectionPoint)
                        .Where(cp => cp.AcceptsNewConnections)
                        .OrderBy(conn => { var connPos = conn.Position; return Math.Abs(connPos.X - fromConnectionPoint.Position.X); })
                        .ThenBy(conn => conn.Position.Y);
                }
                else
                {
                    connectionPointsToProbe = fromParentElt.ConnectionPoints.EnumerateElements().Where(cp => isInputConnPoint == IsVirtualInput(cp));
                }

                // Points before fromConnectionPoint are skipped. Scanning begins at
                // fromConnectionPoint itself, and it is included if still free. If it never
                // appears in the sequence, nothing is matched.
                foreach (ConnectionPoint connPoint in connectionPointsToProbe)
                {
                    // Filter out the visited ones
                    if (connPoint == fromConnectionPoint)
                    {
                        reachedFromConnPoint = true;
                    }

                    if (reachedFromConnPoint && connPoint.AcceptsNewConnections)
                    {
                        NetworkMediaType networkMediaType = SymbolTypesConverter.ConvertToNetworkMediaType(enumSym.Current.MediaType);
                        NetworkMediaType networkConnectionPointMediaType = NetworkHelper.FindNetworkMediaType(connPoint);
                        NetworkIoType networkConnectionPointMeaning = NetworkHelper.FindNetworkVirtualIoType(connPoint);

                        // Check if the media type of the symbol is compatible
                        if (!ConnectionPointHelper.AreCompatible(networkMediaType, networkConnectionPointMediaType) ||
                            !SymbolHelper.AreCompatible(enumSym.Current.MediaType,
                            NetworkIoTypeHelper.InvertedIoType(networkConnectionPointMeaning)))
                        {
                            // With a single symbol, the first incompatible point ends the search.
                            // With several, the point is skipped and the same symbol is tried on
                            // the next point.
                            if (matchingSymbols.Count == 1)
                            {
                                break;
                            }

                            continue;
                        }

                        // Check if the new connector doesn't collide

                        // We move the component on only one direction, so we check that the closest connection point is compatible with
                        // what we're doing here
                        bool isInputLine = connPoint.IsConstructionPoint
                                               ? connPoint.ConnectedElements.EnumerateElements<Line>()
                                                                                      .All(line => LineHelper.GetSegmentDirectionUnderPosition(
                                                                                          connPoint.Position,
                                                                                          line) == ZALRIVO.PG5.Fupla.Services.Direction.Vertical)
                                               : true;

                        Point newConnectorPosition = new Point(connPoint.Position.X + (isInputLine ? (isInputConnPoint ? -DEFAULT_VERTICAL_CONNECTOR_DISTANCE : DEFAULT_VERTICAL_CONNECTOR_DISTANCE) : 0), connPoint.Position.Y);
                        var connectorRect = ConnectorInstanciationHelper.GetConnectorRect(newConnectorPosition, connectorSize.Width, connectorSize.Height,
                            isInputConnPoint);
                        if (!elementLocator.HasCollision(connectorRect, CollisionLayer.Layer0))
                        {
                            matchingPoints.Add(
                                new Tuple<Point, ConnectionPoint, SymbolInfo>(newConnectorPosition, connPoint, enumSym.Current));
                            // Check if there are more symbols otherwise stop
                            if (!enumSym.MoveNext())
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return matchingPoints;
        }

        public static ICollection<Tuple<Point, FuplaId, ItemId, SymbolInfo, bool>> PairNewOrExistingConnectorsAndSymbols(IFuplaModel model,
            Connector fromConnector, Size connectorSize, ICollection<SymbolInfo> matchingSymbols)
        {
            InstanciationContext context = new InstanciationContext(model, fromConnector.Id);
            return PairNewOrExistingConnectorsAndSymbols(context.Page, fromConnector.Position, connectorSize, fromConnector.ConnectionPoint.IsOutput, matchingSymbols);
        }

        public static ICollection<Tuple<Point, FuplaId, ItemId, SymbolInfo, bool>> PairNewOrExistingConnectorsAndSymbols(IFuplaModel model,
            FuplaId pageId, Point fromPosition, Size connectorSize, bool useOutputConnectors, ICollection<SymbolInfo> matchingSymbols)
        {
            InstanciationContext context = new InstanciationContext(model, pageId);
            return PairNewOrExistingConnectorsAndSymbols(context.Page, fromPosition, connectorSize, useOutputConnectors, matchingSymbols);
        }

        /// <summary>
        /// Pair the connection points in the area of the given connection point which are free with the matching symbols. 
        /// If no connection point exists at a specific position a new one if built and add to the pairs.
        /// </summary>
        /// <param name="page">The current Page.</param>
        /// <param name="fromPosition">The connection point the database element needs to be connected to.</param>
        /// <param name="connectorSize">The size of the connector.</param>
        /// <param name="useOutputConnectors">Define if the new connectors need to be output ones.</param>
        /// <param name="matchingSymbols">A collection of matching symbols.</param>
        /// <returns>A collection of position, connection point, symbols info triples.</returns>
        private static ICollection<Tuple<Point, FuplaId, ItemId, SymbolInfo, bool>> PairNewOrExistingConnectorsAndSymbols(FuplaPage page,
            Point fromPosition, Size connectorSize, bool useOutputConnectors, ICollection<SymbolInfo> matchingSymbols)
        {
            var pairedSymbols = new List<Tuple<Point, FuplaId, ItemId, SymbolInfo, bool>>();

            FuplaElementLocator elementLocator = new FuplaElementLocator(page);

            // Get the distance between the closest side of the grid area and the given position
            int closestSide = fromPosition.X;
            // Same room check as for new connectors: the column when going left, or the remaining
            // grid width when going right.
            int distance = useOutputConnectors ? closestSide : page.GridWidth - closestSide;
            if (distance < connectorSize.Width)
            {
                // no place to connect anything on this side
                return pairedSymbols;
            }

            IEnumerator<SymbolInfo> symEnum = matchingSymbols.GetEnumerator();
            if (!symEnum.MoveNext())
            {
                return pairedSymbols;
            }

            int attempts = 0;
            int zzzYPos = 0;
            // This probes one row per step downward from fromPosition.Y. It stops at the bottom of
            // the grid, at a non-connector obstacle, or when the symbols run out. The loop also
            // ends if a symbol entry is null.
            for (; symEnum.Current != null; zzzYPos++)
            {
                attempts++;

                int probeY = fromPosition.Y + zzzYPos;
                if (probeY >= page.GridHeight)
                {
                    break;
                }

                // Compute the new connection point 
                var newConnPointPos = new Point(fromPosition.X, probeY);

                FuplaId connectableParentEltId = (FuplaId)0;
                ItemId connectableItemId = (ItemId)0;
                bool isOutput = useOutputConnectors;

                var probeConnectorRect = ConnectorInstanciationHelper.GetConnectorRect(new Point(fromPosition.X, probeY), connectorSize.Width, connectorSize.Height, useOutputConnectors);
                IModelElement collidedEl = elementLocator.EnumerateCollisions(probeConnectorRect, CollisionLayer.Layer0).FirstOrDefault();
                if (collidedEl != null)
                {
                    if (!(collidedEl is Connector))
                    {
                        // Not a connector
                        // Can't add a new connector at this spot, we can only stop here
                        break;
                    }

                    var collidedConnector = (Connector)collidedEl;

                    // An existing connector can be reused only if it accepts this symbol's media.
                    // Otherwise the single-symbol case stops, and the multi-symbol case tries the
                    // same symbol one row lower.
                    if (!collidedConnector.IsCompatibleSymbolMedia((FuplaId)0, (ItemId)0, symEnum.Current.MediaType))
                    {
                        if (matchingSymbols.Count == 1)
                        {
                            break;
                        }

                        continue;
                    }

                    // The ids of a reused connector are returned. For a new connector both ids
                    // stay 0, and the last item gives the chosen direction.
                    connectableParentEltId = collidedConnector.Id;
                    connectableItemId = collidedConnector.ConnectionPoint.ItemId;
                }
                else // there is no connector
                {
                    // The first row probed for each symbol is skipped when it is empty. So with no
                    // obstacles, the first symbol lands at fromPosition.Y + 1, and each later
                    // symbol lands two rows below the previous one.
                    if (attempts < 2) // We leave a 1 grid distance from end of text and beginning of connector
                    {
                        continue;
                    }

                    // We invert the connector direction if the virtual element is not compatible with the symbol we want to connect
                    // meaning a variable cannot link to an input, as inputs are links themselves, and also input symbols cannot connect
                    // to a normal connection point as normal connection points are set as sources
                    NetworkIoType networkVirtElementType = useOutputConnectors ? NetworkIoType.Source : NetworkIoType.Destination;
                    if (!SymbolHelper.AreCompatible(symEnum.Current.MediaType, networkVirtElementType))
                    {
                        networkVirtElementType = NetworkIoTypeHelper.InvertedIoType(networkVirtElementType);
                        isOutput = !isOutput;

                        // If neither direction suits the symbol, that row is left empty and the
                        // same symbol is tried lower down.
                        if (!SymbolHelper.AreCompatible(symEnum.Current.MediaType, networkVirtElementType))
                        {
                            continue;
                        }
                    }
                }

                pairedSymbols.Add(new Tuple<Point, FuplaId, ItemId, SymbolInfo, bool>(newConnPointPos, connectableParentEltId, connectableItemId, symEnum.Current, isOutput));

                // Check if there are more symbols otherwise stop
                if (!symEnum.MoveNext())
                {
                    break;
                }
                else
                {
                    // reset attempts for the next symbol
                    attempts = 0;
                }
            }

            return pairedSymbols;
        }

        /// <summary>
        /// Pair the constant fields of the given FBox and the matching symbols from a given field.
        /// </summary>
        /// <param name="model">The current FuplaModel.</param>
        /// <param name="fboxId">The FBox container.</param>
        /// <param name="fromItemId">The item from wich we want the matching fields.</param>
        /// <param name="matchingSymbols">A collection of matching symbols.</param>
        /// <returns>A collection of itemId, symbols info pairs.</returns>
        public static ICollection<Tuple<ItemId, SymbolInfo>> PairFBoxConstantFieldsAndSymbols(IFuplaModel model,
            FuplaId fboxId, ItemId fromItemId, ICollection<SymbolInfo> matchingSymbols)
        {
            var matchingItems = new List<Tuple<ItemId, SymbolInfo>>();

            bool reachedFromConnPoint = false;

            // Get the FBox from the model
            FBox fbox = model.GetElement<FBox>(fboxId);
            if (fbox == null)
            {
                return matchingItems;
            }

            IEnumerator<SymbolInfo> enumSym = matchingSymbols.GetEnumerator();
            if (enumSym.MoveNext())
            {
                // Get the constant fields of the FBox
                foreach (FBoxConstParam cmtParam in fbox.ConstantParams.Values)
                {
                    // Filter out the visited ones
                    if (cmtParam.ItemId == fromItemId)
                    {
                        reachedFromConnPoint = true;
                    }

                    if (!reachedFromConnPoint)
                    {
                        continue;
                    }

                    if (!model.IsCompatibleSymbolMedia(fboxId, cmtParam.ItemId, enumSym.Current.MediaType))
                    {
                        if (matchingSymbols.Count == 1)
                        {
                            break;
                        }

                        continue;
                    }

                    matchingItems.Add(new Tuple<ItemId, SymbolInfo>(cmtParam.ItemId, enumSym.Current));

                    // Check if there are more symbols otherwise stop
                    if (!enumSym.MoveNext())
                    {
                        break;
                    }
                }
            }

            return matchingItems;
        }

        /// <summary>
        /// Gets free ConnectionPoints of a bus requested.
        /// </summary>
        /// <param name="connectionPoint">The ConnectionPoint where the search starts.</param>
        /// <param name="mediaTypeFilter">The NetworkMediaType to search for.</param>
        /// <param name="maxReturnedPoints">The maximum numbers of returned ConnectionPoints.</param>
        /// <param name="model">The model.</param>
        /// <returns>The list of found ConnectionPoints.</returns>
        public static ICollection<ConnectionPoint> GetFreeBusConnectionPoints(ConnectionPoint connectionPoint,
            NetworkMediaType mediaTypeFilter, int maxReturnedPoints, IFuplaModel model)
        {
            IEnumerable<ConnectionPoint> connectionPoints;
            // For connectors and construction points, the search runs vertically on the page,
            // sorted top to bottom and then by horizontal distance. For other owners, it uses the
            // owner's own points at or below the start with the same output direction.
            if (connectionPoint.Owner is Connector || connectionPoint.Owner is ConstructionPoint)
            {
                var result = new List<ConnectionPoint>();

                var context = new InstanciationContext(model, connectionPoint.Owner.Id);
                if (context.Page == null)
                {
                    return result;
                }

                var elementLocator = new FuplaElementLocator(context.Page);

                connectionPoints = elementLocator.EnumerateConnectionPointsVerticallyFrom(connectionPoint)
                    .Where(
                        cp =>
                            cp.AcceptsNewConnections &&
                            ConnectionPointHelper.AreCompatible(NetworkHelper.FindNetworkMediaType(cp), mediaTypeFilter))
                    .OrderBy(conn => conn.Position.Y).ThenBy(conn => { var connPos = conn.Position; return Math.Abs(connPos.X - connectionPoint.Position.X); });
            }
            else
            {
                connectionPoints = connectionPoint.Owner.ConnectionPoints.EnumerateElements().Where(
                    cp =>
                    {
                        var cpPos = cp.Position;
                        return cpPos.Y >= connectionPoint.Position.Y &&
                            cp.IsOutput == connectionPoint.IsOutput &&
                            cp.AcceptsNewConnections &&
                            ConnectionPointHelper.AreCompatible(NetworkHelper.FindNetworkMediaType(cp), mediaTypeFilter);
                    });
            }

            // Zero or a negative value means no limit.
            if (maxReturnedPoints > 0)
            {
                connectionPoints = connectionPoints.Take(maxReturnedPoints);
            }

            return connectionPoints.ToList();
        }

        public static bool IsVirtualInput(ConnectionPoint point)
        {
            NetworkIoType type = NetworkHelper.FindNetworkVirtualIoType(point);
            return type.NormalizedIoType() == NetworkIoType.DiIn;
        }
    }
}
