/*
 * Loads sample Fupla files from the shared test directory and checks how many function boxes,
 * connectors and lines each page holds after deserialization. Every test follows the same path:
 * load through FuplaModelService with the fixture as report sender, assert the file is not null,
 * then walk every block and every page and compare element counts with fixed numbers that belong
 * to that sample. The fixture implements IReportSender so that a report delivered to ThrowReport
 * fails the current test instead of being ignored.
 */
using System.IO;
using System.Linq;
using NUnit.Framework;
using System;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Services;

namespace ZALRIVO.PG5.Fupla.Model.UnitTests
{
	[TestFixture]
    public class IniFileDeserializationTests : IReportSender
	{
		/// <summary>
		/// Catches reports thrown by the code we are testing and fails the test
		/// </summary>
        public event NewReportEventHandler NewReport;
		/// <summary>
		/// Fails the test with the report's localized message whenever it is called, so a report
		/// during a load ends the test.
		/// </summary>
		public void ThrowReport(Report report)
		{
			Assert.Fail("Report received : {0}", report.LocalizedMessage);
		}

		[Test]
		public void IniFileTest_DeserializationTest1()
		{
            // The path is built from TestConstants.MainTestsDirectory, so the sample files must
            // sit in that directory when the tests run.
            var file = FuplaModelService.LoadFuplaFile(Path.Combine(TestConstants.MainTestsDirectory, "DeserializationTest1.fup"), this);
            Assert.IsNotNull(file);

            // The counts are asserted inside the loops, so a file with no blocks or no pages
            // passes with only the null check.
            foreach (var block in file.EnumerateElements<FuplaBlock>())
            {
                foreach (var page in block.EnumerateElements<FuplaPage>())
                {
                    // The same expected counts apply to every page, so this sample is expected to
                    // keep one box, four connectors and six lines on each page.
                    Assert.AreEqual(1, page.EnumerateElements<FBox>().Count());
                    Assert.AreEqual(4, page.EnumerateElements<Connector>().Count());
                    Assert.AreEqual(6, page.EnumerateElements<Line>().Count());
                }
            }
		}

		[Test]
		public void IniFileTest_DeserializationTest2()
		{
            var file = FuplaModelService.LoadFuplaFile(Path.Combine(TestConstants.MainTestsDirectory, "DeserializationTest2.fup"), this);
            Assert.IsNotNull(file);

            foreach (var block in file.EnumerateElements<FuplaBlock>())
            {
                foreach (var page in block.EnumerateElements<FuplaPage>())
                {
                    Assert.AreEqual(1, page.EnumerateElements<FBox>().Count());
                    Assert.AreEqual(2, page.EnumerateElements<Connector>().Count());
                    Assert.AreEqual(2, page.EnumerateElements<Line>().Count());
                }
            }
		}

		[Test]
		public void IniFileTest_DeserializationTest3()
		{
            var file = FuplaModelService.LoadFuplaFile(Path.Combine(TestConstants.MainTestsDirectory, "DeserializationTest3.fup"), this);
            Assert.IsNotNull(file);

            foreach (var block in file.EnumerateElements<FuplaBlock>())
            {
                foreach (var page in block.EnumerateElements<FuplaPage>())
                {
                    // This sample expects a page with one connector and no boxes or lines.
                    Assert.AreEqual(0, page.EnumerateElements<FBox>().Count());
                    Assert.AreEqual(1, page.EnumerateElements<Connector>().Count());
                    Assert.AreEqual(0, page.EnumerateElements<Line>().Count());
                }
            }
		}

		[Test]
		public void IniFileTest_DeserializationTest4()
		{
            var file = FuplaModelService.LoadFuplaFile(Path.Combine(TestConstants.MainTestsDirectory, "DeserializationTest4.fup"), this);
            Assert.IsNotNull(file);

            foreach (var block in file.EnumerateElements<FuplaBlock>())
            {
                foreach (var page in block.EnumerateElements<FuplaPage>())
                {
                    Assert.AreEqual(4, page.EnumerateElements<FBox>().Count());
                    Assert.AreEqual(6, page.EnumerateElements<Connector>().Count());
                    Assert.AreEqual(15, page.EnumerateElements<Line>().Count());
                }
            }
		}

        [Test]
        public void IniFileTest_DeserializationFBoxTypes()
        {
            var file = FuplaModelService.LoadFuplaFile(Path.Combine(TestConstants.MainTestsDirectory, "DeserializationFBoxTypes.fup"), this);
            Assert.IsNotNull(file);

            foreach (var block in file.EnumerateElements<FuplaBlock>())
            {
                foreach (var page in block.EnumerateElements<FuplaPage>())
                {
                    // Only boxes are expected here: three per page and no connectors or lines.
                    Assert.AreEqual(3, page.EnumerateElements<FBox>().Count());
                    Assert.AreEqual(0, page.EnumerateElements<Connector>().Count());
                    Assert.AreEqual(0, page.EnumerateElements<Line>().Count());
                }
            }
        }

        [Test]
        public void IniFileTest_DeserializationFBoxTypesKopla()
        {
            var file = FuplaModelService.LoadFuplaFile(Path.Combine(TestConstants.MainTestsDirectory, "DeserializationFBoxTypesKopla.fup"), this);
            Assert.IsNotNull(file);

            foreach (var block in file.EnumerateElements<FuplaBlock>())
            {
                foreach (var page in block.EnumerateElements<FuplaPage>())
                {
                    // The Kopla variant of the box-type sample expects ten boxes per page and
                    // nothing else.
                    Assert.AreEqual(10, page.EnumerateElements<FBox>().Count());
                    Assert.AreEqual(0, page.EnumerateElements<Connector>().Count());
                    Assert.AreEqual(0, page.EnumerateElements<Line>().Count());
                }
            }
        }

        [Test]
        public void IniFileTest_DeserializeHVC()
        {
            var file = FuplaModelService.LoadFuplaFile(Path.Combine(TestConstants.MainTestsDirectory, "HVC.fup"), this);
            Assert.IsNotNull(file);

            foreach (var block in file.EnumerateElements<FuplaBlock>())
            {
                foreach (var page in block.EnumerateElements<FuplaPage>())
                {
                    // Pages are matched by display name; a page whose name is not listed falls to
                    // the default branch and is not checked at all.
                    switch (page.DisplayName)
                    {
                        case "HLK":
                            Assert.AreEqual(3, page.EnumerateElements<FBox>().Count());
                            Assert.AreEqual(1, page.EnumerateElements<Connector>().Count());
                            Assert.AreEqual(1, page.EnumerateElements<Line>().Count());
                            break;
                        // The name must match exactly, including the semicolon and the space after
                        // it.
                        case "Alarming; Trending":
                            Assert.AreEqual(5, page.EnumerateElements<FBox>().Count());
                            Assert.AreEqual(5, page.EnumerateElements<Connector>().Count());
                            Assert.AreEqual(5, page.EnumerateElements<Line>().Count());
                            break;
                        case "BACnet":
                            Assert.AreEqual(5, page.EnumerateElements<FBox>().Count());
                            Assert.AreEqual(0, page.EnumerateElements<Connector>().Count());
                            Assert.AreEqual(0, page.EnumerateElements<Line>().Count());
                            break;
                        case "DDC Suite":
                            Assert.AreEqual(3, page.EnumerateElements<FBox>().Count());
                            Assert.AreEqual(5, page.EnumerateElements<Connector>().Count());
                            Assert.AreEqual(9, page.EnumerateElements<Line>().Count());
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        [Test]
        public void IniFileTest_DeserializeRegelung_PageInnensteckdosen()
        {
            var file = FuplaModelService.LoadFuplaFile(Path.Combine(TestConstants.MainTestsDirectory, "Regelung-Innensteckdosen.fup"), this);
            Assert.IsNotNull(file);

            foreach (var block in file.EnumerateElements<FuplaBlock>())
            {
                foreach (var page in block.EnumerateElements<FuplaPage>())
                {
                    // A larger sample: 29 boxes, 44 connectors and 97 lines are expected on every
                    // page it holds.
                    Assert.AreEqual(29, page.EnumerateElements<FBox>().Count());
                    Assert.AreEqual(44, page.EnumerateElements<Connector>().Count());
                    Assert.AreEqual(97, page.EnumerateElements<Line>().Count());
                }
            }
        }

        [Test()]
        public void IniFileTest_DeserializeRegelung()
        {
            // Unlike the other tests, the counts for this multi-block sample are file-wide rather
            // than per page.
            var file = FuplaModelService.LoadFuplaFile(Path.Combine(TestConstants.MainTestsDirectory, "Regelung.fup"), this);
            Assert.IsNotNull(file);

            // Only block and page totals are checked here: 11 blocks holding 17 pages together (grouped
            // pages included); these numbers belong to the sample file.
            Assert.AreEqual(11, file.EnumerateElements<FuplaBlock>().Count());
            Assert.AreEqual(17, file.EnumerateElements<FuplaBlock>().SelectMany(block => block.EnumerateElements<FuplaPage>()).Count());
        }
	}
}
