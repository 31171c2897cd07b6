using System;
using System.Collections.Generic;
using System.Linq;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.CoreGraphic;
using ZALRIVO.PG5.Fupla.Model.Helpers;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;


namespace ZALRIVO.PG5.Fupla.Application.CollisionHandling
{
    /// <summary>
    /// Collision, overlap and free area detection on a Fupla page
    /// </summary>
    internal class PageOperations
    {
        private readonly FuplaPage page;
        private Rect pageRect;

        public PageOperations(FuplaPage page)
        {
            this.page = page;
            // The page border, in grid units, starting at the origin. It is set only here, so a
            // later change to the page size is not seen.
            pageRect = new Rect(0, 0, page.GridWidth, page.GridHeight);
        }

        /// <summary>
        /// Enumerates the elements at a designed rectangle.
        /// Note: EnumerateCollisions is based on the rectangle bounding rect only, and do not care about the exact pen or marker shape. Use EnumerateOverlaps() for more precise detection
        /// </summary>
        /// <param name="rect">The rectangle, in absolute coordinates</param>
        /// <param name="layer">The layer.</param>
        /// <param name="excludeEltIds">The exclude element ids.</param>
        /// <returns>The rectangle collisions enumeration</returns>
        [Obsolete]
        internal IEnumerable<IModelElement> EnumerateCollisions(Rect rect, CollisionLayer layer, ICollection<FuplaId> excludeEltIds = null)
        {
            // Page border, if cross border
            if (!pageRect.Contains(rect))
                yield return page;

            var elements = page.EnumerateElements<IDisplayableModelElement>();

            // If rect has a null height, let's add an eppsilon to rect contains comparisons
            bool inflatedInputRect = rect.Height == 0;
            // A zero-height input is inflated once here. Elements with zero height are then
            // inflated only when the input was not, so two flat rects are never both grown.
            rect = inflateEmptyHeight(rect);

            foreach (var element in elements)
            {
                if (element.Layer != layer) continue;
                if (excludeEltIds != null && excludeEltIds.Contains(element.Id)) continue;

                // Surface element
                ISurfaceModelElement surfaceModelElement = element as ISurfaceModelElement;
                if (surfaceModelElement != null)
                {
                    Rect comparedRect = surfaceModelElement.BoundingRect;
                    // If elt has a null height, let's add an epsilon on border
                    if (comparedRect.Height == 0 && !inflatedInputRect)
                        comparedRect = inflateEmptyHeight(comparedRect);
                    if (rect.IntersectsWith(comparedRect))
                        yield return element;
                    continue;
                }

                // ... or line element
                Line line = element as Line;
                if (line != null)
                {
                    foreach (LineSegmentGraphic segment in line.EnumerateLineSegmentsAbsCoord())
                    {
                        if (rect.IntersectsWith(segment.GetRect()))
                        {
                            yield return element;
                            // Stop at the first hit so a line crossing the rect with several
                            // segments is yielded only once.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enumerates the overlapped elements at a rectangle set (such as pin cursor with pen and markers).
        /// </summary>
        /// <param name="rects">A collection of rectangles</param>
        /// <param name="layer">The layer</param>
        /// <param name="detectionMode">The overlapping detection mode</param>
        /// <param name="excludeEltIds">The excluded elements ids.</param>
        /// <returns>The overlapped elements collection</returns>
        internal IEnumerable<IModelElement> EnumerateOverlaps(ICollection<Rect> rects, CollisionLayer layer, OverlappingDetectionMode detectionMode,
            ICollection<FuplaId> excludeEltIds = null)
        {
            // Page border, if cross border
            if (rects.Any(rect => !pageRect.Contains(rect)))
                yield return page;

            var pageElements = page.EnumerateElements<IDisplayableModelElement>();
            // A zero offset compares the elements where they are on the page.
            foreach (IModelElement overlapElt in EnumerateOverlaps(rects, layer, pageElements, new Point(), detectionMode, excludeEltIds))
                yield return overlapElt;
        }

        /// <summary>
        /// Enumerates the connectable elements overlapping one or more rectangles.
        /// </summary>
        /// <param name="rects">The set of rectangles</param>
        /// <param name="layer">The collision layer were compare overlaps</param>
        /// <param name="elements">The ids of the page elements to compare</param>
        /// <param name="connectableEltsOffset">Connectable source elements offset</param>
        /// <returns>The enumerations of overlapped elements (out of <paramref name="elements"/>)</returns>
        internal IEnumerable<IModelElement> EnumerateOverlaps(ICollection<Rect> rects, CollisionLayer layer,
            ICollection<FuplaId> elements, Point connectableEltsOffset)
        {
            // Page border, if cross border
            if (rects.Any(rect => !pageRect.Contains(rect)))
                yield return page;

            // Only elements whose ids are in the list are compared. The page border check above
            // does not depend on that list.
            var connectableElements = page.EnumerateElements<IDisplayableModelElement>().Where(dme => elements.Contains(dme.Id));

            // The given elements are compared shifted by the offset, e.g. while they are being
            // dragged. This overload always uses point detection.
            foreach (var overlapElt in EnumerateOverlaps(rects, layer, connectableElements, connectableEltsOffset, OverlappingDetectionMode.OverlappingPoint))
                yield return overlapElt;
        }

        private static IEnumerable<IModelElement> EnumerateOverlaps(ICollection<Rect> rects, CollisionLayer layer,
            IEnumerable<IDisplayableModelElement> elements, Point elementsOffset, OverlappingDetectionMode detectionMode,
            ICollection<FuplaId> excludeEltIds = null)
        {
            foreach (var element in elements)
            {
                if (element.Layer != layer) continue;
                if (excludeEltIds != null && excludeEltIds.Contains(element.Id)) continue;

                // Surface element
                ISurfaceModelElement surfaceModelElement = element as ISurfaceModelElement;
                if (surfaceModelElement != null)
                {
                    if (rects.Any((Rect inputRect) =>
                    {
                        // A zero offset skips the OffsetRect call and uses the stored bounding
                        // rect directly.
                        Rect eltOffsetedRect = elementsOffset.IsEmpty ? surfaceModelElement.BoundingRect :
                            surfaceModelElement.BoundingRect.OffsetRect(elementsOffset);

                        Rect intersectRect = inputRect.IntersectRect(eltOffsetedRect);

                        switch (detectionMode)
                        {
                            case OverlappingDetectionMode.OverlappingAreas:
                            case OverlappingDetectionMode.OverlappingBorderExcludingSurfaces:
                                // Special case where width or height is null: let's convert intersection in segment instead of full area intersecion
                                if (inputRect.Width == 0 || inputRect.Height == 0)
                                    return IntersectIncludingTopBottomBorder(inputRect, intersectRect);
                                // Special case where input rect is on a surface edge
                                if (eltOffsetedRect.Width == 0 || eltOffsetedRect.Height == 0)
                                    return IntersectIncludingTopBottomBorder(eltOffsetedRect, intersectRect);
                                // Here both rects have area, so only an intersection with positive
                                // width and height counts. Rects sharing only an edge are not
                                // reported.
                                return intersectRect.Width != 0 && intersectRect.Height != 0;

                            case OverlappingDetectionMode.OverlappingBorder:
                                return !intersectRect.IsEmpty();

                            case OverlappingDetectionMode.OverlappingPoint:
                            default:
                                return !intersectRect.IsNull();
                        }
                    }))
                    {
                        yield return element;
                    }
                    continue;
                }

                // In OverlappingAreas mode only surface elements are reported and lines are always
                // skipped.
                if (detectionMode == OverlappingDetectionMode.OverlappingAreas) continue;

                // ... or line element
                Line line = element as Line;
                if (line == null) continue;

                foreach (LineSegmentGraphic segment in LineHelper.EnumerateLineSegmentsAbsCoord(line))
                {
                    if (rects.Any(inputRect =>
                    {
                        Rect intersectRect = inputRect.IntersectRect(elementsOffset.IsEmpty ? segment.GetRect() : segment.GetRect().OffsetRect(elementsOffset));

                        switch (detectionMode)
                        {
                            case OverlappingDetectionMode.OverlappingBorder:
                            case OverlappingDetectionMode.OverlappingBorderExcludingSurfaces:
                                return !intersectRect.IsEmpty();

                            case OverlappingDetectionMode.OverlappingPoint:
                                return !intersectRect.IsNull();
                            default:
                                // OverlappingAreas, or any unlisted mode, never matches a line
                                // segment.
                                return false;
                        }
                    }))
                    {
                        yield return element;
                        // The first matching segment reports the line, so each line is yielded at
                        // most once.
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// Enumerates the elements at a givent point.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="layer">The compare layer.</param>
        /// <param name="excludeEltIds">The excluded elt ids.</param>
        /// <returns>The enumeration of overlapped elements</returns>
        internal IEnumerable<IModelElement> EnumerateElementsAt(Point point, CollisionLayer layer, ICollection<FuplaId> excludeEltIds = null)
        {
            // Page border, if overlap border
            if (!pageRect.Contains(point))
                yield return page;

            var elements = page.EnumerateElements<IDisplayableModelElement>();

            foreach (var element in elements)
            {
                if (element.Layer != layer) continue;
                if (excludeEltIds != null && excludeEltIds.Contains(element.Id)) continue;

                // Surface element
                ISurfaceModelElement surfaceModelElement = element as ISurfaceModelElement;
                if (surfaceModelElement != null)
                {
                    Rect r = surfaceModelElement.BoundingRect;
                    // Points on the rect's border count as inside.
                    if (r.ContainsIncludingBorder(point))
                        yield return element;
                    continue;
                }

                // ... or line element
                Line line = element as Line;
                if (line != null)
                {
                    foreach (LineSegmentGraphic segment in line.EnumerateLineSegmentsAbsCoord())
                    {
                        if (segment.GetRect().ContainsIncludingBorder(point))
                        {
                            yield return element;
                            // One containing segment is enough; break so the line is not yielded
                            // again.
                            break;
                        }
                    }
                }
            }
        }



        private Rect inflateEmptyHeight(Rect rect)
        {
            if (rect.Height != 0)
                return rect;
            // Grows a zero-height rect by one unit above and below, e.g. (4, 10, 6, 0) becomes (4,
            // 9, 6, 2), so a flat rect can still intersect. Rects with any other height are
            // returned unchanged.
            return new Rect(rect.X, rect.Y - 1, rect.Width, rect.Height + 2);
        }

        /// <summary>
        /// Finds the free rectangles from the page.
        /// </summary>
        /// <param name="minSize">The minimum free rectangle size to be included in the enumeration.</param>
        /// <param name="layer">The compare layer.</param>
        /// <param name="useMargin">If set to true, each free rectangle will give the right to put a 1-grid margin elements</param>
        /// <returns>Enumeration of free rectangles</returns>
        internal ICollection<Rect> GetFreeRects(Size minSize, CollisionLayer layer, bool useMargin)
        {
            List<Rect> collectedRects = new List<Rect>();
            // This check uses the size without the margin, so a page can pass it and still yield
            // nothing once the margin is added below.
            if (page.GridWidth < minSize.Width || page.GridHeight < minSize.Height)
                return collectedRects;
            if (useMargin)
                minSize = (Size) (minSize + new Size(2, 2));

            collectedRects.Add(new Rect(0, 0, page.GridWidth, page.GridHeight));

            foreach (var surfaceElt in page.EnumerateElements<ISurfaceModelElement>()
                .Where(elt => ((IDisplayableModelElement) elt).Layer == layer))
            {
                // The free space is narrowed one element at a time. Each step keeps the
                // intersections of the current free rects with the four zones around the element
                // that are still at least minSize.
                collectedRects = GetZonesIntersections(GetFreeZones(surfaceElt.BoundingRect), collectedRects, minSize);
                // Once no free rect of the needed size is left, no later element can make one, so
                // the search ends early.
                if (collectedRects.Count == 0)
                    return collectedRects;
            }

            foreach (var lineElt in page.EnumerateElements<Line>().Where(elt => elt.Layer == layer))
            {
                collectedRects = GetZonesIntersections(GetFreeZones(lineElt), collectedRects, minSize);
                if (collectedRects.Count == 0)
                    return collectedRects;
            }

            return collectedRects;
        }

        private List<Rect> GetZonesIntersections(ICollection<Rect> elementZones, ICollection<Rect> collectedRects, Size minSize)
        {
            var newZones = new List<Rect>();
            foreach (var elementZone in elementZones)
            foreach (var r in collectedRects)
            {
                var intersection = elementZone.IntersectRect(r);
                if (intersection.IsEmpty() || intersection.Width < minSize.Width || intersection.Height < minSize.Height)
                    continue;

                // An intersection already covered by a kept zone is dropped. Only containment is
                // checked, so zones that partly overlap are all kept.
                bool overlap = newZones.Any(newZone => newZone.ContainsIncludingBorder(intersection));
                if (!overlap)
                    newZones.Add(intersection);
            }

            return newZones;
        }

        /// <summary>
        /// Gets the four zones free a rect
        /// </summary>
        /// <param name="elementRect">The element rectangle.</param>
        /// <returns>The 4 free zones rectangles</returns>
        private ICollection<Rect> GetFreeZones(Rect elementRect)
        {
            // Top, right, bottom and left strips of the page that lie fully outside the element
            // rect. The strips overlap at the corners, and any of them can have zero or negative
            // size when the element touches or passes the page edge.
            return new List<Rect>()
            {
                new Rect(0, 0, page.GridWidth, elementRect.Y),
                new Rect(elementRect.Right, 0, page.GridWidth - elementRect.Right, page.GridHeight),
                new Rect(0, elementRect.Bottom, page.GridWidth, page.GridHeight - elementRect.Bottom),
                new Rect(0, 0, elementRect.X, page.GridHeight)
            };
        }

        /// <summary>
        /// Gets the free zones of a line.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <returns>The free zones collection</returns>
        private ICollection<Rect> GetFreeZones(Line line)
        {
            List<Rect> collectedRects = new List<Rect>();
            collectedRects.Add(new Rect(0, 0, page.GridWidth, page.GridHeight));

            // A fixed 2x2 minimum drops the thin zones between close segments while this line's
            // own free area is built. The caller's minSize is applied later.
            Size minSize = new Size(2, 2);
            foreach (var segmentRect in line.EnumerateSegmentsRects())
            {
                var r = segmentRect;
                // Each segment is grown by one on every side, so the free zones keep a gap of one
                // from the line.
                r.Inflate(1, 1);
                var newZones = GetFreeZones(r);
                collectedRects = GetZonesIntersections(newZones, collectedRects, minSize);
            }

            return collectedRects;
        }

        /// <summary>
        /// Gets the page occupied rectangle.
        /// </summary>
        /// <returns>The rectangle covering all page elements</returns>
        internal Rect GetPageOccupiedRect()
        {
            return GetPageOccupiedRect(page);
        }

        /// <summary>
        /// Gets the page occupied rectangle.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <returns>The rectangle covering all page elements</returns>
        internal static Rect GetPageOccupiedRect(FuplaPage page)
        {
            Rect pageOccupiedRect = Rect.Empty;
            foreach(ISurfaceModelElement surfaceElt in page.EnumerateElements<ISurfaceModelElement>())
            {
                // Unlike GetElementsOccupiedRect, this starts the union from Rect.Empty and does
                // not check IsNull first.
                pageOccupiedRect.UnionRect(surfaceElt.BoundingRect);
            }
            foreach(Line line in page.EnumerateElements<Line>())
            {
                pageOccupiedRect.UnionRect(GetLineRect(line));
            }

            return pageOccupiedRect;
        }

        /// <summary>
        /// Gets the elements occupied rectangle.
        /// </summary>
        /// <param name="page">The page containing elements</param>
        /// <returns>The rectangle covering elements. An empty rect if page contains no item</returns>
        internal static Rect GetElementsOccupiedRect(FuplaPage page)
        {
            Rect pageOccupiedRect = Rect.Empty;
            foreach (ISurfaceModelElement surfaceElt in page.EnumerateElements<ISurfaceModelElement>())
            {
                // The first rect replaces the empty start, and the following ones are unioned into
                // it. A page with no elements returns Rect.Empty.
                if (pageOccupiedRect.IsNull())
                    pageOccupiedRect = surfaceElt.BoundingRect;
                else
                    pageOccupiedRect.UnionRect(surfaceElt.BoundingRect);
            }
            foreach (Line line in page.EnumerateElements<Line>())
            {
                if (pageOccupiedRect.IsNull())
                    pageOccupiedRect = GetLineRect(line);
                else
                    pageOccupiedRect.UnionRect(GetLineRect(line));
            }

            return pageOccupiedRect;
        }

        /// <summary>
        /// Gets the line rect (Bounding rectangles of all segments)
        /// </summary>
        /// <param name="line">The line.</param>
        /// <returns>The Bounding rectangle</returns>
        private static Rect GetLineRect(Line line)
        {
            Rect boundingRect = Rect.Empty;
            foreach (var segmentRect in line.EnumerateSegmentsRects())
            {
                // A line with no segments gives Rect.Empty.
                if (boundingRect.IsNull())
                    boundingRect = segmentRect;
                else
                    boundingRect.UnionRect(segmentRect);
            }
            return boundingRect;
        }

        /// <summary>
        /// Intersects rectangle including top and bottom border.
        /// </summary>
        /// <param name="rA">The r a.</param>
        /// <param name="rB">The r b.</param>
        /// <returns>
        ///   <c>true</c> if rectangle intersects with another.
        /// </returns>
        private static bool IntersectIncludingTopBottomBorder(Rect rA, Rect rB)
        {
            // Left and right use a strict test, so rects that only touch at a vertical edge do not
            // count. Top and bottom use <=, so a zero-height segment lying on a horizontal edge
            // still counts as a hit.
            return (rA.Left < rB.Right) && (rB.Left < rA.Right) && (rA.Top <= rB.Bottom) && (rB.Top <= rA.Bottom);
        }
    }
}
