/*
 * Loads Fupla model files from the shared test directory and checks how many Probe elements they
 * hold, whether the probes come from a separate probe file or from the Fupla file itself. The
 * fixture passes itself as the report sender to each load call. ThrowReport fails the test on any
 * report, so a load that reports anything fails even if it returns a result.
 */
using System.Linq;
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
    public class ProbesDeserializationTests : IReportSender
    {
        /// <summary>
        /// Backing delegate for NewReport. It stays null until a handler is added.
        /// </summary>
        NewReportEventHandler rn;
        /// <summary>
        /// Occurs when [new report].
        /// </summary>
        public event NewReportEventHandler NewReport
        {
            // Lock-free add: builds a combined delegate and publishes it only if rn still holds
            // the value read. Otherwise it retries with the newer value.
            add
            {
                NewReportEventHandler l;
                NewReportEventHandler c = rn;
                do
                {
                    l = c;
                    NewReportEventHandler o = (NewReportEventHandler)System.Delegate.Combine(l, value);
                    c = System.Threading.Interlocked.CompareExchange<NewReportEventHandler>(ref rn, o, l);
                } while (c != l);
            }
            // Same retry loop as add, but removes the handler with Delegate.Remove.
            remove
            {
                NewReportEventHandler l;
                NewReportEventHandler c = rn;
                do
                {
                    l = c;
                    NewReportEventHandler o = (NewReportEventHandler)System.Delegate.Remove(l, value);
                    c = System.Threading.Interlocked.CompareExchange<NewReportEventHandler>(ref rn, o, l);
                } while (c != l);
            }
        }

        /// <summary>
        /// Throws the report.
        /// </summary>
        /// <param name="report">The report.</param>
        public void ThrowReport(Report report)
        {
            // Any report, warning or error alike, fails the test.
            Assert.Fail("Report received : {0}", report.LocalizedMessage);
        }

        [Test]
        public void ProbesTest_Deserialization_FromProbeFile()
        {
            FuplaFile fuplaFile = FuplaModelService.LoadFuplaFile(Path.Combine(TestConstants.MainTestsDirectory, @"Probes/Probes1.fup"), this);
            Assert.IsNotNull(fuplaFile);

            ProbeFileInfos probeFileInfos;
            // The probes are attached to fuplaFile, so the count is checked there rather than on
            // probeFileInfos.
            FuplaModelService.LoadProbeFile(Path.Combine(TestConstants.MainTestsDirectory, @"Probes/Probes1.prb"), fuplaFile, out probeFileInfos, this);
            Assert.AreEqual(2, fuplaFile.EnumerateElements<Probe>().Count());
        }

        [Test]
        public void ProbesTest_Deserialization_FromFuplaFile()
        {
            FuplaFile fuplaFile = FuplaModelService.LoadFuplaFile(Path.Combine(TestConstants.MainTestsDirectory, @"Probes/Probes2.fup"), this);
            Assert.IsNotNull(fuplaFile);
            Assert.AreEqual(2, fuplaFile.EnumerateElements<Probe>().Count());
        }
    }
}
