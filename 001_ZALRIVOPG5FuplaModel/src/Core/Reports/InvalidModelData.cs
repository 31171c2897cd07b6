using ZALRIVO.PG5.Fupla.Services.ReportHandling;

namespace ZALRIVO.PG5.Fupla.Model.Core.Reports
{
  /// <summary>
  /// Report: Some parsed elements are invalid, this is an unexpected error.
  /// </summary>
  public class InvalidModelData : FuplaModelReport
  {
    /// <summary>
    /// Reported as fatal, unlike the other reports in this file, which are warnings.
    /// </summary>
    public InvalidModelData(string info)
      : base(FuplaModelReportNumber.InvalidModelData, ReportLevel.Fatal, info)
    {
    }
  }

  /// <summary>
  /// Report: Invalid position for network connector.
  /// </summary>
  public class InvalidNetworkConnPosition : FuplaModelReport
  {
    /// <summary>
    /// A warning, so loading goes on after the connector position is reported.
    /// </summary>
    public InvalidNetworkConnPosition(string definition)
    : base(FuplaModelReportNumber.InvalidNetworkConnPosition, ReportLevel.Warning, definition)
    {
    }
  }
}
