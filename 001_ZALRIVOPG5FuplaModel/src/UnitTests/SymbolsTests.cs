/*
 * NUnit tests of symbol handling on a loaded Fupla file: counting used symbols per scope, creating
 * Page-level symbols, getting or creating ids for device symbols and deleting symbols. Setup runs
 * before every test, so each test gets a freshly loaded file and its own symbol database filled
 * from a PCD file. The fixture passes itself as report sender, so any report raised during loading
 * fails the test.
 */
using System;
using System.IO;
using System.Linq;
using NUnit.Framework;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.Symbols;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;

namespace ZALRIVO.PG5.Fupla.Model.UnitTests
{
	[TestFixture]
	public class SymbolsTests : IReportSender, IReportNotifier
	{
		#region SetUp

		/// <summary>
		/// Replaced by Setup before each test, so a symbol created by one test cannot show up in
		/// another; both tests using A.B.C.NewSymbol need this, as each first asserts that it does
		/// not exist.
		/// </summary>
		private FuplaFile _fupFile = null;

		[SetUp]
		public void Setup()
		{
			_fupFile = FuplaModelService.LoadFuplaFile(Path.Combine(TestConstants.SymbolsTestsDirectory, "Hauptprogramm.fup"), this);
			// A separate symbol database is initialised and filled by the PCD importer, and only
			// its data set is handed to the file's own SymbolsDb.
			var pcdFile = new ElveRo.PG5.SymbolDB.SymbolDataBase();
			pcdFile.Init(false);
			var pcdImporter = new ElveRo.PG5.Importer.PcdImporter();
			pcdImporter.OpenFile(Path.Combine(TestConstants.SymbolsTestsDirectory, @"ICE_2_02.pcd"), pcdFile);
			_fupFile.SymbolsDb.SetGlobalDataSet(pcdFile.GetDataSet());
			// Marks the file's database ready only after the imported data set is attached.
			_fupFile.SymbolsDb.SetInitialized();
		}

		#endregion

		#region IReportNotifier implementation

		public event NewReportEventHandler NewReport;

		#endregion

		#region IReportSender implementation

		public void ThrowReport(Report report)
		{
			// Fails the test with the report's localized message.
			Assert.Fail("Report received : {0}", report.LocalizedMessage);
		}

		#endregion

		[Test]
		public void FuplaFile_EnumerateUsedSymbols()
		{
			// A null scope list counts the same as all three scopes: 3 + 4 + 2 = 9 (the used symbols of the sample Symbols/Hauptprogramm.fup).
			Assert.AreEqual(9, _fupFile.EnumerateUsedSymbols((System.Collections.Generic.IEnumerable<SymbolScope>)null).Count());	                    // no scopes
			Assert.AreEqual(9, _fupFile.EnumerateUsedSymbols(new SymbolScope[] { SymbolScope.Application, SymbolScope.Device, SymbolScope.Page }).Count());   // all scopes
			Assert.AreEqual(3, _fupFile.EnumerateUsedSymbols(new SymbolScope[] { SymbolScope.Application }).Count());		// only application scope
			Assert.AreEqual(4, _fupFile.EnumerateUsedSymbols(new SymbolScope[] { SymbolScope.Device }).Count());				// only device scope
			Assert.AreEqual(2, _fupFile.EnumerateUsedSymbols(new SymbolScope[] { SymbolScope.Page }).Count());				// only fupla-level scope
		}

		[Test]
		public void FuplaFile_CreateFuplaLevelSymbol()
		{
			var symbolName = @"A.B.C.NewSymbol";

			Assert.IsFalse(_fupFile.ExistSymbol(symbolName));

			// Built with id 0, Page scope, type F and address 2100; CreateSymbol must return a
			// nonzero id.
			var symbolInfo = new SymbolInfo(0, symbolName, SymbolScope.Page, "F", "2100", "My Comment", string.Empty);
			var symbolId = _fupFile.CreateSymbol(symbolInfo);	// this should create the new symbol
			Assert.AreNotEqual(symbolId, 0);
			
			var newSymbolInfo = _fupFile.GetSymbolInfo(symbolId);
			// The info is rebuilt from the stored fields, so this second CreateSymbol must return
			// the same id rather than make another symbol.
			var symbolInfoWithAddress = new SymbolInfo(0, symbolName, newSymbolInfo.Scope, newSymbolInfo.Type, newSymbolInfo.AddressExpression, newSymbolInfo.Comment, newSymbolInfo.Tags);
			Assert.AreEqual(symbolId, _fupFile.CreateSymbol(symbolInfoWithAddress));			// this should get the previously created symbol
		}

		[Test]
		public void FuplaFile_GetDeviceLevelSymbol()
		{
			var symbolName = @"S.CPU.IPAddress";

			Assert.IsTrue(_fupFile.ExistSymbol(symbolName));

			bool created;	// true is symbol just created new
			// The name exists and created must come back false: this symbol already has an id
			// here.
			var symbolId = _fupFile.GetOrCreateSymbolId(symbolName, out created);

			Assert.AreNotEqual(symbolId, 0);
			Assert.IsFalse(created);

			var newSymbolInfo = _fupFile.GetSymbolInfo(symbolId);
			var symbolInfoWithoutAddress = new SymbolInfo(0, symbolName, newSymbolInfo.Scope, newSymbolInfo.Type, newSymbolInfo.AddressExpression, newSymbolInfo.Comment, newSymbolInfo.Tags);
			Assert.AreEqual(symbolId, _fupFile.CreateSymbol(symbolInfoWithoutAddress));		// this should get the previously created symbol
		}

		[Test]
		public void FuplaFile_CreateDeviceLevelSymbol()
		{
			var symbolName = @"S.CPU.FirstNonvolatileFlag";

			Assert.IsTrue(_fupFile.ExistSymbol(symbolName));

			bool created;	// true is symbol just created new
			var symbolId = _fupFile.GetOrCreateSymbolId(symbolName, out created);
			
			Assert.AreNotEqual(symbolId, 0);
			// ExistSymbol was true here as well, yet created must be true: a symbol name being
			// known does not mean an id was already allocated for it.
			Assert.IsTrue(created);

			var newSymbolInfo = _fupFile.GetSymbolInfo(symbolId);
			var symbolInfoWithoutAddress = new SymbolInfo(0, symbolName, newSymbolInfo.Scope, newSymbolInfo.Type, newSymbolInfo.AddressExpression, newSymbolInfo.Comment, newSymbolInfo.Tags);
			// Same round trip as in the tests above: rebuilt info must yield the id just obtained.
			Assert.AreEqual(symbolId, _fupFile.CreateSymbol(symbolInfoWithoutAddress));		// this should get the previously created symbol
		}

		[Test]
		public void FuplaFile_DeleteUnreferencedSymbol()
		{
			var symbolName = @"A.B.C.NewSymbol";

			Assert.IsFalse(_fupFile.ExistSymbol(symbolName));
			
			var symbolInfo = new SymbolInfo(0, symbolName, SymbolScope.Page, "F", "2100", "My comment", string.Empty);
			var symbolId = _fupFile.CreateSymbol(symbolInfo);			// this should create the new symbol
			Assert.AreNotEqual(symbolId, 0);

			// A symbol created moments earlier must delete successfully.
			Assert.IsTrue(_fupFile.DeleteSymbol(symbolId, true));		// delete the symbol
		}

		[Test]
		public void FuplaFile_DeleteReferencedSymbol()
		{
			var symbolName = @"S.CPU.IPAddress";

			Assert.IsTrue(_fupFile.ExistSymbol(symbolName));

			bool created;	// true is symbol just created new
			var symbolId = _fupFile.GetOrCreateSymbolId(symbolName, out created);

			Assert.AreNotEqual(symbolId, 0);
			Assert.IsFalse(created);

			// Unlike the freshly created symbol in the test above, this pre-existing one must
			// refuse deletion, so DeleteSymbol returns false.
			Assert.IsFalse(_fupFile.DeleteSymbol(symbolId, true));		// delete the symbol
		}
	}
}
