/*
 * Checks block priorities after loading a .fup file. Each test loads its file from the test
 * directory, takes the first page of the first block, sorts the FBox graphics by Y and then by X,
 * and compares each box's Priority with the expected list at the same position. Any report raised
 * while loading fails the test at once.
 */
using System.IO;
using System.Linq;
using NUnit.Framework;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.CoreGraphic;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;

namespace ZALRIVO.PG5.Fupla.Model.UnitTests
{
    [TestFixture]
    public class BuildOrderTests
    {
        void model_NewReport(Report report)
        {
            // Any report sent during loading, whatever its type, fails the test.
            Assert.Fail(@"Report received : {0}", report.GetType().Name);
        }

        [Test]
        public void BuildOrderTest_1()
        {
            // The expected priorities are listed in the sorted order, top to bottom and then left
            // to right.
            TestFile("Priority1.fup", new[] { 4, 1, 5, 2, 3, 6 });
        }
        [Test]
        public void BuildOrderTest_2()
        {
            TestFile("Routing1.fup", new[] { 1, 2, 3, 5, 17, 18, 19, 4, 9, 6, 13, 14, 15, 8, 7, 12, 16, 11, 20, 21, 22, 10 });
        }

        private void TestFile(string fuplaFile, int[] priorities)
        {
            string filePath = Path.Combine(TestConstants.MainTestsDirectory, fuplaFile);

            var modelService = new FuplaModelServiceWrapper();
            modelService.NewReport += model_NewReport;
            FuplaFile result = modelService.Load<FuplaFile>(filePath);
            Assert.IsNotNull(result);

            int blockCount = result.EnumerateElements<FuplaBlock>().Count();
            Assert.AreNotEqual(blockCount, 0);

            FuplaGraphicModel graphicModel = new FuplaGraphicModel(result);

            FuplaBlock block1 = result.EnumerateElements<FuplaBlock>().First();
            FuplaPage block1Page1 = block1.EnumerateElements<FuplaPage>().First();

            TestPagePriorities(graphicModel, block1Page1, priorities);
        }

        private static void TestPagePriorities(FuplaGraphicModel graphicModel, FuplaPage page, int[] priorities)
        {
            var graphics = graphicModel.LoadGraphicalElements(page.Id, false);
            // Sorting by Y and then by X gives a fixed reading order, so the expected arrays line
            // up with the boxes by index.
            var orderedGraphics = graphicModel.GetGraphicalElements(graphics)
                .OfType<FBoxGraphic>()
                .OrderBy(graphic => graphic.Position.Y)
                .ThenBy(graphic => graphic.Position.X)
                .ToList();

            // The count is checked first, so a missing or extra box fails the test here and not
            // with an index error.
            Assert.AreEqual(priorities.Length, orderedGraphics.Count);
            for (int i = 0; i < orderedGraphics.Count; i++)
            {
                Assert.AreEqual(priorities[i], orderedGraphics[i].Priority, @"Priority is different at index " + i);
            }
        }
    }
}
