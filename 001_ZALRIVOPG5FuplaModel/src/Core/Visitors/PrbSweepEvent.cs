using System;

using ZALRIVO.PG5.Fupla.Services.BasicTypes;

namespace ZALRIVO.PG5.Fupla.Model.Core.Visitors {
  /// <summary>
  /// Represents an event during a visitor sweep of the FUPLA page.
  /// </summary>
  [System.Diagnostics.DebuggerDisplay("Pos=({Position.X}, {Position.Y}), EventType={EventType}, IsStartEvent={IsStartEvent}")]
  internal class PrbSweepEvent : IComparable<PrbSweepEvent> {
    /// <summary>
    /// The position of the event. Same as SweepSegment.Pt1 or (depending on IsStartEvent)
    /// when EventType is VisitorSweepEventType.NetworkPoint.
    /// </summary>
    public Point Position { get; private set; }

    /// <summary>
    /// Indicates whether this is the start (true) or the end (false) of the segment or
    /// connection point. The segment will always be sorted from left-to-right and
    /// top-to-bottom, so the segment start is always the left or top end. End is
    /// always right or bottom.
    /// This is true when EventType is VisitorSweepEventType.Probe.
    /// </summary>
    public bool IsStartEvent { get; private set; }

    /// <summary>
    /// The segment that is related to this event.
    /// </summary>
    public PrbSweepSegment SweepSegment { get; private set; }

    /// <summary>
    /// The connection point related to this event.
    /// </summary>
    public PrbSweepConnectionPoint SweepConnectionPoint { get; private set; }

    /// <summary>
    /// The probe
    /// </summary>
    public VisitorProbe ProbeDef { get; private set; }

    /// <summary>
    /// Indicates the type of the event. Values can be derived by the other
    /// properties but we set it anyway to avoid a lot of tests in the
    /// main visitor applications.
    /// </summary>
    public PrbSweepEventType EventType { get; private set; }

    #region Constructors

    /// <summary>
    /// Constructor for horizontal and vertical segments.
    /// </summary>
    /// <remarks>
    /// This constructor will set the EvetType property depending on whether
    /// the segment has a horizontal or a vertical orientation.
    /// </remarks>
    /// <param name="position">The point where the segment starts or ends, depending on the IsStartEvent parameter.</param>
    /// <param name="sweepSegment">The segment definition for this segment.</param>
    /// <param name="isStartEvent">Indicates whether this is the start or the end of the segment.</param>
    public PrbSweepEvent(Point position, PrbSweepSegment sweepSegment, bool isStartEvent) {
      // Position is taken as given and is not checked against Pt1 or Pt2, so the caller picks
      // which end this event stands for.
      Position = position;
      SweepSegment = sweepSegment;
      IsStartEvent = isStartEvent;
      // Equal Y on both ends counts as horizontal; every other segment, including slanted or
      // zero-length ones, is typed as vertical.
      EventType = sweepSegment.Pt1.Y == sweepSegment.Pt2.Y ? PrbSweepEventType.NetworkHSegment : PrbSweepEventType.NetworkVSegment;
    }

    /// <summary>
    /// Constructor for connection points.
    /// </summary>
    /// <param name="sweepConnPt">The connection point and the page it is on.</param>
    /// <param name="isStartEvent">Indicates whether this is the start or the end of the definition. Normally, only start is used.</param>
    public PrbSweepEvent(PrbSweepConnectionPoint sweepConnPt, bool isStartEvent) {
      SweepConnectionPoint = sweepConnPt;
      // The event position is read from the connection point once, here; moving the point later
      // leaves this event at the old place.
      Position = sweepConnPt.ConnectionPoint.Position;
      IsStartEvent = isStartEvent;
      EventType = PrbSweepEventType.NetworkConnectionPoint;
    }

    /// <summary>
    /// Constructor for the probe.
    /// </summary>
    /// <param name="probeDef">The probe definition.</param>
    public PrbSweepEvent(VisitorProbe probeDef) {
      ProbeDef = probeDef;
      Position = probeDef.AttachPoint;
      // A probe always counts as a start event, so at the same X it sorts with the segment and
      // connection point starts, never after an end event.
      IsStartEvent = true;
      EventType = PrbSweepEventType.Probe;
    }

    #endregion

    #region IComparable<PrbSweepEvent> Members

    /// <summary>
    /// Required implementation to enable ordering.
    /// The sort order is:
    /// - X-position
    /// - start event over end event
    /// - segment over other events
    /// - connection point over the remaining events
    /// - ascending Y-position
    /// </summary>
    /// <param name="other">The other event.</param>
    /// <returns>Value indicating order between the two events.</returns>
    public int CompareTo(PrbSweepEvent other) {
      int c;

      // X is the primary key: the sweep moves left to right and every event at one X is handled
      // before the next X.
      c = this.Position.X.CompareTo(other.Position.X);
      if (c != 0)
        return c;
      // Start events before end events!!
      c = other.IsStartEvent.CompareTo(this.IsStartEvent);
      if (c != 0)
        return c;

      // Assure, segments come before other events
      bool h1 = (this.EventType == PrbSweepEventType.NetworkHSegment) || (this.EventType == PrbSweepEventType.NetworkVSegment);
      bool h2 = (other.EventType == PrbSweepEventType.NetworkHSegment) || (other.EventType == PrbSweepEventType.NetworkVSegment);
      // Same reversed comparison: segment events of either orientation sort before connection
      // points and probes at equal X and start flag.
      c = h2.CompareTo(h1);
      if (c != 0)
        return c;

      // Connection points before others
      bool cp1 = (this.EventType == PrbSweepEventType.NetworkConnectionPoint);
      bool cp2 = (other.EventType == PrbSweepEventType.NetworkConnectionPoint);
      // After segments, connection points precede probes, so a probe sees both the wire and its
      // end points already active when it is handled.
      c = cp2.CompareTo(cp1);
      if (c != 0)
        return c;

      // Ascending Y-position, so lines are in correct order in the list
      c = this.Position.Y.CompareTo(other.Position.Y);
      if (c != 0)
        return c;

      return 0;
    }

    #endregion
  }
}
