using System;
using System.Collections.Generic;
using System.Linq;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Router.Model;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;

namespace ZALRIVO.PG5.Fupla.Router
{
    /// <summary>
    /// Draws lines of a page on its grid: horizontal and vertical segments inside the page, around
    /// the bodies of the elements, never along a line of the page and crossing lines only at right
    /// angles. The page is read when a route is asked for and is never changed: the results are new
    /// lines and anchor points that the caller adds to the model. Each method returns null when
    /// some connection cannot be routed.
    /// </summary>
    public class FuplaRouter
    {
        #region Inner classes

        /// <summary>
        /// A routed connection before it becomes a line: its network and ends, and every grid node
        /// it passes.
        /// </summary>
        private class WirePath
        {
            public WirePath(LineDefinition definition, List<Point> nodes)
            {
                Definition = definition;
                Nodes = nodes;
            }

            public LineDefinition Definition { get; private set; }
            public List<Point> Nodes { get; private set; }
        }

        #endregion

        #region Fields

        private readonly FuplaPage _page;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a router for the lines of a page.
        /// </summary>
        /// <param name="page">The page whose elements and lines are routed around</param>
        public FuplaRouter(FuplaPage page)
        {
            _page = page;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Routes again each of the given lines between its two connection points. The given lines
        /// are ignored as obstacles, since they are to be replaced by the result.
        /// </summary>
        /// <param name="lines">Lines of the page to route again; null entries are skipped</param>
        /// <returns>The new lines grouped by network, or null if a line cannot be routed</returns>
        public IEnumerable<RoutedNetwork> RouteLines(IEnumerable<Line> lines)
        {
            return RouteNewLines(new List<LineDefinition>(), lines);
        }

        /// <summary>
        /// Routes new connections and, in the same pass, again the given existing lines. The lines
        /// of the result join the very connection points of the definitions and of the lines.
        /// </summary>
        /// <param name="newLines">Connections to draw</param>
        /// <param name="existingLinesToRoute">Lines of the page to route again, ignored as obstacles;
        /// null entries (lines looked up by id that are no longer in the model) are skipped</param>
        /// <returns>The new lines grouped by network, or null if a connection cannot be routed</returns>
        public IEnumerable<RoutedNetwork> RouteNewLines(IEnumerable<LineDefinition> newLines, IEnumerable<Line> existingLinesToRoute)
        {
            var lines = existingLinesToRoute.Where(line => line != null).Distinct().ToList();
            var connections = newLines
                .Concat(lines.Select(line => new LineDefinition(line.NetworkId, line.ConnectionStart, line.ConnectionEnd)))
                .OrderBy(definition => distance(definition.ConnectionStart.Position, definition.ConnectionEnd.Position))
                .ToList();

            var ends = connections.SelectMany(connection => new[] { connection.ConnectionStart, connection.ConnectionEnd });
            return routeInTurn(connections, new HashSet<Line>(lines), new HashSet<int>(), ends, routeConnection);
        }

        /// <summary>
        /// Routes the whole wiring of each given network: one tree joining the connection points of
        /// its lines (other than anchor points), with new anchor points where it branches. The
        /// current lines and anchor points of these networks are ignored, since the result replaces them.
        /// </summary>
        /// <param name="networkIds">Ids of the networks to route</param>
        /// <returns>The wiring of each network, or null if a network cannot be routed. Ids of no
        /// network on the page and networks of less than two such points get no entry.</returns>
        public IEnumerable<RoutedNetwork> RouteNetworks(IEnumerable<FuplaId> networkIds)
        {
            var networks = networkIds
                .Select(id => _page.GetElement<Network>(id))
                .Where(network => network != null)
                .GroupBy(network => (int)network.Id)
                .Select(group => group.First())
                .ToList();
            var replacedLines = new HashSet<Line>(networks.SelectMany(network => network.EnumerateChildElements<Line>()));
            var ends = networks.SelectMany(terminalsOf);
            return routeInTurn(networks, replacedLines, new HashSet<int>(networks.Select(network => (int)network.Id)), ends, routeTree);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Routes the jobs one after the other, each around the page and the jobs routed before it.
        /// When a job finds no way, those routed before may be in its way: it is put first and all
        /// are routed again, as many times at most as there are jobs.
        /// </summary>
        private IEnumerable<RoutedNetwork> routeInTurn<T>(List<T> jobs, ICollection<Line> ignoredLines, ICollection<int> ignoredNetworkIds,
            IEnumerable<ConnectionPoint> ends, Func<RoutingGrid, T, List<WirePath>, Dictionary<int, List<AnchorPoint>>, bool> routeJob)
        {
            for (int attempt = 0; attempt < Math.Max(jobs.Count, 1); attempt++)
            {
                RoutingGrid grid = buildGrid(ignoredLines, ignoredNetworkIds);
                foreach (ConnectionPoint end in ends)
                {
                    grid.AddPin(end.Position);
                }
                var paths = new List<WirePath>();
                var anchorsByNetwork = new Dictionary<int, List<AnchorPoint>>();
                int failed = 0;
                while (failed < jobs.Count && routeJob(grid, jobs[failed], paths, anchorsByNetwork))
                {
                    failed++;
                }
                if (failed == jobs.Count)
                {
                    return createResult(paths, anchorsByNetwork);
                }
                if (failed == 0)
                {
                    return null;
                }
                T job = jobs[failed];
                jobs.RemoveAt(failed);
                jobs.Insert(0, job);
            }
            return null;
        }

        /// <summary>
        /// Routes one connection between its two points.
        /// </summary>
        private static bool routeConnection(RoutingGrid grid, LineDefinition connection, List<WirePath> paths,
            Dictionary<int, List<AnchorPoint>> anchorsByNetwork)
        {
            List<Point> nodes = grid.FindPath(connection.ConnectionStart.Position, new HashSet<Point> { connection.ConnectionEnd.Position });
            if (nodes == null)
            {
                return false;
            }
            grid.AddWire(nodes);
            paths.Add(new WirePath(connection, nodes));
            return true;
        }

        /// <summary>
        /// The grid of the page with the element bodies of the first collision layer blocked and the
        /// lines as wires, leaving out the given lines and the anchor points of the given networks.
        /// </summary>
        private RoutingGrid buildGrid(ICollection<Line> ignoredLines, ICollection<int> ignoredNetworkIds)
        {
            var grid = new RoutingGrid(_page.GridWidth, _page.GridHeight);
            foreach (ISurfaceModelElement element in _page.EnumerateElements<ISurfaceModelElement>())
            {
                var anchor = element as AnchorPoint;
                if (element.Layer != CollisionLayer.Layer0 || anchor != null && ignoredNetworkIds.Contains(anchor.NetworkId))
                {
                    continue;
                }
                grid.Block(element.BoundingRect);
            }
            foreach (Line line in _page.EnumerateElements<Line>())
            {
                if (!ignoredLines.Contains(line) && line.ConnectionStart != null)
                {
                    grid.AddWire(line.EnumeratePath());
                }
            }
            return grid;
        }

        /// <summary>
        /// Joins the connection points of a network one after the other, each time the one nearest
        /// to the tree, through the nearest node of the tree. A join on the middle of a path splits
        /// it at a new anchor point.
        /// </summary>
        private static bool routeTree(RoutingGrid grid, Network network, List<WirePath> paths,
            Dictionary<int, List<AnchorPoint>> anchorsByNetwork)
        {
            var terminals = terminalsOf(network).OrderBy(connectionPoint => connectionPoint.IsOutput ? 0 : 1).ToList();
            if (terminals.Count < 2)
            {
                return true;
            }

            ConnectionPoint root = terminals[0];
            terminals.RemoveAt(0);
            var treePaths = new List<WirePath>();
            var anchorsByNode = new Dictionary<Point, AnchorPoint>();
            // The nodes a new branch may join: the root until it has its line, then the tree nodes
            // that hold neither a connection point nor a line of another network.
            var joinNodes = new HashSet<Point> { root.Position };
            var treeNodes = new List<Point> { root.Position };

            while (terminals.Count != 0)
            {
                ConnectionPoint terminal = terminals.OrderBy(cp => treeNodes.Min(node => distance(cp.Position, node))).First();
                terminals.Remove(terminal);
                List<Point> nodes = grid.FindPath(terminal.Position, joinNodes);
                if (nodes == null)
                {
                    return false;
                }

                Point join = nodes[nodes.Count - 1];
                ConnectionPoint joinPoint;
                if (treePaths.Count == 0)
                {
                    joinPoint = root;
                    joinNodes.Remove(root.Position);
                }
                else if (anchorsByNode.TryGetValue(join, out AnchorPoint anchor))
                {
                    joinPoint = anchor.ConnectionPoint;
                }
                else
                {
                    anchor = new AnchorPoint(join);
                    anchorsByNode.Add(join, anchor);
                    joinPoint = anchor.ConnectionPoint;
                    splitAt(treePaths, join, joinPoint);
                }

                for (int i = 1; i < nodes.Count - 1; i++)
                {
                    if (!grid.HasWire(nodes[i]))
                    {
                        joinNodes.Add(nodes[i]);
                    }
                }
                treeNodes.AddRange(nodes);
                grid.AddWire(nodes);
                treePaths.Add(new WirePath(new LineDefinition(network.Id, terminal, joinPoint), nodes));
            }

            paths.AddRange(treePaths);
            anchorsByNetwork[network.Id] = anchorsByNode.Values.ToList();
            return true;
        }

        /// <summary>
        /// The connection points the wiring of a network joins: those of its lines but anchor points.
        /// </summary>
        private static IEnumerable<ConnectionPoint> terminalsOf(Network network)
        {
            return network.EnumerateAllConnectionPoints().Where(connectionPoint => !(connectionPoint.Owner is AnchorPoint));
        }

        /// <summary>
        /// Splits the path passing through <paramref name="node"/> into two paths meeting at
        /// <paramref name="middle"/>.
        /// </summary>
        private static void splitAt(List<WirePath> paths, Point node, ConnectionPoint middle)
        {
            for (int p = 0; p < paths.Count; p++)
            {
                WirePath path = paths[p];
                LineDefinition line = path.Definition;
                int index = path.Nodes.IndexOf(node);
                if (index > 0 && index < path.Nodes.Count - 1)
                {
                    paths[p] = new WirePath(new LineDefinition(line.NetworkId, line.ConnectionStart, middle), path.Nodes.GetRange(0, index + 1));
                    paths.Add(new WirePath(new LineDefinition(line.NetworkId, middle, line.ConnectionEnd), path.Nodes.GetRange(index, path.Nodes.Count - index)));
                    return;
                }
            }
        }

        /// <summary>
        /// Turns the paths into lines and groups them, with the new anchor points, by network.
        /// Lines are only created here, once every path is found, as a new line registers itself
        /// on its connection points.
        /// </summary>
        private static IEnumerable<RoutedNetwork> createResult(List<WirePath> paths, Dictionary<int, List<AnchorPoint>> anchorsByNetwork)
        {
            return paths
                .GroupBy(path => (int)path.Definition.NetworkId)
                .Select(group => new RoutedNetwork(
                    group.First().Definition.NetworkId,
                    group.Select(createLine).ToList(),
                    anchorsByNetwork.TryGetValue(group.Key, out List<AnchorPoint> anchors) ? anchors : new List<AnchorPoint>()))
                .ToList();
        }

        /// <summary>
        /// A line following the path: one segment from corner to corner.
        /// </summary>
        private static Line createLine(WirePath path)
        {
            List<Point> nodes = path.Nodes;
            if (nodes.Count == 1)
            {
                return Line.CreateNullLine(path.Definition.ConnectionStart, path.Definition.ConnectionEnd);
            }
            var line = new Line { ConnectionStart = path.Definition.ConnectionStart, ConnectionEnd = path.Definition.ConnectionEnd };
            Point corner = nodes[0];
            for (int i = 1; i < nodes.Count; i++)
            {
                bool isCorner = i == nodes.Count - 1 || (nodes[i - 1].Y == nodes[i].Y) != (nodes[i].Y == nodes[i + 1].Y);
                if (isCorner)
                {
                    line.AddSegment(corner, nodes[i]);
                    corner = nodes[i];
                }
            }
            return line;
        }

        private static int distance(Point a, Point b)
        {
            return Math.Abs(a.X - b.X) + Math.Abs(a.Y - b.Y);
        }

        #endregion
    }
}
