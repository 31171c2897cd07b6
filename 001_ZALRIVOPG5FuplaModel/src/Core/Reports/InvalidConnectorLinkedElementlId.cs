/*
 * Builds an ERROR-level FuplaModelReport numbered InvalidConnectorLinkedElement, passing the given
 * definition string as its only message argument.
 */
using ZALRIVO.PG5.Fupla.Services.ReportHandling;

namespace ZALRIVO.PG5.Fupla.Model.Core.Reports
{
	public class InvalidConnectorLinkedElementlId: FuplaModelReport
	{
		public InvalidConnectorLinkedElementlId(string definition)
			: base(FuplaModelReportNumber.InvalidConnectorLinkedElement, ReportLevel.ERROR, new object[] { definition })
		{
		}
	}
}
