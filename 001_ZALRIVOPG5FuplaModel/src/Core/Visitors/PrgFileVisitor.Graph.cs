namespace ZALRIVO.PG5.Fupla.Model.Core.Visitors
{
    using System;
    using System.Diagnostics;
    using System.Collections.Generic;
    using System.Linq;
    using ZALRIVO.PG5.Fupla.Services.BasicTypes;
    using ZALRIVO.PG5.Fupla.Services.DataStructures;

    [DebuggerDisplay("Nodes = {Nodes.Count}")]
    internal class NetworkGraph : DictionaryGraph<VisitorSegment>
    {
        /// <summary>
        /// Splits the graph into networks in three passes: from output segments, then from leftover
        /// unconnected segments, then from any remaining segment with a connection point. The
        /// shared visited set makes sure each segment lands in one network only.
        /// </summary>
        public List<VisitorNetwork> FindNetworks(HashSet<VisitorSegment> segmentsToSplit, List<VisitorSegment> outputSegments, List<VisitorSegment> unconncetedSegments)
        {
            HashSet<GraphNode<VisitorSegment>> isVisited = new HashSet<GraphNode<VisitorSegment>>();

            List<VisitorNetwork> networks = new List<VisitorNetwork>();
            // First parse the networks containing output lines.
            foreach (VisitorSegment outputSegment in outputSegments)
            {
                VisitorNetwork network = new VisitorNetwork();
                GraphNode<VisitorSegment> node = GetNode(outputSegment);
                FindNetwork(node, network, isVisited, segmentsToSplit);

                // Don't add the empty networks.
                if (network.HLineSegments.Count + network.VLineSegments.Count > 0)
                {
                    networks.Add(network);
                }
            }

            // Then unconnected lines.
            // No graph traversing will detect empty networks.
            if (isVisited.Count != Nodes.Count)
            {
                // Sort by x and y coordinates, need to find top vertex first.
                unconncetedSegments.Sort((segment1, segment2) =>
                {
                    var result = segment1.Pt1.X.CompareTo(segment2.Pt1.X);
                    return result == 0 ? segment1.Pt1.Y.CompareTo(segment2.Pt1.Y) : result;
                });

                foreach (VisitorSegment segment in unconncetedSegments)
                {
                    VisitorNetwork network = new VisitorNetwork();
                    GraphNode<VisitorSegment> node = GetNode(segment);

                    if (isVisited.Contains(node))
                        continue;

                    //Make sure segment points are oriented correctly with respect to its neighbor
                    //the neighbor point having the same coordinates as the segment current point
                    //should be considered as its Pt1 point.
                    if (node.Neighbors.Any(neighbor => neighbor.Value.Pt1.Equals(segment.Pt1) || neighbor.Value.Pt2.Equals(segment.Pt1)))
                        segment.SwapPoints();

                    FindNetwork(node, network, isVisited, segmentsToSplit);

                    if (network.HLineSegments.Count + network.VLineSegments.Count > 0)
                    {
                        networks.Add(network);

                        if (isVisited.Count == Nodes.Count)
                            break;
                    }
                }
            }

            //Visit segment having connection points
            if (isVisited.Count != Nodes.Count)
            {
                foreach (var nodeEntry in Nodes)
                {
                    VisitorSegment segment = nodeEntry.Value.Value;
                    if (isVisited.Contains(nodeEntry.Value))
                        continue;

                    // Segments with neither a connection point nor an earlier pass reaching them
                    // stay in no network.
                    if (segment.ConnectionPointPt1 == null && segment.ConnectionPointPt2 == null)
                        continue;

                    VisitorNetwork network = new VisitorNetwork();

                    //Make sure segment points are oriented correctly with respect to its neighbor
                    //the neighbor point having the same coordinates as the segment current point
                    //should be considered as its Pt1 point.
                    if (nodeEntry.Value.Neighbors.Any(neighbor => neighbor.Value.Pt1.Equals(segment.Pt1) || neighbor.Value.Pt2.Equals(segment.Pt1)))
                        segment.SwapPoints();

                    FindNetwork(nodeEntry.Value, network, isVisited, segmentsToSplit);

                    if (network.HLineSegments.Count + network.VLineSegments.Count > 0)
                    {
                        networks.Add(network);

                        if (isVisited.Count == Nodes.Count)
                            break;
                    }
                }
            }
                
            return networks;
        }

        /// <summary>
        /// Breadth-first traversal; nodes are marked visited when queued, so each is processed once
        /// with the neighbour that reached it first as parent.
        /// </summary>
        private void FindNetwork(GraphNode<VisitorSegment> node, VisitorNetwork network, HashSet<GraphNode<VisitorSegment>> isVisited, HashSet<VisitorSegment> segmentsToSplit)
        {
            if (isVisited.Contains(node))
                return;

            Queue<Tuple<GraphNode<VisitorSegment>, GraphNode<VisitorSegment>>> frontier = new Queue<Tuple<GraphNode<VisitorSegment>, GraphNode<VisitorSegment>>>();
            isVisited.Add(node);
            frontier.Enqueue(new Tuple<GraphNode<VisitorSegment>, GraphNode<VisitorSegment>>(null, node));

            while (frontier.Count > 0)
            {
                Tuple<GraphNode<VisitorSegment>, GraphNode<VisitorSegment>> nodeItem = frontier.Dequeue();
                GraphNode<VisitorSegment> parentNode = nodeItem.Item1;
                GraphNode<VisitorSegment> currentNode = nodeItem.Item2;

                ProcessNode(currentNode, parentNode, network, isVisited, segmentsToSplit);

                foreach (var neighbor in currentNode.Neighbors)
                {
                    if (isVisited.Contains(neighbor))
                        continue;

                    isVisited.Add(neighbor);
                    frontier.Enqueue(Tuple.Create(currentNode, neighbor));
                }
            }
        }

        private void ProcessNode(GraphNode<VisitorSegment> node, GraphNode<VisitorSegment> parentNode, VisitorNetwork network, HashSet<GraphNode<VisitorSegment>> isVisited, HashSet<VisitorSegment> segmentsToSplit)
        {
            VisitorSegment segment = node.Value;

            if (segment.ConnectionPointPt1 != null)
                network.ConnectionPoints.Add(segment.ConnectionPointPt1);
            if (segment.ConnectionPointPt2 != null)
                network.ConnectionPoints.Add(segment.ConnectionPointPt2);

            //Manage segments that should be splitted in more segments
            //If we are processing an horizontal segment, but the segment is no horizontal
            //neither its intersection isn't in segmentsToSplit as it should be, we should 
            //add an extra horizontal segment.
            if (segmentsToSplit.Contains(segment))
            {
                VisitorSegment targetSegment = segment.Clone();
                var nodeNeighbors = node.Neighbors.Select(graphNode => graphNode.Value).ToList();
                nodeNeighbors.Sort((segment1, segment2) => segment1.Pt1.X.CompareTo(segment2.Pt1.X));

                foreach (var neighbor in nodeNeighbors) //for each neighboring segment
                {
                    // Neighbours touching at either end X need no cut.
                    if (targetSegment.Pt1.X == neighbor.Pt1.X || targetSegment.Pt2.X == neighbor.Pt1.X)
                        continue;

                    if (targetSegment.DoesPointIntersect(neighbor.Pt2)) //If neighbor point intersects target segment
                    {
                        //Breadth first search imposes a leftmost to rightmost processing
                        //But top down should be respected, if the neighbor is the parent
                        //is because it should have been processed already as a target.
                        //So we need to swap points so as to follow top down.
                        if (parentNode == null || parentNode.Value != neighbor)
                            neighbor.SwapPoints();
                    }

                    VisitorSegment newSegment;

                    // Example: target (0,5)-(10,5) with a neighbour at X=4 yields piece
                    // (0,5)-(4,5) and leaves the target as (4,5)-(10,5).
                    newSegment = new VisitorSegment(targetSegment.Pt1, new Point(neighbor.Pt1.X, targetSegment.Pt1.Y));
                    newSegment.ConnectionPointPt1 = targetSegment.ConnectionPointPt1;
                    //Remove connection point from Pt1 since it goes to newSegment.Pt1
                    targetSegment.ConnectionPointPt1 = null;
                    //Update current segment coordinates to reflect the intersection
                    targetSegment.Pt1 = new Point(neighbor.Pt1.X, targetSegment.Pt1.Y);

                    //Only swap segments if their intersection isn't on the left side of segment we are currently processing
                    if (parentNode != null)
                    {
                        if (neighbor.Pt1.X <= parentNode.Value.Pt1.X)
                            newSegment.SwapPoints();
                    }

                    network.HLineSegments.Add(newSegment);
                }

                //Considering stopping condition, we won't have duplicated dots
                //Same as above in the for
                if (parentNode != null)
                {
                    if( parentNode.Value.DoesPointIntersect(targetSegment.Pt2))
                        targetSegment.SwapPoints();
                }
      
                network.HLineSegments.Add(targetSegment);
            }
            else
            {
                //Vertical line is used for finding its orientation.
                if (segment.Pt1.Y == segment.Pt2.Y)
                    network.HLineSegments.Add(segment);
                else
                    network.VLineSegments.Add(segment);

                //Don't swap Pt1 and Pt2 for the root node
                //Else look for the segment neighbor to find the correct parent node orientation.
                //Only the case for segments until split point is reached.
                if (parentNode != null)
                {
                    // Turns the segment so that Pt1 lies on the parent, keeping the orientation
                    // away from the root.
                    if (parentNode.Value.DoesPointIntersect(segment.Pt2))
                        segment.SwapPoints();
                }
            }
        }
    }
}
