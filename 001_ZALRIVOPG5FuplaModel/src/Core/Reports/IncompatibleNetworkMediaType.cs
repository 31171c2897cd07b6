using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;

namespace ZALRIVO.PG5.Fupla.Model.Core.Reports
{
    /// <summary>
    /// Report class wrapping an IncompatibleNetworkMediaType using point coordinates
    /// </summary>
    public class IncompatibleNetworkMediaType : FuplaModelReport
    {
        /// <summary>
        /// Creates a new IncompatibleNetworkMediaType object
        /// </summary>
        /// <param name="point">Point</param>
        public IncompatibleNetworkMediaType(Point point, string definition)
            :base(FuplaModelReportNumber.IncompatibleNetworkMediaType, ReportLevel.Minor, definition, FormatPoint(point))
        {
        }
    }
}
