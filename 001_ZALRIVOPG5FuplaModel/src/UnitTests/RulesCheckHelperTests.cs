/*
 * Tests RulesCheckHelper.IsExistingFBoxName on the sample HVC.fup: a name known to the file must
 * be found and a made-up one must not. The fixture passes itself as report sender, so any report
 * raised while loading fails the test through ThrowReport.
 */
using System.IO;
using System.Linq;
using NUnit.Framework;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.Helpers;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;

namespace ZALRIVO.PG5.Fupla.Model.UnitTests
{
	[TestFixture]
	public class RulesCheckHelperTests : IReportSender, IReportNotifier
	{
		#region IReportNotifier implementation

		public event NewReportEventHandler NewReport;

		#endregion

		#region IReportSender implementation

		public void ThrowReport(Report report)
		{
			// Fails with only the report's type name.
			Assert.Fail("Report received : {0}", report.GetType().Name);
		}

		#endregion

		[Test]
		public void FuplaFile_EnumerateUsedSymbols()
		{
			var fupFile = FuplaModelService.LoadFuplaFile(Path.Combine(TestConstants.MainTestsDirectory, @"HVC.fup"), this);

			fupFile.EnumerateElements<FBox>().Select(fbox => fbox.UserDefinedName).ToList();
			// The name must match an FBox in HVC.fup for this assert to hold.
			Assert.IsTrue(RulesCheckHelper.IsExistingFBoxName(fupFile, "BACnet_ObjectName"));
			Assert.IsFalse(RulesCheckHelper.IsExistingFBoxName(fupFile, "Some non existing name..."));
		}
	}
}
