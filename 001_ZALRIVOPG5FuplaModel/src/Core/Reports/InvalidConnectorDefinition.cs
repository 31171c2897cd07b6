/*
 * Builds an ERROR-level FuplaModelReport numbered InvalidConnectorDefinition, passing the given
 * definition string as its only argument.
 */
using ZALRIVO.PG5.Fupla.Services.ReportHandling;

namespace ZALRIVO.PG5.Fupla.Model.Core.Reports
{
	public class InvalidConnectorDefinition: FuplaModelReport
	{
		public InvalidConnectorDefinition(string definition)
			: base(FuplaModelReportNumber.InvalidConnectorDefinition, ReportLevel.ERROR, new object[] { definition })
		{
		}
	}
}
