/*
 * Answers spatial questions about one diagram page: which model elements overlap a line, a surface
 * element's bounds or plain rectangles, which connectors lie left or right of an element, and
 * where free space lies. Instance methods delegate to a PageOperations built once in the
 * constructor for the same page. Static helpers first resolve the page from a model and an element
 * or page id, then build a locator or operator for that single call. The line and surface overlap
 * queries turn their input into rectangles and add the queried element's own id to the exclusion
 * list so it is not reported against itself. The free-area methods rank candidate rectangles
 * returned by the operator.
 */
using ZALRIVO.PG5.Fupla.Model.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.Helpers;
using ZALRIVO.PG5.Fupla.Model.Helpers;
using ZALRIVO.PG5.Fupla.Model.CoreGraphic;
using ZALRIVO.PG5.Fupla.Services;

namespace ZALRIVO.PG5.Fupla.Application.CollisionHandling
{
    public class FuplaElementLocator
    {
        /// <summary>
        /// Both fields refer to the same page; the operator is created once and reused by every
        /// instance query.
        /// </summary>
        private readonly FuplaPage page;
        private readonly PageOperations _operator;
  
        public FuplaElementLocator(FuplaPage page)
        {
            this.page = page;
            this._operator = new PageOperations(page);
        }

        #region Enumerate Overlaps

        public IEnumerable<IModelElement> EnumerateOverlaps(Line line, Point lineOffset, ICollection<FuplaId> excludeEltIds)
        {
            // Each segment becomes its rectangle in absolute coordinates, shifted by lineOffset,
            // so the test is made where the line would be after the shift.
            List<Rect> rects = LineHelper.EnumerateLineSegmentsAbsCoord(line)
                .Select(segCoord => segCoord.GetRect().OffsetRect(lineOffset)).ToList();

            // A copy is made so the caller's collection is not changed, and the line's own id is
            // added. Unlike the surface overload, excludeEltIds must not be null here, because the
            // List constructor needs a source collection.
            List<FuplaId> excludeElts = new List<FuplaId>(excludeEltIds) {line.Id};

            return _operator.EnumerateOverlaps(rects, line.Layer, OverlappingDetectionMode.OverlappingPoint, excludeElts);
        }

        public IEnumerable<IModelElement> EnumerateOverlaps(Line line, ICollection<FuplaId> elements, Point elementsOffset)
        {
            // The segments stay unshifted; the offset is passed with the listed elements, which
            // are handed to the operator rather than added to an exclusion list.
            List<Rect> rects = LineHelper.EnumerateLineSegmentsAbsCoord(line).Select(segCoord => segCoord.GetRect())
                .ToList();

            return _operator.EnumerateOverlaps(rects, line.Layer, elements, elementsOffset);
        }

        public IEnumerable<IModelElement> EnumerateOverlaps(ISurfaceModelElement surfaceElt,
            Point lineOffset = new Point(), OverlappingDetectionMode detectionMode = OverlappingDetectionMode.OverlappingPoint,
            ICollection<FuplaId> excludeEltIds = null)
        {
            // With the default Point() all coordinates are zero, and the single rectangle is the
            // element's bounding rect shifted by that offset.
            List<Rect> rects = new List<Rect>() {surfaceElt.BoundingRect.OffsetRect(lineOffset)};

            // A null exclusion list is allowed here and gives a list holding only the element's
            // own id.
            List<FuplaId> excludeElts = excludeEltIds == null
                ? new List<FuplaId>() {surfaceElt.Id}
                : new List<FuplaId>(excludeEltIds) {surfaceElt.Id};

            return _operator.EnumerateOverlaps(rects, surfaceElt.Layer, detectionMode, excludeElts);
        }

        public IEnumerable<IModelElement> EnumerateOverlaps(ICollection<Rect> rects, CollisionLayer layer,
            OverlappingDetectionMode detectionMode, ICollection<FuplaId> excludeEltIds = null)
        {
            return _operator.EnumerateOverlaps(rects, layer, detectionMode, excludeEltIds);
        }



        /// <summary>
        /// Every moved element is tested at its shifted bounds in OverlappingAreas mode, with all
        /// moved ids excluded and anchor points dropped.
        /// </summary>
        public static IEnumerable<IModelElement> EnumerateOverlapsOnMove(IFuplaModel model,
            ICollection<FuplaId> eltIds, Point moveOffset)
        {
            // The page is taken from the first id only, so all ids are expected to be on that
            // page. Because this is an iterator, nothing runs until the result is enumerated.
            var instCtx = new InstanciationContext(model, eltIds.FirstOrDefault());
            if (instCtx.Page == null)
                yield break;
            
            var locator = new FuplaElementLocator(instCtx.Page);

            // Nothing is removed across the loop, so an element hit by two moved elements is
            // yielded twice.
            foreach (var elementId in eltIds)
            {
                // Ids that do not resolve to a surface element are skipped.
                var elt = model.GetElement<ISurfaceModelElement>(elementId);
                if (elt == null)
                    continue;

                IEnumerable<IModelElement> overlaps = locator.EnumerateOverlaps(elt, moveOffset, OverlappingDetectionMode.OverlappingAreas, eltIds)
                    .Where(overlappingElt => !(overlappingElt is AnchorPoint));

                foreach (var eltOverlap in overlaps)
                {
                    // Leaves out any overlap whose id is one of the moved ids.
                    if (eltIds.Contains(eltOverlap.Id))
                        continue;

                    yield return eltOverlap;
                }
            }
        }

        /// <summary>
        /// Checks a new rectangle with no exclusions in OverlappingBorderExcludingSurfaces mode and
        /// ignores construction points. A missing page gives an empty sequence.
        /// </summary>
        public static IEnumerable<IModelElement> EnumerateOverlapsOnPlacement(IFuplaModel model, FuplaId pageId, Rect elementRect, CollisionLayer layer)
        {
            var page = model.GetElement<FuplaPage>(pageId);
            if (page == null)
                yield break;

            var _operator = new PageOperations(page);
            List<Rect> rects = new List<Rect>() { elementRect };

            var overlaps = _operator.EnumerateOverlaps(rects, layer, OverlappingDetectionMode.OverlappingBorderExcludingSurfaces, null).Where(elt => !(elt is ConstructionPoint));

            foreach (var eltOverlap in overlaps)
            {
                yield return eltOverlap;
            }
        }

        #endregion

        #region Enumerate Collisions
        [Obsolete("Use EnumerateOverlaps instead")]
        public IEnumerable<IModelElement> EnumerateCollisions(Rect rect, CollisionLayer layer)
        {
            // Passes null as the exclusion list, so no element is left out.
            return _operator.EnumerateCollisions(rect, layer, null);
        }
        [Obsolete("Use EnumerateOverlaps instead")]
        public IEnumerable<IModelElement> EnumerateCollisions(Rect rect, CollisionLayer layer, ICollection<FuplaId> excludeEltIds)
        {
            return _operator.EnumerateCollisions(rect, layer, excludeEltIds);
        }

        #endregion


        #region Has Collision

        [Obsolete("Use EnumerateOverlaps instead")]
        public bool HasCollision(Rect rect, CollisionLayer layer)
        {
            // Returns true as soon as the first collision is found, because Any stops the
            // enumeration there.
            return _operator.EnumerateCollisions(rect, layer, null).Any();
        }

        public bool HasCollision(Rect rect, CollisionLayer layer, OverlappingDetectionMode detectionMode)
        {
            // there are no excludeEltIds in this case, so we pass null
            return _operator.EnumerateOverlaps(new List<Rect>() { rect }, layer, detectionMode, null).Any();
        }

        [Obsolete("Use EnumerateOverlaps instead")]
        public bool HasCollision(Rect rect, CollisionLayer layer, FuplaId excludeEltId)
        {
            // Wraps the single id in a list so the list overload of the operator can be used.
            return _operator.EnumerateCollisions(rect, layer, new List<FuplaId>() { excludeEltId }).Any();
        }

        [Obsolete("Use EnumerateOverlaps instead")]
        public bool HasCollision(Rect rect, CollisionLayer layer, ICollection<FuplaId> excludeEltIds)
        {
            return _operator.EnumerateCollisions(rect, layer, excludeEltIds).Any();
        }

        public bool HasCollision(Rect rect, CollisionLayer layer, OverlappingDetectionMode detectionMode, ICollection<FuplaId> excludeEltIds)
        {
            // Same as the overload above, but with a caller-chosen detection mode and exclusion
            // list.
            return _operator.EnumerateOverlaps(new List<Rect>() { rect }, layer, detectionMode, excludeEltIds).Any();
        }

        public bool HasCollision(FBox newFBox, FBox replacedFBox)
        {
            // Excludes the replaced box and every line attached to its connection points. A box
            // swapped in at the same place therefore does not collide with the box or the wiring
            // it replaces. Uses OverlappingBorder mode.
            var excludedElementIds = new List<FuplaId>() { replacedFBox.Id };
            excludedElementIds.AddRange(replacedFBox.ConnectionPoints.EnumerateElements()
                .SelectMany(cp => cp.ConnectedElements.EnumerateElements<Line>()).Select(line => line.Id));
            return _operator.EnumerateOverlaps(new List<Rect>() { newFBox.BoundingRect }, newFBox.Layer,
                OverlappingDetectionMode.OverlappingBorder, excludedElementIds).Any();
        }

        #endregion

        #region Enumerate Connectors and Elements

        public IEnumerable<IModelElement> EnumerateElementsAt(Point point, CollisionLayer layer)
        {
            // Null exclusions, so every element at the point in the layer is returned.
            return _operator.EnumerateElementsAt(point, layer, null);
        }

        public IEnumerable<Connector> GetOutputConnectorsOnLeftSideOf(IConnectableModelElement element)
        {
            IEnumerable<Connector> connectors = (page as FuplaContainer).EnumerateElements<Connector>();
            // The comparison is strict. With the element's left edge at X=100, a connector at
            // X=100 is not counted. Matches are ordered top to bottom.
            var xPos = element.BoundingRect.X;

            return connectors.Where(connector =>
            {
                if (connector.Position.X < xPos && connector.ConnectionPoint.IsOutput)
                    return true;
                return false;
            }).OrderBy(connector => connector.Position.Y);
        }

        public IEnumerable<Connector> GetInputConnectorsOnRightSideOf(IConnectableModelElement element)
        {
            IEnumerable<Connector> connectors = page.EnumerateElements<Connector>();
            // Uses the right edge, also strictly, so a connector exactly on that edge is not
            // counted.
            int xPos = element.BoundingRect.Right;

            return connectors.Where(connector =>
            {
                if (connector.Position.X > xPos && connector.ConnectionPoint.IsInput)
                    return true;
                return false;
            }).OrderBy(connector => connector.Position.Y);
        }

        public IEnumerable<ConnectionPoint> EnumerateConnectionPointsVerticallyFrom(ConnectionPoint fromConnectionPoint)
        {
            // Candidates lie at or below the start point, have the same concrete type as its
            // owner, and have a first connection point whose network virtual IO type is similar to
            // the start point's. Every candidate of that kind must therefore have at least one
            // connection point. Sorting is by horizontal distance, then Y. From X=50, candidates
            // at X=40 and X=70 have distances 10 and 20, so X=40 comes first.
            IEnumerable<IConnectableModelElement> connectors = page
                .EnumerateElements<IConnectableModelElement>()
                .Where(connElt => connElt.Position.Y >= fromConnectionPoint.Position.Y &&
                                  connElt.GetType() == fromConnectionPoint.Owner.GetType() &&
                                  ConnectionPointHelper.AreSimilar(
                                      NetworkHelper.FindNetworkVirtualIoType(connElt.ConnectionPoints
                                          .EnumerateElements().First()),
                                      NetworkHelper.FindNetworkVirtualIoType(fromConnectionPoint)))
                .OrderBy(conn => Math.Abs(conn.Position.X - fromConnectionPoint.Position.X)).ThenBy(conn => conn.Position.Y);
            // Flattens to every connection point of each candidate, in the sorted order.
            return connectors.SelectMany(conn => conn.ConnectionPoints.EnumerateElements());
        }

        public static bool HasInputConnectorsOnRight(IFuplaModel model, FuplaId connectableEltId)
        {
            // Returns false when the page or the element can't be resolved; otherwise it builds a
            // locator for that page.
            var instCtx = new InstanciationContext(model, connectableEltId);
            if (instCtx.Page == null)
                return false;

            var connectableElt = model.GetElement<IConnectableModelElement>(connectableEltId);
            if (connectableElt == null)
                return false;

            var locator = new FuplaElementLocator(instCtx.Page);
            return locator.GetInputConnectorsOnRightSideOf(connectableElt).Any();
        }

        public static bool HasOutputConnectorsOnLeft(IFuplaModel model, FuplaId connectableEltId)
        {
            var instCtx = new InstanciationContext(model, connectableEltId);
            if (instCtx.Page == null)
                return false;

            var connectableElt = model.GetElement<IConnectableModelElement>(connectableEltId);
            if (connectableElt == null)
                return false;

            var locator = new FuplaElementLocator(instCtx.Page);
            return locator.GetOutputConnectorsOnLeftSideOf(connectableElt).Any();
        }

        #endregion

        #region Find Free Area

        /// <summary>
        /// Find a free area on a diagram page where an element of specified size may be placed
        /// </summary>
        /// <param name="elementSize">The size of the element to be placed</param>
        /// <param name="layer">The collision layer of the studied element type</param>
        public Rect FindFreeRect(Size elementSize, CollisionLayer layer)
        {
            // The leftmost candidate wins, and among equal X the topmost. If there are no
            // candidates, the default Rect value is returned.
            return _operator.GetFreeRects(elementSize, layer, true)
                .OrderBy(r => r.X)
                .ThenBy(r => r.Y)
                .FirstOrDefault();
        }

        public static Rect FindFreeRect(IFuplaModel model, FuplaId pageId, Size elementSize, CollisionLayer layer)
        {
            var page = model.GetElement<FuplaPage>(pageId);
            if (page == null)
            {
                // A missing page gives Rect.Empty rather than an exception.
                return Rect.Empty;
            }

            FuplaElementLocator locator = new FuplaElementLocator(page);
            return locator.FindFreeRect(elementSize, layer);
        }

        /// <summary>
        /// Find the nearest free rect around the specified
        /// rect of the page, including the specified rect itself
        /// when it's already free
        /// </summary>
        public Rect FindNearestFreeRect(Rect elementRect, CollisionLayer layer)
        {
            // The requested rect is slid into each free rect by GetNearestRect. The results are
            // ranked by RectHelper.SquareDistanceFromCenter against the requested rect, smallest
            // first.
            var nearestRects = _operator.GetFreeRects(elementRect.Size, layer, false).Select(r => GetNearestRect(r, elementRect))
                .OrderBy(r => RectHelper.SquareDistanceFromCenter(elementRect, r));
            // With no free rect at all, the requested rect is returned unchanged.
            return nearestRects.Any() ? nearestRects.First() : elementRect;
        }

        /// <summary>
        /// Find the rectangle corresponding to the diagram minimal extend.
        /// <para>In other words, find the minimum rectangle which all elements of the diagram fits in.</para>
        /// </summary>
        public Rect GetPageOccupiedRect()
        {
            return _operator.GetPageOccupiedRect();
        }

        public static Rect GetElementsOccupiedRect(FuplaPage page)
        {
            // Static pass-through that needs no locator instance.
            return PageOperations.GetElementsOccupiedRect(page);
        }

        #endregion

        /// <summary>
        /// Shifts containedRect by the smallest amount that brings it inside containerRect, keeping
        /// its size. It is returned as is if it already fits, borders included.
        /// </summary>
        private static Rect GetNearestRect(Rect containerRect, Rect containedRect)
        {
            if (containerRect.ContainsIncludingBorder(containedRect))
                return containedRect;

            int xOffset = 0;
            int yOffset = 0;

            // Container spanning 0..100, contained rect at Left 90, Width 20, Right 110: xOffset =
            // 100 - 110 = -10, so the new Left is 80.
            if (containedRect.Right > containerRect.Right)
                xOffset = containerRect.Right - containedRect.Right;

            // Runs after the right-edge check, so when the contained rect is wider than the
            // container, left alignment overrides right alignment.
            if (containedRect.Left < containerRect.Left)
                xOffset = containerRect.Left - containedRect.Left;

            if (containedRect.Bottom > containerRect.Bottom)
                yOffset = containerRect.Bottom - containedRect.Bottom;

            // Likewise, top alignment overrides bottom when the contained rect is taller than the
            // container.
            if (containedRect.Top < containerRect.Top)
                yOffset = containerRect.Top - containedRect.Top;

            var rect = new Rect(containedRect.X + xOffset, containedRect.Y + yOffset, containedRect.Width,
                containedRect.Height);

            return rect;
        }
    }
}
