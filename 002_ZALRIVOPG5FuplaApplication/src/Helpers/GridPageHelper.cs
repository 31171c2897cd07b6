/*
 * Answers grid-level questions for a page editor: which part of an element sits at a grid point,
 * whether two such parts or a set of networks may be joined, and which connectors a page lacks or
 * could gain. GetGridElementPartInfo turns a point into a GridPartInfo, either from a known
 * element id or by locating the first element at the point on a collision layer. AreConnectable
 * then compares two such parts, trying each one-way rule before a symmetric fallback. The
 * connectability checks share two rules: media types must pass
 * ConnectionPointHelper.AreCompatible, and an exclusive output may not meet any other output. All
 * members are static and the class holds no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ZALRIVO.PG5.Fupla.Application.CollisionHandling;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.CoreGraphic;
using Point = ZALRIVO.PG5.Fupla.Services.BasicTypes.Point;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Model.Helpers;

namespace ZALRIVO.PG5.Fupla.Application.Helpers
{
    public class GridPageHelper
    {
        /// <summary>
        /// Resolves in a fixed order: a pin of a connectable element at the point wins, then a
        /// Line's start or end point, then the Line's interior, and finally a part holding only the
        /// grid point.
        /// </summary>
        public static GridPartInfo GetGridElementPartInfo(IFuplaModel model, FuplaId elementId, Point gridPoint)
        {
            IConnectableModelElement connElement = model.GetElement<IConnectableModelElement>(elementId);
            if (connElement != null)
            {
                foreach (ConnectionPoint cp in connElement.ConnectionPoints)
                {
                    if (cp.Position == gridPoint)
                        return new GridPartInfo(cp);
                }
            }

            // Also reached when the element is connectable but has no pin at the point; for a Line
            // whose endpoints don't match, the point is taken as lying on the line without a
            // further test.
            Line line = model.GetElement<Line>(elementId);
            if (line != null)
            {
                Point p = line.ConnectionStart.Position;
                if (p.Equals(gridPoint))
                    return new GridPartInfo(line.ConnectionStart);
                if (line.ConnectionEnd.Position.Equals(gridPoint))
                    return new GridPartInfo(line.ConnectionEnd);
                return new GridPartInfo(line, gridPoint); // point is on interior of the line
            }

            return new GridPartInfo(gridPoint);
        }

        /// <summary>
        /// Locates the element itself: with no page, or nothing found on the given layer, it
        /// returns a point-only part; otherwise the first element the locator yields is resolved
        /// through the id-based overload, so with overlapping elements the locator's order decides.
        /// </summary>
        public static GridPartInfo GetGridElementPartInfo(InstanciationContext context, CollisionLayer layer, Point gridPoint)
        {
            if (context.Page == null)
                return new GridPartInfo(gridPoint);

            FuplaElementLocator locator = new FuplaElementLocator(context.Page);
            IModelElement element = locator.EnumerateElementsAt(gridPoint, layer).FirstOrDefault();

            if (element == null)
                return new GridPartInfo(gridPoint);

            return GetGridElementPartInfo(context.Model, element.Id, gridPoint);
        }

        /// <summary>
        /// Checks whether two network-part can be connected.
        /// </summary>
        public static ConnectabilityStatus AreConnectable(IFuplaModel model, GridPartInfo partA, GridPartInfo partB)
        {
            // Check whether they are part of the same network
            if (partA.NetworkId != FuplaId.InvalidId && partB.NetworkId != FuplaId.InvalidId)
            {
                // Two parts already in the same valid network are never joined again; if either id
                // is invalid this test is skipped.
                if (partA.NetworkId == partB.NetworkId)
                    return ConnectabilityStatus.Invalid;
            }

            // Invalid from one stage hands over to the next, while any other result, including an
            // incompatibility, is final. Example: A is a line interior and B a free connection
            // point, so A→B returns Invalid and B→A applies the free-point rule.
            ConnectabilityStatus status = checkUnidirectionalConnectability(model, partA, partB);
            if (status == ConnectabilityStatus.Invalid)
                status = checkUnidirectionalConnectability(model, partB, partA);
            if (status == ConnectabilityStatus.Invalid)
                status = checkConnectability(model, partA, partB); // fallback if neither direction applies

            return status;
        }

        /// <summary>
        /// One-way rules: a free connection point onto a line interior is checked against the
        /// line's network, IO first and then media; a part of type None onto a line or free
        /// connection point is Valid with no further test; anything else is Invalid so the caller
        /// tries the next stage.
        /// </summary>
        private static ConnectabilityStatus checkUnidirectionalConnectability(IFuplaModel model, GridPartInfo fromPart, GridPartInfo toPart)
        {
            // Check if a free connection point is to be connected to the interior of a line
            if (fromPart.ElementType == LogicalElement.FreeConnectionPoint && toPart.ElementType == LogicalElement.Line)
            {
                // A missing network yields Invalid rather than an error, which lets AreConnectable
                // fall through to the other direction and the symmetric check.
                Network otherNetwork = model.GetElement<Network>(toPart.Line.NetworkId);
                if (otherNetwork == null)
                    return ConnectabilityStatus.Invalid;

                if (!areIoTypesCompatible(model, fromPart.ConnectionPoint, otherNetwork))
                    return ConnectabilityStatus.IncompatibleNetworks;

                if (!areMediaTypesCompatible(fromPart.ConnectionPoint, otherNetwork.GetMediaType()))
                    return ConnectabilityStatus.IncompatibleMediaTypes;

                return ConnectabilityStatus.Valid;
            }

            // Check for a dangling part
            if (fromPart.ElementType == LogicalElement.None)
            {
                if (toPart.ElementType == LogicalElement.Line || toPart.ElementType == LogicalElement.FreeConnectionPoint)
                    return ConnectabilityStatus.Valid;
            }

            return ConnectabilityStatus.Invalid;
        }

        /// <summary>
        /// Internal for checking connectability that is interchangeable.
        /// </summary>
        private static ConnectabilityStatus checkConnectability(IFuplaModel model, GridPartInfo partA, GridPartInfo partB)
        {
            // Symmetric rules: two connection points are compared by IO type and then media type,
            // so when both fail IncompatibleNetworks is reported.
            if (partA.ConnectionPoint != null && partB.ConnectionPoint != null)
            {
                if (!areIoTypesCompatible(model, partA.ConnectionPoint, partB.ConnectionPoint))
                    return ConnectabilityStatus.IncompatibleNetworks;
                if (!areMediaTypesCompatible(partA.ConnectionPoint, partB.ConnectionPoint))
                    return ConnectabilityStatus.IncompatibleMediaTypes;

                return ConnectabilityStatus.Valid;
            }

            // Check whether two lines should be connected
            if (partA.ElementType == LogicalElement.Line && partB.ElementType == LogicalElement.Line)
            {
                Network networkA = model.GetElement<Network>(partA.Line.NetworkId);
                Network networkB = model.GetElement<Network>(partB.Line.NetworkId);
                if (networkA == null || networkB == null)
                    return ConnectabilityStatus.Invalid;

                // Rejected when one network has an exclusive output and the other has any output,
                // in either order.
                if (networkA.HasExclusiveOutputConnected(true) && networkB.HasOutputConnected(true) || networkA.HasOutputConnected(true) && networkB.HasExclusiveOutputConnected(true))
                    return ConnectabilityStatus.IncompatibleNetworks;
                if (!ConnectionPointHelper.AreCompatible(networkA.GetMediaType(), networkB.GetMediaType()))
                    return ConnectabilityStatus.IncompatibleMediaTypes;

                return ConnectabilityStatus.Valid;
            }

            return ConnectabilityStatus.Invalid;
        }

        /// <summary>
        /// The points' own media types are used only when both are defined; if either is Undefined,
        /// the media types found for each point's network are compared instead, even for the side
        /// that was defined.
        /// </summary>
        private static bool areMediaTypesCompatible(ConnectionPoint connPointA, ConnectionPoint connPointB)
        {
            // Check for compute-compatibility using more import media type
            if (connPointA.MediaType != NetworkMediaType.Undefined && connPointB.MediaType != NetworkMediaType.Undefined)
                return ConnectionPointHelper.AreCompatible(connPointA.MediaType, connPointB.MediaType);

            NetworkMediaType networkMediaTypeA = NetworkHelper.FindNetworkMediaType(connPointA);
            NetworkMediaType networkMediaTypeB = NetworkHelper.FindNetworkMediaType(connPointB);

            return ConnectionPointHelper.AreCompatible(networkMediaTypeA, networkMediaTypeB);
        }

        /// <summary>
        /// Same rule for a point against an already known network media type: the point's own type
        /// if defined, else the one found for its network.
        /// </summary>
        private static bool areMediaTypesCompatible(ConnectionPoint connPoint, NetworkMediaType networkMediaType)
        {
            // Check for compute-compatibility using more import media type
            if (connPoint.MediaType != NetworkMediaType.Undefined)
                return ConnectionPointHelper.AreCompatible(connPoint.MediaType, networkMediaType);

            NetworkMediaType networkMediaType2 = NetworkHelper.FindNetworkMediaType(connPoint);

            return ConnectionPointHelper.AreCompatible(networkMediaType2, networkMediaType);
        }

        /// <summary>
        /// An input on either side always makes the pair compatible. Otherwise false when one side
        /// has an exclusive output and the other any output; for example an exclusive output with a
        /// plain output fails, two plain outputs pass.
        /// </summary>
        private static bool areIoTypesCompatible(IFuplaModel model, ConnectionPoint connPointA, ConnectionPoint connPointB)
        {
            if (connPointA.IsInput || connPointB.IsInput)
                return true;

            if (hasExclusiveOutputConnected(model, connPointA) && hasOutputConnected(model, connPointB) || hasOutputConnected(model, connPointA) && hasExclusiveOutputConnected(model, connPointB))
                return false;

            return true;
        }

        /// <summary>
        /// Model-free variant of the same rule: for points without a defined IO type it inspects
        /// the end points that NetworkHelper finds, passing ignoreLines through so those lines can
        /// be left out of the search.
        /// </summary>
        public static bool AreIoTypesCompatible(ConnectionPoint connPointA, ConnectionPoint connPointB, ICollection<FuplaId> ignoreLines = null)
        {
            if (connPointA.IsInput || connPointB.IsInput)
                return true;

            if (hasExclusiveOutputConnected(connPointA, ignoreLines) && hasOutputConnected(connPointB, ignoreLines))
                return false;

            if (hasOutputConnected(connPointA, ignoreLines) && hasExclusiveOutputConnected(connPointB, ignoreLines))
                return false;

            return true;
        }

        /// <summary>
        /// Point-against-network form of the output rule; only the point's input flag
        /// short-circuits, not the network's.
        /// </summary>
        private static bool areIoTypesCompatible(IFuplaModel model, ConnectionPoint connPoint, Network network)
        {
            if (connPoint.IsInput)
                return true;

            if (hasExclusiveOutputConnected(model, connPoint) && network.HasOutputConnected(true) || hasOutputConnected(model, connPoint) && network.HasExclusiveOutputConnected(true))
                return false;

            return true;
        }

        /// <summary>
        /// A point with a defined IO type answers for itself; otherwise its network decides, and a
        /// network not found in the model counts as having no exclusive output.
        /// </summary>
        private static bool hasExclusiveOutputConnected(IFuplaModel model, ConnectionPoint connPoint)
        {
            if (connPoint.IoType != NetworkIoType.Undefined)
                return connPoint.IsExclusiveOutput;

            Network network = model.GetElement<Network>(connPoint.NetworkId);
            if (network == null)
                return false;

            return network.HasExclusiveOutputConnected(true);
        }

        /// <summary>
        /// Without a model, looks through the network end points found from this point, skipping
        /// ignoreLines.
        /// </summary>
        private static bool hasExclusiveOutputConnected(ConnectionPoint connPoint, ICollection<FuplaId> ignoreLines = null)
        {
            if (connPoint.IoType != NetworkIoType.Undefined)
                return connPoint.IsExclusiveOutput;

            return NetworkHelper.FindNetworkEndPoints(connPoint, ignoreLines).Any(cp => cp.IsExclusiveOutput);
        }

        /// <summary>
        /// Same fallback as for exclusive outputs: own IO type if defined, else the network's
        /// answer, else false.
        /// </summary>
        private static bool hasOutputConnected(IFuplaModel model, ConnectionPoint connPoint)
        {
            if (connPoint.IoType != NetworkIoType.Undefined)
                return connPoint.IsOutput;

            Network network = model.GetElement<Network>(connPoint.NetworkId);
            if (network == null)
                return false;

            return network.HasOutputConnected(true);
        }

        /// <summary>
        /// Model-free form: true if any end point found from this point is an output.
        /// </summary>
        private static bool hasOutputConnected(ConnectionPoint connPoint, ICollection<FuplaId> ignoreLines = null)
        {
            if (connPoint.IoType != NetworkIoType.Undefined)
                return connPoint.IsOutput;

            return NetworkHelper.FindNetworkEndPoints(connPoint, ignoreLines).Any(cp => cp.IsOutput);
        }

        /// <summary>
        /// Enumerates all unused connectors on the page with the specified <paramref name="pageId"/>.
        /// </summary>
        public static IEnumerable<Connector> EnumerateUnusedConnectors(IFuplaModel model, FuplaId pageId)
        {
            // Runs lazily as an iterator, so the page lookup happens only when the sequence is
            // enumerated; a missing page gives an empty sequence.
            FuplaPage page = model.GetElement<FuplaPage>(pageId);
            if (page == null)
                yield break;

            foreach (Connector conn in page.EnumerateChildElements<Connector>())
            {
                // A connector counts as unused only when its pin is unconnected and it links to no
                // element.
                if (!conn.ConnectionPoint.IsConnected && conn.LinkedElementId == FuplaId.InvalidId)
                    yield return conn;
            }
        }

        /// <summary>
        /// Generates connectors to be placed onto the sides of a page. Only those positions are considered where the space is free.
        /// </summary>
        /// <param name="model">The fupla-model.</param>
        /// <param name="pageId">Id of the page to generate connectors for.</param>
        /// <param name="positionFromBorder">Coordinate from the page-border where connectors are to be generated.</param>
        /// <param name="connectorWidth">Width of generated connectors.</param>
        public static ICollection<Connector> GenerateSideConnectors(IFuplaModel model, FuplaId pageId, uint positionFromBorder, uint connectorWidth)
        {
            // A missing page gives an empty list rather than null.
            FuplaPage page = model.GetElement<FuplaPage>(pageId);
            if (page == null)
                return new List<Connector>(); // just return empty list

            FuplaElementLocator locator = new FuplaElementLocator(page);
            List<Connector> connectors = new List<Connector>();

            // Tries every odd row from 1 below GridHeight, one candidate near each side: x =
            // positionFromBorder on the left and GridWidth - positionFromBorder on the right. For
            // GridHeight 6 that is rows 1, 3 and 5, so at most six connectors.
            for (int y = 1; y < page.GridHeight; y += 2)
            {
                Point pos = new Point((int)positionFromBorder, y);
                // The connector is built before the collision test because the test needs its
                // bounding rectangle and layer; a colliding candidate is just left out of the
                // result.
                Connector newConnector = model.CreateSymbolConnector(pos, connectorWidth, true, 0);
                if (!locator.HasCollision(newConnector.BoundingRect, newConnector.Layer))
                    connectors.Add(newConnector);

                pos = new Point((int)(page.GridWidth - positionFromBorder), y);
                newConnector = model.CreateSymbolConnector(pos, connectorWidth, false, 0);
                if (!locator.HasCollision(newConnector.BoundingRect, newConnector.Layer))
                    connectors.Add(newConnector);
            }

            return connectors;
        }

        /// <summary>
        /// Counts networks with an exclusive output and, among the rest, those with any output;
        /// more than one exclusive, or an exclusive together with an ordinary output, fails.
        /// Example: exclusive, plain, output gives 1 and 1, so IncompatibleNetworks. An empty
        /// sequence is Valid.
        /// </summary>
        public static ConnectabilityStatus AreConnectable(IEnumerable<Network> networks)
        {
            int exclusiveOutputs = 0;
            int outputs = 0;
            NetworkMediaType mediaType = NetworkMediaType.Undefined;

            foreach (Network network in networks)
            {
                if (network.HasExclusiveOutputConnected(false)) exclusiveOutputs++;
                else if (network.HasOutputConnected(false)) outputs++;

                NetworkMediaType newMediaType = network.GetMediaType();
                if (!ConnectionPointHelper.AreCompatible(newMediaType, mediaType))
                    return ConnectabilityStatus.IncompatibleMediaTypes;

                // The last defined media type seen becomes the reference for the next network.
                if (newMediaType != NetworkMediaType.Undefined)
                    mediaType = newMediaType;

                // Tested after each network so it stops at the first violation; a media mismatch
                // on that same network is reported before it.
                if (exclusiveOutputs > 1 || (exclusiveOutputs > 0 && outputs > 0))
                    return ConnectabilityStatus.IncompatibleNetworks;
            }

            return ConnectabilityStatus.Valid;
        }

        /// <summary>
        /// Each target network is checked for media and then IO compatibility, returning at the
        /// first failure; no targets means Valid.
        /// </summary>
        public static ConnectabilityStatus AreConnectable(IFuplaModel model, ConnectionPoint connPoint, IEnumerable<Network> targetNetworks)
        {
            foreach (Network network in targetNetworks)
            {
                if (!areMediaTypesCompatible(connPoint, network.GetMediaType()))
                    return ConnectabilityStatus.IncompatibleMediaTypes;
                if (!areIoTypesCompatible(model, connPoint, network))
                    return ConnectabilityStatus.IncompatibleNetworks;
            }

            return ConnectabilityStatus.Valid;
        }

        /// <summary>
        /// Returns the id of the first FBox on the page that has a pin at exactly this position, or
        /// InvalidId when the page is missing or no box matches.
        /// </summary>
        public static FuplaId FindFBoxId(IFuplaModel model, FuplaId pageId, Point connectionPointPosition)
        {
            FuplaPage page = model.GetElement<FuplaPage>(pageId);
            if (page == null)
                return FuplaId.InvalidId;

            foreach (FBox fbox in page.EnumerateElements<FBox>())
            {
                ConnectionPoint point = fbox.ConnectionPoints.EnumerateElements().FirstOrDefault(cp => cp.Position == connectionPointPosition);
                if (point != null)
                    return fbox.Id;
            }

            return FuplaId.InvalidId;
        }
    }
}
