using System.IO;
using NUnit.Framework;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;

namespace ZALRIVO.PG5.Fupla.Model.UnitTests
{
    /// <summary>
    ///This is a test class for FuplaModel and is intended
    ///to contain all FuplaModel Unit Tests
    ///</summary>
    [TestFixture]
    public class TemplateFileSerializationTests : IReportSender
    {
        NewReportEventHandler ro;
        /// <summary>
        /// Occurs when a new report is generated.
        /// </summary>
        public event NewReportEventHandler NewReport
        {
            add
            {
                NewReportEventHandler l;
                NewReportEventHandler c = ro;
                // Same compare-and-swap loop as in the add accessor: it repeats until ro still
                // held l when the combined delegate was written.
                do
                {
                    l = c;
                    NewReportEventHandler o = (NewReportEventHandler)System.Delegate.Combine(l, value);
                    c = System.Threading.Interlocked.CompareExchange<NewReportEventHandler>(ref ro, o, l);
                } while (c != l);
            }
            remove
            {
                NewReportEventHandler l;
                NewReportEventHandler c = ro;
                do
                {
                    l = c;
                    NewReportEventHandler o = (NewReportEventHandler)System.Delegate.Remove(l, value);
                    c = System.Threading.Interlocked.CompareExchange<NewReportEventHandler>(ref ro, o, l);
                } while (c != l);
            }
        }

        /// <summary>
        /// Throws the report.
        /// </summary>
        /// <param name="report">The report.</param>
        public void ThrowReport(Report report)
        {
            // Passing this as the report sender turns every load or save report into a test
            // failure.
            Assert.Fail("Report received : {0}", report.LocalizedMessage);
        }

        /// <summary>
        /// Loads a template file and saves it again.
        ///</summary>
        [Test]
        public void TemplateFileTest_Serialization_1()
        {
            TemplateFile target = FuplaModelService.LoadTemplateFromFile(Path.Combine(TestConstants.MainTestsDirectory, @"25_WWB_T2_Ladekreis_geregelt_Zirkulation.fxp"), this);
            Assert.IsNotNull(target);
            // Saving to a separate .NEW.fxp file leaves the source template untouched, so the test
            // can be run again with the same input.
            bool result = FuplaModelService.SaveTemplateToFile(target, Path.Combine(TestConstants.MainTestsDirectory, @"25_WWB_T2_Ladekreis_geregelt_Zirkulation.NEW.fxp"), this);
            Assert.IsTrue(result);
        }

        /// <summary>
        /// Scenario: The file to serialize contains a text database with a separator (Atl operator)
        ///</summary>
        [Test]
        public void TemplateFileTest_Serialization_FileContainsTextDb()
        {
            TemplateFile target = FuplaModelService.LoadTemplateFromFile(Path.Combine(TestConstants.MainTestsDirectory, @"Template_withTextDb.fxp"), this);
            Assert.IsNotNull(target);
            // The text database with a separator must survive both load and save without any
            // report; a true result only confirms the save call succeeded.
            bool result = FuplaModelService.SaveTemplateToFile(target, Path.Combine(TestConstants.MainTestsDirectory, @"Template_withTextDb.NEW.fxp"), this);
            Assert.IsTrue(result);
        }
    }
}
