/*
 * Unit tests that drive a FuplaFile model through the calls the editor makes and check the results
 * by element identity, ids and enumerations. Most tests start from Build, which returns a file
 * whose one block holds one page with an AND box, a symbol connector wired to the box's first
 * input along Path4, and an unwired network label connector. Tests that subscribe a failing
 * handler to NewReport break on any report, while LoadReport_TranslatedWithFileName collects the
 * reports instead. Loaded cases come from files under TestConstants.MainTestsDirectory, and the
 * one test that saves writes a temp file and deletes it after reading.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NUnit.Framework;
using ZALRIVO.PG5.Fupla.Libraries;
using ZALRIVO.PG5.Fupla.Libraries.Serialization;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling;
using ZALRIVO.PG5.Fupla.Model.Core.Reports;
using ZALRIVO.PG5.Fupla.Model.Helpers;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;

namespace ZALRIVO.PG5.Fupla.Model.UnitTests
{
	/// <summary>
	/// The model jobs: saving, templates as Base64, editing the tree, geometry and properties, symbols, network labels, copies, page identification and reports, each run the way the editor calls them.
	/// </summary>
	[TestFixture]
	public class ModelJobsTests
	{
		/// <summary>
		/// Wire path for Build's line, with horizontal, vertical and horizontal segments. It starts
		/// at the symbol connector's point (2,2) and ends at (10,5), the AND box's first input.
		/// GeometryAndProperties shows that point moving to (12,5) when the box is shifted by
		/// (2,0).
		/// </summary>
		static readonly Point[] Path4 = { new Point(2, 2), new Point(6, 2), new Point(6, 5), new Point(10, 5) };

		/// <summary>
		/// One page: symbol connector "In1" at (2,2) wired along Path4 to input I0 of an AND box at (10,4),
		/// and an output label connector.
		/// </summary>
		static FuplaFile Build(out FuplaBlock block, out FuplaPage page, out FBox box, out Connector conn, out Line line)
		{
			var file = new FuplaFile();
			// The block is created and then added at the top level; the page is then added under
			// the block's id, so pages always hang under a block here.
			block = file.CreateBlock(BlockType.COB, 0, "c");
			file.AddElement(block, true);
			page = file.CreatePage(40, 20);
			file.AddElement(block.Id, page, true);
			var type = new FBoxType();
			// The box type is built from the same key/value entries the formatter parses, with no
			// file behind it; null is passed for both formatter and context arguments.
			new FBoxTypeFormatter(null).Deserialize("AND", new Dictionary<string, string> {
				{ "In", "I$,Binary,1,0" }, { "Out", "Q,Binary,0,0" }, { "Stretch", "1,4,1,1" }, { "Width", "4" } }, type, null);
			box = file.CreateFBox(type);
			box.SetPosition(new Point(10, 4));
			file.AddElement(page.Id, box, true);
			// The id inside SymbolInfo is 0. The id actually used is the one CreateSymbol returns,
			// and the connector refers to it.
			int symbolId = file.CreateSymbol(new SymbolInfo(0, "In1", SymbolScope.Page, "I", "10", "", ""));
			conn = file.CreateSymbolConnector(new Point(2, 2), 4, true, symbolId);
			file.AddElement(page.Id, conn, true);
			// Nothing wires this connector, yet it still allocates a network label;
			// TemplateBase64_RoundTrip expects that label, "_L1", in the template.
			file.AddElement(page.Id, file.CreateNetworkLabelConnector(new Point(20, 5), 4, false, true), true);
			var network = new Network();
			// The network is added to the page before the line is added to the network, so the
			// line has a container when it is registered.
			file.AddElement(page.Id, network, true);
			// The line ends on the box's first input connection point; the tests later reach that
			// point through line.ConnectionEnd.
			line = new Line { ConnectionStart = conn.ConnectionPoint, ConnectionEnd = box.ConnectionPoints.EnumerateElements().First(cp => cp.IsInput) };
			file.AddElement(network.Id, line, false);
			// A valid path returns true. GeometryAndProperties shows that a two-point diagonal
			// path is refused with false.
			Assert.IsTrue(file.UpdateLinePath(line.Id, Path4));
			return file;
		}

		[Test]
		public void TemplateBase64_RoundTrip()
		{
			FuplaBlock block; FuplaPage page; FBox box; Connector conn; Line line;
			var file = Build(out block, out page, out box, out conn, out line);
			// The Name property set here comes back from the template as the box's
			// UserDefinedName.
			file.SetPropertyValue(box.Id, 0, CorePropertyTag.Name, "Pump");
			var wrapper = new FuplaModelServiceWrapper();
			wrapper.NewReport += report => Assert.Fail("Report received : {0}", report.LocalizedMessage);

			// The template is built from this single page and serialized to Base64 in one call.
			string saved = wrapper.SaveTemplateToBase64String(file.CreateTemplateFromPages(new List<FuplaId> { page.Id }, true));
			TemplateFile loaded = wrapper.LoadTemplateFromBase64String(saved);

			Assert.AreEqual("Pump", loaded.EnumerateElements<FBox>().Single().UserDefinedName);
			CollectionAssert.AreEqual(Path4, loaded.EnumerateElements<Line>().Single().EnumerateLinePoints().ToList());
			SymbolInfo symbol = loaded.EnumerateUsedSymbols().Single();
			Assert.AreEqual("In1 I 10", symbol.Name + " " + symbol.Type + " " + symbol.AddressExpression);
			Assert.AreEqual("_L1", loaded.EnumerateUsedNetworkLabels().Single().Name);
			// Saving the loaded template again must give the identical string, so a save and load
			// cycle changes nothing.
			Assert.AreEqual(saved, wrapper.SaveTemplateToBase64String(loaded));
		}

		[Test]
		public void TemplateTextEntries_SurviveSaveAndLoad()
		{
			var wrapper = new FuplaModelServiceWrapper();
			wrapper.NewReport += report => Assert.Fail("Report received : {0}", report.LocalizedMessage);
			TemplateFile template = wrapper.Load<TemplateFile>(Path.Combine(TestConstants.MainTestsDirectory, "Template_withTextDb.fxp"));

			string saved = wrapper.SaveTemplateToBase64String(template);
			// The Base64 is decoded back to UTF-8 text so the text entries can be searched as the
			// file writes them, tab-separated.
			string text = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(saved));
			StringAssert.Contains("Anlage.Meldetexte.[size]\t3", text);
			StringAssert.Contains("Anlage.Meldetexte.[2]\tWartung; Quittierung = Taste F1", text);
			// Reloading and resaving must reproduce the same string, text entries included.
			Assert.AreEqual(saved, wrapper.SaveTemplateToBase64String(wrapper.LoadTemplateFromBase64String(saved)));
		}

		[Test]
		public void TemplateConstant_LoadsBackAsConstant()
		{
			var wrapper = new FuplaModelServiceWrapper();
			// One symbol line of the file text is rewritten into a CONST entry. The edited text is
			// then loaded through the Base64 entry point rather than from a path.
			string text = File.ReadAllText(Path.Combine(TestConstants.MainTestsDirectory, "Template_withTextDb.fxp"))
				.Replace("6\tLocal\tAnlage.Meldung\tBitMarker\t1200\t1", "6\tLocal\tLimit\tCONST\t100\t1");
			TemplateFile template = wrapper.LoadTemplateFromBase64String(System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text)));

			// The rewritten symbol must load with Constant media, looked up by its new name.
			Assert.AreEqual(SymbolMediaType.Constant, template.EnumerateUsedSymbols().Single(symbol => symbol.Name == "Limit").MediaType);
		}

		[Test]
		public void Save_ConnectorWireTakesTheMediaOfWhatItFeeds()
		{
			var file = new FuplaFile();
			var block = file.CreateBlock(BlockType.COB, 0, "c");
			file.AddElement(block, true);
			var page = file.CreatePage(40, 20);
			file.AddElement(block.Id, page, true);
			var type = new FBoxType();
			new FBoxTypeFormatter(null).Deserialize("ADD", new Dictionary<string, string> {
				{ "In", "X,Binary,0,0;E,Analog,0,0" }, { "Out", "Q,Analog,0,0" }, { "Width", "4" } }, type, null);
			var box = file.CreateFBox(type);
			box.SetPosition(new Point(20, 4));
			file.AddElement(page.Id, box, true);
			// The inputs are copied to a list first, so the loop walks a fixed sequence while
			// elements are added to the page.
			foreach (ConnectionPoint input in box.ConnectionPoints.EnumerateElements().Where(cp => cp.IsInput).ToList())
			{
				// One network label connector is placed per input, at x=2 on that input's row, and
				// joined to it by a straight two-point line.
				var conn = file.CreateNetworkLabelConnector(new Point(2, input.Position.Y), 4, true, true);
				file.AddElement(page.Id, conn, true);
				var network = new Network();
				file.AddElement(page.Id, network, true);
				var line = new Line { ConnectionStart = conn.ConnectionPoint, ConnectionEnd = input };
				file.AddElement(network.Id, line, false);
				Assert.IsTrue(file.UpdateLinePath(line.Id, new[] { conn.ConnectionPoint.Position, input.Position }));
			}
			// The file is saved to the temp directory, read back as text and deleted before the
			// asserts, so a failing assert leaves no file behind.
			string path = Path.Combine(Path.GetTempPath(), "JobsMedia.fup");
			Assert.IsTrue(new FuplaModelServiceWrapper().SaveAs(file, path));
			string text = File.ReadAllText(path);
			File.Delete(path);
			// Each expected entry belongs to one net: the first for the Binary input, the second
			// for the Analog input.
			StringAssert.Contains("N0=Bo 2 5)if 20 5", text);
			StringAssert.Contains("N1=Ao 2 7)if 20 7", text);
		}

		[Test]
		public void MoveIntoUnknownContainer_KeepsTheElement()
		{
			FuplaBlock block; FuplaPage page; FBox box; Connector conn; Line line;
			var file = Build(out block, out page, out box, out conn, out line);

			// No element has id 999, so moving the page into it must return false and leave the
			// same page instance under its block.
			Assert.IsFalse(file.MoveElement((FuplaId)999, page.Id));
			Assert.AreSame(page, file.GetElement(page.Id));
			Assert.AreSame(page, file.EnumerateElements<FuplaPage>(block.Id).Single());
		}

		[Test]
		public void GeometryAndProperties()
		{
			FuplaBlock block; FuplaPage page; FBox box; Connector conn; Line line;
			// The checks run through IFuplaDataAccessor to exercise the interface the editor uses
			// rather than the concrete class.
			IFuplaDataAccessor file = Build(out block, out page, out box, out conn, out line);
			ConnectionPoint input = line.ConnectionEnd;
			object value;
			Assert.IsTrue(file.SetPropertyValue(box.Id, 0, CorePropertyTag.Name, "Pump"));
			Assert.IsTrue(file.GetPropertyValue(box.Id, 0, CorePropertyTag.Name, out value));
			Assert.AreEqual("Pump", value);
			// Properties of a connection point are addressed by the box id plus the point's
			// ItemId. Setting Inverted changes the ConnectionPoint object the line already holds.
			Assert.IsTrue(file.HasProperty(box.Id, input.ItemId, CorePropertyTag.Inverted));
			file.SetPropertyValue(box.Id, input.ItemId, CorePropertyTag.Inverted, true);
			Assert.IsTrue(input.Inverted);

			// Shifting the box by (2,0) moves its points with it, so the input goes from (10,5) to
			// (12,5).
			Assert.IsTrue(file.ShiftPosition(box.Id, new Point(2, 0)));
			Assert.AreEqual(new Point(12, 5), input.Position);
			uint height = box.Height;
			// After stretching, the box has four connection points and a greater height than
			// before.
			Assert.IsTrue(box.Stretch(true));
			Assert.AreEqual(4, box.ConnectionPoints.EnumerateElements().Count());
			Assert.Greater(box.Height, height);

			// The new path ends at the shifted input (12,5), with its vertical segment now at x=8.
			Point[] path = { new Point(2, 2), new Point(8, 2), new Point(8, 5), new Point(12, 5) };
			Assert.IsFalse(file.UpdateLinePath(line.Id, new[] { new Point(2, 2), new Point(12, 5) }));
			Assert.IsTrue(file.UpdateLinePath(line.Id, path));
			CollectionAssert.AreEqual(path, line.EnumerateLinePoints().ToList());
			// Point (8,3) lies between (8,2) and (8,5), so it falls on the vertical segment.
			Assert.AreEqual(Direction.Vertical, LineHelper.GetSegmentDirectionUnderPosition(new Point(8, 3), line));
			// Moving the last (horizontal) segment down by 2 must still end on the input.
			LineSegment moved;
			// LinePath[2] is the third segment, from (8,5) to (12,5).
			Assert.AreEqual(input.Position, line.MoveSegment(line.LinePath[2].ItemId, 2, out moved).EnumerateLinePoints().Last());
			// Stretching the input's segment by (0,2) moves the line's end from (12,5) to (12,7).
			Assert.AreEqual(new Point(12, 7), line.StretchOrShrinkConnectionPointSegment(input, new Point(0, 2)).EnumerateLinePoints().Last());
		}

		[Test]
		public void SymbolOfTwoParametersOfABox_StaysInUseWhenOneLetsGo()
		{
			FuplaBlock block; FuplaPage page; FBox box; Connector conn; Line line;
			var file = Build(out block, out page, out box, out conn, out line);
			var type = new FBoxType();
			// The REG type's S entry gives the box two static parameters, R and W.
			new FBoxTypeFormatter(null).Deserialize("REG", new Dictionary<string, string> { { "S", "R,Register,0;W,Register,0" } }, type, null);
			var regs = file.CreateFBox(type);
			file.AddElement(page.Id, regs, true);
			int symbolId = file.CreateSymbol(new SymbolInfo(0, "Level", SymbolScope.Page, "R", "100", "", ""));
			// The same symbol id is put on both parameters.
			foreach (var param in regs.StaticParams.Values.ToList())
				Assert.IsTrue(file.SetPropertyValue(regs.Id, param.ItemId, CorePropertyTag.Symbol, symbolId));

			// Setting symbol 0 detaches the symbol from the last parameter only.
			Assert.IsTrue(file.SetPropertyValue(regs.Id, regs.StaticParams.Values.Last().ItemId, CorePropertyTag.Symbol, 0));
			Assert.IsFalse(file.DeleteSymbol(symbolId), "R still uses it");
		}

		[Test]
		public void NetworkLabels()
		{
			var file = new FuplaFile();
			// This page is added with no block, which is enough for the label checks.
			var page = file.CreatePage(40, 20);
			file.AddElement(page);
			INetworkLabelHandler labels = file;
			var first = file.CreateNetworkLabelConnector(new Point(2, 2), 4, true, true);
			var second = file.CreateNetworkLabelConnector(new Point(30, 2), 4, false, false);
			file.AddElement(page.Id, first, true);
			file.AddElement(page.Id, second, true);
			Assert.AreEqual("_L1", labels.GetNetworkLabelName(first.LabelId));
			// The second connector is created with both flags false and shares the first
			// connector's label instead of getting a new one.
			Assert.AreEqual(first.LabelId, second.LabelId);

			int l9 = labels.GetOrCreateNetworkLabel("_L9");
			// Getting a label by name is idempotent: asking twice for "_L9" returns the same id.
			Assert.AreEqual(l9, (int)labels.GetOrCreateNetworkLabel("_L9"));
			file.SetPropertyValue(second.Id, second.ConnectionPoint.ItemId, CorePropertyTag.NetworkLabel, l9);
			var third = file.CreateNetworkLabelConnector(new Point(2, 8), 4, true, true);
			file.AddElement(page.Id, third, true);
			// With _L1 and _L9 in use, a new label is numbered after the highest one and becomes
			// "_L10", not "_L2".
			Assert.AreEqual("_L10", labels.GetNetworkLabelName(third.LabelId));
			Assert.AreEqual(third.LabelId, (int)labels.GetOrCreateNetworkLabel(false));
			// A valid label name needs the leading underscore.
			Assert.IsTrue(labels.IsValidLabelName("_L10") && !labels.IsValidLabelName("L10"));
			// After the second connector moved to _L9, only the first used _L1, so deleting it
			// drops _L1 from the used labels.
			file.DeleteElement(first.Id);
			CollectionAssert.AreEquivalent(new[] { "_L9", "_L10" }, labels.EnumerateUsedNetworkLabels().Select(l => l.Name).ToList());

			TemplateFile copy = file.CreateTemplateFromPageElements(new List<FuplaId> { third.Id }, false, false);
			Assert.AreEqual("_L10", copy.EnumerateUsedNetworkLabels().Single().Name);
			// Compared with its source file the copied label already exists; compared with an
			// empty file it is new.
			Assert.AreEqual(NetworkLabelComparisonStatus.ExistingNetworkLabel, labels.CompareNetworkLabels(copy).Single().Status);
			Assert.AreEqual(NetworkLabelComparisonStatus.NewNetworkLabel, new FuplaFile().CompareNetworkLabels(copy).Single().Status);
		}

		[Test]
		public void DeepCopyAndTemplates()
		{
			FuplaBlock block; FuplaPage page; FBox box; Connector conn; Line line;
			var file = Build(out block, out page, out box, out conn, out line);

			// A copy taken while the page's events are suspended has its own events mode, and emits.
			page.EnableEvents(EventsMode.Suspend);
			// The page copy gets fresh element ids and macro ids; the context is given the file to
			// allocate them from.
			var copy = (FuplaPage)page.DeepCopy(new DeepCopyContext(MacroIdAllocationStrategy.DefaultNew, file));
			// EnableEvents returns the previous mode: the copy reports Emit, while the source page
			// is still Suspend.
			Assert.AreEqual(EventsMode.Emit, copy.EnableEvents(EventsMode.Emit));
			Assert.AreEqual(EventsMode.Suspend, page.EnableEvents(EventsMode.Emit));
			var sourceIds = page.EnumerateElements<IModelElement>().Select(elt => (int)elt.Id).ToList();
			Assert.AreEqual(sourceIds.Count, copy.EnumerateElements<IModelElement>().Count());
			// No copied element reuses a source element id or the page's id.
			Assert.IsFalse(copy.EnumerateElements<IModelElement>().Any(elt => sourceIds.Contains(elt.Id) || elt.Id == page.Id));
			FBox boxCopy = copy.EnumerateElements<FBox>().Single();
			Line lineCopy = copy.EnumerateElements<Line>().Single();
			Assert.AreNotEqual((int)box.MacroId, (int)boxCopy.MacroId);
			// The copy's line is rewired to the copied box and connector, and the source input
			// still has exactly one line.
			Assert.AreSame(boxCopy, lineCopy.ConnectionEnd.Owner);
			Assert.AreSame(copy.EnumerateElements<Connector>().First(), lineCopy.ConnectionStart.Owner);
			Assert.AreEqual(1, line.ConnectionEnd.ConnectedElements.EnumerateElements<Line>().Count());

			TemplateFile fromPages = file.CreateTemplateFromPages(new List<FuplaId> { page.Id }, true);
			// Unlike DeepCopy, a template from pages keeps the box's macro id and carries the
			// symbol it uses.
			Assert.AreEqual((int)box.MacroId, (int)fromPages.EnumerateElements<FBox>().Single().MacroId);
			Assert.AreEqual("In1", fromPages.EnumerateUsedSymbols().Single().Name);
			// The line's connector is not selected, so the inconsistent network is left out; the
			// caller's selection, a list or an array, stays as it was.
			var selection = new List<FuplaId> { box.Id, line.Id };
			TemplateFile fromElements = file.CreateTemplateFromPageElements(selection, false, true);
			Assert.AreEqual(1, fromElements.EnumerateElements<FBox>().Count());
			Assert.AreEqual(0, fromElements.EnumerateElements<Line>().Count());
			Assert.AreEqual(2, selection.Count);
			// The array overload gives the same result as the list.
			Assert.AreEqual(1, file.CreateTemplateFromPageElements(new[] { box.Id, line.Id }, false, true).EnumerateElements<FBox>().Count());
			// A block copy gets its own symbol, with the type and comment of the source.
			var blockCopy = (FuplaBlock)block.DeepCopy(new DeepCopyContext(MacroIdAllocationStrategy.DefaultNew, file));
			Assert.AreNotEqual(block.SymbolId, blockCopy.SymbolId);
			Assert.AreEqual(BlockType.COB, blockCopy.Type);
			Assert.AreEqual(block.Comment, blockCopy.Comment);
		}

		[Test]
		public void PageIdentificationAndContext()
		{
			FuplaBlock block; FuplaPage page; FBox box; Connector conn; Line line;
			var file = Build(out block, out page, out box, out conn, out line);
			var second = file.CreatePage(40, 20);
			file.AddElement(block.Id, second, true);
			var other = file.CreateFBox(null);
			file.AddElement(second.Id, other, true);

			// The identification is the block's symbol id, an underscore and the page's zero-based
			// index, so the second page gives "_1".
			string identification = PageIdentificationHelper.FormatPageIdentification(file, second.Id);
			Assert.AreEqual(block.SymbolId + "_1", identification);
			Assert.AreSame(second, PageIdentificationHelper.ParsePageIdentification(file, identification));
			// The block has no third page, so "_2" parses to null.
			Assert.IsNull(PageIdentificationHelper.ParsePageIdentification(file, block.SymbolId + "_2"));

			Assert.AreSame(block, FuplaContextHelper.GetElementBlock(file, other.Id));
			Assert.AreSame(second, FuplaContextHelper.GetElementPage(file, other.Id));
			// GetPage counts from 1, so page number 2 is the page whose identification ends in
			// "_1".
			Assert.AreSame(second, FuplaContextHelper.GetPage(file, block, 2));
			Assert.AreSame(block, FuplaContextHelper.GetBlock(file, block.Name));
			Assert.AreSame(block, FuplaContextHelper.GetBlockFromSymbolId(file, block.SymbolId));
			Assert.IsTrue(other.IsChildOf(block.Id, file) && !other.IsChildOf(page.Id, file));
			// The snapshot maps each block id to its page ids in the order the pages were added.
			CollectionAssert.AreEqual(new[] { (int)page.Id, (int)second.Id }, FuplaContextHelper.GetPagesSnapshot(file)[block.Id].Select(id => (int)id).ToList());
		}

		[Test]
		public void PageIdentificationAfterAGroup_ParsesBackToThePage()
		{
			var file = new FuplaModelServiceWrapper().Load<FuplaFile>(Path.Combine(TestConstants.MainTestsDirectory, "GroupedPages.fup"));
			// Only navigable pages are checked; the file also contains a group among its pages.
			var pages = file.EnumerateElements<FuplaPage>().Where(page => page.IsNavigable).ToList();

			Assert.AreEqual(2, pages.Count);
			foreach (FuplaPage page in pages)
			{
				Assert.AreSame(page, PageIdentificationHelper.ParsePageIdentification(file, PageIdentificationHelper.FormatPageIdentification(file, page.Id)));
			}
		}

		[Test]
		public void LoadReport_TranslatedWithFileName()
		{
			string path = Path.Combine(TestConstants.MainTestsDirectory, "JobsBadValues.fup");
			var reports = new List<Report>();
			var wrapper = new FuplaModelServiceWrapper();
			// Reports are collected instead of failing the test, so the expected bad values can be
			// checked.
			wrapper.NewReport += reports.Add;

			FuplaFile file = wrapper.Load<FuplaFile>(path);
			// The reports must arrive in this order, one for each bad value in the file.
			CollectionAssert.AreEqual(
				new[] { typeof(InvalidConnectorPosition), typeof(InvalidConnectorIoType), typeof(InvalidCommentDefinition), typeof(InvalidLabelDefinition) },
				reports.Select(report => report.GetType()).ToList());
			Assert.AreEqual("Invalid connector position: 2 x 0 34 3", reports[0].LocalizedMessage);
			// Each report carries the path the file was loaded from.
			Assert.AreEqual(path, reports[0].FileName);
			// The good connector of the section is still read.
			Assert.AreEqual(1, file.EnumerateElements<Connector>().Count());
		}
	}
}
