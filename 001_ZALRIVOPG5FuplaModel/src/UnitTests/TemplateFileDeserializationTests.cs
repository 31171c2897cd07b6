/*
 * Checks that template files load through FuplaModelService.LoadTemplateFromFile: one ordinary
 * template and one named as carrying a text database. A test passes only if a non-null template
 * comes back and no report reaches ThrowReport, which fails the test with the report's localized
 * message.
 */
using System.IO;
using NUnit.Framework;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;

namespace ZALRIVO.PG5.Fupla.Model.UnitTests
{
	[TestFixture]
	public class TemplateFileDeserializationTests : IReportSender, IReportNotifier
	{
		#region IReportNotifier implementation

		public event NewReportEventHandler NewReport;

		#endregion

		#region IReportSender implementation

		public void ThrowReport(Report report)
		{
			Assert.Fail("Report received : {0}", report.LocalizedMessage);
		}

		#endregion

		[Test]
		public void TemplateFileTest_Deserialization_1()
		{
			var tplFile = FuplaModelService.LoadTemplateFromFile(Path.Combine(TestConstants.MainTestsDirectory, "25_WWB_T2_Ladekreis_geregelt_Zirkulation.fxp"), this);
			Assert.IsNotNull(tplFile);
		}

		[Test]
		public void TemplateFileTest_Deserialization_FileContainsTextDb()
		{
			// Same check as the test above, on a template whose file name and test name mark it as
			// containing a text database.
			var tplFile = FuplaModelService.LoadTemplateFromFile(Path.Combine(TestConstants.MainTestsDirectory, "Template_withTextDb.fxp"), this);
			Assert.IsNotNull(tplFile);
		}
	}
}
