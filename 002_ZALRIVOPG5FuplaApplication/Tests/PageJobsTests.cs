/*
 * Tests page navigation, page grouping and block and page descriptions, then collisions, free
 * space, segment dragging and probes. The first class builds blocks and pages in a fresh model per
 * test. The second works on the pages Main and Wires of the EditingDiagram base, finding boxes,
 * pages and lines by name or by end points. The grouping test also saves and reloads a file to
 * check the group ids on disk.
 */
using System.Collections.Generic;
using System.Linq;

using NUnit.Framework;

using ZALRIVO.PG5.Fupla.Application.Actions;
using ZALRIVO.PG5.Fupla.Application.CollisionHandling;
using ZALRIVO.PG5.Fupla.Application.Helpers;
using ZALRIVO.PG5.Fupla.Application.NavigationModel;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using DisplayFormat = ZALRIVO.PG5.Fupla.Services.ProbeFileValues.DisplayFormat;
using Mode = ZALRIVO.PG5.Fupla.Application.CollisionHandling.OverlappingDetectionMode;

namespace ZALRIVO.PG5.Fupla.Application.UnitTests
{
    /// <summary>
    /// Page navigation (moves, drops, automatic navigation), page grouping, and block and page
    /// descriptions.
    /// </summary>
    [TestFixture]
    public class PagesTests : EditingDiagram
    {
        /// <summary>
        /// Replaced before every test by the SetUp below. The description test also reads the base
        /// class's File.
        /// </summary>
        private FuplaFile _model;

        [SetUp]
        public void NewModel()
        {
            _model = new FuplaFile();
        }

        /// <summary>
        /// Creates a block, adds it at the model's top level and sets its value, which descriptions
        /// such as XOB 12 show.
        /// </summary>
        private FuplaBlock AddBlock(BlockType type, string value)
        {
            FuplaBlock block = _model.CreateBlock(type, 0, string.Empty);
            Assert.IsTrue(_model.AddElement(block, true));
            _model.SetPropertyValue(block.Id, (ItemId)0, CorePropertyTag.BlockValue, value);
            return block;
        }

        /// <summary>
        /// Adds a 40 by 30 page of the given type under the block, then names it.
        /// </summary>
        private FuplaPage AddPage(FuplaBlock block, string name, PageType type = PageType.Normal)
        {
            FuplaPage page = _model.CreatePage(40, 30);
            page.SetPageType(type);
            Assert.IsTrue(_model.AddElement(block.Id, page, true));
            _model.SetPropertyValue(page.Id, (ItemId)0, CorePropertyTag.Name, name);
            return page;
        }

        [Test]
        public void MovesAndDrops_StayInTheContainerAndAwayFromXob16()
        {
            FuplaBlock cob = AddBlock(BlockType.COB, "0");
            // The model holds COB 0 (pages P0, P1 grouped and P2 hidden), then XOB 16, COB 1 and
            // COB 2.
            FuplaPage first = AddPage(cob, "P0"), grouped = AddPage(cob, "P1", PageType.MacroContainer), hidden = AddPage(cob, "P2", PageType.Invisible);
            FuplaBlock xob16 = AddBlock(BlockType.XOB, "16"), cob1 = AddBlock(BlockType.COB, "1");
            AddBlock(BlockType.COB, "2");
            var nav = new PageNavigationModel(_model);

            // With true and false as the two directions: the first page moves only with false, and
            // COB 0 moves with neither, since false would take it onto XOB 16. XOB 16 can't move
            // with false, and COB 1 can.
            CollectionAssert.AreEqual(new[] { false, true, false, false, false, true }, new[] {
                nav.CanMoveBlockOrPage(first.Id, true), nav.CanMoveBlockOrPage(first.Id, false), nav.CanMoveBlockOrPage(cob.Id, true),
                nav.CanMoveBlockOrPage(cob.Id, false) /* onto XOB 16 */, nav.CanMoveBlockOrPage(xob16.Id, false), nav.CanMoveBlockOrPage(cob1.Id, false) });
            // Drops are refused for a page onto itself, a block onto a page, the hidden page onto
            // the grouped one and a page onto XOB 16; the hidden page may go onto a plain page.
            CollectionAssert.AreEqual(new[] { false, false, false, true, false }, new[] {
                nav.CanDropBlockOrPage(first.Id, first.Id), nav.CanDropBlockOrPage(cob.Id, first.Id), nav.CanDropBlockOrPage(hidden.Id, grouped.Id),
                nav.CanDropBlockOrPage(hidden.Id, first.Id), nav.CanDropBlockOrPage(first.Id, xob16.Id) });
        }

        /// <summary>
        /// Checks all three automatic-navigation properties together.
        /// </summary>
        private static void AssertNavigation(PageNavigationModel nav, FuplaId pageId, PageNavigationAction action, bool synchronize)
        {
            Assert.AreEqual(pageId, nav.AutomaticNavigationPageId);
            Assert.AreEqual(action, nav.AutomaticPageNavigationAction);
            Assert.AreEqual(synchronize, nav.AutomaticPropertiesSynchronization);
        }

        [Test]
        public void AutomaticNavigation_SelectsOrActivatesThePageOfAChangedElement()
        {
            FuplaBlock cob = AddBlock(BlockType.COB, "0");
            FuplaPage active = AddPage(cob, "P0"), other = AddPage(cob, "P1");
            var nav = new PageNavigationModel(_model);

            // An added page is selected with property synchronization and becomes the navigable
            // page after P1.
            FuplaPage added = AddPage(cob, "P2");
            nav.OnAddedElements(new[] { added.Id }, active.Id);
            AssertNavigation(nav, added.Id, PageNavigationAction.SelectPage, true);
            Assert.AreEqual(added.Id, nav.GetNextNavigablePageId(other.Id));

            // An element added on a page other than the active one activates that page, without
            // property synchronization.
            var comment = new Comment("note", new Point(1, 1), true);
            _model.AddElement(other.Id, comment, true);
            nav.OnAddedElements(new[] { comment.Id }, active.Id);
            AssertNavigation(nav, other.Id, PageNavigationAction.ActivatePage, false);

            FuplaBlock cob1 = AddBlock(BlockType.COB, "1");
            FuplaPage cob1Page = AddPage(cob1, "Q0");
            // An added block leads to its page, activated; an updated block is selected itself.
            nav.OnAddedElements(new[] { cob1.Id }, active.Id);
            AssertNavigation(nav, cob1Page.Id, PageNavigationAction.ActivatePage, true);
            nav.OnUpdatedElements(new[] { cob1.Id }, active.Id);
            AssertNavigation(nav, cob1.Id, PageNavigationAction.SelectPage, true);
        }

        [Test]
        public void Grouping_MakesPagesAGroupUnderTheirCommonNameAndUndoesIt()
        {
            FuplaBlock cob = AddBlock(BlockType.COB, "0");
            FuplaPage[] pages = { AddPage(cob, "Pump 1"), AddPage(cob, "Pump 2") };
            // GroupPage makes each normal page a macro container with the group id, and the group
            // name comes out as "Pump" for "Pump 1" and "Pump 2". Ungrouping restores Normal and
            // group id 0.
            int groupId = GroupIdAllocator.GenerateGroupId();

            foreach (FuplaPage grouped in pages)
                PageGroupingHelper.GroupPage(grouped, groupId);
            Assert.AreEqual("Pump", PageGroupingHelper.ComputeGroupName(pages));
            foreach (FuplaPage grouped in pages)
            {
                Assert.AreEqual(PageType.MacroContainer, grouped.PageType);
                Assert.AreEqual(groupId, grouped.GroupId);
                Assert.IsTrue(PageGroupingHelper.IsInsideGroup(grouped));
                PageGroupingHelper.UngroupPage(grouped);
                Assert.AreEqual(PageType.Normal, grouped.PageType);
                Assert.AreEqual(0, grouped.GroupId);
            }
        }

        [Test]
        public void Grouping_NegativeGroupIdReadsBackAsSaved()
        {
            FuplaBlock cob = AddBlock(BlockType.COB, "0");
            foreach (FuplaPage grouped in new[] { AddPage(cob, "Pump 1"), AddPage(cob, "Pump 2") })
                PageGroupingHelper.GroupPage(grouped, -5);
            // A save and load round trip through the temp folder; the file is deleted once loaded.
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "JobsGroups.fup");
            var service = new FuplaModelServiceWrapper();
            Assert.IsTrue(service.SaveAs(_model, path));
            FuplaFile loaded = service.Load<FuplaFile>(path);
            System.IO.File.Delete(path);

            CollectionAssert.AreEqual(new[] { -5, -5 }, loaded.EnumerateElements<FuplaPage>().Select(grouped => grouped.GroupId).ToList());
        }

        [Test]
        public void Grouping_KeepsTheTypeOfOtherPagesAndFallsBackToGROUP()
        {
            FuplaBlock cob = AddBlock(BlockType.COB, "0");
            FuplaPage content = AddPage(cob, "A", PageType.MacroContent), hidden = AddPage(cob, "B", PageType.Invisible);
            // A MacroContent page becomes MacroContentContainer, and an Invisible page keeps its
            // type but still takes the group id. With names A and B in common nothing, the group
            // name falls back to GROUP.
            PageGroupingHelper.GroupPage(content, 7);
            PageGroupingHelper.GroupPage(hidden, 7);
            Assert.AreEqual(PageType.MacroContentContainer, content.PageType);
            Assert.AreEqual(PageType.Invisible, hidden.PageType);
            Assert.AreEqual(7, hidden.GroupId);
            Assert.AreEqual("GROUP", PageGroupingHelper.ComputeGroupName(new[] { content, hidden }));
        }

        [Test]
        public void Descriptions_NameTheBlockAndPageOfAnElementByBlockType()
        {
            // The Main page's parent is its COB block.
            FuplaId box = Box("AND 1").Id, cob = Page("Main").ParentId;
            Assert.AreEqual("COB COB_0", BlockHelper.GetBlockDescription(File, box));
            Assert.AreEqual("Block COB COB_0, page 1", BlockHelper.GetPositionDescription(File, box));
            Assert.AreEqual("Block COB COB_0", BlockHelper.GetPositionDescription(File, cob));
            Assert.AreEqual("Page 2 of 2 (40 x 40)", BlockHelper.GetPageDescription(File, Page("Wires").Id));
            // GetPageFromIndex counts from 0, so index 1 is Wires, the second page, while
            // descriptions count from 1; index -1 gives -1.
            Assert.AreEqual((int)Page("Wires").Id, BlockHelper.GetPageFromIndex(File, cob, 1));
            Assert.AreEqual(-1, BlockHelper.GetPageFromIndex(File, cob, -1));
            Assert.AreEqual(2, BlockHelper.GetPageCount(File, cob));

            // A time-switch block is described as TR with its value.
            Assert.AreEqual("TR 3", BlockHelper.GetBlockDescription(AddBlock(BlockType.TimeSwitch, "3")));
            FuplaBlock xob = AddBlock(BlockType.XOB, "12");
            _model.SetPropertyValue(xob.Id, (ItemId)0, CorePropertyTag.Name, string.Empty);
            Assert.AreEqual("XOB 12", BlockHelper.GetBlockDescription(xob)); // the value for want of a name
            // A block without pages has an empty page description, and an unknown id has a null
            // position description.
            Assert.AreEqual(string.Empty, BlockHelper.GetPageDescription(_model, xob.Id));
            Assert.IsNull(BlockHelper.GetPositionDescription(_model, (FuplaId)999999));
        }
    }

    /// <summary>
    /// Collisions, overlaps and free space, dragging one line segment, and probes.
    /// </summary>
    [TestFixture]
    public class PageSpaceTests : EditingDiagram
    {
        private static readonly Rect _overAnd1 = new Rect(8, 2, 4, 4); // AND 1 is (10,4,4,5)
        private static readonly CollisionLayer _layer = CollisionLayer.Layer0;

        /// <summary>
        /// Runs the overlap search on Main for one rectangle, mode and layer.
        /// </summary>
        private List<IModelElement> Overlaps(Rect rect, Mode mode, CollisionLayer layer = CollisionLayer.Layer0)
        {
            return new FuplaElementLocator(Page("Main")).EnumerateOverlaps(new List<Rect> { rect }, layer, mode).ToList();
        }

        [Test]
        public void Placement_FindsWhatIsInTheWayAndFreeSpace()
        {
            var locator = new FuplaElementLocator(Page("Main"));
            // Placement over AND 1 hits the box and also the wire into its input A, which runs
            // along y 5 from x 4 to 10.
            CollectionAssert.AreEqual(new IModelElement[] { Box("AND 1"), LineAt(Page("Main"), 4, 5, 10, 5) }, // the wire into A too
                FuplaElementLocator.EnumerateOverlapsOnPlacement(File, Page("Main").Id, _overAnd1, _layer));
            // The nearest free spot is the same rectangle shifted up 2, to y 0.
            Assert.AreEqual(new Rect(8, 0, 4, 4), locator.FindNearestFreeRect(_overAnd1, _layer));
            Rect free = locator.FindFreeRect(new Size(4, 4), _layer);
            Assert.IsTrue(free.Width >= 6 && free.Height >= 6); // with a grid of margin around
            Assert.IsFalse(locator.HasCollision(free, _layer, Mode.OverlappingAreas));
            Assert.AreEqual(new Rect(2, 2, 26, 29), new FuplaElementLocator(Page("Wires")).GetPageOccupiedRect());

            // Moving AND 2 down 6 lands it on CMP 3. Moving both together leaves nothing in the
            // way, so elements that move with it are not counted.
            var moved = new List<FuplaId> { Box("AND 2").Id };
            CollectionAssert.AreEqual(new[] { Box("CMP 3") }, FuplaElementLocator.EnumerateOverlapsOnMove(File, moved, new Point(0, 6)));
            moved.Add(Box("CMP 3").Id);
            Assert.IsEmpty(FuplaElementLocator.EnumerateOverlapsOnMove(File, moved, new Point(0, 6)));
        }

        [Test]
        public void Overlaps_FollowTheModeLayerAndPageBorder()
        {
            // AND 1 spans x 10 to 14 and y 4 to 9, so touchingAnd1 at (14,6) shares only its
            // border: point and border modes count the box, and area mode doesn't. acrossWire lies
            // on the output wire at y 5.
            Rect touchingAnd1 = new Rect(14, 6, 3, 3), acrossWire = new Rect(16, 4, 2, 2);
            CollectionAssert.AreEqual(new[] { Box("AND 1") }, Overlaps(touchingAnd1, Mode.OverlappingPoint));
            CollectionAssert.AreEqual(new[] { Box("AND 1") }, Overlaps(touchingAnd1, Mode.OverlappingBorder)); // along its border
            Assert.IsEmpty(Overlaps(touchingAnd1, Mode.OverlappingAreas));
            Assert.IsTrue(Overlaps(acrossWire, Mode.OverlappingPoint).Any(e => e is Line));
            Assert.IsFalse(Overlaps(acrossWire, Mode.OverlappingAreas).Any(e => e is Line));
            // Nothing on Layer1 sits over AND 1.
            Assert.IsEmpty(Overlaps(_overAnd1, Mode.OverlappingPoint, CollisionLayer.Layer1));
            // A rectangle running past the border at (38,34) overlaps the page itself.
            CollectionAssert.AreEqual(new[] { Page("Main") }, Overlaps(new Rect(38, 34, 4, 4), Mode.OverlappingPoint));

            // A rectangle 50 wide doesn't fit on the page: no free rectangle is found, and the
            // nearest-free search returns the rectangle unchanged.
            var tooWide = new Rect(0, 0, 50, 4);
            var locator = new FuplaElementLocator(Page("Main"));
            Assert.AreEqual(Rect.Empty, locator.FindFreeRect(tooWide.Size, _layer));
            Assert.AreEqual(tooWide, locator.FindNearestFreeRect(tooWide, _layer));
        }

        /// <summary>
        /// Grabs the line's vertical segment at (14,25), which only allows horizontal moves, and
        /// shifts it by offset.
        /// </summary>
        private bool Drag(Line line, int offset, List<ModelActionInfo> actions, out FuplaId movedId)
        {
            ItemId segmentId, movedSegmentId;
            Assert.AreEqual(MoveDirection.Horizontal, LineSegmentMoveHelper.GetPossibleMoveDirection(line, new Point(14, 25), out segmentId));
            return LineSegmentMoveHelper.MoveLineSegment(File, line.Id, segmentId, new Point(14, 25), offset, actions, out movedId, out movedSegmentId);
        }

        [Test]
        public void DraggingASegment_MovesItAndKeepsTheWireEnds()
        {
            Line z = LineAt(Page("Wires"), 6, 23, 24, 27); // its vertical segment at x 14
            ItemId segmentId;
            LineSegmentMoveHelper.GetPossibleMoveDirection(z, new Point(14, 25), out segmentId);
            // An offset of 3 is applicable in full.
            Assert.AreEqual(3, LineSegmentMoveHelper.GetApplicableOffset(File, z.Id, segmentId, 3, 1));
            var actions = new List<ModelActionInfo>();
            FuplaId movedId;
            // The drag replaces the line: a new one is added, then the old one is deleted, and the
            // vertical part moves to x 17, that is 14 + 3.
            Assert.IsTrue(Drag(z, 3, actions, out movedId));

            Line moved = File.GetElement<Line>(movedId);
            Assert.AreEqual("6,23 17,23 17,27 24,27", Points(moved.EnumeratePath()));
            Assert.IsNull(File.GetElement(z.Id));
            CollectionAssert.AreEqual(new[] { ModelActionType.Add, ModelActionType.Delete }, actions.Select(a => a.GetActionType()));
            // On the moved line, a point of a horizontal part allows vertical moves, and a point
            // off the line allows none.
            Assert.AreEqual(MoveDirection.Vertical, LineSegmentMoveHelper.GetPossibleMoveDirection(moved, new Point(20, 27), out segmentId));
            Assert.AreEqual(MoveDirection.None, LineSegmentMoveHelper.GetPossibleMoveDirection(moved, new Point(30, 30), out segmentId));
        }

        [Test]
        public void DraggingASegment_IsRefusedOffThePageAndAcrossABox()
        {
            Line z = LineAt(Page("Wires"), 6, 23, 24, 27);
            foreach (int offset in new[] { -20, 7 }) // off the page, across AND 9
            {
                var actions = new List<ModelActionInfo>();
                FuplaId movedId;
                // A refused drag records no action and leaves the same line object alone in its
                // network.
                Assert.IsFalse(Drag(z, offset, actions, out movedId), offset.ToString());
                Assert.IsEmpty(actions);
                Assert.AreSame(z, LineAt(Page("Wires"), 6, 23, 24, 27));
                Assert.AreEqual(1, File.GetElement<Network>(z.NetworkId).EnumerateChildElements<Line>().Count());
            }

            var diagram = new JobDiagram(); // onto another network's wire at x 12
            diagram.Track(12, 17, 12, 29);
            Network network = diagram.Net();
            // u goes from (24,20) left to x 19 and back to (24,26). A drag of -7 would put its
            // vertical part on the track at x 12, so the move is refused.
            Line u = diagram.Wire(network, diagram.Point(network, 24, 20), diagram.Point(network, 24, 26), new Point(19, 20), new Point(19, 26));
            ItemId segmentId, movedSegmentId;
            Assert.AreEqual(MoveDirection.Horizontal, LineSegmentMoveHelper.GetPossibleMoveDirection(u, new Point(19, 23), out segmentId));
            FuplaId uMovedId;
            Assert.IsFalse(LineSegmentMoveHelper.MoveLineSegment(diagram.File, u.Id, segmentId, new Point(19, 23), -7, JobDiagram.Log(), out uMovedId, out movedSegmentId));
        }

        private Probe CreateProbe(string box, int x, int y, out FuplaId containerId)
        {
            return ProbeInstanciationHelper.CreateProbe(File, Box(box).Id, new Point(x, y), DisplayFormat.Signed, 2, out containerId);
        }

        [Test]
        public void Probes_ArePlacedBesideAPinOrOnAWireClearOfOtherProbes()
        {
            FuplaId containerId;
            // (14,5) is AND 1's output pin. The probe goes right of it and above its wire at
            // (17,2), and its container is the box.
            Assert.IsTrue(ProbeInstanciationHelper.EvaluateProbePoint(File, Box("AND 1").Id, new Point(14, 5)));
            Probe onPin = CreateProbe("AND 1", 14, 5, out containerId);
            Assert.AreEqual(new Point(17, 2), onPin.Position); // right of an output, above its wire
            Assert.AreEqual(Box("AND 1").Id, containerId);
            Assert.IsTrue(File.AddElement(containerId, onPin, true));
            // A second probe at the same pin is placed clear of the first once that one is added.
            Assert.IsFalse(CreateProbe("AND 1", 14, 5, out containerId).BoundingRect.IntersectsWith(onPin.BoundingRect));

            Line wire = LineAt(Page("Main"), 14, 5, 20, 5);
            // On a wire the probe stays at the clicked point and belongs to the wire's network.
            Assert.IsTrue(ProbeInstanciationHelper.EvaluateProbePoint(File, wire.Id, new Point(17, 5)));
            Probe onWire = ProbeInstanciationHelper.CreateProbe(File, wire.Id, new Point(17, 5), DisplayFormat.Signed, 2, out containerId);
            Assert.AreEqual(new Point(17, 5), onWire.Position);
            Assert.AreEqual(wire.NetworkId, containerId);
        }

        [Test]
        public void Probes_FollowThePinSideMediaAndPageBorder()
        {
            FuplaId containerId;
            // (14,6), on AND 1's right side, is not accepted as a probe point.
            Assert.IsFalse(ProbeInstanciationHelper.EvaluateProbePoint(File, Box("AND 1").Id, new Point(14, 6)));
            // At the unwired input pin (10,7) the probe goes to its left, 3 across, at (7,7).
            Probe onUnwiredInput = CreateProbe("AND 1", 10, 7, out containerId);
            Assert.AreEqual(new Point(7, 7), onUnwiredInput.Position);
            Assert.AreEqual(DisplayFormat.Signed, onUnwiredInput.DisplayFormat); // the caller's for binary
            // CMP 3's pin at (24,21) gives LongInteger, whereas a binary pin keeps the caller's
            // Signed.
            Assert.AreEqual(DisplayFormat.LongInteger, CreateProbe("CMP 3", 24, 21, out containerId).DisplayFormat);
            // Near the page's top edge, AND 4's probe comes out at (9,1).
            Assert.AreEqual(new Point(9, 1), CreateProbe("AND 4", 6, 3, out containerId).Position);
            // A page is neither a box nor a wire, so no probe is made and the container id is 0.
            Assert.IsNull(ProbeInstanciationHelper.CreateProbe(File, Page("Main").Id, new Point(1, 1), DisplayFormat.Signed, 0, out containerId));
            Assert.AreEqual(0, (int)containerId);
        }
    }
}
