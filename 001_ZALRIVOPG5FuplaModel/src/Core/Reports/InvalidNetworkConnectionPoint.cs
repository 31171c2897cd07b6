using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;

namespace ZALRIVO.PG5.Fupla.Model.Core.Reports
{
    /// <summary>
    /// Report class wrapping an InvalidNetworkConnectionPoint using point coordinates
    /// </summary>
    public class InvalidNetworkConnectionPoint : FuplaModelReport
    {
        /// <summary>
        /// Creates a new InvalidNetworkConnectionPoint object
        /// </summary>
        /// <param name="point">Coordinates of the probe connected to the network</param>
        /// <param name="definition">Network definition tested</param>
        public InvalidNetworkConnectionPoint(Point point, string definition)
            :base(FuplaModelReportNumber.InvalidNetworkConnectionPoint, ReportLevel.Minor, FormatPoint(point), definition)
        {
        }
    }
}
