using System;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;

namespace ZALRIVO.PG5.Fupla.Model.Core.Visitors {
  /// <summary>
  /// Class to store a segment at the visitor sweep.
  /// </summary>
  [System.Diagnostics.DebuggerDisplay("(({Pt1.X}, {Pt1.Y}), ({Pt2.X}, {Pt2.Y}))")]
  internal class VisitorSegment {
    internal Point Pt1 { get; set; }
    internal Point Pt2 { get; set; }

    internal VisitorSweepEvent Pt1Event { get; set; }
    internal VisitorSweepEvent Pt2Event { get; set; }

    internal bool Pt1Connected { get; set; }
    internal bool Pt2Connected { get; set; }

    internal VisitorSegment Next { get; set; }
    internal VisitorSegment Prev { get; set; }

    internal ConnectionPoint ConnectionPointPt1 { get; set; }
    internal ConnectionPoint ConnectionPointPt2 { get; set; }

    internal VisitorNetwork Network { get; set; }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="pt1">Pt1</param>
    /// <param name="pt2">Pt2</param>
    internal VisitorSegment(Point pt1, Point pt2) {
      this.Pt1 = pt1;
      this.Pt2 = pt2;
    }

    /// <summary>
    /// Shallow copy: the clone shares the events, neighbour links, connection points and network
    /// with the original.
    /// </summary>
    internal VisitorSegment Clone() {
      return (VisitorSegment)MemberwiseClone();
    }

    /// <summary>
    /// Utility method to check if a point intersects this segment
    /// </summary>
    /// <param name="point">point to check for intersection with this segment</param>
    /// <returns>is a point of the segment</returns>
    internal bool DoesPointIntersect(Point point) {
      // Equal X counts as vertical. A zero-length segment takes this branch and matches only its
      // own point.
      if (Pt1.X == Pt2.X) {
        int minY = Math.Min(Pt1.Y, Pt2.Y);
        int maxY = Math.Max(Pt1.Y, Pt2.Y);
        // The ends are inclusive; for example a segment from (5,2) to (5,8) matches (5,2), (5,8)
        // and every Y between.
        return (point.X == Pt1.X) && (point.Y >= minY) && (point.Y <= maxY);
      }
      else {
        int minX = Math.Min(Pt1.X, Pt2.X);
        int maxX = Math.Max(Pt1.X, Pt2.X);
        // Any segment that is not vertical is tested as horizontal against Pt1.Y only.
        return (point.Y == Pt1.Y) && (point.X >= minX) && (point.X <= maxX);
      }
    }

    /// <summary>
    /// Every per-end field must be swapped with its point, otherwise an event, connected flag or
    /// connection point stays tied to the wrong end. Next and Prev are left unchanged.
    /// </summary>
    public void SwapPoints() {
      Point temp = Pt1;
      Pt1 = Pt2;
      Pt2 = temp;

      VisitorSweepEvent tempEvent = Pt1Event;
      Pt1Event = Pt2Event;
      Pt2Event = tempEvent;

      bool tempBool = Pt1Connected;
      Pt1Connected = Pt2Connected;
      Pt2Connected = tempBool;

      ConnectionPoint tempCP = ConnectionPointPt1;
      ConnectionPointPt1 = ConnectionPointPt2;
      ConnectionPointPt2 = tempCP;
    }
  }
}
