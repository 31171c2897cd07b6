/*
 * Turns the horizontal and vertical line segments read for a Fupla page into network model
 * elements. A sweep over sorted events links segments to each other and to element connection
 * points in a NetworkGraph. Free segment ends then get construction points, and the graph is split
 * into networks. Each network is swept again to chain segments into Line objects joined by anchor
 * points. Valid networks are added to the current page, and the context's probes are inserted
 * afterwards; each step reads the fields the step before it filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRIVO.PG5.Fupla.Model.Core.Reports;
using ZALRIVO.PG5.Fupla.Model.Helpers;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.CoreServices;
using ZALRIVO.PG5.Fupla.Services.DataStructures;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;
using IConnectableList = ZALRIVO.PG5.Fupla.Services.IConnectableList;

namespace ZALRIVO.PG5.Fupla.Model.Core.Visitors
{
    internal class NetworkBuilder
    {
        private readonly IFuplaModel _model;
        private readonly IReportSender _reportSender;
        /// <summary>
        /// Adjacency between segments built by BuildGraph; FindNetworks groups its connected parts
        /// into networks. A new graph is made on each BuildNetworks call.
        /// </summary>
        private NetworkGraph _graph;
        /// <summary>
        /// Source of segments, network definitions, page id, probes and the AllowUnconnectedLines
        /// switch for the current run.
        /// </summary>
        private BaseFuplaIniFileVisitor.IniContext _context;
        /// <summary>
        /// Horizontal segments that a vertical segment meets somewhere other than at their
        /// endpoints; filled by ConnectSegments and handed to FindNetworks.
        /// </summary>
        private HashSet<VisitorSegment> _segmentsToSplit = new HashSet<VisitorSegment>();
        /// <summary>
        /// Segments with an endpoint attached to an Output connection point, collected when a
        /// horizontal leaves the sweep.
        /// </summary>
        private List<VisitorSegment> _outputSegments;
        /// <summary>
        /// Segments with at least one free end; BuildGraph lists each such segment once, and
        /// CreateConstructionPoints checks the flags again per end.
        /// </summary>
        private List<VisitorSegment> _unconnectedSegments;
        private List<VisitorNetwork> _networksList;

        public NetworkBuilder(IFuplaModel model, IReportSender reportSender)
        {
            _model = model;
            _reportSender = reportSender;
        }

        internal void BuildNetworks(BaseFuplaIniFileVisitor.IniContext context)
        {
            _context = context;
            _graph = new NetworkGraph();
            // The instance is reused across calls, so segments queued for splitting in an earlier
            // run must not leak into this one.
            _segmentsToSplit.Clear();

            BuildGraph();
            CreateConstructionPoints();
            _networksList = _graph.FindNetworks(_segmentsToSplit, _outputSegments, _unconnectedSegments);

            BuildNetworksModel();

            // Runs after BuildNetworksModel so the page already holds this run's networks.
            InsertProbesIntoNetworks();
        }

        /// <summary>
        /// Gives each still-free end a ConstructionPoint and stores its connection point on that
        /// end, so that every chain in BuildNetworksModel has something to start or end at. Because
        /// each flag is rechecked here, an end that was connected after its segment was listed
        /// keeps its link.
        /// </summary>
        private void CreateConstructionPoints()
        {
            foreach (var segment in _unconnectedSegments)
            {
                if (!segment.Pt1Connected)
                {
                    var p = new ConstructionPoint(segment.Pt1);
                    segment.ConnectionPointPt1 = p.ConnectionPoint;
                }
                if (!segment.Pt2Connected)
                {
                    var p = new ConstructionPoint(segment.Pt2);
                    segment.ConnectionPointPt2 = p.ConnectionPoint;
                }
            }
        }

        /// <summary>
        /// For each network, sweeps its segments a second time without element events. Prev/Next
        /// links join a horizontal and a vertical that meet end to end at a plain corner into one
        /// path. An AnchorPoint is placed where more segments meet, where an end already has a
        /// connection, or where an earlier link must be cut. Chains are then walked from their
        /// heads into Line elements.
        /// </summary>
        private void BuildNetworksModel()
        {
            List<VisitorSegment> currentSegments;
            foreach (var vNetwork in _networksList)
            {
                var networkModel = new Model.Core.Network();

                var horSegments = vNetwork.HLineSegments;
                var verSegments = vNetwork.VLineSegments;

                var events = new List<VisitorSweepEvent>();

                foreach (var seg in horSegments)
                {
                    // The end with the smaller X is the left end, so the segment becomes active
                    // before it is removed. For example, Pt1 (10,5) and Pt2 (2,5) make Pt2 the
                    // left end; with equal X only Pt1 counts as left.
                    events.Add(new VisitorSweepEvent(seg.Pt1, seg, seg.Pt1.X <= seg.Pt2.X));
                    events.Add(new VisitorSweepEvent(seg.Pt2, seg, seg.Pt2.X < seg.Pt1.X));
                }

                foreach (var seg in verSegments)
                {
                    // A vertical segment gets a single event at Pt1; the handling below looks up
                    // both of its ends among the horizontals active at each end's Y.
                    events.Add(new VisitorSweepEvent(seg.Pt1, seg));
                }

                events.Sort();

                // Active horizontal segments keyed by Y; one key can hold several segments.
                var currentSegmentsDict = new ListDictionary<int, VisitorSegment>();
                // First segments of the chains that become Lines; a segment is a head when nothing
                // links into it.
                var segmentHeads = new List<VisitorSegment>();
                foreach (var e in events)
                {
                    if ((e.IsLeftEndPoint) && (e.EventType == EventType.Segment))
                    {
                        currentSegmentsDict.Add(e.Pt.Y, e.Segment);
                    }
                    else if (!(e.IsLeftEndPoint) && (e.EventType == EventType.Segment))
                    {
                        currentSegmentsDict.Remove(e.Pt.Y, e.Segment);

                        // A horizontal still without Prev when it leaves the sweep starts its own
                        // chain; the Contains check keeps one that was already made a head from
                        // being listed twice.
                        if (e.Segment.Prev == null && !segmentHeads.Contains(e.Segment))
                        {
                            segmentHeads.Add(e.Segment);
                        }

                    }
                    else
                    {
                        // The remaining events carry vertical segments. The Pt1 end is matched
                        // against the horizontals active at its Y first.
                        VisitorSegment curSegment = e.Segment;
                        Point cPoint = curSegment.Pt1;

                        currentSegmentsDict.TryGetValue(cPoint.Y, out currentSegments);

                        if (currentSegments != null && currentSegments.Count > 0)
                        {
                            // With a single active horizontal the meeting can be a plain corner;
                            // with several, the point always becomes an anchor.
                            if (currentSegments.Count == 1)
                            {
                                var curr = currentSegments[0];
                                // The horizontal ends where this vertical starts. If it already
                                // continues into another vertical, three segments meet: that link
                                // is cut, the earlier vertical becomes a new head, and both
                                // verticals share an anchor. If the horizontal's end already has a
                                // connection point, the vertical joins through an anchor that
                                // takes over that end. Otherwise they form a corner: horizontal
                                // (0,0)-(4,0) and vertical (4,0)-(4,6) become one path (0,0),
                                // (4,0), (4,6).
                                if (curr.Pt2.Equals(cPoint))
                                {
                                    if (curr.Next != null)
                                    {
                                        CreateAnchorPoints(currentSegments, cPoint, curr.Next, networkModel);
                                       
                                        segmentHeads.Add(curr.Next);

                                        curr.Next.Prev = null;
                                        curr.Next = null;

                                        CreateAnchorPoints(currentSegments, cPoint, curSegment, networkModel);
                                    }
                                    else
                                    {
                                        if (curr.ConnectionPointPt2 != null)
                                        {
                                            CreateAnchorPoints(currentSegments, cPoint, curSegment, networkModel);
                                        }
                                        else
                                        {
                                            curr.Next = curSegment;
                                            curSegment.Prev = curr;
                                        }
                                    }
                                }
                                else if (curr.Prev != null)
                                {
                                    CreateAnchorPoints(currentSegments, cPoint, curr.Prev, networkModel);
                                    curr.Prev.Next = null;
                                    curr.Prev = null;
                                    CreateAnchorPoints(currentSegments, cPoint, curSegment, networkModel);
                                }
                                else
                                {
                                    CreateAnchorPoints(currentSegments, cPoint, curSegment, networkModel);
                                }
                            }
                            else
                            {
                                CreateAnchorPoints(currentSegments, cPoint, curSegment, networkModel);
                            }
                        }
                        // The same test for the vertical's Pt2 end, mirrored: a corner here means
                        // the horizontal starts at this point, and the vertical becomes its Prev.
                        cPoint = curSegment.Pt2;
                        currentSegmentsDict.TryGetValue(cPoint.Y, out currentSegments);

                        if (currentSegments != null && currentSegments.Count > 0)
                        {
                            if (currentSegments.Count == 1)
                            {
                                var curr = currentSegments[0];

                                if (cPoint.Equals(curr.Pt1))
                                {
                                    if (curr.Prev != null)
                                    {
                                        CreateAnchorPoints(currentSegments, cPoint, curr.Prev, networkModel);

                                        // The horizontal loses its Prev link, so it now heads its
                                        // own chain.
                                        segmentHeads.Add(curr);

                                        curr.Prev.Next = null;
                                        curr.Prev = null;

                                        CreateAnchorPoints(currentSegments, cPoint, curSegment, networkModel);
                                    }
                                    else
                                    {
                                        if (curr.ConnectionPointPt1 != null)
                                        {
                                            CreateAnchorPoints(currentSegments, cPoint, curSegment, networkModel);
                                        }
                                        else
                                        {
                                            curSegment.Next = curr;
                                            curr.Prev = curSegment;
                                        }
                                    }
                                }
                                else if (curr.Next != null)
                                {
                                    CreateAnchorPoints(currentSegments, cPoint, curr.Next, networkModel);

                                    segmentHeads.Add(curr.Next);

                                    curr.Next.Prev = null;
                                    curr.Next = null;

                                    CreateAnchorPoints(currentSegments, cPoint, curSegment, networkModel);
                                }
                                else
                                {
                                    CreateAnchorPoints(currentSegments, cPoint, curSegment, networkModel);
                                }
                            }
                            else
                            {
                                CreateAnchorPoints(currentSegments, cPoint, curSegment, networkModel);
                            }
                        }
                        // A vertical that no horizontal links into starts a chain.
                        if (curSegment.Prev == null)
                        {
                            segmentHeads.Add(e.Segment);
                        }

                    }
                }

                // Each head is followed along Next to the end of its chain, and every segment is
                // appended to the Line's path in that order.
                foreach (var segHead in segmentHeads)
                {
                    var line = new Line();
                    var seg = segHead;
                    var lastSegment = segHead;
                    // By now the chain's outer ends are expected to hold a connection point from
                    // an element, a construction point or an anchor.
                    line.ConnectionStart = seg.ConnectionPointPt1;

                    if (line.ConnectionStart.IsConstructionPoint)
                    {
                        // The owner of a construction point at either end is added to the network
                        // along with the line.
                        networkModel.AddElement(line.ConnectionStart.Owner, true);
                    }

                    while (seg != null)
                    {
                        // AddSegment returns false when the segment cannot be appended to the
                        // path; this is reported and the walk continues.
                        if (!line.AddSegment(seg.Pt1, seg.Pt2))
                        {
                            _reportSender.ThrowReport(
                                new UnexpectedLineOrientation(new Tuple<Point, Point>(seg.Pt1, seg.Pt2)));
                        }

                        lastSegment = seg;
                        seg = seg.Next;
                    }

                    line.ConnectionEnd = lastSegment.ConnectionPointPt2;

                    if (line.ConnectionEnd.IsConstructionPoint)
                    {
                        networkModel.AddElement(line.ConnectionEnd.Owner, true);
                    }

                    networkModel.AddElement(line, false);
                }


                // Networks that fail the check are not added to the page.
                if (IsNetworkValid(networkModel))
                {
                    _model.AddElement(_context.CurrentPageId, networkModel, false);
                }

            }
        }

        /// <summary>
        /// Only a network made of exactly one Line with a construction point at either end can be
        /// rejected. It is always rejected when its path is a single part of length 1 or less, and
        /// otherwise only when the context disallows unconnected lines. For example, a lone line
        /// (0,0)-(0,1) ending in a construction point is dropped even when unconnected lines are
        /// allowed. A rejected line is disconnected from its ends.
        /// </summary>
        private bool IsNetworkValid(Model.Core.Network network)
        {
            bool isValid = true;
            if (network.EnumerateElements<Line>().Count() == 1)
            {
                var lonelyLine = network.EnumerateElements<Line>().First();
                if (lonelyLine.ConnectionStart.IsConstructionPoint || lonelyLine.ConnectionEnd.IsConstructionPoint)
                {
                    if (lonelyLine.LinePath.Count == 1 && lonelyLine.LinePath.First().Length <= 1)
                    {
                        isValid = false;
                    }
                    else
                    {
                        if (!_context.AllowUnconnectedLines)
                        {
                            isValid = false;
                        }
                    }

                    if (!isValid)
                    {
                        lonelyLine.Disconnect();
                    }
                }
            }
            return isValid;
        }

        private void InsertProbesIntoNetworks()
        {
            // Probes are inserted only when the current page id resolves to a FuplaPage.
            var page = _model.GetElement(_context.CurrentPageId) as FuplaPage;
            if (page != null)
            {
                NetworkHelper.InsertProbes(page, _context.Probes);
            }
        }

        /// <summary>
        /// Reuses an anchor already set at point on any segment in list, the last match winning;
        /// otherwise creates one and adds it to the network. segV is attached at whichever end lies
        /// on the anchor, or at Pt2 when Pt1 does not. Every listed segment with an end at point is
        /// attached as well, so all segments meeting there share one anchor. Segments passing
        /// through point without ending there are left alone.
        /// </summary>
        private void CreateAnchorPoints(List<VisitorSegment> list, Point point, VisitorSegment segV, Core.Network networkModel)
        {
            AnchorPoint anchor = null;
            foreach (var visitorSegment in list)
            {
                if (visitorSegment.Pt1.Equals(point) && visitorSegment.ConnectionPointPt1 != null && visitorSegment.ConnectionPointPt1.Owner is AnchorPoint)
                {
                    anchor = (AnchorPoint)visitorSegment.ConnectionPointPt1.Owner;
                }

                if (visitorSegment.Pt2.Equals(point) && visitorSegment.ConnectionPointPt2 != null && visitorSegment.ConnectionPointPt2.Owner is AnchorPoint)
                {
                    anchor = (AnchorPoint)visitorSegment.ConnectionPointPt2.Owner;
                }

            }
            if (anchor == null)
            {
                anchor = new AnchorPoint(point);
                networkModel.AddElement(anchor, false);
            }

            if (segV.Pt1.Equals(anchor.Position))
            {
                segV.ConnectionPointPt1 = anchor.ConnectionPoint;
            }
            else
            {
                segV.ConnectionPointPt2 = anchor.ConnectionPoint;
            }
            foreach (var visitorSegment in list)
            {
                if (visitorSegment.Pt1.Equals(point))
                {
                    visitorSegment.ConnectionPointPt1 = anchor.ConnectionPoint;
                }
                else if (visitorSegment.Pt2.Equals(point))
                {
                    visitorSegment.ConnectionPointPt2 = anchor.ConnectionPoint;
                }
            }

        }

        /// <summary>
        /// Builds the segment graph in one sweep over sorted events: segment ends, vertical
        /// segments, network definition connections and the connection points of connectable
        /// elements on the current page. Horizontals stay active, keyed by Y, between their left
        /// and right events. Element points and vertical segments therefore reach only the
        /// horizontals that are active when their own event comes up, which depends on how
        /// VisitorSweepEvent sorts.
        /// </summary>
        private void BuildGraph()
        {
            List<VisitorSegment> horSegments = _context.HLineSegments;
            List<VisitorSegment> verSegments = _context.VLineSegments;
            List<VisitorSweepEvent> events = new List<VisitorSweepEvent>();

            foreach (VisitorSegment seg in horSegments)
            {
                seg.Pt1Event = new VisitorSweepEvent(seg.Pt1, seg, seg.Pt1.X <= seg.Pt2.X);
                events.Add(seg.Pt1Event);
                seg.Pt2Event = new VisitorSweepEvent(seg.Pt2, seg, seg.Pt2.X < seg.Pt1.X);
                events.Add(seg.Pt2Event); 
            }

            foreach (VisitorSegment seg in verSegments)
            {
                events.Add(new VisitorSweepEvent(seg.Pt1, seg));
            }

            foreach (BaseFuplaIniFileVisitor.NetworkDefinition nd in _context.NetworksDefinitions)
            {
                foreach (Tuple<NetworkIoType, NetworkConnectedElement,NetworkConnectionAttribute, Point> connection in nd.Connections)
                {
                    Point pt = connection.Item4;
                    bool isInverted = (connection.Item3==NetworkConnectionAttribute.Inverted);
                    
                    // One event per connection of a network definition; later in the sweep it is
                    // checked against element connection points at the same position.
                    events.Add(new VisitorSweepEvent(pt, isInverted, nd));
                }
            }

            IEnumerable<IConnectableModelElement> connectable = _model.EnumerateElements<IConnectableModelElement>(_context.CurrentPageId);

            foreach (IConnectableModelElement elem in connectable)
            {
                IConnectableList connPointsContainer = elem.ConnectionPoints;
                foreach (ConnectionPoint cp in connPointsContainer.EnumerateElements())
                {
                    events.Add(new VisitorSweepEvent(cp.Position, cp));
                }
            }

            events.Sort();

            var currentSegments = new ListDictionary<int, VisitorSegment>();
            _outputSegments = new List<VisitorSegment>();
            _unconnectedSegments = new List<VisitorSegment>();

            for (int i = 0; i < events.Count; i++)
            {
                VisitorSweepEvent e = events[i];
                if ((e.IsLeftEndPoint) && (e.EventType == EventType.Segment))
                {
                    currentSegments.Add(e.Pt.Y, e.Segment);
                }
                else if (!(e.IsLeftEndPoint) && (e.EventType == EventType.Segment))
                {
                    // Once the horizontal leaves the sweep nothing can connect to it any more. It
                    // is added to the graph even if nothing touched it, and it is listed as
                    // unconnected or as an output segment according to its final state.
                    currentSegments.Remove(e.Pt.Y, e.Segment);

                    if (!_graph.Contains(e.Segment))
                    {
                        _graph.AddNode(e.Segment);
                    }

                    if (!e.Segment.Pt1Connected || !e.Segment.Pt2Connected)
                    {
                        _unconnectedSegments.Add(e.Segment);
                    }

                    if ((e.Segment.ConnectionPointPt1 != null &&
                         e.Segment.ConnectionPointPt1.IoType == NetworkIoType.Output)
                        ||
                        (e.Segment.ConnectionPointPt2 != null &&
                         e.Segment.ConnectionPointPt2.IoType == NetworkIoType.Output))
                    {
                        _outputSegments.Add(e.Segment);
                    }
                }
                else if (e.EventType == EventType.ConnectionPoint)
                {
                    List<VisitorSegment> currSeg;
                    // An element connection point attaches to each active horizontal that has a
                    // free end at exactly this position, trying Pt1 before Pt2. An end that is
                    // already connected keeps its first connection point.
                    if (currentSegments.TryGetValue(e.Pt.Y, out currSeg))
                    {
                        foreach (VisitorSegment seg in currSeg)
                        {
                            if (seg.Pt1.Equals(e.Pt) && !seg.Pt1Connected)
                            {
                                seg.ConnectionPointPt1 = e.ConnectionPoint;
                                seg.Pt1Connected = true;
                            }
                            else if (seg.Pt2.Equals(e.Pt) && !seg.Pt2Connected)
                            {
                                seg.ConnectionPointPt2 = e.ConnectionPoint;
                                seg.Pt2Connected = true;
                            }
                            
                        }
                    }

                }
                else if (e.EventType == EventType.NetworkPoint)
                {
                    // Scans backwards over the run of connection-point and network-point events
                    // just before this one, looking for an element connection point at the same
                    // position. The scan stops at the first event of another kind, so a match
                    // relies on the sort placing such events next to each other. A match is
                    // checked for a compatible media type and set inverted if the connection asks
                    // for it; no match is reported.
                    int j = i - 1;
                    bool conPtFound = false;
                    while (j >= 0 && (events[j].EventType == EventType.ConnectionPoint || events[j].EventType == EventType.NetworkPoint))
                    {
                        if (events[j].EventType != EventType.NetworkPoint)
                        {
                            if (events[j].Pt.Equals(e.Pt))
                            {
                                if (!ConnectionPointHelper.AreCompatible(e.NetworkDefinition.MediaType,events[j].ConnectionPoint.MediaType))
                                {
                                    _reportSender.ThrowReport(new IncompatibleNetworkMediaType(e.Pt,e.NetworkDefinition.Definition));
                                }
                                if(e.IsInverted)
                                    events[j].ConnectionPoint.SetInverted(true);
                                conPtFound = true;
                                break;
                            }
                        }
                        
                        j--;
                    }

                    if (!conPtFound)
                    {
                        _reportSender.ThrowReport(new InvalidNetworkConnectionPoint(e.Pt, e.NetworkDefinition.Definition));
                    }
                }
                else
                {
                    // Events built from vertical segments: both ends are connected to the
                    // horizontals active at their Y, and a segment with a free end is listed once
                    // as unconnected.
                    VisitorSegment seg = e.Segment;
                    _graph.AddNode(e.Segment);
                    GraphNode<VisitorSegment> node = _graph.GetNode(e.Segment);
                    bool isEndpointUnconnected = false;
                    if (!ConnectSegments(currentSegments, seg.Pt1, _graph, node))
                    {
                        _unconnectedSegments.Add(e.Segment);
                        isEndpointUnconnected = true;
                    }
                    if (!ConnectSegments(currentSegments, seg.Pt2, _graph, node))
                    {
                        if (!isEndpointUnconnected)
                        {
                            _unconnectedSegments.Add(e.Segment);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Joins vNode to every horizontal active at point.Y and returns false when there are none;
        /// the X of point is not compared, so candidates are limited only by which segments the
        /// sweep keeps active. Each horizontal gets an edge and has its end at point marked
        /// connected, or it is queued for splitting when point lies inside it. vNode is also linked
        /// to that horizontal's vertical neighbours that end at the same point, so verticals
        /// meeting at one spot are joined directly.
        /// </summary>
        private bool ConnectSegments(ListDictionary<int, VisitorSegment> currentSegments, Point point, NetworkGraph graph, GraphNode<VisitorSegment> vNode)
        {
            if (!currentSegments.ContainsKey(point.Y))
            {
                return false;
            }

            List<VisitorSegment> currSeg = currentSegments.GetValueList(point.Y);
            foreach (VisitorSegment segment in currSeg)
            {
                if (!graph.Contains(segment))
                {
                    graph.AddNode(segment);
                }
                GraphNode<VisitorSegment> gn = graph.GetNode(segment);
                graph.AddUndirectedEdge(vNode, gn);

                if (!(segment.Pt1.Equals(point) || segment.Pt2.Equals(point)))
                {
                    _segmentsToSplit.Add(segment);
                }

                if (segment.Pt1.Equals(point))
                {
                    segment.Pt1Connected = true;
                }
                else if (segment.Pt2.Equals(point))
                {
                    segment.Pt2Connected = true;
                }

                IList<GraphNode<VisitorSegment>> nodeNeig = gn.Neighbors;

                foreach (GraphNode<VisitorSegment> nn in nodeNeig)
                {
                    if (nn != vNode && !vNode.Neighbors.Contains(nn))
                    {
                        // Equal X at both ends picks out vertical segments.
                        if (nn.Value.Pt1.X == nn.Value.Pt2.X && (nn.Value.Pt1.Equals(point) || nn.Value.Pt2.Equals((point))))
                        {
                            graph.AddUndirectedEdge(vNode, nn);
                        }
                    }
                }
            }

            // On success the matching end of vNode is marked; when point is not Pt1 it is taken to
            // be Pt2.
            if (vNode.Value.Pt1.Equals(point))
            {
                vNode.Value.Pt1Connected = true;
            }
            else
            {
                vNode.Value.Pt2Connected = true;
            }
            return true;
        }
    }
}
