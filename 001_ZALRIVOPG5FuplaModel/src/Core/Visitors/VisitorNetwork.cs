using System.Collections.Generic;
using System.Diagnostics;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;

namespace ZALRIVO.PG5.Fupla.Model.Core.Visitors {
  /// <summary>
  /// Class to store a network
  /// </summary>
  [DebuggerDisplay("HLineSegments = {HLineSegments.Count}, VLineSegments = {VLineSegments.Count}, ConnectionPoints = {ConnectionPoints.Count}")]
  internal class VisitorNetwork {
    /// <summary>
    /// Gets or sets a list of horizontal line segments.
    /// </summary>
    /// <value>
    /// List of horizontal line segments.
    /// </value>
    internal List<VisitorSegment> HLineSegments { get; set; }

    /// <summary>
    /// Gets or sets a list of vertical line segments.
    /// </summary>
    /// <value>
    /// List of vertical line segments.
    /// </value>
    internal List<VisitorSegment> VLineSegments { get; set; }

    /// <summary>
    /// Gets or sets a list of connection points.
    /// </summary>
    /// <value>
    /// List of connection points.
    /// </value>
    internal List<ConnectionPoint> ConnectionPoints { get; set; }

    /// <summary>
    /// Constructor
    /// </summary>
    public VisitorNetwork() {
      // All three lists start empty and not null, so callers can add to them without checking.
      HLineSegments = new List<VisitorSegment>();
      VLineSegments = new List<VisitorSegment>();
      // A connection point may be added more than once; List performs no duplicate check.
      ConnectionPoints = new List<ConnectionPoint>();
    }
  }
}
