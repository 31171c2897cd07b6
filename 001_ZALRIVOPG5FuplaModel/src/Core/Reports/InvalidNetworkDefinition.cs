/*
 * Builds an ERROR-level FuplaModelReport numbered InvalidNetworkDefinition, passing the given
 * definition string as its only argument.
 */
using ZALRIVO.PG5.Fupla.Services.ReportHandling;

namespace ZALRIVO.PG5.Fupla.Model.Core.Reports
{
	public class InvalidNetworkDefinition: FuplaModelReport
	{
		public InvalidNetworkDefinition(string definition)
			: base(FuplaModelReportNumber.InvalidNetworkDefinition, ReportLevel.ERROR, new object[] { definition })
		{
		}
	}
}
