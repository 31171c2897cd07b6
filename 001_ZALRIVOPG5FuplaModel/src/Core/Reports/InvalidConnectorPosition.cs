/*
 * Builds an ERROR-level FuplaModelReport numbered InvalidConnectorPosition, passing the given
 * definition string as its only argument.
 */
using ZALRIVO.PG5.Fupla.Services.ReportHandling;

namespace ZALRIVO.PG5.Fupla.Model.Core.Reports
{
	public class InvalidConnectorPosition: FuplaModelReport
	{
		public InvalidConnectorPosition(string definition)
			: base(FuplaModelReportNumber.InvalidConnectorPosition, ReportLevel.ERROR, new object[] { definition })
		{
		}
	}
}
