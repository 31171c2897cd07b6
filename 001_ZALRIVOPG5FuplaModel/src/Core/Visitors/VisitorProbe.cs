using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.ProbeFileValues;

namespace ZALRIVO.PG5.Fupla.Model.Core.Visitors {
  /// <summary>
  /// Represents a probe.
  /// </summary>
  internal class VisitorProbe {
    /// <summary>
    /// Position in coordinte system of the probe.
    /// </summary>
    public Point Position { get; private set; }

    /// <summary>
    /// The position where the probe should be attached, i.e. where the segment is.
    /// </summary>
    public Point AttachPoint { get; private set; }

    /// <summary>
    /// Display format.
    /// </summary>
    public DisplayFormat DisplayFormat { get; private set; }

    /// <summary>
    /// Decimals for real numbers.
    /// </summary>
    public int Decimals { get; private set; }

    #region Constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="position">Position in coordinte system of the probe.</param>
    /// <param name="attachPoint">The position where the probe should be attached, i.e. where the segment is.</param>
    /// <param name="format">Display format.</param>
    /// <param name="decimals">Decimals for real numbers.</param>
    public VisitorProbe(Point position, Point attachPoint, DisplayFormat format, int decimals) {
      // Position and AttachPoint are independent: the probe is drawn at Position but matched
      // against wires at AttachPoint.
      Position = position;
      AttachPoint = attachPoint;
      DisplayFormat = format;
      // Decimals is stored unchecked; negative or large values go through as given.
      Decimals = decimals;
    }

    #endregion
  }
}
