/*
 * Builds an ERROR-level FuplaModelReport numbered InvalidNetworkMediaType, passing the given
 * definition string as its only argument.
 */
using ZALRIVO.PG5.Fupla.Services.ReportHandling;

namespace ZALRIVO.PG5.Fupla.Model.Core.Reports
{
	public class InvalidNetworkMediaType: FuplaModelReport
	{
		public InvalidNetworkMediaType(string definition)
			: base(FuplaModelReportNumber.InvalidNetworkMediaType, ReportLevel.ERROR, new object[] { definition })
		{
		}
	}
}
