/*
 * Groups bridge segments by the Y coordinate of their first point so they can be queried by a
 * vertical range. Each distinct Y gets one SegmentNode, kept both in a sorted set for range views
 * and in a dictionary for direct lookup; Add creates a node on first use and Remove drops it once
 * its last segment is gone.
 */
using System;
using System.Collections.Generic;

namespace ZALRIVO.PG5.Fupla.Model.CoreGraphic
{
    class SegmentNode : IComparable<SegmentNode>
    {
        internal int Y { get; set; }
        internal List<BridgeSegment> Segments { get; private set; }

        public SegmentNode(int y)
        {
            this.Y = y;
            this.Segments = new List<BridgeSegment>();
        }

        public int CompareTo(SegmentNode node)
        {
            return this.Y.CompareTo(node.Y);
        }
    }

    class BridgeSegmentRangeSet
    {
        private readonly SortedSet<SegmentNode> _segmentSet = new SortedSet<SegmentNode>();
        private readonly Dictionary<int, SegmentNode> _segmentDic = new Dictionary<int, SegmentNode>();

        internal SortedSet<SegmentNode> GetViewBetween(int min, int max)
        {
            // The bound nodes carry only a Y; since nodes compare by Y alone, the view holds every
            // node with min <= Y <= max.
            return this._segmentSet.GetViewBetween(new SegmentNode(min), new SegmentNode(max));
        }

        internal void Add(BridgeSegment segment)
        {
            var y = segment.Pt1.Value.Point.Y;
            SegmentNode node = null;
            if (!this._segmentDic.TryGetValue(y, out node))
            {
                node = new SegmentNode(y);
                this._segmentSet.Add(node);
                this._segmentDic.Add(y, node);
            }
            node.Segments.Add(segment);
        }

        internal void Remove(BridgeSegment segment)
        {
            var y = segment.Pt1.Value.Point.Y;
            // The dictionary indexer throws if no segment was ever added at this Y.
            var node = this._segmentDic[y];
            node.Segments.Remove(segment);
            if (node.Segments.Count == 0)
            {
                this._segmentDic.Remove(y);
                this._segmentSet.Remove(node);
            }
        }
    }
}
