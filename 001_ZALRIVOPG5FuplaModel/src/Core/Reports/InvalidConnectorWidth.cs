/*
 * Builds an ERROR-level FuplaModelReport numbered InvalidConnectorWidth, passing the given
 * definition string as its only argument.
 */
using ZALRIVO.PG5.Fupla.Services.ReportHandling;

namespace ZALRIVO.PG5.Fupla.Model.Core.Reports
{
	public class InvalidConnectorWidth: FuplaModelReport
	{
		public InvalidConnectorWidth(string definition)
			: base(FuplaModelReportNumber.InvalidConnectorWidth, ReportLevel.ERROR, new object[] { definition })
		{
		}
	}
}
