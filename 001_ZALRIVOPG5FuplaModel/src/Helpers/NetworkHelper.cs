using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Model.Core.Visitors;
using ZALRIVO.PG5.Fupla.Services.DataStructures;
using ZALRIVO.PG5.Fupla.Services.Helpers;

namespace ZALRIVO.PG5.Fupla.Model.Helpers
{
    public static class NetworkHelper
    {
        #region network media type methods

        public static NetworkMediaType FindNetworkMediaType(IFuplaModel model, INetworkModelElement networkElt)
        {
            return FindNetworkMediaType(model, networkElt.NetworkId);
        }

        public static NetworkMediaType FindNetworkMediaType(IFuplaModel model, FuplaId networkId)
        {
            Network refNetwork = model.GetElement<Network>(networkId);
            // A network id that resolves to no Network gives Undefined rather than failing.
            return refNetwork != null ? refNetwork.GetMediaType() : NetworkMediaType.Undefined;
        }

        public static NetworkMediaType FindNetworkMediaType(ConnectionPoint connectionPoint)
        {
            // A media type set on the point itself takes precedence over anything found by walking
            // the network.
            if (connectionPoint.MediaType != NetworkMediaType.Undefined)
                return connectionPoint.MediaType;

            var mediaType = FindNetworkMediaType(FindNetworkEndPoints(connectionPoint));

            return mediaType;
        }

        public static NetworkMediaType FindNetworkMediaTypeExcluding(ConnectionPoint connectionPoint)
        {
            // The point itself is left out, so the result comes only from the other endpoints of
            // its network. If no other endpoint has a media type, the result is Undefined.
            var mediaType = FindNetworkMediaType(FindNetworkEndPoints(connectionPoint).Where(cp => cp != connectionPoint));

            return mediaType;
        }

        /// <summary>
        /// search and returns all the endpoints connected to the parameter endpoint
        /// </summary>
        public static IEnumerable<ConnectionPoint> FindNetworkEndPoints(ConnectionPoint fromConnectionPoint, ICollection<FuplaId> ignoreLines = null)
        {
            // Breadth-first walk from the start point. A point that is a network end is collected
            // but not expanded further, so the walk stops at block pins.
            var activePoints = new HashSet<ConnectionPoint>() {fromConnectionPoint};
            var visitedPoints = new HashSet<ConnectionPoint>();
            var nextActivePoints = new HashSet<ConnectionPoint>();
            var networkEndPoints = new HashSet<ConnectionPoint>();

            // iterative breadth-first search over the connection points
            while (activePoints.Any())
            {
                // clear the buffer containing the next active points
                nextActivePoints.Clear();

                foreach (ConnectionPoint cp in activePoints)
                {
                    // Marking here, as well as when a point is queued, keeps a point reached by
                    // two routes from being expanded twice.
                    visitedPoints.Add(cp);

                    if (cp.IsNetworkEnd) networkEndPoints.Add(cp);

                    // retrieve all the connected elements, select the only the one we're interested in and the connected connection points. After this avoid the revisit of a connection point
                    foreach (ConnectionPoint connPoint in cp.ConnectedElements.EnumerateElements().Where(connectedElt => ignoreLines == null || !ignoreLines.Contains(connectedElt.Id)).SelectMany(connElt => connElt.EnumerateConnectionPoints()).Where(cp1 => !visitedPoints.Contains(cp1)))
                    {
                        // add the points to the hash table to avoid visited more than one time the same route
                        visitedPoints.Add(connPoint);
                        if (connPoint.IsNetworkEnd)
                            networkEndPoints.Add(connPoint);
                        else
                            nextActivePoints.Add(connPoint);
                    }
                }

                // clone the contents to avoid going back
                activePoints = new HashSet<ConnectionPoint>(nextActivePoints);
            }
            // The result never holds duplicates. The start point is included only if it is itself
            // a network end.
            return networkEndPoints;
        }

        
        internal static NetworkMediaType FindNetworkMediaType(IEnumerable<ConnectionPoint> connectionPoints)
        {
            // OrderBy sorts false before true, so outputs come first. Because the sort is stable,
            // the original order is kept within each group. For example, with in(Bool),
            // out(Undefined), out(Int), the result is Int.
            var orderedCon = connectionPoints.OrderBy(con => !con.IsOutput);
            var firstCon = orderedCon.FirstOrDefault(con => con.MediaType != NetworkMediaType.Undefined);
            return firstCon == null ? NetworkMediaType.Undefined : firstCon.MediaType;
        }

        #endregion

        #region model methods

        public static NetworkIoType FindNetworkVirtualIoType(ConnectionPoint point)
        {
            if (point.IoType != NetworkIoType.None)
                return point.IoType;

            return FindNetworkVirtualIoType(FindNetworkEndPoints(point));
        }

        private static NetworkIoType FindNetworkVirtualIoType(IEnumerable<ConnectionPoint> connectionPoints)
        {
            // Normalizing before Distinct makes variants of the same kind count as one type.
            var types = connectionPoints.Select(con => con.IoType.NormalizedIoType()).Distinct().ToList();

            // DoOut wins over DiIn when both are present. Any other mix gives None.
            return types.Contains(NetworkIoType.DoOut)
                       ? NetworkIoType.DoOut
                       : (types.Contains(NetworkIoType.DiIn) ? NetworkIoType.DiIn : NetworkIoType.None);
        }

        #endregion

        #region probes

        internal static void InsertProbes(FuplaPage pageContainer, IEnumerable<VisitorProbe> probesDefinitions)
        {
            // With no probe definitions nothing is scanned, so the page is left untouched.
            if (!probesDefinitions.Any())
                return;

            // place probes on segments and connection points
            // probes are inserted in network using an horizontal sweep line: scan events are sorted by vertical position and, for the same position, by event type (see PrbSweepEventType enumeration for sorting criteria)
            var scanEventsList = new List<PrbSweepEvent>();

            // add probes definition in the scan events list
            foreach (VisitorProbe probeDef in probesDefinitions)
                scanEventsList.Add(new PrbSweepEvent(probeDef));

            // compute events for network endpoints
            foreach (Network network in pageContainer.EnumerateElements<Network>())
            {
                foreach (Line line in network.EnumerateElements<Line>())
                {
                    // A default Point counts as empty, which marks the first point of each line.
                    // In that case no segment is built until a second point exists.
                    Point lastPt = new Point();
                    foreach (Point pt in LineHelper.EnumerateLinePoints(line))
                    {
                        if (!lastPt.IsEmpty)
                        {
                            if (pt.X == lastPt.X) // segment is horizontal
                            {
                                // Pt1 is kept as the end with the smaller Y. The range test
                                // against Pt1.Y and Pt2.Y later relies on this order.
                                PrbSweepSegment sweepSegment = pt.Y < lastPt.Y ? new PrbSweepSegment(pt, lastPt, line, network) : new PrbSweepSegment(lastPt, pt, line, network);
                                scanEventsList.Add(new PrbSweepEvent(sweepSegment.Pt1, sweepSegment, true));
                                scanEventsList.Add(new PrbSweepEvent(sweepSegment.Pt2, sweepSegment, false));
                            }
                            else if (pt.Y == lastPt.Y) // segment is vertical
                            {
                                PrbSweepSegment sweepSegment = new PrbSweepSegment(pt, lastPt, line, network);
                                // Exactly one of the two events is a start, chosen by the X order
                                // of the points.
                                scanEventsList.Add(new PrbSweepEvent(pt, sweepSegment, pt.X < lastPt.X));
                                scanEventsList.Add(new PrbSweepEvent(lastPt, sweepSegment, pt.X >= lastPt.X));
                            }
                        }

                        lastPt = pt;
                    }
                }
            }

            // compute events for connection points
            foreach (IConnectableModelElement connectable in pageContainer.EnumerateElements<IConnectableModelElement>())
                foreach (ConnectionPoint cp in connectable.ConnectionPoints)
                {
                    PrbSweepConnectionPoint sweepConnectionPoint = new PrbSweepConnectionPoint(cp, pageContainer);
                    // The start and end events share the same position. The sort puts the start
                    // first, so the point is active only while events at its own Y are processed.
                    scanEventsList.Add(new PrbSweepEvent(sweepConnectionPoint, true));
                    scanEventsList.Add(new PrbSweepEvent(sweepConnectionPoint, false));
                }

            // sort events iat the same position list: probes are always placed before horizontal segments that are placed before connection points
            // for the same Y position and event type (ascending Y, PrbSweepEventType descending): probes > horizontal segments > vertical segments > connection points
            scanEventsList.Sort();

            // scans events looking for probe to be inserted
            var activeSegments = new ListDictionary<int, PrbSweepSegment>();
            var activeVSegments = new HashSet<PrbSweepSegment>();
            var activeConnectionPoints = new HashSet<PrbSweepConnectionPoint>();
            // Each probe is placed at most once. The order of preference is horizontal segment,
            // then vertical segment, then connection point. If none of these matches, the probe is
            // silently dropped.
            foreach (PrbSweepEvent sweepEvent in scanEventsList)
            {
                if (sweepEvent.EventType == PrbSweepEventType.Probe)
                {
                    bool probeInserted = false;

                    // looking for an horizontal segment
                    List<PrbSweepSegment> orderedHSegments;
                    // When several segments are active at this Y, the first one listed decides the
                    // network.
                    if (activeSegments.TryGetValue(sweepEvent.Position.Y, out orderedHSegments)) // the probe have the same vertical position of a segment
                    {
                        var probe = new Probe(sweepEvent.ProbeDef.Position, sweepEvent.ProbeDef.DisplayFormat, sweepEvent.ProbeDef.Decimals);
                        pageContainer.AddElement(orderedHSegments.First().Network.Id, probe, false);
                        // This skips the vertical segment and connection point searches for this
                        // probe.
                        continue;
                    }

                    // if doesn't exist an horizontal segment search the vertical segment
                    foreach (PrbSweepSegment vSegment in activeVSegments)
                    {
                        // check if the probe is in the range of the surrounded vertical segment
                        if (vSegment.Pt1.Y <= sweepEvent.Position.Y && sweepEvent.Position.Y <= vSegment.Pt2.Y)
                        {
                            var probe = new Probe(sweepEvent.ProbeDef.Position, sweepEvent.ProbeDef.DisplayFormat, sweepEvent.ProbeDef.Decimals);
                            pageContainer.AddElement(vSegment.Network.Id, probe, false);
                            probeInserted = true;
                            break;
                        }
                    }

                    // if doesn't exist a vertical segment search the connection point
                    if (!probeInserted)
                    {
                        foreach (PrbSweepConnectionPoint cp in activeConnectionPoints)
                        {
                            if (cp.ConnectionPoint.Position.Y == sweepEvent.Position.Y)
                            {
                                // Only a probe placed on a connection point keeps a reference to
                                // that point. It is added to the point's owner rather than to a
                                // network.
                                var probe = new Probe(sweepEvent.ProbeDef.Position, sweepEvent.ProbeDef.DisplayFormat, sweepEvent.ProbeDef.Decimals, cp.ConnectionPoint);
                                pageContainer.AddElement(cp.ConnectionPoint.Owner.Id, probe, false);
                                break;
                            }
                        }
                    }
                }
                else if (sweepEvent.EventType == PrbSweepEventType.NetworkHSegment)
                {
                    if (sweepEvent.IsStartEvent)
                        activeSegments.Add(sweepEvent.Position.Y, sweepEvent.SweepSegment);
                    else
                        activeSegments.Remove(sweepEvent.Position.Y, sweepEvent.SweepSegment);
                }
                else if (sweepEvent.EventType == PrbSweepEventType.NetworkVSegment)
                {
                    if (sweepEvent.IsStartEvent)
                        activeVSegments.Add(sweepEvent.SweepSegment);
                    else
                        activeVSegments.Remove(sweepEvent.SweepSegment);
                }
                else if (sweepEvent.EventType == PrbSweepEventType.ConnectionPoint)
                {
                    if (sweepEvent.IsStartEvent)
                        activeConnectionPoints.Add(sweepEvent.SweepConnectionPoint);
                    else
                        activeConnectionPoints.Remove(sweepEvent.SweepConnectionPoint);
                }
            }
        }

        #endregion

        #region group networks

        public static ListDictionary<LabelId, Network> GroupNetworks(IEnumerable<Network> networks)
        {
            var dictionary = new ListDictionary<LabelId, Network>();

            // search for network order id
            bool labelFound;
            foreach (var network in networks)
            {
                // Each network goes into exactly one group. The group is taken from the first
                // connection point whose owner uses any label, and only that owner's first label
                // counts.
                labelFound = false;
                foreach (var cp in network.EnumerateConnectionPoints())
                {
                    // FirstOrDefault gives null when the owner uses no label, so the loop moves on
                    // to the next point.
                    var labelId = cp.Owner.EnumerateUsedNetworkLabelIds().FirstOrDefault();
                    if (labelId != null)
                    {
                        dictionary.Add(labelId, network);
                        labelFound = true;
                        break;
                    }
                }
                // if the network doesn't have a link to a label connetor associate it with the label "0"
                if (!labelFound)
                    dictionary.Add((LabelId)0, network);
            }

            return dictionary;
        }

        public static IEnumerable<FuplaId> EnumerateNetworkLabelConnectorIds(Network network)
        {
            // A connector reached by several points of the network is yielded once per point.
            foreach (ConnectionPoint cp in network.EnumerateConnectionPoints())
            {
                var connector = cp.Owner as Connector;
                if (connector != null && connector.IsNetworkLabelConnector())
                    yield return connector.Id;
            }
        }

        public static IEnumerable<IConnectableModelElement> EnumerateLinkedConnectableElements(this Network network)
        {
            // The first Distinct removes connection points shared by two lines. The second removes
            // owners that have several points on the network.
            return
                network.EnumerateChildElements<Line>().SelectMany(line => line.EnumerateConnectionPoints()).Distinct().Select(
                    cp => cp.Owner).Distinct();
        }

        #endregion
    }
}
