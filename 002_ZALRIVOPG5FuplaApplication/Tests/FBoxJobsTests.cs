/*
 * NUnit tests for three FBox jobs on diagrams built with JobDiagram: inserting a new box into an
 * existing wire, replacing a placed box with one of another type, and stretching or shrinking a
 * box. Each test places boxes and wires at grid points and calls the job's helper with an action
 * log. It then checks the returned GridProcessStatus, which elements still exist, which pins are
 * wired and what the log records. Failure cases expect CannotFindSpace, CannotRoute, CannotMatch
 * or Failure and, where asserted, check that the old box and its wire stay in place. The parameter
 * copy helpers are tested on their own at the end of the replacement part.
 */
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using ZALRIVO.PG5.Fupla.Application.Actions;
using ZALRIVO.PG5.Fupla.Application.Definitions;
using ZALRIVO.PG5.Fupla.Application.FBoxProcess.Insert;
using ZALRIVO.PG5.Fupla.Application.FBoxProcess.Replacement;
using ZALRIVO.PG5.Fupla.Application.FBoxProcess.Stretch;
using ZALRIVO.PG5.Fupla.Libraries;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using static ZALRIVO.PG5.Fupla.Application.UnitTests.JobDiagram;

namespace ZALRIVO.PG5.Fupla.Application.UnitTests
{
    /// <summary>
    /// FBox jobs on diagrams built in code: insert a box into a wire, replace a box in place,
    /// stretch a box; each through the helper a host calls, then the rules it rests on.
    /// </summary>
    [TestFixture]
    public class FBoxJobsTests
    {
        /// <summary>
        /// Analog pins only, so it pairs with none of the binary wires in these tests.
        /// </summary>
        private static readonly FBoxType AnalogGate = Type("AGATE", "In=A,Analog,0,0", "Out=Q,Analog,0,0", "Width=4");
        /// <summary>
        /// I$ is the input that the Stretch entry repeats, and EN follows it. Built boxes start at
        /// stretch 1: a +1 stretch reaches 2, and a -1 shrink leaves EN as the second input.
        /// </summary>
        private static readonly FBoxType Adder = Type("ADD", "In=I$,Binary,1,0;EN,Binary,0,0", "Out=Q,Binary,0,0", "Width=4", "Stretch=0,7,1,1");

        /// <summary>
        /// Besides the given inputs, adds one static R, one constant K and an adjust T with range
        /// 0:100 and init 5, so a replacement has parameters to carry over.
        /// </summary>
        private static FBoxType Params(string macro, string inputs, int width = 4) => Type(macro, "In=" + inputs, "Out=Q,Binary,0,0",
            "Width=" + width, "S=R,Register,0", "C=K,Analog,Register+Constant,0", "Adj=T,0,X,Time,Signed,None,0:100,5,,,");

        // ---- insert an FBox into an existing wire

        [Test]
        public void InsertFBoxIntoWire_CutsItToTheNewPinsAndReroutesCrossingLine()
        {
            var d = new JobDiagram();
            var src = d.Box(Gate, 5, 10);
            var dst = d.Box(Gate, 40, 10);
            var network = d.Net();
            // The fork at (15,11) joins three wires: one from src, one down to a second gate and
            // one on to dst.
            var fork = new AnchorPoint(new Point(15, 11));
            d.File.AddElement(network.Id, fork, true);
            d.Wire(network, Out(src), fork.ConnectionPoint);
            d.Wire(network, fork.ConnectionPoint, In(d.Box(Gate, 40, 30)), new Point(15, 31));
            var wire = d.Wire(network, fork.ConnectionPoint, In(dst));
            // A separate track at x=22 from y 2 to 20 runs through the spot where the box at
            // (20,10) lands.
            var crossing = d.Track(22, 2, 22, 20);
            var box = d.NewBox(Gate, 20, 10);
            var helper = new FBoxInsertHelper(d.File);

            ICollection<Point> positions;
            // The wire under the box meets both its input and its output, so positions holds
            // exactly those two pin positions.
            Assert.IsTrue(helper.CanInPlaceInsert(box, d.Page.Id, out positions));
            CollectionAssert.AreEquivalent(new[] { In(box).Position, Out(box).Position }, positions);
            var actions = Log();
            Assert.AreEqual(GridProcessStatus.Success, helper.InsertFBoxInstance(box, d.Page.Id, actions));

            Assert.IsNotNull(d.File.GetElement<FBox>(box.Id));
            // The fork-to-dst wire is gone; the fork now feeds the box input, and the box output
            // feeds dst.
            Assert.IsNull(d.File.GetElement<Line>(wire.Id));
            Assert.IsTrue(d.IsWired(fork.ConnectionPoint, In(box)));
            Assert.IsTrue(d.IsWired(In(dst), Out(box)));
            // The track no longer crosses the inserted box.
            Assert.IsFalse(Crosses(d.LineBetween(crossing.ConnectionStart, crossing.ConnectionEnd), box.BoundingRect));
            // The log records the added box.
            Assert.IsTrue(actions.Any(a => a.GetElementId() == box.Id && a.GetActionType() == ModelActionType.Add));
        }

        [Test]
        public void CanInPlaceInsert_WantsOnlyWiresOverTheBoxMeetingAnInputAndAnOutput()
        {
            var d = new JobDiagram();
            var src = d.Box(Gate, 5, 10);
            var dst = d.Box(Gate, 40, 10);
            d.Wire(Out(src), In(dst));
            var dst2 = d.Box(Gate, 40, 20);
            // This wire detours through (22,21), (22,30), (36,30) and (36,21), so a box at (20,20)
            // finds it meeting only its input row.
            d.Wire(Out(d.Box(Gate, 5, 20)), In(dst2), new Point(22, 21), new Point(22, 30), new Point(36, 30), new Point(36, 21));
            var helper = new FBoxInsertHelper(d.File);
            ICollection<Point> positions;

            Assert.IsFalse(helper.CanInPlaceInsert(d.NewBox(AnalogGate, 20, 10), d.Page.Id, out positions), "media of the pins");
            Assert.IsFalse(helper.CanInPlaceInsert(d.NewBox(Gate, 20, 20), d.Page.Id, out positions), "the wire meets the input only");
            // A box at (23,12) now sits under where the new box would go.
            d.Box(Gate, 23, 12);
            Assert.IsFalse(helper.CanInPlaceInsert(d.NewBox(Gate, 20, 10), d.Page.Id, out positions), "a box under the new one");
            Assert.IsFalse(helper.CanInPlaceInsert(d.NewBox(Gate, 20, 10), 4711, out positions), "no such page");
            // A refused check leaves positions empty.
            Assert.AreEqual(0, positions.Count);
            // With the blocking box in place, the insert itself fails.
            Assert.AreEqual(GridProcessStatus.Failure, helper.InsertFBoxInstance(d.NewBox(Gate, 20, 10), d.Page.Id, Log()));
        }

        [Test]
        public void InsertFBoxInstance_ReportsCannotRouteForACrossingLineWithNoWayOut()
        {
            var d = new JobDiagram();
            d.Wire(Out(d.Box(Gate, 5, 10)), In(d.Box(Gate, 40, 10)));
            var walled = d.Box(Gate, 22, 20);
            // The test expects CannotRoute: the wire from (22,2) into the walled-in box crosses
            // the new box's spot and cannot be rerouted.
            d.WallIn(walled);
            var network = d.Net();
            d.Wire(network, d.Point(network, 22, 2), In(walled));

            Assert.AreEqual(GridProcessStatus.CannotRoute, new FBoxInsertHelper(d.File).InsertFBoxInstance(d.NewBox(Gate, 20, 10), d.Page.Id, Log()));
        }

        // ---- replace an FBox in place

        [Test]
        public void ReplaceFBox_CopiesParametersMovesWiresToMatchingPinsAndCanRevertTheMigration()
        {
            var d = new JobDiagram();
            var src = d.Box(Gate, 5, 10);
            var dst = d.Box(Gate, 40, 10);
            // OLD has inputs A,B while NEW lists B,A, so the wire on A must move to NEW's second
            // input by name.
            var old = d.Box(Params("OLD", "A,Binary,0,0;B,Binary,0,0"), 20, 10);
            var oldA = In(old, 0);
            d.Wire(Out(src), oldA);
            d.Wire(Out(old), In(dst));
            // The old box carries symbol 5 on static R, 6 on constant K, 42 on adjust T, and a
            // name and comment.
            old.StaticParams.Values.Single().SetSymbolId(5);
            old.ConstantParams.Values.Single().SetSymbolId(6);
            old.AdjustParams.Values.Single().Value = 42;
            old.SetPropertyValue(CorePropertyTag.Name, "Box1");
            old.SetPropertyValue(CorePropertyTag.UserComment, "note");
            var box = d.NewBox(Params("NEW", "B,Binary,0,0;A,Binary,0,0"), 20, 10);
            var helper = new FBoxReplacementHelper(d.File);

            FuplaId replaceable;
            // The new box at the same spot covers only the old box, whose id comes back as the one
            // to replace.
            Assert.IsTrue(helper.CanInPlaceReplace(box, d.Page.Id, out replaceable));
            Assert.AreEqual((int)old.Id, (int)replaceable);
            var actions = Log();
            bool incomplete;
            // incomplete comes back false, since every parameter found a place on the new box.
            Assert.AreEqual(GridProcessStatus.Success, helper.ReplaceFBoxInstance(replaceable, box, null, actions, out incomplete));

            Assert.IsFalse(incomplete);
            Assert.IsNull(d.File.GetElement<FBox>(old.Id));
            Assert.AreEqual(5, box.StaticParams.Values.Single().SymbolId);
            Assert.AreEqual(6, box.ConstantParams.Values.Single().SymbolId);
            Assert.AreEqual(42, box.AdjustParams.Values.Single().Value);
            Assert.AreEqual("Box1", box.UserDefinedName);
            Assert.AreEqual("note", box.UserComment);
            Assert.IsTrue(d.IsWired(Out(src), In(box, 1)), "A moved down to the second input");
            Assert.IsTrue(d.IsWired(Out(box), In(dst)));
            // NEW's first input, B, has no line.
            Assert.AreEqual(0, LinesAt(In(box, 0)).Count);

            // The log holds the pin migration; reverting it takes the line off the new pin and
            // puts it back on the old box's A.
            var migration = actions.OfType<MigrateConnectionPointActionInfo>().First().GetConnectionPointsMigration();
            FBoxIoReplacementHelper.RevertConnectionPointsMigration(migration);
            Assert.AreEqual(0, LinesAt(In(box, 1)).Count);
            Assert.AreEqual(1, LinesAt(oldA).Count);

            // A type without the static parameter R still takes the constant and the adjust value.
            var bare = d.NewBox(Type("BARE", "In=B,Binary,0,0", "Out=Q,Binary,0,0", "Width=4", "C=K,Analog,Register+Constant,0", "Adj=T,0,X,Time,Signed,None,0:100,5,,,"), 20, 10);
            Assert.AreEqual(GridProcessStatus.Success, helper.ReplaceFBoxInstance(box.Id, bare, null, Log(), out incomplete));
            // BARE has no static R, so incomplete is true, yet the job still succeeds and copies
            // the rest.
            Assert.IsTrue(incomplete);
            Assert.AreEqual(6, bare.ConstantParams.Values.Single().SymbolId);
            Assert.AreEqual(42, bare.AdjustParams.Values.Single().Value);
        }

        [Test]
        public void CanInPlaceReplace_WantsOneCoveredBoxOfAnotherTypeWhoseWiredPinsMatchByNameOrMedia()
        {
            var d = new JobDiagram();
            var old = d.Box(Params("OLD", "A,Binary,0,0"), 20, 10);
            d.Wire(Out(d.Box(Gate, 5, 10)), In(old));
            // The wired input is inverted, so the test can check that the inversion moves to the
            // paired pin.
            In(old).SetInverted();
            var helper = new FBoxReplacementHelper(d.File);
            FuplaId replaceable;

            Assert.IsFalse(helper.CanInPlaceReplace(d.NewBox(Params("OLD", "A,Binary,0,0"), 20, 10), d.Page.Id, out replaceable), "same type");
            // A box at (30,20) covers no box.
            Assert.IsFalse(helper.CanInPlaceReplace(d.NewBox(Gate, 30, 20), d.Page.Id, out replaceable), "no box covered");
            var analog = d.NewBox(AnalogGate, 20, 10);
            analog.SetPropertyValue(CorePropertyTag.Name, "X");
            Assert.IsFalse(helper.CanInPlaceReplace(analog, d.Page.Id, out replaceable), "the wired binary input finds no pin");
            // After the refused check, the new box has no user-defined name.
            Assert.IsTrue(string.IsNullOrEmpty(analog.UserDefinedName));
            var renamed = d.NewBox(Type("RENAMED", "In=X,Binary,0,0;Y,Binary,0,0", "Out=Q,Binary,0,0", "Width=4"), 20, 10);
            // RENAMED has no input named A, yet A pairs by media with its first binary input.
            Assert.IsTrue(helper.CanInPlaceReplace(renamed, d.Page.Id, out replaceable));
            Assert.IsTrue(In(renamed, 0).Inverted, "A pairs with the first binary pin and hands over its inversion");
            d.Box(Gate, 20, 14);
            // With another gate at (20,14), BIG placed at (20,10) covers two boxes, so no single
            // box is replaceable.
            Assert.IsFalse(helper.CanInPlaceReplace(d.NewBox(Type("BIG", "In=A,Binary,0,0", "Width=4", "C=K1,Analog,Register,0;K2,Analog,Register,0"), 20, 10), d.Page.Id, out replaceable), "two boxes covered");
        }

        [Test]
        public void ReplaceFBoxInstance_FailsWithoutSpaceOrMatchingPinsAndKeepsTheOldBox()
        {
            var d = new JobDiagram();
            var src = d.Box(Gate, 5, 10);
            var old = d.Box(Gate, 20, 10);
            d.Wire(Out(src), In(old));
            // A gate at (26,10) next to the old box leaves no room for the 8-wide WIDE.
            d.Box(Gate, 26, 10);
            var helper = new FBoxReplacementHelper(d.File);
            bool incomplete;

            Assert.AreEqual(GridProcessStatus.CannotFindSpace, helper.ReplaceFBoxInstance(old.Id, d.NewBox(Type("WIDE", "In=A,Binary,0,0", "Width=8"), 0, 0), null, Log(), out incomplete));
            // AnalogGate has no pin for the wired binary input. Neither failure removes the old
            // box or its wire.
            Assert.AreEqual(GridProcessStatus.CannotMatch, helper.ReplaceFBoxInstance(old.Id, d.NewBox(AnalogGate, 0, 0), null, Log(), out incomplete));
            Assert.IsNotNull(d.File.GetElement<FBox>(old.Id));
            Assert.IsTrue(d.IsWired(Out(src), In(old)));
            // 4711 names no box.
            Assert.AreEqual(GridProcessStatus.Failure, helper.ReplaceFBoxInstance(4711, d.NewBox(Gate, 0, 0), null, Log(), out incomplete));
        }

        [Test]
        public void CopyPasteParams_CopyWhatMatchesAndTellWhatDidNot()
        {
            var d = new JobDiagram();
            // Source has statics R and W, constants Lim and k, and adjusts T and U. Target has R,
            // LIM and K2, and T and U with init values 7 and 8.
            var source = d.NewBox(Type("S", "S=R,Register,0;W,Register,0", "C=Lim,Analog,Register,0;k,Analog,Register,0", "Adj=T,0,X,Time,Signed,None,0:100,5,,,;U,0,X,Unit,Signed,None,0:100,5,,,"), 0, 0);
            var target = d.NewBox(Type("T", "S=R,Register,0", "C=LIM,Analog,Register,0;K2,Analog,Register,0", "Adj=T,0,X,Time,Signed,None,0:100,7,,,;U,0,X,Unit,Signed,None,0:100,8,,,"), 0, 0);
            source.StaticParams.Values.First(p => p.Label == "R").SetSymbolId(5);
            source.ConstantParams.Values.First(p => p.Label == "Lim").SetSymbolId(6);
            source.ConstantParams.Values.First(p => p.Label == "k").SetSymbolId(7);
            source.AdjustParams.Values.First(p => p.GetAdjustDefinition().Label == "T").Value = 42;

            // Each copy returns false when some source parameter has no counterpart, but still
            // copies the ones that match.
            Assert.IsFalse(FBoxReplacementHelper.CopyPasteStaticParams(source, target, false), "W has no target");
            Assert.AreEqual(5, target.StaticParams.Values.Single().SymbolId);
            Assert.IsFalse(FBoxReplacementHelper.CopyPasteConstantParams(source, target, true), "k has no target");
            // Lim's symbol lands on LIM, the target's first constant, while k finds no target.
            Assert.AreEqual(6, target.ConstantParams.Values.First().SymbolId);
            // True because T and U both exist on the target.
            Assert.IsTrue(FBoxReplacementHelper.CopyPasteAdjustParams(source, target, true));
            Assert.AreEqual(42, target.AdjustParams.Values.First().Value);
            Assert.AreEqual(8, target.AdjustParams.Values.Last().Value, "a default value is not copied");
        }

        // ---- stretch or shrink an FBox

        [Test]
        public void StretchFBox_GrowsPinsAndReroutesTheNetworksItMovedOrCovers()
        {
            var d = new JobDiagram();
            var src = d.Box(Gate, 5, 14);
            // src wires to EN, the third input at stretch 1.
            var box = d.Box(Adder, 20, 10);
            var enable = In(box, 2);
            d.Wire(Out(src), enable);
            // A track at y=18 from x 14 to 30 lies where the stretched box will reach.
            var covered = d.Track(14, 18, 30, 18);
            var actions = Log();

            Assert.AreEqual(GridProcessStatus.Success, FBoxStretchHelper.StretchFBox(d.File, box, 1, actions));

            Assert.AreEqual(2, box.StretchValue);
            // EN moves down with the added row and stays wired.
            Assert.AreEqual(new Point(20, 17), enable.Position);
            Assert.IsTrue(d.IsWired(Out(src), enable));
            var rerouted = d.LineBetween(covered.ConnectionStart, covered.ConnectionEnd);
            Assert.IsFalse(Crosses(rerouted, box.BoundingRect));
            // The log holds a single stretch action with offset 1.
            Assert.AreEqual(1, actions.OfType<StretchFBoxActionInfo>().Single().GetStretchOffset());
        }

        [Test]
        public void StretchFBox_KeepsUnlabelledPinsNamelessAndOneRowApart()
        {
            var d = new JobDiagram();
            // One input with an empty label, which stretching repeats.
            var box = d.Box(Type("AND", "In=,Binary,1,0", "Out=Q,Binary,0,0", "Width=4", "Stretch=0,7,1,1"), 30, 10);

            Assert.AreEqual(GridProcessStatus.Success, FBoxStretchHelper.StretchFBox(d.File, box, 2, Log()));

            var inputs = box.ConnectionPoints.EnumerateElements<InputConnectionPoint>().ToList();
            // Stretching by 2 gives four inputs, one row apart from y 11 under the box at y 10.
            CollectionAssert.AreEqual(new[] { 11, 12, 13, 14 }, inputs.Select(input => input.Position.Y));
            CollectionAssert.AreEqual(new[] { "", "", "", "" }, inputs.Select(input => input.Name));
        }

        [Test]
        public void StretchFBox_ShrinkDropsTheWiresOfLostPins()
        {
            var d = new JobDiagram();
            var box = d.Box(Adder, 20, 10);
            var lost = d.Wire(Out(d.Box(Gate, 5, 4)), In(box, 1), new Point(15, 5), new Point(15, 13));
            var src = d.Box(Gate, 5, 14);
            d.Wire(Out(src), In(box, 2));

            Assert.AreEqual(GridProcessStatus.Success, FBoxStretchHelper.StretchFBox(d.File, box, -1, Log()));

            // Both the line and its network are gone once the pin is lost.
            Assert.IsNull(d.File.GetElement<Line>(lost.Id));
            Assert.IsNull(d.File.GetElement<Network>(lost.NetworkId));
            // At stretch 0, EN is the second input and keeps src's wire.
            Assert.AreEqual("EN", In(box, 1).Name);
            Assert.IsTrue(d.IsWired(Out(src), In(box, 1)));

            FBoxStretchHelper.StretchFBox(d.File, box, -1, Log());
            Assert.AreEqual(0, box.StretchValue, "a shrink at stretch 0 does not wrap");
        }

        [Test]
        public void StretchFBox_ReportsNoSpaceNoRouteAndNoPage()
        {
            var d = new JobDiagram();
            var box = d.Box(Adder, 20, 10);
            // A gate at (20,18) below the box blocks its growth.
            d.Box(Gate, 20, 18);
            Assert.AreEqual(GridProcessStatus.CannotFindSpace, FBoxStretchHelper.StretchFBox(d.File, box, 1, Log()));

            var d2 = new JobDiagram();
            var box2 = d2.Box(Adder, 20, 10);
            d2.Wire(Out(d2.Box(Gate, 5, 14)), In(box2, 2));
            // A gate at (15,16) sits beside the wire to EN, and the test expects the wire's
            // reroute after the stretch to fail.
            d2.Box(Gate, 15, 16);
            Assert.AreEqual(GridProcessStatus.CannotRoute, FBoxStretchHelper.StretchFBox(d2.File, box2, 1, Log()));

            // A box from NewBox is given without a page, so the stretch fails.
            Assert.AreEqual(GridProcessStatus.Failure, FBoxStretchHelper.StretchFBox(d.File, d.NewBox(Adder, 0, 0), 1, Log()));
        }
    }
}
