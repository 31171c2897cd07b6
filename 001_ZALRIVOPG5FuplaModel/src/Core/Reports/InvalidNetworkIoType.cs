/*
 * Builds an ERROR-level FuplaModelReport numbered InvalidNetworkIoType, passing the definition
 * string as its only argument.
 */
using ZALRIVO.PG5.Fupla.Services.ReportHandling;

namespace ZALRIVO.PG5.Fupla.Model.Core.Reports
{
	public class InvalidNetworkIoType: FuplaModelReport
	{
		public InvalidNetworkIoType(string definition)
			: base(FuplaModelReportNumber.InvalidNetworkIoType, ReportLevel.ERROR, new object[] { definition })
		{
		}
	}
}
