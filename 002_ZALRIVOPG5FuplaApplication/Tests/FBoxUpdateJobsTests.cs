/*
 * Tests the jobs that take a LibraryManager against a JobDiagram built in code, each with a
 * one-library manager from LibraryOf. The dialog-path test runs the whole update. The helper picks
 * updatable boxes, the BlackList read from a config file beside the assemblies filters the
 * conversions, and the view model collects and selects items. UpdateFBoxInstance then swaps the
 * box and reports a status. The blacklist file is shared state on disk, so the teardown deletes it
 * after every test. The migration cases vary the saved PG5 version and the box version to show
 * which migration steps run.
 */
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using ZALRIVO.PG5.Fupla.Application.Actions;
using ZALRIVO.PG5.Fupla.Application.FBoxProcess.Update;
using ZALRIVO.PG5.Fupla.Application.Helpers;
using ZALRIVO.PG5.Fupla.Application.Migration;
using ZALRIVO.PG5.Fupla.Libraries;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.ProbeFileValues;
using static ZALRIVO.PG5.Fupla.Application.UnitTests.JobDiagram;

namespace ZALRIVO.PG5.Fupla.Application.UnitTests
{
    /// <summary>
    /// The jobs that take a LibraryManager: update boxes to a newer library version (helper,
    /// view model, blacklist file), refresh translated labels, migrate an old diagram.
    /// </summary>
    [TestFixture]
    public class FBoxUpdateJobsTests
    {
        /// <summary>
        /// Version 1 of TIMER. Version 2 below adds the EN input, widens the box from 4 to 5 and
        /// raises the adjust range top from 100 to 200, which is why the dialog test expects the
        /// comparison list Width, AdjustRange, InputNew.
        /// </summary>
        private static readonly FBoxType TimerV1 = Type("TIMER", "Ver=1", "In=A,Binary,0,0", "Out=Q,Binary,0,0", "Width=4",
            "C=K,Analog,Register,0", "Adj=T,0,X,Time,Signed,None,0:100,5,,,");
        private static readonly FBoxType TimerV2 = Type("TIMER", "Ver=2", "Title=Timer", "Fam=Time", "In=A,Binary,0,0;EN,Binary,0,0",
            "Out=Q,Binary,0,0", "Width=5", "C=K,Analog,Register,0", "Adj=T,0,X,Time,Signed,None,0:200,5,,,");

        /// <summary>
        /// Runs after every test, so a blacklist file written by one test never reaches the next;
        /// WriteBlackList with null deletes the file.
        /// </summary>
        [TearDown]
        public void RemoveBlackList()
        {
            WriteBlackList(null);
        }

        // ---- update FBoxes to a newer library version

        [Test]
        public void UpdateFBoxes_AsTheUpdateDialogDoes_ReplacesTheOldVersionKeepingWiresAndValues()
        {
            var d = new JobDiagram();
            var src = d.Box(Gate, 5, 10);
            var dst = d.Box(Gate, 40, 10);
            // The old box sits between two gates so the test can check that both wires follow the
            // replacement.
            var old = d.Box(TimerV1, 20, 10);
            d.Wire(Out(src), In(old));
            d.Wire(Out(old), In(dst));
            // A non-default adjust value that has to survive the update.
            old.AdjustParams.Values.Single().Value = 42;
            var libraries = LibraryOf(FBoxStatus.Released, TimerV2);
            // This entry blocks only TIMER 2 to TIMER 3, so converting the version 1 box to
            // version 2 stays allowed.
            WriteBlackList("[FBOXUPDBLACKLIST]\n1=TIMER:2;TIMER:3\n");
            var helper = new FBoxUpdateHelper(d.File, libraries);
            var blackList = new BlackList();
            var viewModel = new FBoxUpdateViewModel(d.File, libraries);

            Assert.IsTrue(helper.ContainUpdatableFBoxes());
            // Mirrors the dialog: each updatable box is matched to its library's type of the same
            // macro, and only conversions the blacklist allows become view model items, with their
            // comparison flags.
            foreach (var box in d.File.EnumerateElements<FBox>().Where(b => helper.IsUpdatableFBox(b.Id)).ToList())
            {
                var type = box.GetFBoxType();
                var library = libraries.GetLibOfMacro(type.MacroName);
                var newType = library.GetFBoxFromMacro(type.MacroName);
                if (blackList.IsConversionAllowed(type.MacroName, type.Version.ToInt(), newType.MacroName, newType.Version.ToInt()))
                    viewModel.AddFBoxUpdate(ItemUpdateStatus.NoError, helper.GetComparisonStatus(type, newType), library,
                        new FBoxFamily(newType.Family), box, newType.MacroName, newType.Version.ToString());
            }
            // Selecting the single library item is what makes the timer's item come back from
            // EnumerateSelectedFBoxItems.
            viewModel.EnumerateLibraryItems().Single().IsSelected = true;
            var item = viewModel.EnumerateSelectedFBoxItems().Single();
            Assert.AreEqual("Width, AdjustRange, InputNew", item.TypeComparisonList);
            var actions = Log();
            ItemUpdateStatus status;
            // The update returns the id of the new box; SetUpdatedState gives the item that id, so
            // item.FBoxInstanceId then names the replacement, as the lookup below relies on.
            FuplaId newId = helper.UpdateFBoxInstance(item.FBoxInstanceId, item.NewMacroName, null, actions, out status);
            item.SetUpdatedState(newId);

            Assert.AreEqual(ItemUpdateStatus.NoError, status);
            // The old box is removed from the file, not changed in place.
            Assert.IsNull(d.File.GetElement<FBox>(old.Id));
            var updated = d.File.GetElement<FBox>(item.FBoxInstanceId);
            Assert.AreEqual(2, updated.GetFBoxType().Version.ToInt());
            Assert.AreEqual(42, updated.AdjustParams.Values.Single().Value);
            Assert.IsTrue(d.IsWired(Out(src), In(updated)));
            Assert.IsTrue(d.IsWired(Out(updated), In(dst)));
            // With the only outdated box replaced, nothing is left to update.
            Assert.IsFalse(helper.ContainUpdatableFBoxes());
        }

        [Test]
        public void IsUpdatableFBox_OlderVersionOrUnreleasedStatus_AndSafeOnlyWhenAloneInItsLibrary()
        {
            var d = new JobDiagram();
            // Released TIMER 2 and GATE go in one library, and NEWBIE goes as a beta into a
            // second.
            var libraries = LibraryOf(FBoxStatus.Released, TimerV2, Gate);
            var beta = new FBoxLibrary("BETA", "Beta", "1.0", "/libs/beta.lib");
            beta.AddFBoxType(Type("NEWBIE", "In=A,Binary,0,0"), FBoxStatus.Beta);
            libraries.AddLibrary(beta);
            var timer = d.Box(TimerV1, 20, 10);
            var gate = d.Box(Gate, 5, 10);
            var newbie = d.Box(Type("NEWBIE", "In=A,Binary,0,0"), 30, 10);
            var unknown = d.Box(Type("UNKNOWN", "In=A,Binary,0,0"), 40, 10);
            var helper = new FBoxUpdateHelper(d.File, libraries);

            // A box is updatable when its library has a newer version or the type isn't released
            // there; a type in no library and the id of no box are not.
            Assert.IsTrue(helper.IsUpdatableFBox(timer.Id), "older version");
            Assert.IsFalse(helper.IsUpdatableFBox(gate.Id), "same version, released");
            Assert.IsTrue(helper.IsUpdatableFBox(newbie.Id), "beta");
            Assert.IsFalse(helper.IsUpdatableFBox(unknown.Id), "in no library");
            Assert.IsFalse(helper.IsUpdatableFBox(4711));
            // Updating alone counts as safe while the box is the only updatable one of its
            // library, and a box with nothing to update counts as safe too.
            Assert.IsTrue(helper.IsSingleFBoxUpdateFunctionallySafe(timer.Id));
            Assert.IsTrue(helper.IsSingleFBoxUpdateFunctionallySafe(gate.Id), "nothing to update");
            // A second V1 timer in the same library makes updating the first one alone unsafe.
            d.Box(TimerV1, 20, 20);
            Assert.IsFalse(helper.IsSingleFBoxUpdateFunctionallySafe(timer.Id), "another updatable box of the library");
        }

        [Test]
        public void UpdateFBoxInstance_ReportsWhatCannotBeCarriedOverAndKeepsTheOldBox()
        {
            var d = new JobDiagram();
            var old = d.Box(TimerV1, 20, 10);
            d.Wire(Out(d.Box(Gate, 5, 10)), In(old));
            old.ConstantParams.Values.Single().SetSymbolId(6);
            // Each target lacks a match for one part of TIMER V1: NOCONST has no constant, ANALOG
            // has an analog input where the timer's is binary, and NOPREDEF's static parameter has
            // no variables.
            var libraries = LibraryOf(FBoxStatus.Released, Type("NOCONST", "In=A,Binary,0,0", "Out=Q,Binary,0,0"),
                Type("ANALOG", "In=A,Analog,0,0", "Out=Q,Binary,0,0", "C=K,Analog,Register,0"),
                Type("NOPREDEF", "In=A,Binary,0,0", "Out=Q,Binary,0,0", "S=R,Register,0", "C=K,Analog,Register,0"));
            var helper = new FBoxUpdateHelper(d.File, libraries);
            ItemUpdateStatus status;

            // An id of no box gives id 0 and CannotUpdateAutomatically, as does a macro found in
            // no library.
            Assert.AreEqual(0, (int)helper.UpdateFBoxInstance(4711, "NOCONST", null, Log(), out status));
            Assert.AreEqual(ItemUpdateStatus.CannotUpdateAutomatically, status);
            helper.UpdateFBoxInstance(old.Id, "MISSING", null, Log(), out status);
            Assert.AreEqual(ItemUpdateStatus.CannotUpdateAutomatically, status);
            helper.UpdateFBoxInstance(old.Id, "NOCONST", null, Log(), out status);
            Assert.AreEqual(ItemUpdateStatus.CannotMatchConstantParam, status);
            // A failed update returns id 0; the checks after it show the old box still in the file
            // with its input wire.
            Assert.AreEqual(0, (int)helper.UpdateFBoxInstance(old.Id, "ANALOG", null, Log(), out status));
            Assert.AreEqual(ItemUpdateStatus.CannotMatchConnectionPoint, status);
            Assert.IsNotNull(d.File.GetElement<FBox>(old.Id));
            Assert.AreEqual(1, LinesAt(In(old)).Count);

            // PREDEF declares variables for its static parameter R, which NOPREDEF's R does not
            // carry over, so the static parameter can't be matched.
            var predefined = d.Box(Type("PREDEF", "In=A,Binary,0,0", "S=R,Register,0", "Variables0=R,1,Max,Upper limit"), 30, 30);
            helper.UpdateFBoxInstance(predefined.Id, "NOPREDEF", null, Log(), out status);
            Assert.AreEqual(ItemUpdateStatus.CannotMatchStaticParam, status);
        }

        [Test]
        public void GetComparisonStatus_FlagsEachKindOfDifference()
        {
            // The comparison needs no libraries, so an empty manager serves.
            var helper = new FBoxUpdateHelper(new JobDiagram().File, new LibraryManager());
            var old = Type("X", "Width=4", "In=A,Binary,0,0;B,Binary,0,0", "Out=Q,Binary,0,0;P,Binary,0,0", "S=R,Register,0",
                "Adj=T,0,X,Time,Signed,None,0:100,5,,,;U,0,X,Unit,Signed,None,0:100,5,,,");
            // Against old, this type changes the face text, the input order and A's type, Q's
            // type, drops output P, and changes the static type and the adjust name, kind, format
            // and range. Width stays 4, so Width is not flagged.
            var changed = Type("X", "Width=4", "Face=F", "In=B,Binary,0,0;A,Analog,0,0", "Out=Q,Analog,0,0", "S=R,Number,0",
                "Adj=V,0,X,Time,Signed,None,0:100,5,,,;U,0,Sp,Unit,Signed,Hex,0:50,5,,,");

            Assert.AreEqual(FBoxTypeComparisonStatus.None, helper.GetComparisonStatus(old, old));
            Assert.AreEqual(FBoxTypeComparisonStatus.FaceText | FBoxTypeComparisonStatus.InputOrder | FBoxTypeComparisonStatus.InputType
                | FBoxTypeComparisonStatus.OutputType | FBoxTypeComparisonStatus.OutputRemoved | FBoxTypeComparisonStatus.StaticType
                | FBoxTypeComparisonStatus.AdjustLabel | FBoxTypeComparisonStatus.AdjustType | FBoxTypeComparisonStatus.AdjustFormat
                | FBoxTypeComparisonStatus.AdjustRange, helper.GetComparisonStatus(old, changed));
        }

        [Test]
        public void BlackList_ReadsItsFileBesideTheAssemblies()
        {
            // Only the FBOXUPDBLACKLIST section counts, or the wildcard entry above it would block
            // everything. Entry 1 blocks TIMER 1 to 2 into 3 and up, and entries 2 and 3 are
            // malformed.
            WriteBlackList("[OTHER]\n1=TIMER:*;TIMER:*\n[FBOXUPDBLACKLIST]\n1=timer:1-2;TIMER:3-\n2=GATE:1;GATE\n3=GATE:1:2;GATE:3\n");
            var blackList = new BlackList();

            // Old version 2 is in 1-2 and new version 7 is in the open range 3-, so this
            // conversion is blocked despite the different letter case.
            Assert.IsFalse(blackList.IsConversionAllowed("TIMER", 2, "Timer", 7), "names without case, open range");
            Assert.IsTrue(blackList.IsConversionAllowed("TIMER", 3, "TIMER", 7), "old version out of range");
            Assert.IsTrue(blackList.IsConversionAllowed("TIMER", 1, "TIMER", 2), "new version out of range");
            Assert.IsTrue(blackList.IsConversionAllowed("GATE", 1, "GATE", 3), "malformed entries are skipped");
            WriteBlackList(null);
            Assert.IsTrue(new BlackList().IsConversionAllowed("TIMER", 2, "TIMER", 7), "no file");
        }

        // ---- refresh the translated labels

        [Test]
        public void UpdateTranslatedLabels_TakesTheLibraryTextsOnceTheLibrariesAreLoaded()
        {
            var d = new JobDiagram();
            var box = d.Box(Type("GATE", "Title=Gate", "In=A,Binary,0,0", "Adj=T,0,X,Time,Signed,None,0:100,5,,,"), 20, 10);
            var other = d.Box(Type("OTHER", "Title=Other"), 30, 10);
            var libraries = LibraryOf(FBoxStatus.Released, Type("GATE", "Title=Tor", "In=E,Binary,0,0", "Adj=T,0,X,Zeit,Signed,None,0:100,5,,,"));

            // While libraries are still loading, the refresh leaves the labels as they are.
            libraries.LoadingLibraries = true;
            ApplicationHelper.UpdateTranslatedLabels(libraries, d.File);
            Assert.AreEqual("Gate", box.GetFBoxType().DisplayName);
            libraries.LoadingLibraries = false;
            // Once loaded, the title, input name and adjust text come from the library type;
            // OTHER, found in no library, keeps its own.
            ApplicationHelper.UpdateTranslatedLabels(libraries, d.File);

            Assert.AreEqual("Tor", box.GetFBoxType().DisplayName);
            Assert.AreEqual("E", In(box).Name);
            Assert.AreEqual("Zeit", box.GetFBoxType().Adjusts.Single().Text);
            Assert.AreEqual("Other", other.GetFBoxType().DisplayName);
        }

        // ---- migrate an old diagram

        /// <summary>
        /// Two boxes whose constants use two symbols alike but for their ids (as old diagrams
        /// hold them), their adjust shown Signed where the library now says FloatingPoint.
        /// </summary>
        private static FBox[] OldDiagram(JobDiagram d, string pg5Version, int boxVersion = 1)
        {
            var type = Type("GATE", "Ver=" + boxVersion, "C=K,Analog,Register+Constant,0", "Adj=T,0,X,Time,Signed,None,0:100,5,,,");
            var boxes = new[] { d.Box(type, 20, 10), d.Box(type, 30, 10) };
            // The second symbol is created with value 11 and then updated to 10, so the two match
            // in everything but their ids.
            int first = d.File.CreateSymbol(new SymbolInfo(0, "", SymbolScope.Local, "K", "10", "", ""));
            int second = d.File.CreateSymbol(new SymbolInfo(0, "", SymbolScope.Local, "K", "11", "", ""));
            d.File.UpdateSymbol(second, "", "K", "10", "", SymbolScope.Local, "", null, false, false);
            boxes[0].SetPropertyValue(CorePropertyTag.Symbol, boxes[0].ConstantParams.Keys.Single(), first);
            boxes[1].SetPropertyValue(CorePropertyTag.Symbol, boxes[1].ConstantParams.Keys.Single(), second);
            // The saved PG5 version decides which migration steps run.
            d.File.FileHeader.PG5Version = pg5Version;
            return boxes;
        }

        /// <summary>
        /// The same GATE version 1, but with the adjust shown FloatingPoint.
        /// </summary>
        private static readonly LibraryManager NewFormats = LibraryOf(FBoxStatus.Released,
            Type("GATE", "Ver=1", "C=K,Analog,Register+Constant,0", "Adj=T,0,X,Time,FloatingPoint,None,0:100,5,,,"));

        private static bool SymbolsMerged(FBox[] boxes) => boxes[0].ConstantParams.Values.Single().SymbolId == boxes[1].ConstantParams.Values.Single().SymbolId;

        private static DisplayFormat Format(FBox box) => box.GetFBoxType().Adjusts.Single().DisplayFormat;

        [Test]
        public void DoMigration_TakesLibraryFormatsAndMergesDuplicatedSymbols()
        {
            var d = new JobDiagram();
            var boxes = OldDiagram(d, "2.2.150");

            new MigrationHelper(d.File, NewFormats).DoMigration();

            Assert.AreEqual(DisplayFormat.FloatingPoint, Format(boxes[0]));
            Assert.IsTrue(SymbolsMerged(boxes));
            // After the merge a single K symbol remains in use.
            Assert.AreEqual(1, d.File.EnumerateUsedSymbols().Count(s => s.Type == "K"));
        }

        /// <summary>
        /// Formats are taken for 2.2.100, 2.2.150 and 2.2.200, but not for 2.2.140, 2.1.300,
        /// 1.4.300 or 2.3.0, nor for a box of version 0 against the library's 1. Symbols merge for
        /// 2.2.150 and the older versions, but not for 2.2.200 or 2.3.0.
        /// </summary>
        [TestCase("2.2.140", 1, false, true)]
        [TestCase("2.2.100", 1, true, true)]
        [TestCase("2.1.300", 1, false, true)]
        [TestCase("1.4.300", 1, false, true)]
        [TestCase("2.2.200", 1, true, false)]
        [TestCase("2.3.0", 1, false, false)]
        [TestCase("2.2.150", 0, false, true)]
        public void DoMigration_StepsDependOnTheSavingVersionFormatsOnTheBoxVersion(string version, int boxVersion, bool formats, bool symbols)
        {
            var d = new JobDiagram();
            var boxes = OldDiagram(d, version, boxVersion);

            new MigrationHelper(d.File, NewFormats).DoMigration();

            Assert.AreEqual(formats ? DisplayFormat.FloatingPoint : DisplayFormat.Signed, Format(boxes[0]));
            Assert.AreEqual(symbols, SymbolsMerged(boxes));
        }
    }
}
