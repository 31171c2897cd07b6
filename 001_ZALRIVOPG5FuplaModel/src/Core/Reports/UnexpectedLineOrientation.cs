using System;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;

namespace ZALRIVO.PG5.Fupla.Model.Core.Reports
{
  /// <summary>
  /// Report: An unexpected line was found (vertical or horizontal expected).
  /// </summary>
  public class UnexpectedLineOrientation : FuplaModelReport
  {
    /// <summary>
    /// The message is built from both end points of the line, which was neither vertical nor
    /// horizontal.
    /// </summary>
    public UnexpectedLineOrientation(Tuple<Point, Point> line)
      : base(FuplaModelReportNumber.UnexpectedLineOrientation, ReportLevel.Warning, FuplaModelReport.FormatLine(line.Item1, line.Item2))
    {
    }
  }
}
