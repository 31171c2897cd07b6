using ZALRIVO.PG5.Fupla.Services.BasicTypes;

namespace ZALRIVO.PG5.Fupla.Model.Core.Visitors {
  /// <summary>
  /// Represents a connection point to sweep by the visitor as a pair of
  /// the connection point and the page it is on.
  /// </summary>
  [System.Diagnostics.DebuggerDisplay("({ConnectionPoint.Position.X}-{ConnectionPoint.Position.Y})")]
  internal class PrbSweepConnectionPoint {
    #region Public properties

    /// <summary>
    /// The connection point to sweep.
    /// </summary>
    internal ConnectionPoint ConnectionPoint { get; private set; }

    /// <summary>
    /// The page to connection point is on.
    /// </summary>
    internal FuplaPage Page { get; private set; }

    #endregion

    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="connPt">The connection point.</param>
    /// <param name="page">The page this connection point is on.</param>
    public PrbSweepConnectionPoint(ConnectionPoint connPt, FuplaPage page) {
      // Both values are stored as given; no null check is made, so a null connection point fails
      // later when an event reads its position.
      this.ConnectionPoint = connPt;
      this.Page = page;
    }

    #endregion
  }
}
