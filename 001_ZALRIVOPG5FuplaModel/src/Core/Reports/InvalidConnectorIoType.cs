/*
 * Builds an ERROR-level FuplaModelReport numbered InvalidConnectorIoType, passing the given
 * definition string as its only argument.
 */
using ZALRIVO.PG5.Fupla.Services.ReportHandling;

namespace ZALRIVO.PG5.Fupla.Model.Core.Reports
{
	public class InvalidConnectorIoType: FuplaModelReport
	{
		public InvalidConnectorIoType(string definition)
			: base(FuplaModelReportNumber.InvalidConnectorIoType, ReportLevel.ERROR, new object[] { definition })
		{
		}
	}
}
