/*
 * NUnit fixtures for finding and replacing texts in a loaded diagram, and for parsing, comparing
 * and finding symbols. EditingDiagram reloads Editing.fup into File before each test and fails the
 * test on any report. It also offers lookups by page, box and pin name, plus a library holding the
 * diagram's AND type; FindReplaceTests and SymbolTests derive from it. Find tests build a
 * FindHelper over File and that library, then run FindInFile and walk the hits with GetNextResult.
 * Each hit is validated against the file and written back through File.SetPropertyValue. Symbol
 * tests parse text through SymbolHandling against the file's symbol database and read the status
 * number it gives out.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using NUnit.Framework;

using ZALRIVO.PG5.Fupla.Application.Helpers;
using ZALRIVO.PG5.Fupla.Libraries;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;
using In = ZALRIVO.PG5.Fupla.Application.Helpers.FindOptions.FindIn;
using Media = ZALRIVO.PG5.Fupla.Services.SymbolMediaType;

namespace ZALRIVO.PG5.Fupla.Application.UnitTests
{
    /// <summary>
    /// Loads Editing.fup before each test. Main: AND 1 (A wired from a PumpStart connector, B free,
    /// Q wired to a PumpOn connector), AND 2 and CMP 3 unwired, a comment, unwired connectors.
    /// Wires, boxes only: a T from AND 4.Q to AND 5.A and 6.A; an H from AND 7.Q to AND 8.A linked
    /// down to a branch from a loose end (6,21) to AND 9.A; a Z line from AND 10.Q to AND 11.A.
    /// </summary>
    public abstract class EditingDiagram : IReportSender
    {
        /// <summary>
        /// Any report fails the test at once, so loading and every edit made in a test must raise
        /// none.
        /// </summary>
        public void ThrowReport(Report report)
        {
            Assert.Fail("Report received : {0}", report.LocalizedMessage);
        }

        protected FuplaFile File { get; private set; }

        /// <summary>
        /// Runs before each test, so edits made by one test never reach the next.
        /// </summary>
        [SetUp]
        public void LoadDiagram()
        {
            File = FuplaModelService.LoadFuplaFile(Path.Combine(TestConstants.MainTestsDirectory, "Editing.fup"), this);
        }

        protected FuplaPage Page(string name)
        {
            // First throws when no page has the name, so a wrong name fails the test with an
            // exception.
            return File.EnumerateElements<FuplaPage>().First(page => page.Name == name);
        }

        protected FBox Box(string name)
        {
            return File.EnumerateElements<FBox>().First(box => box.Name == name);
        }

        protected ConnectionPoint Pin(string box, string pin)
        {
            // Pins are matched by name within the named box only.
            return Box(box).ConnectionPoints.EnumerateElements().First(cp => cp.Name == pin);
        }

        // The line of the page passing through both points.
        protected static Line LineAt(FuplaPage page, int x1, int y1, int x2, int y2)
        {
            // A line matches when some segment rect holds each point, borders included, so points
            // at segment ends and on zero-width segments count.
            return page.EnumerateElements<Line>().First(line => line.EnumerateSegmentsRects().Any(r => r.ContainsIncludingBorder(new Point(x1, y1)))
                && line.EnumerateSegmentsRects().Any(r => r.ContainsIncludingBorder(new Point(x2, y2))));
        }

        protected static string Points(IEnumerable<Point> points)
        {
            // Formats points as "x,y" separated by spaces; (6,21) and (10,3) give "6,21 10,3".
            return string.Join(" ", points.Select(p => p.X + "," + p.Y));
        }

        // A library holding the diagram's AND type, as the editor's library manager would.
        protected static LibraryManager Library()
        {
            // The title "Binary and", the adjust title "Pump delay" and its init value 5 are the
            // library texts that the find tests hit.
            return JobDiagram.LibraryOf(FBoxStatus.Released, JobDiagram.Type("AND", "Width=4", "Title=Binary and",
                "In=A,Binary,0,0;B,Binary,0,0", "Out=Q,Binary,0,0", "Adj=Dly,0,X,Pump delay,Signed,None,0:100,5,,,", "S=Dly,Register,0"));
        }
    }

    /// <summary>
    /// Find texts in a diagram and replace them; the caller writes the replacements back.
    /// </summary>
    [TestFixture]
    public class FindReplaceTests : EditingDiagram
    {
        private FindHelper Finder(string search, params In[] fields)
        {
            // Each finder starts with only the given fields switched on.
            var finder = new FindHelper(File, Library());
            foreach (In field in fields)
                finder.Options.SetFindInState(field, true);
            finder.Options.SearchString = search;
            return finder;
        }

        // Runs a new search over the file, giving its hits as "value>replacement".
        private static List<string> Search(FindHelper finder)
        {
            // Clear drops hits of an earlier search, so repeating a search with changed options
            // starts from none.
            finder.Clear();
            Assert.AreEqual(SearchError.Ok, finder.FindInFile());
            return Hits(finder);
        }

        private static List<string> Hits(FindHelper finder)
        {
            var values = new List<string>();
            // GetNextResult gives null after the last hit, which ends the loop.
            for (HitPosition hit = finder.GetNextResult(); hit != null; hit = finder.GetNextResult())
                values.Add(hit.Value + ">" + hit.ReplaceResult);
            return values;
        }

        private void Write(FindHelper finder, HitPosition hit)
        {
            // Writes through the file, keyed by the hit's element id, item id and the core
            // property tag that CoreValues maps the hit's field to. The write must succeed.
            Assert.IsTrue(File.SetPropertyValue(hit.FieldPos.FuplaId, (ItemId)hit.FieldPos.ItemId, FindHelper.CoreValues[hit.FieldPos.Pos], finder.GetFormattedResult(File, hit)));
        }

        [Test]
        public void FindAndReplace_ReplacesEveryFoundTextThatMayChange()
        {
            FindHelper find = Finder("pump", In.PageComment, In.PageDesc, In.BlockComment, In.FBoxName, In.FBoxComment, In.FBoxAdjustTitle, In.Comment);
            find.Options.ReplaceString = "Motor";
            find.Options.ReplaceTask = true;

            // Upper- and lower-case texts both match, and the replacement puts in "Motor" as
            // given, whatever the case of the hit.
            CollectionAssert.AreEqual(new[] { "Pump station>Motor station", "Pump control>Motor control", "Pump remark>Motor remark",
                "PumpAnd>MotorAnd", "pump start>Motor start", "Pump delay>Motor delay", "Pump delay>Motor delay", "Pump notes>Motor notes" }, Search(find));
            // After Search read every hit up to null, GetNextResult starts over from the first
            // hit. The 6 checked writes and 2 refusals account for all 8 hits.
            int refused = 0;
            for (HitPosition hit = find.GetNextResult(); hit != null; hit = find.GetNextResult())
            {
                // A hit is written only if its field may change and it still validates against the
                // file; every other hit is counted as refused.
                if (find.CanModifyValue(hit.FieldPos.Pos) && find.ValidateProperty(File, hit) == ValidationError.Ok)
                    Write(find, hit);
                else
                    refused++;
            }

            Assert.AreEqual(2, refused); // the adjust titles of the library
            FuplaPage main = Page("Main");
            Assert.AreEqual("Motor control", main.Comment);
            Assert.AreEqual("Motor remark", main.Description);
            Assert.AreEqual("Motor station", File.EnumerateElements<FuplaBlock>().First().Comment);
            Assert.AreEqual("MotorAnd", Box("AND 1").UserDefinedName);
            Assert.AreEqual("Motor start", Box("AND 1").UserComment);
            Assert.AreEqual("Motor notes", main.EnumerateElements<Comment>().First().Text);
        }

        [Test]
        public void Find_ReadsTheConditionSymbolsOfPagesAndBlocks()
        {
            // Condition symbols are set first, so the page and block have symbol texts to search.
            File.SetPropertyValue(Page("Main").Id, 0, CorePropertyTag.ConditionSymbol, "Pump.Enable");
            File.SetPropertyValue(File.EnumerateElements<FuplaBlock>().First().Id, 0, CorePropertyTag.ConditionSymbol, "Pump.Block");
            FindHelper find = Finder("Pump", In.PageSymbol, In.BlockSymbol);
            find.Options.ReplaceString = "X";
            // Only the matched part is replaced, so Pump.Enable becomes X.Enable; the order of the
            // two hits is not checked.
            CollectionAssert.AreEquivalent(new[] { "Pump.Enable>X.Enable", "Pump.Block>X.Block" }, Search(find));
        }

        [Test]
        public void Search_IsRefusedWithoutFieldSearchOrReplaceText()
        {
            // With no field and no search text, the first missing input is reported. The checks
            // come in the order fields, search text, replace text.
            FindHelper find = Finder(null);
            Assert.AreEqual(SearchError.NoFieldDefined, find.FindInFile());
            find.Options.SetFindInState(In.PageName, true);
            Assert.AreEqual(SearchError.SearchStringEmpty, find.FindInFile());
            find.Options.SearchString = "i";
            find.Options.ReplaceTask = true;
            Assert.AreEqual(SearchError.ReplaceStringEmpty, find.FindInFile());
            // None of the refused searches left a hit behind.
            Assert.AreEqual(0, find.HitCount());
        }

        [Test]
        public void Matching_FollowsCaseAndWholeWord()
        {
            FindHelper find = Finder("pump", In.PageComment, In.FBoxName, In.FBoxComment);
            find.Options.ReplaceString = "X";
            find.Options.MatchCase = true;
            // With MatchCase on, only the lower-case "pump start" matches.
            CollectionAssert.AreEqual(new[] { "pump start>X start" }, Search(find));
            find.Options.MatchCase = false;
            find.Options.WholeWord = true;
            // WholeWord drops PumpAnd, where "pump" runs into more letters.
            CollectionAssert.AreEqual(new[] { "Pump control>X control", "pump start>X start" }, Search(find));
            find.Options.SearchString = "pump (";
            CollectionAssert.IsEmpty(Search(find)); // plain text, not a pattern
        }

        [Test]
        public void AdjustValues_AreReplacedOnlyByValuesTheAdjustTakes()
        {
            // Searches the adjust value 5 set on AND 1 and AND 2.
            FindHelper find = Finder("5", In.FBoxAdjustValue);
            foreach (string replacement in new[] { "x", "7" })
            {
                find.Options.ReplaceString = replacement;
                Assert.AreEqual(2, Search(find).Count); // AND 1 and AND 2
                HitPosition hit = find._hitList[0];
                // "x" is not a value this adjust takes, so validation fails and no formatted value
                // comes back; "7" validates and formats as the int 7.
                bool valid = replacement == "7";
                Assert.AreEqual(valid ? ValidationError.Ok : ValidationError.InvalidAdjustValue, find.ValidateProperty(File, hit));
                Assert.AreEqual(valid ? (object)7 : null, find.GetFormattedResult(File, hit));
            }
            // After the loop the hits belong to replacement "7", so writing the first one sets AND
            // 1's single adjust value.
            Write(find, find._hitList[0]);
            Assert.AreEqual(7, Box("AND 1").AdjustParams.Values.Single().Value);
        }

        [Test]
        public void FindInAdjust_FindsTheSettingOnEachBoxOfTheMacroOnceFromTheFirst()
        {
            FindHelper find = Finder("5", In.FBoxAdjustValue);
            Assert.AreEqual(SearchError.Ok, find.FindInFile());
            // Reads two hits, then Clear empties the list before FindInAdjust runs.
            find.GetNextResult();
            find.GetNextResult();
            find.Clear();
            FBox and1 = Box("AND 1");
            // The item id of AND 1's only adjust, and the tag of the adjust value field.
            int itemId = (int)and1.AdjustParams.Keys.Single(), tag = (int)FindHelper.CoreValues[In.FBoxAdjustValue];

            // FindInAdjust for AND 1's adjust returns AND 1 as its first hit. A second call leaves
            // two hits, one per box, instead of adding more.
            Assert.AreEqual(SearchError.Ok, find.FindInAdjust((int)and1.Id, itemId, tag));
            Assert.AreEqual((int)and1.Id, (int)find.GetNextResult().FieldPos.FuplaId);
            find.FindInAdjust((int)and1.Id, itemId, tag);
            Assert.AreEqual(2, find.HitCount()); // AND 1 and AND 2
        }

        [Test]
        public void ValidateProperty_RefusesFieldsThatCannotBeSetOrHaveChanged()
        {
            FindHelper find = Finder("and", In.FBoxTitle);
            // No replace string is set, so the replacement drops the match and leaves "Binary ".
            CollectionAssert.Contains(Search(find), "Binary and>Binary ");
            HitPosition title = find._hitList[0];
            // The title comes from the box's type, so it cannot be set on a box.
            Assert.AreEqual(ValidationError.CannotSetProperty, find.ValidateProperty(File, title));

            find = Finder("pump", In.PageComment, In.FBoxComment);
            find.FindInFile();
            // Hits are read before the file changes; ValidateProperty then checks each hit against
            // the file as it now stands.
            HitPosition pageComment = find.GetNextResult(), boxComment = find.GetNextResult();
            File.SetPropertyValue(Page("Main").Id, (ItemId)0, CorePropertyTag.Comment, "Pump off");
            Assert.AreEqual(ValidationError.FieldValueChanged, find.ValidateProperty(File, pageComment));
            // Deleting AND 1 leaves its comment hit with no element.
            File.DeleteElement(Box("AND 1").Id, null, true);
            Assert.AreEqual(ValidationError.ElementNotFound, find.ValidateProperty(File, boxComment));
        }
    }

    /// <summary>
    /// Typed symbols are parsed, compared and found in the diagram; address expressions edited.
    /// </summary>
    [TestFixture]
    public class SymbolTests : EditingDiagram
    {
        /// <summary>
        /// Status from ParseSymbol as the tests assert it: 0 for a clean parse, 1 for an unknown
        /// untyped symbol, 4 for a media mismatch.
        /// </summary>
        private int _check;

        private SymbolInfo Parse(string text, Media target, Media planningZone)
        {
            // Parses against the loaded file's symbol database; the tests vary both media
            // arguments.
            return SymbolHandling.ParseSymbol(text, target, planningZone, File.SymbolsDb, out _check);
        }

        private static SymbolInfo Info(string name, string type, string address)
        {
            return new SymbolInfo(0, name, SymbolScope.None, type, address, string.Empty, string.Empty);
        }

        [Test]
        public void TypedSymbols_AreParsedAndFoundInTheDiagram()
        {
            // Lower-case "pumpstart" resolves to the diagram's symbol 2.
            SymbolInfo typed = Parse("pumpstart", Media.BitInput, Media.BitInput);
            Assert.AreEqual(0, _check);
            SymbolInfo found = SymbolHandling.FindFirstSymbol(File, typed);
            Assert.AreEqual(2, found.Id);
            Assert.IsTrue(SymbolHandling.AreEquivalent(typed, found));

            SymbolInfo motor = Parse("Motor Global I 12 ;new motor", Media.BitInput, Media.None);
            Assert.AreEqual(0, _check);
            Assert.AreEqual(new object[] { "Motor", SymbolScope.Global, Media.BitInput, "12", "new motor" },
                new object[] { motor.Name, motor.Scope, motor.MediaType, motor.AddressExpression, motor.Comment });
            Assert.IsNull(SymbolHandling.FindFirstSymbol(File, motor));
        }

        [Test]
        public void ParsingAndComparing_FillWhatIsMissingOrReportIt()
        {
            Assert.AreEqual(Media.BitOutput, Parse("Valve", Media.BitOutput, Media.BitOutput).MediaType); // the planning zone's
            Assert.AreEqual(0, _check);
            // Text that starts with ";" is a comment only.
            Assert.AreEqual(Media.Comment, Parse(";note", Media.BitInput, Media.BitInput).MediaType);
            Parse("Valve", Media.BitOutput, Media.None);
            Assert.AreEqual(1, _check); // unknown and untyped
            // The letter O makes BitOutput even though the target is BitInput, so the status is 4.
            Assert.AreEqual(Media.BitOutput, Parse("Heater O 33", Media.BitInput, Media.None).MediaType);
            Assert.AreEqual(4, _check); // a media mismatch
            Assert.AreEqual(Media.Unknown, Parse("Heater Q 33", Media.BitInput, Media.None).MediaType);
            Assert.AreEqual(0, _check); // no type letter, so no media to mismatch
            // Empty text gives null.
            Assert.IsNull(Parse("", Media.BitInput, Media.BitInput));

            SymbolInfo existing = File.GetSymbolInfo(2);
            // Equivalence is one-way. An info with only a name matches the full symbol regardless
            // of case, but the full symbol does not match the bare info. An address of 101 that
            // differs from the symbol's breaks the match.
            Assert.IsTrue(SymbolHandling.AreEquivalent(Info("PUMPSTART", "", ""), existing));
            Assert.IsFalse(SymbolHandling.AreEquivalent(existing, Info("PUMPSTART", "", "")));
            Assert.IsFalse(SymbolHandling.AreEquivalent(Info("PumpStart", "", "101"), existing));
        }

        [Test]
        public void FindSymbols_ByTypeOrAddressHiddenOnesByBothAndSharedOnes()
        {
            // Symbol 2 is found by type X and address 100. Hidden symbol 5 is found only when type
            // and address both fit, which is why the X 7 query below finds nothing.
            CollectionAssert.AreEqual(new[] { 2 }, SymbolHandling.FindSymbols(File, Info("", "X", "100")).Select(s => s.Id));
            CollectionAssert.AreEqual(new[] { 5 }, SymbolHandling.FindSymbols(File, Info("", "MB", "7")).Select(s => s.Id)); // hidden
            Assert.IsEmpty(SymbolHandling.FindSymbols(File, Info("", "X", "7"))); // not the hidden one
            var connectors = Page("Main").EnumerateElements<Connector>().ToList(); // PumpStart, PumpOn, -, PumpStart
            // The first connector's used symbols give symbol 2; the PumpOn connector gives none.
            CollectionAssert.AreEqual(new[] { 2 }, SymbolHandling.GetUsedSymbolIdsIntersection(File, connectors[0].Id));
            Assert.IsEmpty(SymbolHandling.GetUsedSymbolIdsIntersection(File, connectors[1].Id));
        }

        [Test]
        public void AddressExpressions_KeepEitherAnAddressOrAnExpression()
        {
            // The fields are an address or an expression, an array size in brackets, and a ":="
            // init value.
            var address = new AddressExpression("100 [4] := 5");
            Assert.IsTrue(address.SetField(AddressExpression.SymFields.Expression, "Base+2"));
            Assert.AreEqual("Base+2 [4] := 5", address.ToString());
            // A non-numeric address is refused. Setting 200 then replaces the expression Base+2,
            // since only one of the two is kept.
            Assert.IsFalse(address.SetField(AddressExpression.SymFields.Address, "x"));
            Assert.IsTrue(address.SetField(AddressExpression.SymFields.Address, "200"));
            // Array size and init value are passed with their brackets and ":=" marker.
            Assert.IsTrue(address.SetField(AddressExpression.SymFields.ArraySize, "[8]"));
            Assert.IsTrue(address.SetField(AddressExpression.SymFields.InitValue, ":=3"));
            Assert.AreEqual("200 [8] := 3", address.ToString());
        }
    }
}
