/*
 * Loads a sample Fupla file through a service wrapper and checks that the graphic model built from
 * it returns at least one graphical element for every page of every block. Any report raised
 * through the wrapper's NewReport event fails the test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.CoreGraphic;
using System.IO;

namespace ZALRIVO.PG5.Fupla.Model.UnitTests
{
    [TestFixture]
    public class GraphicModelTests
    {
        /// <summary>
        /// Bound to the wrapper's NewReport event before loading, so any report the load produces
        /// ends the test with the report's type name.
        /// </summary>
        void model_NewReport(Report report)
        {
            Assert.Fail("Report received : {0}", report.GetType().Name);
        }

		[Test]
        public void GraphicModelTest_1()
        {
            string path = Path.Combine(TestConstants.MainTestsDirectory, "BridgeTest.fup");
            // A missing sample only prints the base directory; the test is not stopped here.
            if (!File.Exists(path))
            {
                string currentDir = AppDomain.CurrentDomain.BaseDirectory;
                Console.WriteLine(currentDir);
                Console.WriteLine("asdf");
            }

            FuplaModelServiceWrapper wrapper = new FuplaModelServiceWrapper();
            wrapper.NewReport+=new NewReportEventHandler(model_NewReport);
            FuplaFile file = wrapper.Load<FuplaFile>(path);

            Assert.IsNotNull(file);
            // Requires at least one block, otherwise the nested loop below would check nothing and
            // the test would pass.
            Assert.AreNotEqual(file.EnumerateElements<FuplaBlock>().Count(), 0);

            FuplaGraphicModel model = new FuplaGraphicModel(file);

            foreach (FuplaBlock block in file.EnumerateElements<FuplaBlock>())
	        {
                Assert.AreNotEqual(block.EnumerateElements<FuplaPage>().Count(), 0);
                foreach (FuplaPage page in block.EnumerateElements<FuplaPage>())
	            {
                    ICollection<ZALRIVO.PG5.Fupla.Services.FuplaId> elements = model.LoadGraphicalElements(page.Id, false);
                    Assert.AreNotEqual(elements.Count, 0);
	            }	        
	        }

        }
     }
}
