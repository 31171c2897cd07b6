/*
 * Checks that PageNavigationModel walks the pages of a loaded Fupla file in order, forwards and
 * backwards, and that it still answers next and previous queries for page ids whose pages were
 * deleted. Every test loads PageNavigation.fup fresh from TestConstants.MainTestsDirectory, so
 * deletions made by one test never reach another. The deletion tests follow a fixed order: delete
 * ids through FuplaFile.DeleteElements, pass the same id list to OnDeletedElements, then query the
 * model with a deleted id. Expected results are page names read back through FuplaFile.GetElement.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;

using NUnit.Framework;

using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Application.NavigationModel;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.Helpers;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;

namespace ZALRIVO.PG5.Fupla.Application.UnitTests
{
    /// <summary>
    /// The fixture passes itself as the report sender when loading the file, so it implements
    /// IReportSender.
    /// </summary>
    [TestFixture]
    public class PageNavigationTests : IReportSender
    {
        public event NewReportEventHandler NewReport;
        /// <summary>
        /// Any report raised while the file loads fails the test at once, so a test can only pass
        /// on a file that loads without reports.
        /// </summary>
        public void ThrowReport(Report report)
        {
            Assert.Fail("Report received : {0}", report.LocalizedMessage);
        }

        /// <summary>
        /// Walks forward from the first page of the first block found in the file until the model
        /// returns FuplaId.Empty.
        /// </summary>
        [Test]
        public void PageNavigation_BasicForwardNavigation()
        {
            // Our test data
            String toLoad = Path.Combine(TestConstants.MainTestsDirectory, "PageNavigation.fup");

            /// Load the file
            FuplaFile file = FuplaModelService.LoadFuplaFile(toLoad, this);

            // Create the navigation helper
            PageNavigationModel naviHelper = new PageNavigationModel(file);

            // Select the first block
            FuplaBlock firstBlock = file.EnumerateChildElements<FuplaBlock>().FirstOrDefault();
            Assert.IsNotNull(firstBlock);

            // Validate the results
            var i = 0;
            // The loop counts visited pages in i; the update clause runs after each body, so when
            // the walk ends i equals the number of pages returned, and an Empty result from
            // GetFirstNavigablePageId would leave i at 0.
            for (var pageId = naviHelper.GetFirstNavigablePageId(firstBlock.Id); pageId != FuplaId.Empty; pageId = naviHelper.GetNextNavigablePageId(pageId), i++)
            {
                FuplaPage page = file.GetElement(pageId) as FuplaPage;
                Assert.IsNotNull(page);

                // Only the first five visits have an expected name; any later visit is counted but
                // its name is not checked.
                switch (i)
                {
                    case 0:
                        Assert.AreEqual("Page 0-0", page.Name);
                        break;
                    case 1:
                        Assert.AreEqual("Page 0-1", page.Name);
                        break;
                    case 2:
                        Assert.AreEqual("Page 0-2", page.Name);
                        break;
                    case 3:
                        Assert.AreEqual("Page 0-3", page.Name);
                        break;
                    case 4:
                        Assert.AreEqual("Page 0-4", page.Name);
                        break;
                }
            }

            // Six visits means the walk returns one more page after Page 0-4 before
            // GetNextNavigablePageId yields FuplaId.Empty; the last test likewise expects
            // navigation past Page 0-4 to reach Page 1-0.
            Assert.AreEqual(6, i);
        }

        /// <summary>
        /// Mirrors the forward walk, starting from the last navigable page of the first block and
        /// stepping with GetPreviousNavigablePageId.
        /// </summary>
        [Test]
        public void PageNavigation_BasicBackwardNavigation()
        {
            // Our test data
            String toLoad = Path.Combine(TestConstants.MainTestsDirectory, "PageNavigation.fup");

            /// Load the file
            FuplaFile file = FuplaModelService.LoadFuplaFile(toLoad, this);

            // Create the navigation helper
            PageNavigationModel naviHelper = new PageNavigationModel(file);

            // Select the first block
            FuplaBlock firstBlock = file.EnumerateChildElements<FuplaBlock>().FirstOrDefault();
            Assert.IsNotNull(firstBlock);

            // Validate the results
            var i = 0;
            for (var pageId = naviHelper.GetLastNavigablePageId(firstBlock.Id); pageId != FuplaId.Empty; pageId = naviHelper.GetPreviousNavigablePageId(pageId), i++)
            {
                FuplaPage page = file.GetElement(pageId) as FuplaPage;
                Assert.IsNotNull(page);

                switch (i)
                {
                    case 0:
                        Assert.AreEqual("Page 0-4", page.Name);
                        break;
                    case 1:
                        Assert.AreEqual("Page 0-3", page.Name);
                        break;
                    case 2:
                        Assert.AreEqual("Page 0-2", page.Name);
                        break;
                    case 3:
                        Assert.AreEqual("Page 0-1", page.Name);
                        break;
                    case 4:
                        Assert.AreEqual("Page 0-0", page.Name);
                        break;
                }
            }

            // Five visits means the backward walk stops right after Page 0-0, where
            // GetPreviousNavigablePageId returns FuplaId.Empty.
            Assert.AreEqual(5, i);
        }

        /// <summary>
        /// Deletes Page 0-3 and checks that the model still links its id to the surviving
        /// neighbours Page 0-2 and Page 0-4.
        /// </summary>
        [Test]
        public void PageNavigation_NavigateFromDeletedGroupedPage()
        {
            // Our test data
            String toLoad = Path.Combine(TestConstants.MainTestsDirectory, "PageNavigation.fup");

            /// Load the file
            FuplaFile file = FuplaModelService.LoadFuplaFile(toLoad, this);

            // Create the navigation helper
            PageNavigationModel naviHelper = new PageNavigationModel(file);

            // Get the page 0-3, we delete it afterwards
            FuplaPage page0_3 = file.EnumerateElements<FuplaPage>().FirstOrDefault(page => page.Name == "Page 0-3");
            Assert.IsNotNull(page0_3);

            // Delete 0-3
            List<FuplaId> toDelete = new List<FuplaId>() { page0_3.Id };
            bool isDeleted = file.DeleteElements(toDelete, null, true);
            Assert.IsTrue(isDeleted);

            // The navigation model was created before the deletion, so the deletion is reported to
            // it explicitly, with the same id list that was passed to the file.
            naviHelper.OnDeletedElements(toDelete, FuplaId.Empty);

            // Validate the results
            {
                // The deleted id is used as the starting point; a result other than FuplaId.Empty
                // shows the model keeps the position of a page it was told was deleted.
                FuplaId page0_3NextPageId = naviHelper.GetNextNavigablePageId(page0_3.Id);
                Assert.AreNotEqual(page0_3NextPageId, FuplaId.Empty);

                FuplaPage page0_3NextPage = file.GetElement(page0_3NextPageId) as FuplaPage;
                Assert.IsNotNull(page0_3NextPage);
                Assert.AreEqual("Page 0-4", page0_3NextPage.Name);

                // The page should also still know about 0-2
                FuplaId page0_3PreviousPageId = naviHelper.GetPreviousNavigablePageId(page0_3.Id);
                Assert.AreNotEqual(page0_3PreviousPageId, FuplaId.Empty);

                FuplaPage page0_3PreviousPage = file.GetElement(page0_3PreviousPageId) as FuplaPage;
                Assert.IsNotNull(page0_3PreviousPage);
                Assert.AreEqual("Page 0-2", page0_3PreviousPage.Name);
            }
        }

        /// <summary>
        /// Deletes the page named Group, itself a FuplaPage, so that Page 0-2 is removed together
        /// with it.
        /// </summary>
        [Test]
        public void PageNavigation_NavigateFromPageInDeletedGroup()
        {
            // Our test data
            String toLoad = Path.Combine(TestConstants.MainTestsDirectory, "PageNavigation.fup");

            /// Load the file
            FuplaFile file = FuplaModelService.LoadFuplaFile(toLoad, this);

            // Create the navigation helper
            PageNavigationModel naviHelper = new PageNavigationModel(file);

            // Get the page 0-2, it gets deleted along with its group
            FuplaPage page0_2 = file.EnumerateElements<FuplaPage>().FirstOrDefault(page => page.Name == "Page 0-2");
            Assert.IsNotNull(page0_2);

            // Get the group, delete it
            FuplaPage group = file.EnumerateElements<FuplaPage>().FirstOrDefault(page => page.Name == "Group");
            Assert.IsNotNull(group);

            // Delete group
            List<FuplaId> toDelete = new List<FuplaId>() { group.Id };
            bool isDeleted = file.DeleteElements(toDelete, null, true);
            Assert.IsTrue(isDeleted);

            naviHelper.OnDeletedElements(toDelete, FuplaId.Empty);

            // Validate the results
            {
                // Expecting Page 0-4 after Page 0-2 and Page 0-0 before it means navigation skips
                // every page between those two once the group is deleted, not only Page 0-2.
                FuplaId page0_2NextPageId = naviHelper.GetNextNavigablePageId(page0_2.Id);
                Assert.AreNotEqual(page0_2NextPageId, FuplaId.Empty);

                FuplaPage page0_2NextPage = file.GetElement(page0_2NextPageId) as FuplaPage;
                Assert.IsNotNull(page0_2NextPage);
                Assert.AreEqual("Page 0-4", page0_2NextPage.Name);

                // The page should also still know about 0-0
                FuplaId page0_3PreviousPageId = naviHelper.GetPreviousNavigablePageId(page0_2.Id);
                Assert.AreNotEqual(page0_3PreviousPageId, FuplaId.Empty);

                FuplaPage page0_3PreviousPage = file.GetElement(page0_3PreviousPageId) as FuplaPage;
                Assert.IsNotNull(page0_3PreviousPage);
                Assert.AreEqual("Page 0-0", page0_3PreviousPage.Name);
            }
        }

        /// <summary>
        /// Deletes Page 0-4, the last page reached in the first block, to check navigation beyond
        /// the end of that block.
        /// </summary>
        [Test]
        public void PageNavigation_NavigateFromLastBlockDeletedPage()
        {
            // Our test data
            String toLoad = Path.Combine(TestConstants.MainTestsDirectory, "PageNavigation.fup");

            /// Load the file
            FuplaFile file = FuplaModelService.LoadFuplaFile(toLoad, this);

            // Create the navigation helper
            PageNavigationModel naviHelper = new PageNavigationModel(file);

            // Get the page 0-4, we delete it afterwards
            FuplaPage page0_4 = file.EnumerateElements<FuplaPage>().FirstOrDefault(page => page.Name == "Page 0-4");
            Assert.IsNotNull(page0_4);

            // Delete 0-4
            List<FuplaId> toDelete = new List<FuplaId>() { page0_4.Id };
            bool isDeleted = file.DeleteElements(toDelete, null, true);
            Assert.IsTrue(isDeleted);

            naviHelper.OnDeletedElements(toDelete, FuplaId.Empty);

            // Validate the results
            {
                FuplaId page0_3NextPageId = naviHelper.GetNextNavigablePageId(page0_4.Id);
                Assert.AreNotEqual(page0_3NextPageId, FuplaId.Empty);

                FuplaPage page0_3NextPage = file.GetElement(page0_3NextPageId) as FuplaPage;
                Assert.IsNotNull(page0_3NextPage);
                // From the deleted page, next navigation moves on to Page 1-0 instead of returning
                // FuplaId.Empty, while previous navigation stays at Page 0-3.
                Assert.AreEqual("Page 1-0", page0_3NextPage.Name);

                // The page should also still know about 0-3
                FuplaId page0_3PreviousPageId = naviHelper.GetPreviousNavigablePageId(page0_4.Id);
                Assert.AreNotEqual(page0_3PreviousPageId, FuplaId.Empty);

                FuplaPage page0_3PreviousPage = file.GetElement(page0_3PreviousPageId) as FuplaPage;
                Assert.IsNotNull(page0_3PreviousPage);
                Assert.AreEqual("Page 0-3", page0_3PreviousPage.Name);
            }
        }
    }
}
