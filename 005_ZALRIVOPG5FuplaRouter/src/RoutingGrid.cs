using System;
using System.Collections.Generic;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;

namespace ZALRIVO.PG5.Fupla.Router
{
    /// <summary>
    /// The nodes of a page grid, from (0, 0) to (width, height) included, with what lies on them:
    /// blocked nodes (element bodies and points), connection points still to join and the wires of
    /// the lines already drawn. Paths are searched with Dijkstra's algorithm on (node, direction of
    /// arrival), so that bends cost a little more than straight steps.
    /// </summary>
    internal class RoutingGrid
    {
        #region Constants

        /// <summary>
        /// The four steps, indexed like the wire bits: left, right, up (Y - 1), down (Y + 1).
        /// </summary>
        private static readonly int[] _stepX = { -1, 1, 0, 0 };
        private static readonly int[] _stepY = { 0, 0, -1, 1 };

        private const int Horizontal = (1 << 0) | (1 << 1);
        private const int Vertical = (1 << 2) | (1 << 3);

        /// <summary>
        /// Extra cost of a bend and of a crossing, in grid steps.
        /// </summary>
        private const int BendCost = 2;
        private const int CrossingCost = 1;

        #endregion

        #region Fields

        private readonly int _width;
        private readonly int _height;

        private readonly bool[] _blocked;
        private readonly bool[] _pins;

        /// <summary>
        /// Per node, one bit per direction in which a wire leaves the node.
        /// </summary>
        private readonly int[] _wires;

        #endregion

        #region Constructor

        /// <param name="gridWidth">Largest X of the grid</param>
        /// <param name="gridHeight">Largest Y of the grid</param>
        public RoutingGrid(int gridWidth, int gridHeight)
        {
            _width = Math.Max(gridWidth, 0) + 1;
            _height = Math.Max(gridHeight, 0) + 1;
            _blocked = new bool[_width * _height];
            _pins = new bool[_width * _height];
            _wires = new int[_width * _height];
        }

        #endregion

        #region Methods

        /// <summary>
        /// Tells whether the point is a node of the grid.
        /// </summary>
        public bool Contains(Point point)
        {
            return point.X >= 0 && point.X < _width && point.Y >= 0 && point.Y < _height;
        }

        /// <summary>
        /// Tells whether a wire passes through or ends on the node.
        /// </summary>
        public bool HasWire(Point point)
        {
            return Contains(point) && _wires[indexOf(point)] != 0;
        }

        /// <summary>
        /// Blocks every node of the rectangle, borders included; the part outside the grid is ignored.
        /// </summary>
        public void Block(Rect rect)
        {
            for (int x = Math.Max(rect.Left, 0); x <= Math.Min(rect.Right, _width - 1); x++)
            {
                for (int y = Math.Max(rect.Top, 0); y <= Math.Min(rect.Bottom, _height - 1); y++)
                {
                    _blocked[x + y * _width] = true;
                }
            }
        }

        /// <summary>
        /// Records a connection point still to be joined. A path does not bend right beside such a
        /// point, unless it is one of its own ends, so as not to shut the way out of it.
        /// </summary>
        public void AddPin(Point point)
        {
            if (Contains(point))
            {
                _pins[indexOf(point)] = true;
            }
        }

        /// <summary>
        /// Records a wire along an orthogonal polyline; steps outside the grid are ignored.
        /// </summary>
        public void AddWire(IEnumerable<Point> polyline)
        {
            Point? previous = null;
            foreach (Point corner in polyline)
            {
                if (previous.HasValue)
                {
                    Point from = previous.Value;
                    int step = stepTowards(from, corner);
                    while (step >= 0 && from != corner)
                    {
                        Point to = new Point(from.X + _stepX[step], from.Y + _stepY[step]);
                        if (Contains(from) && Contains(to))
                        {
                            _wires[indexOf(from)] |= 1 << step;
                            _wires[indexOf(to)] |= 1 << opposite(step);
                        }
                        from = to;
                    }
                }
                previous = corner;
            }
        }

        /// <summary>
        /// Finds the cheapest path from <paramref name="start"/> to the nearest of
        /// <paramref name="targets"/>. The path leaves and reaches its ends whatever lies on them,
        /// and in between only uses free nodes, never runs along a wire, crosses wires only at right
        /// angles going straight on, and bends neither on a wire nor beside a connection point still
        /// to join (but its own ends). Returns every node of the path (start first), or null
        /// when no target can be reached.
        /// </summary>
        public List<Point> FindPath(Point start, ICollection<Point> targets)
        {
            if (!Contains(start))
            {
                return null;
            }
            if (targets.Contains(start))
            {
                return new List<Point> { start };
            }

            // A state is a node with the direction of the step that reached it.
            var costs = new int[_width * _height * 4];
            var parents = new int[costs.Length];
            Array.Fill(costs, int.MaxValue);
            var queue = new PriorityQueue<int, int>();

            tryStep(indexOf(start), -1, 0, -1, true, targets, costs, parents, queue);
            while (queue.TryDequeue(out int state, out int cost))
            {
                if (cost > costs[state])
                {
                    continue;
                }
                int node = state / 4;
                int direction = state % 4;
                if (targets.Contains(pointOf(node)))
                {
                    return buildPath(state, parents, start);
                }
                bool canBend = _wires[node] == 0 && !besidePin(pointOf(node), start, targets);
                tryStep(node, direction, cost, state, canBend, targets, costs, parents, queue);
            }
            return null;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Queues the steps from a node reached by <paramref name="direction"/> (-1 at the start).
        /// </summary>
        private void tryStep(int node, int direction, int cost, int state, bool canBend, ICollection<Point> targets,
            int[] costs, int[] parents, PriorityQueue<int, int> queue)
        {
            Point from = pointOf(node);
            for (int step = 0; step < 4; step++)
            {
                // No turning back, no bend where it is not allowed, no running along a wire.
                if (direction >= 0 && (step == opposite(direction) || (!canBend && step != direction)))
                {
                    continue;
                }
                if ((_wires[node] & (1 << step)) != 0)
                {
                    continue;
                }

                Point to = new Point(from.X + _stepX[step], from.Y + _stepY[step]);
                if (!Contains(to))
                {
                    continue;
                }
                int next = indexOf(to);
                int stepCost = cost + 1 + (direction >= 0 && step != direction ? BendCost : 0);
                if (!targets.Contains(to))
                {
                    if (_blocked[next])
                    {
                        continue;
                    }
                    if (_wires[next] != 0)
                    {
                        // Only a straight wire across the step can be crossed.
                        int across = step < 2 ? Vertical : Horizontal;
                        if (_wires[next] != across)
                        {
                            continue;
                        }
                        stepCost += CrossingCost;
                    }
                }

                int nextState = next * 4 + step;
                if (stepCost < costs[nextState])
                {
                    costs[nextState] = stepCost;
                    parents[nextState] = state;
                    queue.Enqueue(nextState, stepCost);
                }
            }
        }

        /// <summary>
        /// Tells whether a connection point still to join, other than the path's ends, is next to the point.
        /// </summary>
        private bool besidePin(Point point, Point start, ICollection<Point> targets)
        {
            for (int step = 0; step < 4; step++)
            {
                Point next = new Point(point.X + _stepX[step], point.Y + _stepY[step]);
                if (Contains(next) && _pins[indexOf(next)] && next != start && !targets.Contains(next))
                {
                    return true;
                }
            }
            return false;
        }

        private List<Point> buildPath(int state, int[] parents, Point start)
        {
            var path = new List<Point>();
            for (; state >= 0; state = parents[state])
            {
                path.Add(pointOf(state / 4));
            }
            path.Add(start);
            path.Reverse();
            return path;
        }

        private int indexOf(Point point)
        {
            return point.X + point.Y * _width;
        }

        private Point pointOf(int node)
        {
            return new Point(node % _width, node / _width);
        }

        private static int opposite(int step)
        {
            return step ^ 1;
        }

        /// <summary>
        /// The step that leads from one point towards another on the same row or column, -1 if none.
        /// </summary>
        private static int stepTowards(Point from, Point to)
        {
            if (from.Y == to.Y && from.X != to.X)
            {
                return to.X < from.X ? 0 : 1;
            }
            if (from.X == to.X && from.Y != to.Y)
            {
                return to.Y < from.Y ? 2 : 3;
            }
            return -1;
        }

        #endregion
    }
}
