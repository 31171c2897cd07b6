/*
 * Exercises the container operations of the Fupla model on a tree of blocks, pages (which can hold
 * other pages) and boxes held by a FuplaFile: adding, inserting before and after, index lookup,
 * enumeration, deletion and moving. Most tests are public NUnit entry points in pairs that call
 * one private helper with directInjection false or true. Helpers that read the flag either call
 * AddElement or InsertElement* on the parent object itself, or go through the file with the
 * parent's id. Each test builds or loads its own FuplaFile, so no model state is shared between
 * tests. The move tests all start from the tree built by prepareTestModelForMoveElement and assert
 * the resulting child order by page name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using NUnit.Framework;

using ZALRIVO.PG5.Fupla.Libraries;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;

namespace ZALRIVO.PG5.Fupla.Model.UnitTests
{
	/// <summary>
	/// Acts as its own report sink by implementing IReportSender and IReportNotifier, so the class
	/// can be handed to FuplaModelService.LoadFuplaFile as the receiver for reports.
	/// </summary>
	[TestFixture]
	public class FuplaContainerTests :
		IReportSender,
		IReportNotifier
	{
		bool _directInjection = false;
		
		#region IReportNotifier Implementation
		
		public event NewReportEventHandler NewReport;

		/// <summary>
		/// Fails the current test with the report's localized message, so any report delivered to
		/// this object, for example while a file-loading test reads its fixture, ends the test as a
		/// failure.
		/// </summary>
		public void ThrowReport(Report report)
		{
			Assert.Fail("Report received : {0}",report.LocalizedMessage);
		}
		
		#endregion
		
		#region Main tests

		/// <summary>
		/// The public test only selects the injection mode and the work is done in the private
		/// helper; every pair below follows the same pattern.
		/// </summary>
		[Test]
		public void FuplaContainer_Fill_WithIndirectInjection()
		{
			fillContainerTest(false);
		}
		
		[Test]
		public void FuplaContainer_Fill_WithDirectInjection()
		{
			fillContainerTest(true);
		}
		
		/// <summary>
		/// Builds 30 blocks of 10 pages of 1000 boxes each, which is 300 pages and 300,000 boxes in
		/// all. It then checks that every level enumerates back with the expected count and that
		/// nested ids resolve from the file. With directInjection true, pages and boxes are added
		/// on their parent object; otherwise the file adds them under the parent's id, so both
		/// routes must produce the same tree.
		/// </summary>
		void fillContainerTest(bool directInjection)
		{
			FuplaFile file = new FuplaFile();			
			
			// Both ids are overwritten on every pass, so after the loops they hold the last page
			// and the last box created, and the final lookups resolve those.
			FuplaId firstPageId = 0, lastBoxId = 0;
			for (int i=0; i<30; i++)
			{
				// Blocks go straight into the file in every mode; only pages and boxes take the
				// route chosen by the flag.
				FuplaBlock block = new FuplaBlock(file.SymbolMgr);
				Assert.IsTrue(file.AddElement(block,true));
				for (int j=0; j<10; j++)
				{
					FuplaPage page = new FuplaPage(file.SymbolMgr);
					if (directInjection)
						Assert.IsTrue(block.AddElement(page,true));
					else
						Assert.IsTrue(file.AddElement(block.Id,page,true));
						
					firstPageId = page.Id;
					
					for (int k=0; k<1000; k++)
					{
						FBox box = new FBox(file.SymbolMgr,file,null,null);
						if (directInjection)
							Assert.IsTrue(page.AddElement(box,true));
						else
							Assert.IsTrue(file.AddElement(page.Id,box,true));
							
						lastBoxId = box.Id;
					}
				}
			}
			
			// Counts are checked per parent, so a child placed under the wrong container shows up
			// as one list that is too short and another that is too long.
			var blocks = file.EnumerateElements<FuplaBlock>().ToList();
			Assert.AreEqual(30,blocks.Count);
			foreach(var block in blocks)
			{
				var pages = block.EnumerateElements<FuplaPage>().ToList();
				Assert.AreEqual(10,pages.Count);
				foreach(var page in block.EnumerateElements<FuplaPage>())
				{
					// Enumerating as IModelElement takes every child whatever its type; since only
					// FBox objects were added to a page, 1000 is the box count.
					var boxes = page.EnumerateElements<IModelElement>().ToList();
					Assert.AreEqual(1000,boxes.Count);
				}
			}
			
			// GetElement is called on the file with ids of nested elements, so the test expects
			// lookup from the file to reach pages two levels down and boxes three levels down, not
			// only its direct children.
			Assert.IsNotNull(file.GetElement(firstPageId));
			Assert.IsNotNull(file.GetElement(lastBoxId));
		}
		
		[Test]
		public void FuplaContainer_InsertAndGetElementBefore_WithIndirectInjection()
		{
			insertAndGetElementBeforeTest(false);
		}
		
		[Test]
		public void FuplaContainer_InsertAndGetElementBefore_WithDirectInjection()
		{
			insertAndGetElementBeforeTest(true);
		}
		
		/// <summary>
		/// Takes the element at index 3 of each level as a target: block 3, page 3 of every block
		/// and box 3 of every page. It inserts a new sibling before each target and checks that
		/// GetElementBefore on the file returns an inserted element. Pages and boxes are added
		/// through the file under the parent's id, and each insertion is called on the parent
		/// object.
		/// </summary>
		void insertAndGetElementBeforeTest(bool directInjection)
		{
			FuplaFile file = new FuplaFile();			
			
			// targetElements collects the elements whose predecessor is checked. insertedElements
			// collects every new element, because the final check only asks whether the
			// predecessor is in this list, not whether it is the specific element inserted before
			// that target.
			var targetElements = new List<IModelElement>();
			var insertedElements = new List<IModelElement>();
			
			IModelElement testBlock = null;
			
			for (int i=0; i<10; i++)
			{
				FuplaBlock block = new FuplaBlock(file.SymbolMgr);
				Assert.IsTrue(file.AddElement(block,true));
				
				if (i==3)
				{
					testBlock = block;
					targetElements.Add(block);
				}
				
				IModelElement testPage = null;
				
				for (int j=0; j<10; j++)
				{
					FuplaPage page = new FuplaPage(file.SymbolMgr);
					Assert.IsTrue(file.AddElement(block.Id,page,true));
					
					if (j==3)
					{
						testPage = page;
						targetElements.Add(page);
					}				
					
					IModelElement testBox = null;
					for (int k=0; k<10; k++)
					{
						FBox box = new FBox(file.SymbolMgr,file,null,null);
						Assert.IsTrue(file.AddElement(page.Id,box,true));
						
						if (k==3)
						{
							testBox = box;
							targetElements.Add(box);
						}				
					}
					
					// The new box is inserted only after all ten boxes exist, so testBox is
					// already set and the new box lands between box 2 and box 3 of this page.
					var insertedBox = new FBox(file.SymbolMgr,file,null,null);
					page.InsertElementBefore(testBox.Id,insertedBox,true);
					insertedElements.Add(insertedBox);
				}
				
				// The page insertion happens once per block, after its ten pages are built, which
				// puts the new page between page 2 and page 3.
				var insertedPage = new FuplaPage(file.SymbolMgr);
				block.InsertElementBefore(testPage.Id,insertedPage,true);
				insertedElements.Add(insertedPage);
			}
			
			// This runs at file level after the loop, when testBlock holds the block from i == 3,
			// so the new block ends up directly before it.
			var insertedBlock = new FuplaBlock(file.SymbolMgr);
			file.InsertElementBefore(testBlock.Id,insertedBlock,true);
			insertedElements.Add(insertedBlock);

			
			// targetElements holds 1 block, 10 pages and 100 boxes, so there are 111 checks, each
			// resolved from the file by id.
			foreach(var element in targetElements)
			{
				var before = file.GetElementBefore(element.Id);
				Assert.IsTrue(insertedElements.Contains(before));
			}
		}
		
		[Test]
		public void FuplaContainer_InsertAndGetElementAfter_WithIndirectInjection()
		{
			insertAndGetElementAfter(false);
		}
		
		[Test]
		public void FuplaContainer_InsertAndGetElementAfter_WithDirectInjection()
		{
			insertAndGetElementAfter(true);
		}
		
		/// <summary>
		/// Mirrors the insert-before test at index 6. Block 6, page 6 of every block and box 6 of
		/// every page each get a new sibling inserted after them. The insertion goes through the
		/// parent object when directInjection is true and through the file by id otherwise.
		/// GetElementAfter must then return an inserted element for each target.
		/// </summary>
		void insertAndGetElementAfter(bool directInjection)
		{
			FuplaFile file = new FuplaFile();
			
			var targetElements = new List<IModelElement>();
			var insertedElements = new List<IModelElement>();
			
			IModelElement testBlock = null;
			
			for (int i=0; i<10; i++)
			{
				FuplaBlock block = new FuplaBlock(file.SymbolMgr);
				Assert.IsTrue(file.AddElement(block,true));
				
				if (i==6)
				{
					testBlock = block;
					targetElements.Add(block);
				}
				
				IModelElement testPage = null;
				
				for (int j=0; j<10; j++)
				{
					FuplaPage page = new FuplaPage(file.SymbolMgr);
					
					if (directInjection)
						Assert.IsTrue(block.AddElement(page,true));
					else
						Assert.IsTrue(file.AddElement(block.Id,page,true));
					
					if (j==6)
					{
						testPage = page;
						targetElements.Add(page);
					}				
					
					IModelElement testBox = null;
					for (int k=0; k<10; k++)
					{
						FBox box = new FBox(file.SymbolMgr,file,null,null);
						if (directInjection)
							Assert.IsTrue(page.AddElement(box,true));
						else
							Assert.IsTrue(file.AddElement(page.Id,box,true));
						
						if (k==6)
						{
							testBox = box;
							targetElements.Add(box);
						}				
					}
					
					// Box 6 is not the last of the ten boxes, so GetElementAfter has to return the
					// new box rather than box 7, which was there first.
					var insertedBox = new FBox(file.SymbolMgr,file,null,null);
					
					if (directInjection)
						page.InsertElementAfter(testBox.Id,insertedBox,true);
					else
						file.InsertElementAfter(testBox.Id,insertedBox,true);
						
					insertedElements.Add(insertedBox);
				}
				
				var insertedPage = new FuplaPage(file.SymbolMgr);
				if (directInjection)
					block.InsertElementAfter(testPage.Id,insertedPage,true);
				else
					file.InsertElementAfter(testPage.Id,insertedPage,true);
					
				insertedElements.Add(insertedPage);
			}
			
			var insertedBlock = new FuplaBlock(file.SymbolMgr);
			// The block insertion always goes through the file, because blocks were added directly
			// to the file in both modes.
			file.InsertElementAfter(testBlock.Id,insertedBlock,true);
			insertedElements.Add(insertedBlock);

			
			// For each target, the element that now follows it must be one of the inserted ones,
			// which covers all three levels across 111 targets.
			foreach(var element in targetElements)
			{
				var after = file.GetElementAfter(element.Id);
				Assert.IsTrue(insertedElements.Contains(after));
			}
		}
		
		[Test]
		public void FuplaContainer_IndexedElements_Basic_WithIndirectInjection()
		{
			indexedElements_Basic(false);
		}
		
		[Test]
		public void FuplaContainer_IndexedElements_Basic_WithDirectInjection()
		{
			indexedElements_Basic(true);
		}
		
		/// <summary>
		/// Checks 0-based positional access. The seventh child added at each level, where i, j or k
		/// equals 6, must report index 6 from GetElementIndex, and GetElement with its ParentId and
		/// 6 must return it. The element list holds 1 block, 10 pages and 100 boxes.
		/// </summary>
		void indexedElements_Basic(bool directInjection)
		{
			var file = new FuplaFile();
			
			var elements = new List<IModelElement>();
			for (int i=0;i<10;i++)
			{
				var block = new FuplaBlock(file.SymbolMgr);
				Assert.IsTrue(file.AddElement(block,true));
				if (i==6)
				{
					elements.Add(block);
				}
				
				for (int j=0;j<10;j++)
				{
					var page = new FuplaPage(file.SymbolMgr);
					if (directInjection)
						Assert.IsTrue(block.AddElement(page,true));
					else
						Assert.IsTrue(file.AddElement(block.Id,page,true));
						
					if (j==6)
					{
						elements.Add(page);
					}
					
					for (int k=0;k<10;k++)
					{
						var box = new FBox(file.SymbolMgr,file,null,null);
						if (directInjection)
							Assert.IsTrue(page.AddElement(box,true));
						else
							Assert.IsTrue(file.AddElement(page.Id,box,true));
							
						if (k==6)
						{
							elements.Add(box);
						}					
					}
				}
			}
				
			foreach(var element in elements)
			{
				// Both directions are asserted, id to index and parent plus index back to the same
				// object, so an off-by-one in either lookup fails here.
				Assert.AreEqual(file.GetElementIndex(element.Id),6);
				Assert.AreEqual(file.GetElement(element.ParentId,6),element);
			}
		}
		
		[Test]
		public void FuplaContainer_IndexedElements_WithDeletedElements_WithIndirectInjection()
		{
			indexedElements_WithDeletedElements(false);
		}
		
		[Test]
		public void FuplaContainer_IndexedElements_WithDeletedElements_WithDirectInjection()
		{
			indexedElements_WithDeletedElements(true);
		}
		
		/// <summary>
		/// Builds the same 10 by 10 by 10 tree as the basic index test. For each chosen element it
		/// deletes the element's immediate predecessor and expects the element to move from index 6
		/// to index 5, so indices have to follow deletions.
		/// </summary>
		void indexedElements_WithDeletedElements(bool directInjection)
		{
			var file = new FuplaFile();
			
			var elements = new List<IModelElement>();
			for (int i=0;i<10;i++)
			{
				var block = new FuplaBlock(file.SymbolMgr);
				Assert.IsTrue(file.AddElement(block,true));
				if (i==6)
				{
					elements.Add(block);
				}
				
				for (int j=0;j<10;j++)
				{
					var page = new FuplaPage(file.SymbolMgr);
					if (directInjection)
						Assert.IsTrue(block.AddElement(page,true));
					else
						Assert.IsTrue(file.AddElement(block.Id,page,true));
						
					if (j==6)
					{
						elements.Add(page);
					}
					
					for (int k=0;k<10;k++)
					{
						var box = new FBox(file.SymbolMgr,file,null,null);
						if (directInjection)
							Assert.IsTrue(page.AddElement(box,true));
						else
							Assert.IsTrue(file.AddElement(page.Id,box,true));
							
						if (k==6)
						{
							elements.Add(box);
						}					
					}
				}
			}
			
			// The list follows creation order, so block 6 comes after every chosen page and box of
			// block 5, and page 6 of a block comes after the boxes of page 5. When block 5 or page
			// 5 is deleted, every chosen element inside it has already been checked, so no later
			// pass looks up a deleted element.
			foreach(var element in elements)
			{
				var elementBefore = file.GetElementBefore(element.Id);
				Assert.IsNotNull(elementBefore);
				
				// Deletion is reached only through IDeletable, so the cast is asserted; blocks,
				// pages and boxes alike are expected to implement it.
				var deletable = elementBefore as IDeletable;
				Assert.IsNotNull(deletable);
				deletable.Delete(true,null);
				
				// With one earlier sibling gone, index 6 becomes 5. For example, boxes 0 to 9 lose
				// box 5, which leaves box 6 at position 5.
				Assert.AreEqual(file.GetElementIndex(element.Id),5);
				Assert.AreEqual(file.GetElement(element.ParentId,5),element);
			}
		}
		
		/// <summary>
		/// Loads GroupedPages.fup and expects EnumerateElements to yield each group before its
		/// grouped pages, in this order: Page1, Group, GroupedPage1 to GroupedPage3, then Page2.
		/// </summary>
		[Test]
		public void FuplaContainer_EnumerateElements_InNaturalOrder()
		{
			// Passing this makes the test class the report receiver, so a report routed to it
			// during loading fails the test through ThrowReport.
			var file = FuplaModelService.LoadFuplaFile(Path.Combine(TestConstants.MainTestsDirectory,"GroupedPages.fup"),this);
			
			int i = 0;
			foreach(var page in file.EnumerateElements<FuplaPage>())
			{
				switch(i)
				{
					case 0:
						Assert.AreEqual(page.Name,"Page1");
						break;
					case 1:
						Assert.AreEqual(page.Name,"Group");
						break;
					case 2:
						Assert.AreEqual(page.Name,"GroupedPage1");
						break;
					case 3:
						Assert.AreEqual(page.Name,"GroupedPage2");
						break;
					case 4:
						Assert.AreEqual(page.Name,"GroupedPage3");
						break;
					case 5:
						Assert.AreEqual(page.Name,"Page2");
						break;
				}				
				++i;
			}
			
			// i counts every page yielded, so this catches both missing and extra pages; the
			// switch alone only checks the names of the first six.
			Assert.AreEqual(i,6);
		}
		
		/// <summary>
		/// Deletes the grouping page and expects its grouped pages to disappear with it, leaving
		/// only Page1 and Page2 in enumeration order.
		/// </summary>
		[Test]
		public void FuplaContainer_EnumerateElements_WithDeletedContainer()
		{
			var file = FuplaModelService.LoadFuplaFile(Path.Combine(TestConstants.MainTestsDirectory,"GroupedPages.fup"),this);
			
			// The group is found by PageType.Manex_Grouped rather than by name; FirstOrDefault
			// returns the first such page in enumeration order.
			var groupPage = file.EnumerateElements<FuplaPage>().FirstOrDefault(p => p.PageType == PageType.Manex_Grouped);
			Assert.IsNotNull(groupPage);
			
			// The id list holds only the group's id, so any grouped page that disappears does so
			// because its container was removed.
			file.DeleteElements(new List<FuplaId> {groupPage.Id},null,true);
			
			int i = 0;
			foreach(var page in file.EnumerateElements<FuplaPage>())
			{
				switch(i)
				{
					case 0:
						Assert.AreEqual("Page1",page.Name);
						break;
					case 1:
						Assert.AreEqual("Page2",page.Name);
						break;
				}				
				++i;
			}
			
			Assert.AreEqual(2,i);
		}
		
		[Test]
		public void FuplaContainer_MoveElementBefore_WithIndirectInjection()
		{
			moveElementBefore(false);
		}
		
		[Test]
		public void FuplaContainer_MoveElementBefore_WithDirectInjection()
		{
			moveElementBefore(true);
		}
		
		/// <summary>
		/// Calls MoveElementBefore with Group0-A and Page0-5, which are both children of block 0.
		/// The asserted block order is Page0-1, Page0-5, Group0-A, so Page0-5 ends directly before
		/// Group0-A. The group's own three children must stay untouched.
		/// </summary>
		void moveElementBefore(bool directInjection)
		{
			var tested = prepareTestModelForMoveElement(directInjection);
			
			FuplaBlock test = tested.EnumerateElements<FuplaBlock>().FirstOrDefault();
			Assert.IsNotNull(test);
			
			FuplaPage movedPage = tested.EnumerateElements<FuplaPage>().FirstOrDefault(page => page.Name == "Group0-A");
			Assert.IsNotNull(movedPage);
			
			FuplaPage targetedPage = tested.EnumerateElements<FuplaPage>().FirstOrDefault(page => page.Name == "Page0-5");
			Assert.IsNotNull(targetedPage);
				
			Assert.IsTrue(tested.MoveElementBefore(movedPage.Id, targetedPage.Id));
			
			// EnumerateChildElements lists only the direct children of the given id, as the count
			// of 3 shows while the group holds three more pages. The switch checks names by
			// position, and the count after the loop catches a lost or duplicated page.
			var pages = tested.EnumerateChildElements<FuplaPage>(test.Id).ToList();
			for (int i=0;i<pages.Count;i++)
			{
				switch(i)
				{
					case 0:
						Assert.AreEqual("Page0-1",pages[i].Name);
						break;
					case 1:
						Assert.AreEqual("Page0-5",pages[i].Name);
						break;
					case 2:
						Assert.AreEqual("Group0-A",pages[i].Name);
						break;
				}
			}			
			Assert.AreEqual(3,pages.Count);
			
			// movedPage still refers to Group0-A, so this list checks that its grouped pages kept
			// the order Page0-2, Page0-3, Page0-4.
			pages = tested.EnumerateChildElements<FuplaPage>(movedPage.Id).ToList();
			for (int i=0;i<pages.Count;i++)
			{
				switch(i)
				{
					case 0:
						Assert.AreEqual("Page0-2",pages[i].Name);
						break;
					case 1:
						Assert.AreEqual("Page0-3",pages[i].Name);
						break;
					case 2:
						Assert.AreEqual("Page0-4",pages[i].Name);
						break;
				}
			}			
			Assert.AreEqual(3,pages.Count);
		}
		
		[Test]
		public void FuplaContainer_MoveElementAfter_WithIndirectInjection()
		{
			moveElementAfter(false);
		}
		
		[Test]
		public void FuplaContainer_MoveElementAfter_WithDirectInjection()
		{
			moveElementAfter(true);
		}
		
		/// <summary>
		/// Calls MoveElementAfter with Group0-A and Page0-1. The block order must become Group0-A,
		/// Page0-1, Page0-5, so Page0-1 ends directly after the group, again without touching the
		/// grouped pages.
		/// </summary>
		void moveElementAfter(bool directInjection)
		{
			var tested = prepareTestModelForMoveElement(directInjection);
			
			FuplaBlock test = tested.EnumerateElements<FuplaBlock>().FirstOrDefault();
			Assert.IsNotNull(test);
			
			FuplaPage movedPage = tested.EnumerateElements<FuplaPage>().FirstOrDefault(page => page.Name == "Group0-A");
			Assert.IsNotNull(movedPage);
			
			FuplaPage targetedPage = tested.EnumerateElements<FuplaPage>().FirstOrDefault(page => page.Name == "Page0-1");
			Assert.IsNotNull(targetedPage);
			
			Assert.IsTrue(tested.MoveElementAfter(movedPage.Id,targetedPage.Id));
			
			var pages = tested.EnumerateChildElements<FuplaPage>(test.Id).ToList();
			for (int i=0;i<pages.Count;i++)
			{
				switch(i)
				{
					case 0:
						Assert.AreEqual("Group0-A",pages[i].Name);
						break;
					case 1:
						Assert.AreEqual("Page0-1",pages[i].Name);
						break;
					case 2:
						Assert.AreEqual("Page0-5",pages[i].Name);
						break;
				}
			}			
			Assert.AreEqual(3,pages.Count);
			
			pages = tested.EnumerateChildElements<FuplaPage>(movedPage.Id).ToList();
			for (int i=0;i<pages.Count;i++)
			{
				switch(i)
				{
					case 0:
						Assert.AreEqual("Page0-2",pages[i].Name);
						break;
					case 1:
						Assert.AreEqual("Page0-3",pages[i].Name);
						break;
					case 2:
						Assert.AreEqual("Page0-4",pages[i].Name);
						break;
				}
			}			
			Assert.AreEqual(3,pages.Count);
		}
		
		[Test]
		public void FuplaContainer_MoveElementBefore_ItsContainer_WithIndirectInjection()
		{
			moveElementBefore_ItsContainer(false);
		}
		
		[Test]
		public void FuplaContainer_MoveElementBefore_ItsContainer_WithDirectInjection()
		{
			moveElementBefore_ItsContainer(true);
		}
		
		/// <summary>
		/// Here the second argument, Page0-3, is a child of the first, Group0-A. After
		/// MoveElementBefore, Page0-3 leaves the group and sits in block 0 directly before
		/// Group0-A. The block grows from 3 to 4 pages, and the group shrinks to Page0-2 and
		/// Page0-4.
		/// </summary>
		public void moveElementBefore_ItsContainer(bool directInjection)
		{
			var tested = prepareTestModelForMoveElement(directInjection);
			
			FuplaBlock test = tested.EnumerateElements<FuplaBlock>().FirstOrDefault();
			Assert.IsNotNull(test);
			
			FuplaPage movedPage = tested.EnumerateElements<FuplaPage>().FirstOrDefault(page => page.Name == "Group0-A");
			Assert.IsNotNull(movedPage);
			
			FuplaPage targetedPage = tested.EnumerateElements<FuplaPage>().FirstOrDefault(page => page.Name == "Page0-3");
			Assert.IsNotNull(targetedPage);
				
			Assert.IsTrue(tested.MoveElementBefore(movedPage.Id, targetedPage.Id));
			
			var pages = tested.EnumerateChildElements<FuplaPage>(test.Id).ToList();
			for (int i=0;i<pages.Count;i++)
			{
				switch(i)
				{
					case 0:
						Assert.AreEqual("Page0-1",pages[i].Name);
						break;
					case 1:
						Assert.AreEqual("Page0-3",pages[i].Name);
						break;
					case 2:
						Assert.AreEqual("Group0-A",pages[i].Name);
						break;
					case 3:
						Assert.AreEqual("Page0-5",pages[i].Name);
						break;
				}
			}			
			Assert.AreEqual(4,pages.Count);
			
			pages = tested.EnumerateChildElements<FuplaPage>(movedPage.Id).ToList();
			for (int i=0;i<pages.Count;i++)
			{
				switch(i)
				{
					case 0:
						Assert.AreEqual("Page0-2",pages[i].Name);
						break;
					case 1:
						Assert.AreEqual("Page0-4",pages[i].Name);
						break;
				}
			}			
			Assert.AreEqual(2,pages.Count);
		}


		[Test]
		public void FuplaContainer_MoveElementAfter_ItsContainer_WithIndirectInjection()
		{
			moveElementAfter_ItsContainer(false);
		}
		
		[Test]
		public void FuplaContainer_MoveElementAfter_ItsContainer_WithDirectInjection()
		{
			moveElementAfter_ItsContainer(true);
		}
		
		/// <summary>
		/// Same setup with MoveElementAfter. Page0-3 is taken out of Group0-A and placed directly
		/// after it in block 0, giving Page0-1, Group0-A, Page0-3, Page0-5.
		/// </summary>
		public void moveElementAfter_ItsContainer(bool directInjection)
		{
			var tested = prepareTestModelForMoveElement(directInjection);
			
			FuplaBlock test = tested.EnumerateElements<FuplaBlock>().FirstOrDefault();
			Assert.IsNotNull(test);
			
			FuplaPage movedPage = tested.EnumerateElements<FuplaPage>().FirstOrDefault(page => page.Name == "Group0-A");
			Assert.IsNotNull(movedPage);
			
			FuplaPage targetedPage = tested.EnumerateElements<FuplaPage>().FirstOrDefault(page => page.Name == "Page0-3");
			Assert.IsNotNull(targetedPage);
			
			Assert.IsTrue(tested.MoveElementAfter(movedPage.Id,targetedPage.Id));
			
			var pages = tested.EnumerateChildElements<FuplaPage>(test.Id).ToList();
			for (int i=0;i<pages.Count;i++)
			{
				switch(i)
				{
					case 0:
						Assert.AreEqual("Page0-1",pages[i].Name);
						break;
					case 1:
						Assert.AreEqual("Group0-A",pages[i].Name);
						break;
					case 2:
						Assert.AreEqual("Page0-3",pages[i].Name);
						break;
					case 3:
						Assert.AreEqual("Page0-5",pages[i].Name);
						break;
				}
			}			
			Assert.AreEqual(4,pages.Count);
			
			pages = tested.EnumerateChildElements<FuplaPage>(movedPage.Id).ToList();
			for (int i=0;i<pages.Count;i++)
			{
				switch(i)
				{
					case 0:
						Assert.AreEqual("Page0-2",pages[i].Name);
						break;
					case 1:
						Assert.AreEqual("Page0-4",pages[i].Name);
						break;
				}
			}			
			Assert.AreEqual(2,pages.Count);
		}


		[Test]
		public void FuplaContainer_MoveElementBefore_InContainer_WithIndirectInjection()
		{
			moveElementBefore_InContainer(false);
		}
		
		[Test]
		public void FuplaContainer_MoveElementBefore_InContainer_WithDirectInjection()
		{
			moveElementBefore_InContainer(true);
		}
		
		/// <summary>
		/// The first argument, Page0-3 held in movedGroupedPage, is inside Group0-A, and the
		/// second, Page0-1, is a direct child of block 0. The assertions show Page0-1 leaving the
		/// block, which drops to Group0-A and Page0-5. It enters the group directly before Page0-3.
		/// </summary>
		void moveElementBefore_InContainer(bool directInjection)
		{
			var tested = prepareTestModelForMoveElement(directInjection);
			
			FuplaBlock test = tested.EnumerateElements<FuplaBlock>().FirstOrDefault();
			Assert.IsNotNull(test);
			
			FuplaPage movedPage = tested.EnumerateElements<FuplaPage>().FirstOrDefault(page => page.Name == "Group0-A");
			Assert.IsNotNull(movedPage);
			
			FuplaPage movedGroupedPage = tested.EnumerateElements<FuplaPage>().FirstOrDefault(page => page.Name == "Page0-3");
			Assert.IsNotNull(movedGroupedPage);

			FuplaPage targetedPage = tested.EnumerateElements<FuplaPage>().FirstOrDefault(page => page.Name == "Page0-1");
			Assert.IsNotNull(targetedPage);
				
			Assert.IsTrue(tested.MoveElementBefore(movedGroupedPage.Id, targetedPage.Id));
			
			var pages = tested.EnumerateChildElements<FuplaPage>(test.Id).ToList();
			for (int i=0;i<pages.Count;i++)
			{
				switch(i)
				{
					case 0:
						Assert.AreEqual("Group0-A",pages[i].Name);
						break;
					case 1:
						Assert.AreEqual("Page0-5",pages[i].Name);
						break;
				}
			}			
			Assert.AreEqual(2,pages.Count);
			
			pages = tested.EnumerateChildElements<FuplaPage>(movedPage.Id).ToList();
			for (int i=0;i<pages.Count;i++)
			{
				switch(i)
				{
					case 0:
						Assert.AreEqual("Page0-2",pages[i].Name);
						break;
					case 1:
						Assert.AreEqual("Page0-1",pages[i].Name);
						break;
					case 2:
						Assert.AreEqual("Page0-3",pages[i].Name);
						break;
					case 3:
						Assert.AreEqual("Page0-4",pages[i].Name);
						break;
				}				
			}			

			Assert.AreEqual(4,pages.Count);			
		}
		
		[Test]
		public void FuplaContainer_MoveElementAfter_InContainer_WithIndirectInjection()
		{
			moveElementAfter_InContainer(false);
		}
		
		[Test]
		public void FuplaContainer_MoveElementAfter_InContainer_WithDirectInjection()
		{
			moveElementAfter_InContainer(true);
		}
		
		/// <summary>
		/// Same arguments with MoveElementAfter. The group becomes Page0-2, Page0-3, Page0-1,
		/// Page0-4, so Page0-1 lands directly after Page0-3, and block 0 keeps Group0-A and
		/// Page0-5.
		/// </summary>
		void moveElementAfter_InContainer(bool directInjection)
		{
			var tested = prepareTestModelForMoveElement(directInjection);
			
			FuplaBlock test = tested.EnumerateElements<FuplaBlock>().FirstOrDefault();
			Assert.IsNotNull(test);
			
			FuplaPage movedPage = tested.EnumerateElements<FuplaPage>().FirstOrDefault(page => page.Name == "Group0-A");
			Assert.IsNotNull(movedPage);
			
			FuplaPage movedGroupedPage = tested.EnumerateElements<FuplaPage>().FirstOrDefault(page => page.Name == "Page0-3");
			Assert.IsNotNull(movedGroupedPage);
			
			FuplaPage targetedPage = tested.EnumerateElements<FuplaPage>().FirstOrDefault(page => page.Name == "Page0-1");
			Assert.IsNotNull(targetedPage);
				
			Assert.IsTrue(tested.MoveElementAfter(movedGroupedPage.Id, targetedPage.Id));
			
			var pages = tested.EnumerateChildElements<FuplaPage>(test.Id).ToList();
			for (int i=0;i<pages.Count;i++)
			{
				switch(i)
				{
					case 0:
						Assert.AreEqual("Group0-A",pages[i].Name);
						break;
					case 1:
						Assert.AreEqual("Page0-5",pages[i].Name);
						break;
				}
			}			
			Assert.AreEqual(2,pages.Count);
			
			pages = tested.EnumerateChildElements<FuplaPage>(movedPage.Id).ToList();
			for (int i=0;i<pages.Count;i++)
			{
				switch(i)
				{
					case 0:
						Assert.AreEqual("Page0-2",pages[i].Name);
						break;
					case 1:
						Assert.AreEqual("Page0-3",pages[i].Name);
						break;
					case 2:
						Assert.AreEqual("Page0-1",pages[i].Name);
						break;
					case 3:
						Assert.AreEqual("Page0-4",pages[i].Name);
						break;
				}				
			}			

			Assert.AreEqual(4,pages.Count);			
		}
		
		[Test]
		public void FuplaContainer_MoveElement_ToUpperLevel_WithIndirectInjection()
		{
			moveElement_ToUpperLevel(false);
		}
		
		[Test]
		public void FuplaContainer_MoveElement_ToUpperLevel_WithDirectInjection()
		{
			moveElement_ToUpperLevel(true);
		}
		
		/// <summary>
		/// MoveElement receives the id of block 0, held in movedBlock, and Page0-3, which sits
		/// inside Group0-A. The assertions show Page0-3 removed from the group and appended as the
		/// last child of the block, after Page0-5. The group keeps Page0-2 and Page0-4.
		/// </summary>
		void moveElement_ToUpperLevel(bool directInjection)
		{
			var tested = prepareTestModelForMoveElement(directInjection);
			
			FuplaBlock movedBlock = tested.EnumerateElements<FuplaBlock>().FirstOrDefault();
			Assert.IsNotNull(movedBlock);
			
			FuplaPage movedPage = tested.EnumerateElements<FuplaPage>().FirstOrDefault(page => page.Name == "Group0-A");
			Assert.IsNotNull(movedPage);
			
			FuplaPage targetedPage = tested.EnumerateElements<FuplaPage>().FirstOrDefault(page => page.Name == "Page0-3");
			Assert.IsNotNull(targetedPage);
				
			Assert.IsTrue(tested.MoveElement(movedBlock.Id, targetedPage.Id));
			
			var pages = tested.EnumerateChildElements<FuplaPage>(movedBlock.Id).ToList();
			for (int i=0;i<pages.Count;i++)
			{
				switch(i)
				{
					case 0:
						Assert.AreEqual("Page0-1",pages[i].Name);
						break;
					case 1:
						Assert.AreEqual("Group0-A",pages[i].Name);
						break;
					case 2:
						Assert.AreEqual("Page0-5",pages[i].Name);
						break;
					case 3:
						Assert.AreEqual("Page0-3",pages[i].Name);
						break;
				}
			}			
			Assert.AreEqual(4,pages.Count);
			
			pages = tested.EnumerateChildElements<FuplaPage>(movedPage.Id).ToList();
			for (int i=0;i<pages.Count;i++)
			{
				switch(i)
				{
					case 0:
						Assert.AreEqual("Page0-2",pages[i].Name);
						break;
					case 1:
						Assert.AreEqual("Page0-4",pages[i].Name);
						break;
				}
			}			
			Assert.AreEqual(2,pages.Count);
		}
		
		[Test]
		public void FuplaContainer_MoveElement_ToLowerLevel_WithIndirectInjection()
		{
			moveElement_ToLowerLevel(false);
		}
		
		[Test]
		public void FuplaContainer_MoveElement_ToLowerLevel_WithDirectInjection()
		{
			moveElement_ToLowerLevel(true);
		}
		
		/// <summary>
		/// Calls MoveElement with Group0-A and Page0-5. Page0-5 leaves block 0, which keeps Page0-1
		/// and Group0-A, and becomes the last of the group's four children.
		/// </summary>
		public void moveElement_ToLowerLevel(bool directInjection)
		{
			var tested = prepareTestModelForMoveElement(directInjection);
			
			FuplaBlock test = tested.EnumerateElements<FuplaBlock>().FirstOrDefault();
			Assert.IsNotNull(test);
			
			FuplaPage movedPage = tested.EnumerateElements<FuplaPage>().FirstOrDefault(page => page.Name == "Group0-A");
			Assert.IsNotNull(movedPage);
			
			FuplaPage targetedPage = tested.EnumerateElements<FuplaPage>().FirstOrDefault(page => page.Name == "Page0-5");
			Assert.IsNotNull(targetedPage);
				
			Assert.IsTrue(tested.MoveElement(movedPage.Id, targetedPage.Id));
			
			var pages = tested.EnumerateChildElements<FuplaPage>(test.Id).ToList();
			for (int i=0;i<pages.Count;i++)
			{
				switch(i)
				{
					case 0:
						Assert.AreEqual("Page0-1",pages[i].Name);
						break;
					case 1:
						Assert.AreEqual("Group0-A",pages[i].Name);
						break;
				}
			}			
			Assert.AreEqual(2,pages.Count);
			
			pages = tested.EnumerateChildElements<FuplaPage>(movedPage.Id).ToList();
			for (int i=0;i<pages.Count;i++)
			{
				switch(i)
				{
					case 0:
						Assert.AreEqual("Page0-2",pages[i].Name);
						break;
					case 1:
						Assert.AreEqual("Page0-3",pages[i].Name);
						break;
					case 2:
						Assert.AreEqual("Page0-4",pages[i].Name);
						break;
					case 3:
						Assert.AreEqual("Page0-5",pages[i].Name);
						break;
				}
			}
			Assert.AreEqual(4,pages.Count);
		}
		
		[Test]
		public void FuplaContainer_MoveElement_PageInPlaceOfPage_1_WithIndirectInjection()
		{
			moveElement_PageInPlaceOfPage_1(false);
		}
		
		[Test]
		public void FuplaContainer_MoveElement_PageInPlaceOfPage_1_WithDirectInjection()
		{
			moveElement_PageInPlaceOfPage_1(true);
		}
		
		/// <summary>
		/// Calls MoveElementInPlaceOf with Page0-1 then Page0-5, which are siblings at indices 0
		/// and 2 of block 0. The expected order Page0-5, Page0-1, Group0-A matches taking Page0-5
		/// out, which leaves Page0-1 and Group0-A, and inserting it at Page0-1's index 0.
		/// </summary>
		void moveElement_PageInPlaceOfPage_1(bool directInjection)
		{
			var tested = prepareTestModelForMoveElement(directInjection);
			
			FuplaBlock test = tested.EnumerateElements<FuplaBlock>().FirstOrDefault();
			Assert.IsNotNull(test);
			
			FuplaPage movedPage = tested.EnumerateElements<FuplaPage>().FirstOrDefault(page => page.Name == "Page0-1");
			Assert.IsNotNull(movedPage);

			FuplaPage targetedPage = tested.EnumerateElements<FuplaPage>().FirstOrDefault(page => page.Name == "Page0-5");
			Assert.IsNotNull(targetedPage);			
			
			Assert.IsTrue(tested.MoveElementInPlaceOf(movedPage.Id,targetedPage.Id));
			
			var pages = tested.EnumerateChildElements<FuplaPage>(test.Id).ToList();
			for (int i=0;i<pages.Count;i++)
			{
				switch(i)
				{
					case 0:
						Assert.AreEqual("Page0-5",pages[i].Name);
						break;
					case 1:
						Assert.AreEqual("Page0-1",pages[i].Name);
						break;
					case 2:
						Assert.AreEqual("Group0-A",pages[i].Name);
						break;
				}
			}			
			Assert.AreEqual(3,pages.Count);
		}
		
		[Test]
		public void FuplaContainer_MoveElement_PageInPlaceOfPage_2_WithIndirectInjection()
		{
			moveElement_PageInPlaceOfPage_2(false);
		}
		
		[Test]
		public void FuplaContainer_MoveElement_PageInPlaceOfPage_2_WithDirectInjection()
		{
			moveElement_PageInPlaceOfPage_2(true);
		}
		
		/// <summary>
		/// The arguments are reversed here: Page0-5 then Page0-1. Removing Page0-1 leaves Group0-A
		/// at 0 and Page0-5 at 1. Inserting Page0-1 at Page0-5's old index 2 gives the asserted
		/// Group0-A, Page0-5, Page0-1, so a page moved downward lands after the target.
		/// </summary>
		void moveElement_PageInPlaceOfPage_2(bool directInjection)
		{
			var tested = prepareTestModelForMoveElement(directInjection);
			
			FuplaBlock test = tested.EnumerateElements<FuplaBlock>().FirstOrDefault();
			Assert.IsNotNull(test);
			
			FuplaPage movedPage = tested.EnumerateElements<FuplaPage>().FirstOrDefault(page => page.Name == "Page0-1");
			Assert.IsNotNull(movedPage);

			FuplaPage targetedPage = tested.EnumerateElements<FuplaPage>().FirstOrDefault(page => page.Name == "Page0-5");
			Assert.IsNotNull(targetedPage);			
			
			Assert.IsTrue(tested.MoveElementInPlaceOf(targetedPage.Id,movedPage.Id));
			
			var pages = tested.EnumerateChildElements<FuplaPage>(test.Id).ToList();
			for (int i=0;i<pages.Count;i++)
			{
				switch(i)
				{
					case 0:
						Assert.AreEqual("Group0-A",pages[i].Name);
						break;
					case 1:
						Assert.AreEqual("Page0-5",pages[i].Name);
						break;
					case 2:
						Assert.AreEqual("Page0-1",pages[i].Name);
						break;
				}
			}			
			Assert.AreEqual(3,pages.Count);			
		}
		
		[Test]
		public void FuplaContainer_MoveElement_PageInPlaceOfPageInGroup_WithIndirectInjection()
		{
			moveElement_PageInPlaceOfPageInGroup(false);
		}
		
		[Test]
		public void FuplaContainer_MoveElement_PageInPlaceOfPageInGroup_WithDirectInjection()
		{
			moveElement_PageInPlaceOfPageInGroup(true);
		}		
		
		/// <summary>
		/// Page0-2 is the first child of Group0-A, and Page0-1 is a child of block 0.
		/// MoveElementInPlaceOf with Page0-2 and Page0-1 must put Page0-1 into the group at
		/// Page0-2's index 0. That leaves block 0 with Group0-A and Page0-5, and the group with
		/// four pages starting at Page0-1.
		/// </summary>
		void moveElement_PageInPlaceOfPageInGroup(bool directInjection)
		{
			var tested = prepareTestModelForMoveElement(directInjection);
			
			FuplaBlock test = tested.EnumerateElements<FuplaBlock>().FirstOrDefault();
			Assert.IsNotNull(test);
			
			FuplaPage movedGroup = tested.EnumerateElements<FuplaPage>().FirstOrDefault(page => page.Name == "Group0-A");
			Assert.IsNotNull(movedGroup);
			
			FuplaPage movedPage = tested.EnumerateElements<FuplaPage>().FirstOrDefault(page => page.Name == "Page0-1");
			Assert.IsNotNull(movedPage);

			FuplaPage targetedGroupedPage = tested.EnumerateElements<FuplaPage>().FirstOrDefault(page => page.Name == "Page0-2");
			Assert.IsNotNull(targetedGroupedPage);	
			
			Assert.IsTrue(tested.MoveElementInPlaceOf(targetedGroupedPage.Id,movedPage.Id));
			
			var pages = tested.EnumerateChildElements<FuplaPage>(test.Id).ToList();
			for (int i=0;i<pages.Count;i++)
			{
				switch(i)
				{
					case 0:
						Assert.AreEqual("Group0-A",pages[i].Name);
						break;
					case 1:
						Assert.AreEqual("Page0-5",pages[i].Name);
						break;
				}
			}			
			Assert.AreEqual(2,pages.Count);	
			
			pages = tested.EnumerateChildElements<FuplaPage>(movedGroup.Id).ToList();
			for (int i=0;i<pages.Count;i++)
			{
				switch(i)
				{
					case 0:
						Assert.AreEqual("Page0-1",pages[i].Name);
						break;
					case 1:
						Assert.AreEqual("Page0-2",pages[i].Name);
						break;
					case 2:
						Assert.AreEqual("Page0-3",pages[i].Name);
						break;
					case 3:
						Assert.AreEqual("Page0-4",pages[i].Name);
						break;
				}
			}			
			Assert.AreEqual(4,pages.Count);	

		}
		
		[Test]
		public void FuplaContainer_MoveElement_PageInGroupInPlaceOfPage_WithIndirectInjection()
		{
			moveElement_PageInGroupInPlaceOfPage(false);
		}
		
		[Test]
		public void FuplaContainer_MoveElement_PageInGroupInPlaceOfPage_WithDirectInjection()
		{
			moveElement_PageInGroupInPlaceOfPage(true);
		}	
		
		/// <summary>
		/// This crosses levels the other way: Page0-5 is at index 2 of block 0, and Page0-2 is
		/// inside the group. Page0-2 leaves the group and takes index 2 of the block, pushing
		/// Page0-5 to index 3. The block reads Page0-1, Group0-A, Page0-2, Page0-5, and the group
		/// keeps Page0-3 and Page0-4.
		/// </summary>
		public void moveElement_PageInGroupInPlaceOfPage(bool directInjection)
		{
			var tested = prepareTestModelForMoveElement(directInjection);
			
			FuplaBlock test = tested.EnumerateElements<FuplaBlock>().FirstOrDefault();
			Assert.IsNotNull(test);
			
			FuplaPage movedGroup = tested.EnumerateElements<FuplaPage>().FirstOrDefault(page => page.Name == "Group0-A");
			Assert.IsNotNull(movedGroup);

			FuplaPage targetedPage = tested.EnumerateElements<FuplaPage>().FirstOrDefault(page => page.Name == "Page0-5");
			Assert.IsNotNull(targetedPage);

			FuplaPage targetedPage2 = tested.EnumerateElements<FuplaPage>().FirstOrDefault(page => page.Name == "Page0-2");
			Assert.IsNotNull(targetedPage2);
			
			Assert.IsTrue(tested.MoveElementInPlaceOf(targetedPage.Id,targetedPage2.Id));
			
			var pages = tested.EnumerateChildElements<FuplaPage>(test.Id).ToList();
			for (int i=0;i<pages.Count;i++)
			{
				switch(i)
				{
					case 0:
						Assert.AreEqual("Page0-1",pages[i].Name);
						break;
					case 1:
						Assert.AreEqual("Group0-A",pages[i].Name);
						break;
					case 2:
						Assert.AreEqual("Page0-2",pages[i].Name);
						break;
					case 3:
						Assert.AreEqual("Page0-5",pages[i].Name);
						break;
				}
			}			
			Assert.AreEqual(4,pages.Count);	
			
			pages = tested.EnumerateChildElements<FuplaPage>(movedGroup.Id).ToList();
			for (int i=0;i<pages.Count;i++)
			{
				switch(i)
				{
					case 0:
						Assert.AreEqual("Page0-3",pages[i].Name);
						break;
					case 1:
						Assert.AreEqual("Page0-4",pages[i].Name);
						break;
				}
			}			
			Assert.AreEqual(2,pages.Count);	
		}
		
		[Test]
		public void FuplaContainer_MoveElement_PageInGroupInPlaceOfPageInAnotherBlock_WithIndirectInjection()
		{
			moveElement_PageInGroupInPlaceOfPageInAnotherBlock(false);
		}
		
		[Test]
		public void FuplaContainer_MoveElement_PageInGroupInPlaceOfPageInAnotherBlock_WithDirectInjection()
		{
			moveElement_PageInGroupInPlaceOfPageInAnotherBlock(true);
		}

		/// <summary>
		/// This crosses blocks: Page1-5 is at index 2 of block 1, and Page0-2 is inside Group0-A of
		/// block 0. Page0-2 must end up at index 2 of block 1, directly before Page1-5, and be gone
		/// from Group0-A.
		/// </summary>
		public void moveElement_PageInGroupInPlaceOfPageInAnotherBlock(bool directInjection)
		{
			var tested = prepareTestModelForMoveElement(directInjection);
			
			FuplaPage movedGroupedPage = tested.EnumerateElements<FuplaPage>().FirstOrDefault(page => page.Name == "Page1-5");
			Assert.IsNotNull(movedGroupedPage);

			FuplaPage targetedGroupedPage = tested.EnumerateElements<FuplaPage>().FirstOrDefault(page => page.Name == "Page0-2");
			Assert.IsNotNull(targetedGroupedPage);			
			// block holds the parent id of Page0-2, which is Group0-A. It is read before the move
			// because the move gives Page0-2 a new parent.
			var block = targetedGroupedPage.ParentId;
			
			Assert.IsTrue(tested.MoveElementInPlaceOf(movedGroupedPage.Id,targetedGroupedPage.Id));
			
			// Page1-5 keeps its parent, so its ParentId still gives block 1 after the call.
			var pages = tested.EnumerateChildElements<FuplaPage>(movedGroupedPage.ParentId).ToList();
			for (int i=0;i<pages.Count;i++)
			{
				switch(i)
				{
					case 0:
						Assert.AreEqual("Page1-1",pages[i].Name);
						break;
					case 1:
						Assert.AreEqual("Group1-A",pages[i].Name);
						break;
					case 2:
						Assert.AreEqual("Page0-2",pages[i].Name);
						break;
					case 3:
						Assert.AreEqual("Page1-5",pages[i].Name);
						break;
				}				
			}			
			Assert.AreEqual(4,pages.Count);	
			
			// Listing the children of Group0-A checks that only Page0-3 and Page0-4 remain.
			pages = tested.EnumerateChildElements<FuplaPage>(block).ToList();
			for (int i=0;i<pages.Count;i++)
			{
				switch(i)
				{
					case 0:
						Assert.AreEqual("Page0-3",pages[i].Name);
						break;
					case 1:
						Assert.AreEqual("Page0-4",pages[i].Name);
						break;
				}
			}			
			Assert.AreEqual(2,pages.Count);	
		}
		#endregion
		
		/// <summary>
		/// Builds three identical blocks for i from 0 to 2. Each block holds Page{i}-1, the group
		/// page Group{i}-A and Page{i}-5 in that order, with Page{i}-2, Page{i}-3 and Page{i}-4
		/// inside the group. Every page except the group gets ten boxes. Names carry the block
		/// number, so the move tests can find pages by name across the whole file and take the
		/// first enumerated block as block 0.
		/// </summary>
		private FuplaFile prepareTestModelForMoveElement(bool directInjection)
		{
			FuplaFile file = new FuplaFile();

			for (int i=0; i<3; i++)
			{
				var block = new FuplaBlock(file.SymbolMgr);
				Assert.IsTrue(file.AddElement(block,true));
				
				// This overload gets 0 and 0 where the other pages get a PageType and 222; the
				// move tests rely only on the name.
				var page = new FuplaPage(file.SymbolMgr,0,0,string.Format("Page{0}-1",i));
				if (directInjection)
					Assert.IsTrue(block.AddElement(page,true));
				else
					Assert.IsTrue(file.AddElement(block.Id,page,true));
				addElements(file,page,directInjection);
				
				// The group is created as PageType.Manex_Grouped and receives the next three pages
				// as children, but no boxes of its own.
				var groupedPage = new FuplaPage(file.SymbolMgr,PageType.Manex_Grouped,222,string.Format("Group{0}-A",i));
				if (directInjection)
					Assert.IsTrue(block.AddElement(groupedPage,true));
				else
					Assert.IsTrue(file.AddElement(block.Id,groupedPage,true));
						
				// The pages of the group are added on groupedPage or under its id, not under the
				// block, which makes them the group's children in the move tests.
				page = new FuplaPage(file.SymbolMgr,PageType.Manex_Grouped,222,string.Format("Page{0}-2",i));
				if (directInjection)
					Assert.IsTrue(groupedPage.AddElement(page,true));
				else
					Assert.IsTrue(file.AddElement(groupedPage.Id,page,true));
				addElements(file,page,directInjection);
						
				page = new FuplaPage(file.SymbolMgr,PageType.Manex_Grouped,222,string.Format("Page{0}-3",i));
				if (directInjection)
					Assert.IsTrue(groupedPage.AddElement(page,true));
				else
					Assert.IsTrue(file.AddElement(groupedPage.Id,page,true));
				addElements(file,page,directInjection);
						
				page = new FuplaPage(file.SymbolMgr,PageType.Manex_Grouped,222,string.Format("Page{0}-4",i));
				if (directInjection)
					Assert.IsTrue(groupedPage.AddElement(page,true));
				else
					Assert.IsTrue(file.AddElement(groupedPage.Id,page,true));
				addElements(file,page,directInjection);
						
				// Page{i}-5 is a Classic page added to the block after the group, which gives the
				// block order Page{i}-1, Group{i}-A, Page{i}-5.
				page = new FuplaPage(file.SymbolMgr,PageType.Classic,0,string.Format("Page{0}-5",i));
				if (directInjection)
					Assert.IsTrue(block.AddElement(page,true));
				else
					Assert.IsTrue(file.AddElement(block.Id,page,true));
				addElements(file,page,directInjection);
			}
			
			return file;
		}
		
		/// <summary>
		/// Adds ten FBox elements to the given container, either on the container itself or through
		/// the file under the container's id, and asserts that each add returns true.
		/// </summary>
		private void addElements(FuplaFile file,FuplaContainer container,bool directInjection)
		{
			for (int i=0;i<10;i++)
			{
				var box = new FBox(
					file.SymbolMgr,
					file,
					null,
					null);				
				if (directInjection)
					Assert.IsTrue(container.AddElement(box,true));
				else
					Assert.IsTrue(file.AddElement(container.Id,box,true));
			}
		}
	}
}
