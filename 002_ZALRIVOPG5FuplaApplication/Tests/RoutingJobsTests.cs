/*
 * Tests three editing jobs on diagrams built in code with JobDiagram: moving a set of elements by
 * an offset, connecting two grid parts with a newly routed line, and finding what lies at a grid
 * point. Each test builds its own JobDiagram, so no diagram state carries over between tests. Move
 * needs PrepareElementLists to sort the ids into connectable and positionable lists before
 * MoveMultipleElementsPosition applies the offset and writes its actions into the given log.
 * Connect wraps one from/to pair for ConnectPoints and uses a fresh log when the caller passes
 * none.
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
using static ZALRIVO.PG5.Fupla.Application.UnitTests.JobDiagram;

namespace ZALRIVO.PG5.Fupla.Application.UnitTests
{
    /// <summary>
    /// Routing jobs: move several elements, connect points and route new lines.
    /// </summary>
    [TestFixture]
    public class RoutingJobsTests
    {
        /// <summary>
        /// Preparation is asserted, so a refused id fails the test at this point instead of
        /// reaching the move; only the move's own success is returned.
        /// </summary>
        private static bool Move(JobDiagram d, Point offset, List<ModelActionInfo> actions, params FuplaId[] ids)
        {
            // Both lists start empty, are filled by PrepareElementLists and then read by the move,
            // so the two calls must run in this order.
            var connectables = new List<IConnectableModelElement>();
            var positionables = new List<IPositionableModelElement>();
            Assert.IsTrue(MultipleElementsPositionMoveHelper.PrepareElementLists(d.File, ids, connectables, positionables));
            return MultipleElementsPositionMoveHelper.MoveMultipleElementsPosition(d.File, connectables, positionables, offset, actions);
        }

        /// <summary>
        /// Turns an element id and a point into the GridPartInfo that AreConnectable and
        /// ConnectPoints work on; id 0 with a point names a free grid spot.
        /// </summary>
        private static GridPartInfo Part(JobDiagram d, FuplaId elementId, Point point) => GridPageHelper.GetGridElementPartInfo(d.File, elementId, point);

        private static bool Connect(JobDiagram d, GridPartInfo from, GridPartInfo to, List<ModelActionInfo> actions = null)
        {
            // The pair list holds one entry and the line list starts empty, so exactly one
            // connection is requested per call.
            return LineInstanciationHelper.ConnectPoints(d.File, d.Page.Id, new List<Tuple<GridPartInfo, GridPartInfo>> { Tuple.Create(from, to) },
                new List<Line>(), actions ?? Log());
        }

        // ---- move several elements

        [Test]
        public void MoveElements_ShiftsTheBoxReroutesItsWiresAndTheLineItLandsOn()
        {
            var d = new JobDiagram();
            var src = d.Box(Gate, 5, 10);
            var box = d.Box(Gate, 20, 10);
            var dst = d.Box(Gate, 40, 10);
            d.Wire(Out(src), In(box));
            d.Wire(Out(box), In(dst));
            // The track runs along row 18 from x 14 to 30, which the box enters when it moves down
            // by 6.
            var track = d.Track(14, 18, 30, 18);
            var actions = Log();

            Assert.IsTrue(Move(d, new Point(0, 6), actions, box.Id));

            // The box starts at (20,10), so an offset of (0,6) places it at (20,16).
            Assert.AreEqual(new Point(20, 16), box.Position);
            Assert.IsTrue(d.IsWired(Out(src), In(box)));
            Assert.IsTrue(d.IsWired(Out(box), In(dst)));
            // The track the box lands on must be rerouted so that no part of it crosses the box's
            // new bounding rectangle.
            Assert.IsFalse(Crosses(d.LineBetween(track.ConnectionStart, track.ConnectionEnd), box.BoundingRect));
            // The log must hold exactly one shift action for the box, and its offset must match
            // the requested move.
            Assert.AreEqual(new Point(0, 6), actions.OfType<ShiftPositionActionInfo>().Single(a => a.GetElementId() == box.Id).GetOffset());
        }

        [Test]
        public void MoveElements_SideMoveStretchesWiresAndAWholeNetworkMovesWithItsEnds()
        {
            var d = new JobDiagram();
            var src = d.Box(Gate, 5, 4);
            var box = d.Box(Gate, 20, 10);
            var dst = d.Box(Gate, 40, 20);
            // The bend points fix the wire's shape, so the check below can see which segment
            // stretches when the box moves sideways.
            d.Wire(Out(src), In(box), new Point(15, 5), new Point(15, 11));
            d.Wire(Out(box), In(dst), new Point(30, 11), new Point(30, 21));

            Assert.IsTrue(Move(d, new Point(3, 0), Log(), box.Id));
            // The input pin moves from (20,11) to (23,11), so only the last segment grows, while
            // the bends at (15,5) and (15,11) and the start at Out(src) stay put.
            CollectionAssert.AreEqual(new[] { new Point(9, 5), new Point(15, 5), new Point(15, 11), new Point(23, 11) },
                d.LineBetween(Out(src), In(box)).EnumeratePath());

            var between = d.LineBetween(Out(box), In(dst));
            // The box and dst move together, so the wire between them is moved as one piece rather
            // than replaced, and the same Line object remains.
            Assert.IsTrue(Move(d, new Point(0, 4), Log(), box.Id, dst.Id));
            Assert.AreSame(between, d.LineBetween(Out(box), In(dst)));
            // After both moves the box is at (23,14), and its output, four columns right and one
            // row down, is at (27,15).
            Assert.AreEqual(new Point(27, 15), between.EnumeratePath().First());
            Assert.AreEqual(In(dst).Position, between.EnumeratePath().Last());

            // Box, junction and the box it feeds move; the junction also feeds a box that stays.
            var e = new JobDiagram();
            var a = e.Box(Gate, 10, 10);
            var b = e.Box(Gate, 24, 10);
            var stays = e.Box(Gate, 24, 20);
            var network = e.Net();
            // The junction is an anchor point added to the network's own children, so it joins the
            // move as an ordinary element id.
            var junction = new AnchorPoint(new Point(18, 11));
            e.File.AddElement(network.Id, junction, true);
            e.Wire(network, Out(a), junction.ConnectionPoint);
            e.Wire(network, junction.ConnectionPoint, In(b));
            e.Wire(network, junction.ConnectionPoint, In(stays), new Point(18, 21));
            // Only a, the junction and b move, and the wire from the junction to the box that
            // stays must remain connected afterwards.
            Assert.IsTrue(Move(e, new Point(2, 0), Log(), a.Id, junction.Id, b.Id));
            Assert.IsTrue(e.IsWired(junction.ConnectionPoint, In(b)));
            Assert.IsTrue(e.IsWired(junction.ConnectionPoint, In(stays)));
        }

        [Test]
        public void MoveElements_FailsWithoutRoute_NothingMovableIsRefusedBefore()
        {
            var d = new JobDiagram();
            var box = d.Box(Gate, 20, 10);
            d.Wire(Out(d.Box(Gate, 5, 10)), In(box));
            // This gate at (15,20) is the obstacle that leaves the moved box without a route for
            // its wire.
            d.Box(Gate, 15, 20);

            Assert.IsFalse(Move(d, new Point(0, 10), Log(), box.Id));
            // An id that matches no element makes preparation return false before any move is
            // tried.
            Assert.IsFalse(MultipleElementsPositionMoveHelper.PrepareElementLists(d.File, new FuplaId[] { 4711 }, new List<IConnectableModelElement>(), new List<IPositionableModelElement>()));
        }

        // ---- connect points

        [Test]
        public void ConnectPoints_RoutesANewLineBetweenTwoFreePins()
        {
            var d = new JobDiagram();
            var src = d.Box(Gate, 5, 10);
            var dst = d.Box(Gate, 40, 20);
            // This gate sits between src and dst, so the new line has to go around it.
            d.Box(Gate, 20, 9);
            var from = Part(d, src.Id, Out(src).Position);
            var to = Part(d, dst.Id, In(dst).Position);
            var actions = Log();

            Assert.AreEqual(ConnectabilityStatus.Valid, GridPageHelper.AreConnectable(d.File, from, to));
            Assert.IsTrue(Connect(d, from, to, actions));

            Assert.IsTrue(d.IsWired(Out(src), In(dst)));
            Assert.AreEqual(2, actions.Count(a => a.GetActionType() == ModelActionType.Add), "the network and its line");
        }

        [Test]
        public void ConnectPoints_RoutesPastAProbeOnTheOutput()
        {
            var d = new JobDiagram();
            var src = d.Box(Gate, 5, 10);
            var dst = d.Box(Gate, 40, 20);
            FuplaId containerId;
            // The probe sits on src's output, and the new line must still start there and be
            // routed past it.
            var probe = ProbeInstanciationHelper.CreateProbe(d.File, src.Id, Out(src).Position, Services.ProbeFileValues.DisplayFormat.Signed, 2, out containerId);
            Assert.IsTrue(d.File.AddElement(containerId, probe, true));

            Assert.IsTrue(Connect(d, Part(d, src.Id, Out(src).Position), Part(d, dst.Id, In(dst).Position)));
            Assert.IsTrue(d.IsWired(Out(src), In(dst)));
        }

        [Test]
        public void ConnectPoints_BranchesFromAWireIntoAnotherNetworkAndStartsFromAFreeSpot()
        {
            var d = new JobDiagram();
            var src = d.Box(Gate, 5, 10);
            var dst = d.Box(Gate, 40, 10);
            var wire = d.Wire(Out(src), In(dst));
            var other = d.Net();
            var loose = d.Point(other, 30, 30);
            d.Wire(other, Out(d.Box(Gate, 5, 30)), loose);
            var actions = Log();

            // Starting from a point on the wire splits it, and the loose end of the other network
            // becomes the target, so the two networks must merge.
            Assert.IsTrue(Connect(d, Part(d, wire.Id, new Point(15, 11)), Part(d, loose.Owner.Id, loose.Position), actions));

            var anchor = d.Page.EnumerateElements<AnchorPoint>().Single();
            Assert.AreEqual(new Point(15, 11), anchor.Position);
            // The new anchor joins the two halves of the split wire and the new line, which gives
            // three lines.
            Assert.AreEqual(3, LinesAt(anchor.ConnectionPoint).Count);
            // The other network's elements are moved into the wire's network instead of the
            // reverse.
            Assert.IsTrue(actions.OfType<MoveActionInfo>().Any(a => a.GetOldNetworkId() == other.Id && a.GetNewNetworkId() == wire.NetworkId));
            Assert.AreEqual(1, d.Page.EnumerateElements<Line>().Select(l => (int)l.NetworkId).Distinct().Count());

            var box = d.Box(Gate, 20, 20);
            // Element id 0 at (35,21) is a free spot, so ConnectPoints creates a construction
            // point there to start the line.
            Assert.IsTrue(Connect(d, Part(d, 0, new Point(35, 21)), Part(d, box.Id, Out(box).Position)));
            var start = d.Page.EnumerateElements<ConstructionPoint>().Single(c => c.Position == new Point(35, 21));
            Assert.IsTrue(d.IsWired(start.ConnectionPoint, Out(box)));
        }

        [Test]
        public void ConnectPoints_SinksAConstructionPointThatIsFullAndDrawsLinesOfNoLength()
        {
            var d = new JobDiagram();
            var src = d.Box(Gate, 5, 10);
            var dst = d.Box(Gate, 40, 20);
            var network = d.Net();
            var loose = d.Point(network, 30, 11);
            d.Wire(network, Out(src), loose);
            var from = Part(d, loose.Owner.Id, loose.Position);
            var to = Part(d, dst.Id, In(dst).Position);

            // The loose end itself has no media, so its connectability to a binary input comes
            // from the network it belongs to.
            Assert.AreEqual(ConnectabilityStatus.Valid, GridPageHelper.AreConnectable(d.File, from, to), "a wire end takes its network's media");
            Assert.IsTrue(Connect(d, from, to));
            // Once the loose end is used, its construction point is removed and the wire continues
            // as one line up to In(dst).
            Assert.IsFalse(d.Page.EnumerateElements<ConstructionPoint>().Any());
            var merged = d.LineBetween(Out(src), In(dst));
            Assert.AreEqual(In(dst).Position, merged.EnumeratePath().Last());

            var box = d.Box(Gate, 5, 30);
            // The free spot and the pin are at the same position, so the line drawn between them
            // has only zero-length segments.
            Assert.IsTrue(Connect(d, Part(d, box.Id, Out(box).Position), Part(d, 0, Out(box).Position)));
            Assert.IsTrue(LinesAt(Out(box)).Single().LinePath.All(segment => segment.Length == 0));
        }

        [Test]
        public void ConnectPoints_FailsFromAConnectedPinOrWithoutRoute()
        {
            var d = new JobDiagram();
            var src = d.Box(Gate, 5, 10);
            var dst = d.Box(Gate, 40, 10);
            d.Wire(Out(src), In(dst));
            var free = d.Box(Gate, 5, 20);

            // The target input is already wired to src, so a second wire to it is refused.
            Assert.IsFalse(Connect(d, Part(d, free.Id, Out(free).Position), Part(d, dst.Id, In(dst).Position)), "the input takes one wire");
            var walled = d.Box(Gate, 40, 30);
            d.WallIn(walled);
            // The walled-in box cannot be reached by any route, so ConnectPoints returns false.
            Assert.IsFalse(Connect(d, Part(d, free.Id, Out(free).Position), Part(d, walled.Id, In(walled).Position)));
        }

        [Test]
        public void GetGridElementPartInfo_TellsThePinAtAWireEndAndAFreeSpot()
        {
            var d = new JobDiagram();
            var src = d.Box(Gate, 5, 10);
            var dst = d.Box(Gate, 40, 10);
            var wire = d.Wire(Out(src), In(dst));
            // This overload takes a context and a collision layer instead of an element id.
            var context = new InstanciationContext(d.File, d.Page.Id);

            // At a wire's end position, the part found is the pin the wire ends on, not the wire
            // itself.
            Assert.AreSame(In(dst), Part(d, wire.Id, In(dst).Position).ConnectionPoint);
            var spot = GridPageHelper.GetGridElementPartInfo(context, CollisionLayer.Layer0, new Point(20, 30));
            // An empty spot has no element type but still reports the grid position that was asked
            // for.
            Assert.AreEqual(LogicalElement.None, spot.ElementType);
            Assert.AreEqual(new Point(20, 30), spot.GridPosition);
        }
    }
}
