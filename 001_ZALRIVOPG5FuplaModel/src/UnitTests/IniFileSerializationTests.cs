/*
 * Checks that saving a loaded Fupla file and loading it again keeps the same amount of content.
 * Each test loads a sample, saves it under the same name with a .NEW.fup ending in the same test
 * directory, reloads the saved copy and hands both models to CheckDifferences. The comparison uses
 * counts only: boxes, connectors, lines, networks and the connection points gathered from all
 * networks. As in the deserialization tests, the fixture is the report sender and ThrowReport
 * fails the test on any report it receives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;
using ZALRIVO.PG5.Fupla.Services;
using System.IO;
using ZALRIVO.PG5.Fupla.Model.Core;

namespace ZALRIVO.PG5.Fupla.Model.UnitTests
{
	[TestFixture]
    public class IniFileSerializationTests : IReportSender
	{
		/// <summary>
		/// Catches reports thrown by the code we are testing and fails the test
		/// </summary>
		public event NewReportEventHandler NewReport;
		/// <summary>
		/// Fails the test with the report's localized message, so a report raised during load or
		/// save cannot go unnoticed.
		/// </summary>
		public void ThrowReport(Report report)
		{
			Assert.Fail("Report received : {0}", report.LocalizedMessage);
		}

        /// <summary>
        /// Check differences between the baseModel and the testedModel
        /// </summary>
        /// <param name="baseModel"></param>
        /// <param name="testedModel"></param>
        private void CheckDifferences(IFuplaContainer baseModel, IFuplaContainer testedModel)
        {
            // Only counts are compared, so a round trip that keeps the number of elements but
            // changes their positions, names or links still passes.
            this.CheckCount<FBox>(baseModel, testedModel);
            this.CheckCount<Connector>(baseModel, testedModel);
            this.CheckCount<Line>(baseModel, testedModel);
            List<Network> baseNetworks = baseModel.EnumerateElements<Network>().ToList();
            List<Network> testedNetworks = testedModel.EnumerateElements<Network>().ToList();
            Assert.AreEqual(baseNetworks.Count, testedNetworks.Count);

            // Connection points are pooled across all networks before counting, so only the total
            // is checked; points that move from one network to another are not caught.
            List<ConnectionPoint> baseConnectionPoints = new List<ConnectionPoint>();
            foreach (Network network in baseNetworks)
            {
                baseConnectionPoints.AddRange(network.EnumerateConnectionPoints());
            }

            List<ConnectionPoint> testedConnectionPoints = new List<ConnectionPoint>();
            foreach (Network network in testedNetworks)
            {
                testedConnectionPoints.AddRange(network.EnumerateConnectionPoints());
            }

            Assert.AreEqual(baseConnectionPoints.Count, testedConnectionPoints.Count);
        }

        /// <summary>
        /// Enumerates T on both containers and asserts the two counts are equal; the lists are
        /// built only to take their Count.
        /// </summary>
        private void CheckCount<T>(IFuplaContainer baseModel, IFuplaContainer testedModel)
        {
            List<T> baseList = baseModel.EnumerateElements<T>().ToList();
            List<T> testList = testedModel.EnumerateElements<T>().ToList();

            Assert.AreEqual(baseList.Count, testList.Count);
        }

		[Test]
		public void IniFileTest_SerializeTest1()
		{
			var file = FuplaModelService.LoadFuplaFile(Path.Combine(TestConstants.MainTestsDirectory, "DeserializationTest1.fup"), this);
			Assert.IsNotNull(file);

			// Writes beside the sample in the test directory; the boolean result must be true
			// before the copy is reloaded.
			bool success = FuplaModelService.SaveFuplaFile(file, Path.Combine(TestConstants.MainTestsDirectory, "DeserializationTest1.NEW.fup"), this);
			Assert.IsTrue(success);

			var file2 = FuplaModelService.LoadFuplaFile(Path.Combine(TestConstants.MainTestsDirectory, "DeserializationTest1.NEW.fup"), this);
			Assert.IsNotNull(file2);

            // The original model is the base and the reloaded one is the tested model.
            CheckDifferences(file, file2);
		}

        [Test]
        public void IniFileTest_SerializeRegelung_PageInnensteckdosen()
        {
            var file = FuplaModelService.LoadFuplaFile(Path.Combine(TestConstants.MainTestsDirectory, "Regelung-Innensteckdosen.fup"), this);
            Assert.IsNotNull(file);

            bool success = FuplaModelService.SaveFuplaFile(file, Path.Combine(TestConstants.MainTestsDirectory, "Regelung-Innensteckdosen.NEW.fup"), this);
            Assert.IsTrue(success);

            var file2 = FuplaModelService.LoadFuplaFile(Path.Combine(TestConstants.MainTestsDirectory, "Regelung-Innensteckdosen.NEW.fup"), this);
            Assert.IsNotNull(file2);

            CheckDifferences(file, file2);
        }

        [Test]
        public void IniFileTest_SerializeHauptprogramm()
        {
            var file = FuplaModelService.LoadFuplaFile(Path.Combine(TestConstants.MainTestsDirectory, "Hauptprogramm.fup"), this);
            Assert.IsNotNull(file);

            bool success = FuplaModelService.SaveFuplaFile(file, Path.Combine(TestConstants.MainTestsDirectory, "Hauptprogramm.NEW.fup"), this);
            Assert.IsTrue(success);

            var file2 = FuplaModelService.LoadFuplaFile(Path.Combine(TestConstants.MainTestsDirectory, "Hauptprogramm.NEW.fup"), this);
            Assert.IsNotNull(file2);

            CheckDifferences(file, file2);
        }

        [Test]
        public void IniFileTest_SerializeL60xRIO()
        {
            var file = FuplaModelService.LoadFuplaFile(Path.Combine(TestConstants.MainTestsDirectory, "L60x RIO.fup"), this);
            Assert.IsNotNull(file);

            bool success = FuplaModelService.SaveFuplaFile(file, Path.Combine(TestConstants.MainTestsDirectory, "L60x RIO.NEW.fup"), this);
            Assert.IsTrue(success);

            var file2 = FuplaModelService.LoadFuplaFile(Path.Combine(TestConstants.MainTestsDirectory, "L60x RIO.NEW.fup"), this);
            Assert.IsNotNull(file2);

            CheckDifferences(file, file2);
        }
	}
}
