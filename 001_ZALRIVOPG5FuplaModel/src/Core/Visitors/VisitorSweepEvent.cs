using System;

using ZALRIVO.PG5.Fupla.Services.BasicTypes;

namespace ZALRIVO.PG5.Fupla.Model.Core.Visitors {
  /// <summary>
  /// Class to store an event in at the visitor sweep.
  /// </summary>
  [System.Diagnostics.DebuggerDisplay("(Pt=({Pt.X}, {Pt.Y}), EventType={EventType}, IsLeftEndPoint={IsLeftEndPoint}, ConnectionPoint={ConnectionPoint})")]
  internal class VisitorSweepEvent : IComparable<VisitorSweepEvent> {
    /// <summary>
    /// Coordinates of the event
    /// </summary>
    internal Point Pt { get; set; }

    /// <summary>
    /// Type of the event
    /// </summary>
    internal EventType EventType { get; set; }

    /// <summary>
    /// Segment that this event pertains to
    /// </summary>
    internal VisitorSegment Segment { get; set; }

    /// <summary>
    /// True if segment is at left end of this event
    /// </summary>
    internal bool IsLeftEndPoint { get; set; }

    /// <summary>
    /// Connection point that this event represents
    /// </summary>
    internal ConnectionPoint ConnectionPoint { get; set; }

    /// <summary>
    /// Set only by the network point constructor; false for every other event type.
    /// </summary>
    internal bool IsInverted { get; set; }

    /// <summary>
    /// Set only by the network point constructor; null for segment and connection point events.
    /// </summary>
    public BaseFuplaIniFileVisitor.NetworkDefinition NetworkDefinition { get; set; }

    #region Constructors

    /// <summary>
    /// Constructor for horizontal segment events
    /// </summary>
    /// <param name="pt">coordinates of the event</param>
    /// <param name="segment">segment that this event pertains to</param>
    /// <param name="isLeftEndPoint">true if segment is at left end of this event</param>
    internal VisitorSweepEvent(Point pt, VisitorSegment segment, bool isLeftEndPoint) {
      Pt = pt;
      Segment = segment;
      IsLeftEndPoint = isLeftEndPoint;
      // Only horizontal events take the left end flag; with true they sort before ends and points
      // at the same X.
      EventType = EventType.HSegment;
    }

    /// <summary>
    /// Constructor for vertical segment events
    /// </summary>
    /// <param name="pt">coordinates of the event</param>
    /// <param name="segment">segment that this event pertains to</param>
    internal VisitorSweepEvent(Point pt, VisitorSegment segment) {
      Pt = pt;
      Segment = segment;
      // Vertical events are never left end points, so at equal X they always sort after horizontal
      // left end events.
      IsLeftEndPoint = false;
      EventType = EventType.VSegment;
    }

    /// <summary>
    /// Constructor for connection point events
    /// </summary>
    /// <param name="pt">coordinates of the event</param>
    /// <param name="connectionPoint">connection point that this event represents</param>
    internal VisitorSweepEvent(Point pt, ConnectionPoint connectionPoint) {
      Pt = pt;
      ConnectionPoint = connectionPoint;
      EventType = EventType.ConnectionPoint;
      IsLeftEndPoint = false;
    }

    internal VisitorSweepEvent(Point pt, bool isInverted, BaseFuplaIniFileVisitor.NetworkDefinition networkDefinition) {
      Pt = pt;
      IsInverted = isInverted;
      NetworkDefinition = networkDefinition;
      EventType = EventType.NetworkPoint;
      IsLeftEndPoint = false;
    }

    #endregion

    #region IComparable<VisitorSweepEvent> Members

    /// <summary>
    /// Comparison method
    /// </summary>
    public int CompareTo(VisitorSweepEvent event2) {
      int c;

      // Sort by Pt.X
      c = this.Pt.X.CompareTo(event2.Pt.X);
      if (c != 0)
        return c;

      // Then by IsLeftEndPoint = true over false
      c = event2.IsLeftEndPoint.CompareTo(this.IsLeftEndPoint);
      if (c != 0)
        return c;

      // Then by connection point before segment endpoint
      bool cp1 = (this.EventType == EventType.ConnectionPoint);
      bool cp2 = (event2.EventType == EventType.ConnectionPoint);
      c = cp2.CompareTo(cp1);
      if (c != 0)
        return c;

      if (cp1 && cp2) {
        // Only compared when both are connection points, because ConnectionPoint is null for all
        // other event types. Reversed order puts outputs before inputs.
        c = event2.ConnectionPoint.IsOutput.CompareTo(this.ConnectionPoint.IsOutput);
        if (c != 0)
          return c;
      }

      // Then by network point before segment endpoint.
      bool np1 = (this.EventType == EventType.NetworkPoint);
      bool np2 = (event2.EventType == EventType.NetworkPoint);
      c = np2.CompareTo(np1);
      if (c != 0)
        return c;

      // Then by segment type
      bool segV1 = (this.EventType == EventType.VSegment);
      bool segV2 = (event2.EventType == EventType.VSegment);
      // Reversed again, so vertical segment events sort before horizontal right ends at the same
      // X.
      c = segV2.CompareTo(segV1);
      if (c != 0)
        return c;

      // Ties at this point compare equal even when Y differs; this comparison never uses Y.
      return 0;
    }

    #endregion
  }
}
