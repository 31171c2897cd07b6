/*
 * Tests the rules for joining pins, wires and networks, the placement of connectors and symbols,
 * deleting lines and points, and the online lookups. ConnectionTests and NetworkTests inherit
 * EditingDiagram and look up boxes, pins, lines and the "Main" and "Wires" pages by name on its
 * prepared file. LooseEndTests builds its own JobDiagram instead. NetworkTests shares one action
 * journal field, which its SetUp method clears before every test, so each count of actions sees
 * only the current test's entries. Positions are compared as text through Points.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NUnit.Framework;

using ZALRIVO.PG5.Fupla.Application.Actions;
using ZALRIVO.PG5.Fupla.Application.Helpers;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.CoreGraphic;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using DisplayFormat = ZALRIVO.PG5.Fupla.Services.ProbeFileValues.DisplayFormat;
using Status = ZALRIVO.PG5.Fupla.Application.Helpers.ConnectabilityStatus;

namespace ZALRIVO.PG5.Fupla.Application.UnitTests
{
    /// <summary>
    /// Connectability rules, unused and side connectors, and connector and symbol placement.
    /// </summary>
    [TestFixture]
    public class ConnectionTests : EditingDiagram
    {
        /// <summary>
        /// Reads what lies at a grid point on layer 0 of the Main page, using a new context for
        /// each call.
        /// </summary>
        private GridPartInfo At(int x, int y)
        {
            return GridPageHelper.GetGridElementPartInfo(new InstanciationContext(File, Page("Main").Id), CollisionLayer.Layer0, new Point(x, y));
        }

        /// <summary>
        /// Only judges whether two parts may be joined and returns the status; nothing is drawn or
        /// changed.
        /// </summary>
        private Status Connect(GridPartInfo a, GridPartInfo b)
        {
            return GridPageHelper.AreConnectable(File, a, b);
        }

        [Test]
        public void Connectability_IsJudgedFromWhatLiesAtTheGridPoints()
        {
            GridPartInfo freeB = At(10, 7), wire = At(15, 5); // AND 1.B, the wire from AND 1.Q
            Assert.AreEqual(LogicalElement.FreeConnectionPoint, freeB.ElementType);
            Assert.AreEqual(LogicalElement.Line, wire.ElementType);
            // (10,5) is a pin that already has a wire, so it is reported as a connected point and
            // not as a free one.
            Assert.AreEqual(LogicalElement.ConnectedPoint, At(10, 5).ElementType);
            Assert.AreEqual(Status.Valid, Connect(freeB, wire));
            Assert.AreEqual(Status.IncompatibleMediaTypes, Connect(wire, At(24, 21))); // analog CMP 3.X
            Assert.AreEqual(Status.IncompatibleNetworks, Connect(At(28, 13), wire)); // AND 2.Q, a second output
            Assert.AreEqual(Status.IncompatibleNetworks, Connect(At(28, 13), At(28, 21)));
            Assert.AreEqual(Status.Invalid, Connect(At(14, 5), wire)); // one network
            Assert.AreEqual(Status.Valid, Connect(At(30, 36), freeB)); // from a free grid point
        }

        [Test]
        public void NetworkSets_JoinWithOneExclusiveOutputAndOneMedia()
        {
            // t is the network driven by AND 4's output, and it is joined with other networks and
            // pins below.
            Network t = File.GetElement<Network>(Pin("AND 4", "Q").NetworkId);
            // Taken together, the networks on the Wires page bring more than one output, so they
            // cannot form one network.
            Assert.AreEqual(Status.IncompatibleNetworks, GridPageHelper.AreConnectable(Page("Wires").EnumerateChildElements<Network>()));
            Assert.AreEqual(Status.Valid, GridPageHelper.AreConnectable(new[] { t }));
            Assert.AreEqual(Status.IncompatibleNetworks, GridPageHelper.AreConnectable(File, Pin("AND 2", "Q"), new[] { t }));
            Assert.AreEqual(Status.IncompatibleMediaTypes, GridPageHelper.AreConnectable(File, Pin("CMP 3", "X"), new[] { t }));
            Assert.AreEqual(Status.Valid, GridPageHelper.AreConnectable(File, Pin("AND 2", "A"), new[] { t }));
            // Two outputs are not IO-compatible with each other.
            Assert.IsFalse(GridPageHelper.AreIoTypesCompatible(Pin("AND 2", "Q"), Pin("AND 4", "Q")));
            // A network without media between a binary and an analog one does not hide their clash.
            var d = new JobDiagram();
            Network analog = d.Net();
            // The AIN type has one analog input, so the analog network takes analog media through
            // this wire.
            d.Wire(analog, d.Point(analog, 5, 21), JobDiagram.In(d.Box(JobDiagram.Type("AIN", "In=A,Analog,0,0", "Width=4"), 15, 20)));
            // The middle network from d.Net() has no media, and the binary and analog networks on
            // either side of it still clash.
            Assert.AreEqual(Status.IncompatibleMediaTypes, GridPageHelper.AreConnectable(new[] { t, d.Net(), analog }));
        }

        [Test]
        public void Connectors_UnusedOnesAndFreeSideRowsAreListed()
        {
            // Main has a single unused connector, at (32,26).
            CollectionAssert.AreEqual(new[] { "32,26" }, GridPageHelper.EnumerateUnusedConnectors(File, Page("Main").Id).Select(c => Points(new[] { c.Position })));
            FuplaPage wires = Page("Wires");
            // The side connectors are only returned, not added, as the empty connector list on the
            // page below shows.
            List<Connector> side = GridPageHelper.GenerateSideConnectors(File, wires.Id, 4, 4).ToList();
            Assert.IsEmpty(wires.EnumerateElements<Connector>());
            // Rows are the odd numbers from 1 to 39, for example 2*0+1 = 1 up to 2*19+1 = 39.
            var rows = Enumerable.Range(0, 20).Select(i => 2 * i + 1);
            CollectionAssert.AreEqual(rows, side.Where(c => c.Position.X == 36).Select(c => c.Position.Y));
            // The right column at x 36 gets every row, while the left column at x 4 leaves out the
            // rows listed here.
            CollectionAssert.AreEqual(rows.Except(new[] { 3, 5, 7, 15, 17, 19, 23, 25, 27 }), side.Where(c => c.Position.X == 4).Select(c => c.Position.Y));
            Assert.AreEqual(Box("AND 1").Id, GridPageHelper.FindFBoxId(File, Page("Main").Id, new Point(14, 5)));
        }

        [Test]
        public void ConnectorPlanning_OffersFreePlacesBesidePinsOrInAColumn()
        {
            // The flag picks the side: true gives the input place at (9,7) next to AND 1, and
            // false gives the output place at (29,13) next to AND 2.
            Assert.AreEqual("9,7", Points(ConnectingElementsHelper.GenerateNewConnectorsPosition(File, Box("AND 1"), new Size(4, 0), true)));
            Assert.AreEqual("29,13", Points(ConnectingElementsHelper.GenerateNewConnectorsPosition(File, Box("AND 2"), new Size(4, 0), false)));
            // Filling the offered place at (9,7) leaves AND 1 with nothing more to offer.
            Assert.IsTrue(File.AddElement(Page("Main").Id, File.CreateSymbolConnector(new Point(9, 7), 4, true, 2), true));
            Assert.IsEmpty(ConnectingElementsHelper.GenerateNewConnectorsPosition(File, Box("AND 1"), new Size(4, 0), true));

            FuplaId main = Page("Main").Id;
            // With the last flag set to true, places go down the column from (20,5) in steps of
            // the size's height of 2, giving four places.
            Assert.AreEqual("20,7 20,9 20,11 20,13", Points(ConnectorInstanciationHelper.GenerateNewConnectorsPosition(File, main, new Point(20, 5), 8, new Size(4, 2), true, true)));
            // With the flag set to false, places go upward from (20,5), and only rows 3 and 1 are
            // returned.
            Assert.AreEqual("20,3 20,1", Points(ConnectorInstanciationHelper.GenerateNewConnectorsPosition(File, main, new Point(20, 5), 8, new Size(4, 2), true, false)));
            // The rectangle lies to the left of the point and starts one row above it: x is 20-4 =
            // 16 and y is 5-1 = 4.
            Assert.AreEqual(new Rect(16, 4, 4, 2), ConnectorInstanciationHelper.GetConnectorRect(new Point(20, 5), 4, 2, true));
        }

        [Test]
        public void PinPairing_KeepsOnlyConnectablePinsOfAMovedBox()
        {
            Status status;
            // Moving AND 2 to (4,8) lines its input A up with CMP 3's output, and that is the only
            // pair kept.
            var pairs = ConnectingElementsHelper.PairConnectionPointsOnPositionOf(File, Page("Main").Id, Box("AND 2"), new Point(4, 8), out status);
            Assert.AreEqual(Status.Valid, status);
            CollectionAssert.AreEqual(new[] { Tuple.Create(Pin("AND 2", "A"), Pin("CMP 3", "Q")) }, pairs);
            pairs = ConnectingElementsHelper.PairConnectionPointsOnPositionOf(File, Page("Main").Id, Box("AND 2"), new Point(0, 8), out status);
            Assert.IsEmpty(pairs); // A onto the analog X, Q onto the other output
            Assert.AreEqual(Status.IncompatibleNetworks, status);
        }

        [Test]
        public void SymbolPlacement_ProbesRowsDownwardAndReusesCompatibleConnectors()
        {
            FuplaId main = Page("Main").Id;
            var symbols = new List<SymbolInfo> { File.GetSymbolInfo(2), File.GetSymbolInfo(3) };
            // Places the two symbols on a column starting at (x,10); each result carries the
            // position and, in Item2, the id of a connector that is reused.
            Func<int, IEnumerable<Tuple<Point, FuplaId, Model.Core.IdAllocators.ItemId, SymbolInfo, bool>>> place =
                x => ConnectingElementsHelper.PairNewOrExistingConnectorsAndSymbols(File, main, new Point(x, 10), new Size(4, 0), false, symbols);
            Assert.AreEqual("36,11 36,13", Points(place(36).Select(p => p.Item1)));
            Connector existing = File.CreateSymbolConnector(new Point(36, 13), 4, false, 0);
            File.AddElement(main, existing, true);
            // After a connector is added at (36,13), the second symbol reuses it and takes its id.
            Assert.AreEqual(existing.Id, place(36).Last().Item2);
            Assert.AreEqual("26,11", Points(place(26).Select(p => p.Item1))); // AND 2 below

            FBox cmp = Box("CMP 3");
            var k = cmp.ConstantParams.Keys.First();
            // The constant field k is paired with symbol 4, while symbol 2 gets no pair for the
            // same field.
            CollectionAssert.AreEqual(new[] { k }, ConnectingElementsHelper.PairFBoxConstantFieldsAndSymbols(File, cmp.Id, k, new[] { File.GetSymbolInfo(4) }).Select(p => p.Item1));
            Assert.IsEmpty(ConnectingElementsHelper.PairFBoxConstantFieldsAndSymbols(File, cmp.Id, k, new[] { File.GetSymbolInfo(2) }));
        }
    }

    /// <summary>
    /// Connector planning on a diagram built in code: a symbol paired with a loose wire end.
    /// </summary>
    [TestFixture]
    public class LooseEndTests
    {
        [Test]
        public void SymbolPlacement_LooseEndFeedingOnlyAnInputTakesItsSymbol()
        {
            var d = new JobDiagram();
            FBox or = d.Box(JobDiagram.Gate, 20, 4);
            Network network = d.Net();
            ConnectionPoint looseEnd = d.Point(network, 10, 5);
            d.Wire(network, looseEnd, JobDiagram.In(or));
            // The symbol is created in the file first, and its info is then read back by the
            // returned id.
            SymbolInfo symbol = d.File.GetSymbolInfo(d.File.CreateSymbol(new SymbolInfo(0, "Start", SymbolScope.Local, "I", "10", "", "")));

            // A loose end that feeds only an input counts as a virtual input, as does the input
            // pin itself; the output does not.
            Assert.IsTrue(ConnectingElementsHelper.IsVirtualInput(looseEnd) && ConnectingElementsHelper.IsVirtualInput(JobDiagram.In(or)));
            Assert.IsFalse(ConnectingElementsHelper.IsVirtualInput(JobDiagram.Out(or)));
            var pairs = ConnectingElementsHelper.PairFreeConnectionPointsAndSymbols(d.File, looseEnd, new Size(4, 0), new[] { symbol });
            // The only pair links the loose end's own position and point to the symbol.
            Assert.AreEqual(Tuple.Create(new Point(10, 5), looseEnd, symbol), pairs.Single());
        }
    }

    /// <summary>
    /// Deleting wires and points, with networks split or merged, and the online helper.
    /// </summary>
    [TestFixture]
    public class NetworkTests : EditingDiagram
    {
        private readonly List<ModelActionInfo> _actions = new List<ModelActionInfo>();

        [SetUp]
        public void NewJournal()
        {
            _actions.Clear();
        }

        private List<string> Lines(string box, string pin)
        {
            // The lines' path strings are sorted, so comparisons do not depend on the order in
            // which the network lists its lines.
            return File.GetElement<Network>(Pin(box, pin).NetworkId).EnumerateChildElements<Line>().Select(l => Points(l.EnumeratePath())).OrderBy(p => p).ToList();
        }

        [Test]
        public void DeletingABranch_MergesTheWiresLeftAtItsJunction()
        {
            NetworkManagementHelper.DeleteLine(File, LineAt(Page("Wires"), 12, 3, 20, 3), true, true, null, null, null, _actions);
            // Once the branch is gone, the two wires that met at its junction become a single line
            // that keeps both bends.
            CollectionAssert.AreEqual(new[] { "6,3 12,3 12,9 20,9" }, Lines("AND 4", "Q"));
            Assert.IsFalse(Pin("AND 5", "A").IsConnected);
            Assert.IsEmpty(Page("Wires").EnumerateElements<AnchorPoint>().Where(a => a.Position.Y == 3));
            Assert.AreEqual(4, _actions.Count(a => a.GetActionType() == ModelActionType.Delete)); // 3 lines and the junction
            Assert.AreEqual(1, _actions.Count(a => a.GetActionType() == ModelActionType.Add));
        }

        [Test]
        public void DeletingTheLinkBetweenJunctions_SplitsTheNetwork()
        {
            Network h = File.GetElement<Network>(Pin("AND 7", "Q").NetworkId);
            // Removing the vertical link between the two junctions leaves the lower part cut off
            // from AND 7's output.
            NetworkManagementHelper.DeleteLine(File, LineAt(Page("Wires"), 12, 15, 12, 21), true, false, null, null, null, _actions);
            Assert.AreNotEqual(h.Id, Pin("AND 9", "A").NetworkId);
            CollectionAssert.AreEqual(new[] { "12,15 20,15", "6,15 12,15" }, Lines("AND 7", "Q"));
            CollectionAssert.AreEqual(new[] { "12,21 20,21", "12,21 6,21" }, Lines("AND 9", "A"));
            Assert.AreEqual(4, _actions.OfType<MoveActionInfo>().Count()); // two lines, the lower junction and the loose end
            // The loose end left below belongs to the new network of AND 9's input.
            Assert.AreEqual(Pin("AND 9", "A").NetworkId, Page("Wires").EnumerateElements<ConstructionPoint>().Single().ParentId);
        }

        [Test]
        public void DeletingALooseEnd_RemovesItsWireUpToTheJunction()
        {
            // A pin's point is not deleted, and nothing is written to the journal.
            NetworkManagementHelper.DeletePoint(File, Pin("AND 9", "A"), _actions);
            Assert.IsEmpty(_actions); // a pin stays
            ConstructionPoint looseEnd = Page("Wires").EnumerateElements<ConstructionPoint>().Single();
            NetworkManagementHelper.DeletePoint(File, looseEnd.ConnectionPoint, _actions);
            Assert.IsNull(File.GetElement(looseEnd.Id));
            // Deleting the loose end removes its wire, and the remaining line from (12,15) through
            // (12,21) to (20,21) now runs to AND 9's input.
            CollectionAssert.AreEqual(new[] { "12,15 12,21 20,21", "12,15 20,15", "6,15 12,15" }, Lines("AND 7", "Q"));
        }

        [Test]
        public void OnlineResources_AreFoundFromPositionsLinesProbesAndMacroIds()
        {
            FuplaPage main = Page("Main");
            FBox and1 = Box("AND 1");
            Line wire = LineAt(main, 14, 5, 20, 5);
            // Only the exact pin position (14,5) resolves to the network; a point further along
            // the wire gives -1, as the next test shows.
            Assert.AreEqual((int)wire.NetworkId, OnlineHelper.GetNetworkIdFromPosition(File, main.Id, new Point(14, 5)));
            Assert.AreEqual((int)wire.NetworkId, OnlineHelper.GetNetworkFromLine(File, wire.Id));
            Assert.AreEqual(3, OnlineHelper.EnumeratePageBinaryNetworkIds(File, Page("Wires").Id).Count());
            CollectionAssert.AreEqual(new[] { wire.Id }, OnlineHelper.GetNetworkBinaryLines(File, wire.NetworkId));
            Assert.AreEqual(3, OnlineHelper.EnumeratePageFBoxBinaryIos(File, main.Id).Count(io => io.Item1 == and1.Id));

            // A box id with its output's position finds the symbol, and the position reported is
            // the far end of the wire at (20,5).
            ConnectedSymbol resource = OnlineHelper.GetOnlineResource(File, and1.Id, new Point(14, 5));
            Assert.AreEqual("PumpOn", resource.Symbol.Name);
            Assert.AreEqual(new Point(20, 5), resource.Position);
            Assert.IsFalse(resource.Inverted);
            // A probe added under AND 1 resolves to the same symbol as the box's output.
            Probe probe = File.CreateProbe(new Point(17, 2), DisplayFormat.Signed, 0);
            File.AddElement(and1.Id, probe, true);
            Assert.AreEqual("PumpOn", OnlineHelper.GetOnlineResource(File, probe.Id, new Point(14, 5)).Symbol.Name);
            // A network id is enough here, and the point is then not used to find the symbol.
            Assert.AreEqual("PumpOn", OnlineHelper.GetOnlineResource(File, wire.NetworkId, new Point()).Symbol.Name);
            Assert.AreEqual((int)and1.Id, OnlineHelper.GetFBoxIdFromMacroId(File, 1));
            // Adjust index 0 maps to the box's single adjust key; index 1 gives -1 below.
            Assert.AreEqual((int)and1.AdjustParams.Keys.Single(), OnlineHelper.GetAdjustIdFromIndex(and1, 0));
        }

        [Test]
        public void OnlineResources_ShowInversionAndNothingForUnknownPlaces()
        {
            FBox and1 = Box("AND 1");
            // The inversion is set as a property of the output pin's item, and the online resource
            // reports it.
            File.SetPropertyValue(and1.Id, Pin("AND 1", "Q").ItemId, CorePropertyTag.Inverted, true);
            Assert.IsTrue(OnlineHelper.GetOnlineResource(File, and1.Id, new Point(14, 5)).Inverted);
            // (14,6) is next to the output pin but not on it, so no resource is found.
            Assert.IsNull(OnlineHelper.GetOnlineResource(File, and1.Id, new Point(14, 6)));
            Assert.IsNull(OnlineHelper.GetOnlineResource(File, and1.Id, new Point(10, 7))); // unwired pin
            Assert.AreEqual(-1, OnlineHelper.GetNetworkIdFromPosition(File, Page("Main").Id, new Point(15, 5)));
            // The box's id is not a line id, so -1 is returned.
            Assert.AreEqual(-1, OnlineHelper.GetNetworkFromLine(File, and1.Id));
            Assert.AreEqual(-1, OnlineHelper.GetFBoxIdFromMacroId(File, 99));
            Assert.AreEqual(-1, OnlineHelper.GetAdjustIdFromIndex(and1, 1));
        }
    }
}
