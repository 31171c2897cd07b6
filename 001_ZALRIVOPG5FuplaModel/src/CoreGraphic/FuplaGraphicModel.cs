/*
 * Builds graphic elements for the model elements of one page, keeps them in a cache, and keeps
 * that cache in step with the model's change events before re-raising those events to its own
 * listeners. A static table, filled by scanning the assembly for RelatedModelAttribute, maps each
 * model type to its graphic type, and createGraphicElement instantiates from it.
 * LoadGraphicalElements selects the cached page; later model events only rebuild elements whose
 * page matches it. Each rebuild then inserts crossing bridges into line paths through a sweep over
 * segments, renumbers FBox priorities from the build order, and adds every element those passes
 * touched to the change set sent with ChangedDisplayableElements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.Helpers;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;

namespace ZALRIVO.PG5.Fupla.Model.CoreGraphic
{
    public class FuplaGraphicModel : IFuplaNotifier
    {
        // Data
        private readonly IFuplaModel model;
        /// <summary>
        /// Page whose graphics are in the cache; RefreshGraphicalElements ignores changes to
        /// elements of any other page, and PageLoad skips rebuilding when asked for this page again
        /// without reload.
        /// </summary>
        private FuplaId currentPageId = 0;
        /// <summary>
        /// Cache keyed by the graphic element's Id, holding only graphics of currentPageId;
        /// PageLoad clears and refills it, and the event handlers patch it.
        /// </summary>
        private readonly Dictionary<FuplaId, IGraphicElement> pageGraphicElements = new Dictionary<FuplaId, IGraphicElement>();

        // Notifications
        public event AddedElementsEventHandler AddedElements;
        public event DeletedElementsEventHandler DeletedElements;
        public event UpdatedElementsPropertyEventHandler UpdatedElementsProperty;
        public event MovedElementsEventHandler MovedElements;
        /// <summary>
        /// Carries a map from element id to ChangeType, which after a refresh also holds
        /// GraphicUpdate entries for lines, probes and FBoxes changed as side effects.
        /// </summary>
        public event DisplayableElementsChangeEventHandler ChangedDisplayableElements;

        // Constructors
        public FuplaGraphicModel(IFuplaModel model)
        {
            this.model = model;
            // From here on the model's events drive every cache update; each handler below
            // rebuilds first and re-raises afterwards, so listeners see the new graphics.
            this.model.AddedElements += model_OnAddedElements;
            this.model.DeletedElements += model_OnDeletedElements;
            this.model.UpdatedElementsProperty += model_OnUpdatedElementsProperty;
            this.model.MovedElements += model_OnMovedElements;
            this.model.ChangedDisplayableElements += model_OnChangedDisplayableElements;
        }

        private void model_OnAddedElements(IEnumerable<FuplaId> eltIds)
        {
            // If only one page is involved, maybe elements to update will be displayable (A block)
            FuplaPage eltPage;
            int pageCount = GetPageCount(eltIds, out eltPage);
            // The graphic refresh runs only when no id resolves to a FuplaPage; added pages go
            // straight to AddedElements without touching the cache.
            if (pageCount == 0)
            {
                // Duplicate ids in eltIds make ToDictionary throw ArgumentException.
                IDictionary<FuplaId, ChangeType> changes = eltIds.ToDictionary(id => id, elt => ChangeType.Add);
                changes = ExtendToGraphicInstanciableElements(changes);
                // RefreshGraphicalElements may add GraphicUpdate entries to this dictionary, so
                // the event below carries them too.
                RefreshGraphicalElements(changes);
                // If some elements of displayed page have been added, modify graphical representation
                if (ChangedDisplayableElements != null)
                {
                    ChangedDisplayableElements(changes);
                }
            }

            if (AddedElements != null)
            {
                AddedElements(eltIds);
            }
        }

        private void model_OnDeletedElements(IEnumerable<FuplaId> eltIds)
        {
            // If only one page is involved, maybe elements to update will be displayable (A block)
            FuplaPage eltPage;
            int pageCount = GetPageCount(eltIds, out eltPage);
            if (pageCount == 0)
            {
                IDictionary<FuplaId, ChangeType> changes   = eltIds.ToDictionary(id => id, elt => ChangeType.Delete);
                // An id for which GetAnyElement returns null, and that is not a container's child,
                // is dropped here, so it is neither removed from the cache nor reported below.
                changes = ExtendToGraphicInstanciableElements(changes);
                
                // Suppress to ensure this does not contain other graphic elements
                foreach (var id in changes.Keys)
                {
                    pageGraphicElements.Remove(id);
                }
                // If some elements of displayed page have been deleted, modify graphical representation
                if (changes.Count != 0 && ChangedDisplayableElements != null)
                {
                    ChangedDisplayableElements(changes);
                }
            }

            if (DeletedElements != null)
            {
                DeletedElements(eltIds);
            }
        }

        /// <summary>
        /// Counts the ids that resolve as a FuplaPage and returns the last one found; for ids [page
        /// A, block, page B] it returns 2 with B.
        /// </summary>
        private int GetPageCount(IEnumerable<FuplaId> eltIds, out FuplaPage lastPageFound)
        {
            int page = 0;
            lastPageFound = null;
            foreach(var id in eltIds)
            {
                FuplaPage tmpPage = model.GetAnyElement<FuplaPage>(id);
                if (tmpPage != null)
                {
                    lastPageFound = tmpPage;
                    page++;
                }
            }
            return page;
        }

        private void model_OnUpdatedElementsProperty(IEnumerable<Tuple<FuplaId, CorePropertyTag, int>> eltsInfo)
        {
            // Send updatedElements property for graphic elements
            var changes = new Dictionary<FuplaId, ChangeType>();
            // Where is evaluated lazily, so the ContainsKey test sees the entries added by earlier
            // iterations; three tuples for one id with different tags yield a single Update entry.
            foreach (var info in eltsInfo.Where(info => !changes.ContainsKey(info.Item1)))
            {
                changes.Add(info.Item1, ChangeType.Update);
            }
            RefreshGraphicalElements(changes);
            if (UpdatedElementsProperty != null)
            {
                UpdatedElementsProperty(eltsInfo);
            }
            // Non-empty whenever eltsInfo had entries, since every id is kept whether or not it
            // has a graphic.
            if (changes.Count != 0)
            {
                if (ChangedDisplayableElements != null)
                {
                    ChangedDisplayableElements(changes);
                }
            }
        }

        private void model_OnMovedElements(IEnumerable<FuplaId> eltIds)
        {
            // Moves are forwarded only; no graphic is rebuilt for them here.
            if (MovedElements != null)
            {
                MovedElements(eltIds);
            }
        }

        private void model_OnChangedDisplayableElements(IDictionary<FuplaId, ChangeType> changes)
        {
            changes = ExtendToGraphicInstanciableElements(changes);
            RefreshGraphicalElements(changes);
            if (ChangedDisplayableElements != null)
            {
                ChangedDisplayableElements(changes);
            }
        }

        // Changes must be extended to sub elements (not yet evaluated in graphic)
        private IDictionary<FuplaId, ChangeType> ExtendToGraphicInstanciableElements(IDictionary<FuplaId, ChangeType> changes)
        {
            // Keeps a change only if its element's exact runtime type has a registered graphic
            // type, then adds the displayable children of frames and FBoxes; the first entry for
            // an id wins.
            var newChanges = new Dictionary<FuplaId, ChangeType>();
            foreach (var change in changes)
            {
                var elt = model.GetAnyElement<IModelElement>(change.Key);
                if (elt != null && hasGraphicEquivalent(elt))
                {
                    if (!newChanges.ContainsKey(change.Key))
                    {
                        newChanges.Add(change.Key, change.Value);
                    }
                }
                // Case for frame and FBox
                var container = elt as IFuplaContainer;
                // A container is expanded even when it has no graphic of its own; for an FBox with
                // Update and two displayable children, the result holds the children with Update,
                // plus the FBox if its type is registered.
                if (container != null)
                {
                    foreach (var graphicSubElt in container.EnumerateElements<IDisplayableModelElement>())
                    {
                        if (!newChanges.ContainsKey(graphicSubElt.Id))
                        {
                            // A parent change of None still forces its children to redraw, as
                            // GraphicUpdate.
                            newChanges.Add(graphicSubElt.Id, change.Value == ChangeType.None ? ChangeType.GraphicUpdate : change.Value);
                        }
                    }
                }
            }

            return newChanges;
        }

        /// <summary>
        /// Applies the changes to the cache of the current page and then extends them with the ids
        /// of probes, lines and FBoxes whose graphics had to be rebuilt or altered as a
        /// consequence.
        /// </summary>
        private void RefreshGraphicalElements(IDictionary<FuplaId, ChangeType> changes)
        {
            if (changes.Count == 0)
            {
                return;
            }

            bool probesNeedRefresh = false;
            var context = new InstanciationContext(model, currentPageId);
            var changedElementIds = new HashSet<FuplaId>();
            var linkedLines = new HashSet<Line>();

            foreach (var change in changes)
            {
                // Deletions need no model lookup; the graphic is simply dropped.
                if (change.Value == ChangeType.Delete)
                {
                    pageGraphicElements.Remove(change.Key);
                    continue;
                }

                var page = FuplaContextHelper.GetElementPage(model, change.Key);
                // Elements outside the cached page are skipped, so a change on another page leaves
                // the cache as it is.
                if (page == null || !page.Id.Equals(context.PageId))
                {
                    continue;
                }

                var element = model.GetElement(change.Key);
                if (element == null)
                {
                    continue;
                }

                var displayable = element as IDisplayableModelElement;
                if (displayable != null)
                {
                    var graphicElement = createGraphicElement(displayable, context);
                    if (graphicElement != null)
                    {
                        updatePageGraphicElement(pageGraphicElements, graphicElement);
                    }
                }

                // Probes show the state of connected elements, they must follow their changes
                if (!(element is Probe) && (element is IConnectableModelElement || element is IConnectedModelElement))
                {
                    probesNeedRefresh = true;
                }

                // Lines linked to a changed element must be rebuilt too
                var connectable = element as IConnectableModelElement;
                if (connectable != null)
                {
                    // Collects lines attached to any connection point of the element; lines
                    // already in changes are rebuilt by the main loop, and the HashSet keeps a
                    // line reached from both ends only once.
                    var lines = connectable.ConnectionPoints.EnumerateElements()
                        .SelectMany(cp => cp.ConnectedElements.EnumerateElements<Line>().Where(l => !changes.ContainsKey(l.Id)));
                    foreach (var line in lines)
                    {
                        linkedLines.Add(line);
                    }
                }
            }

            var elementsToRefresh = new List<IModelElement>();
            if (probesNeedRefresh)
            {
                // Every probe of the page is rebuilt, except those already handled in the main
                // loop.
                elementsToRefresh.AddRange(model.EnumerateElements<Probe>(context.PageId).Where(p => !changes.ContainsKey(p.Id)));
            }
            if (linkedLines.Any())
            {
                elementsToRefresh.AddRange(linkedLines);
            }

            foreach (var element in elementsToRefresh)
            {
                // Only these side-effect rebuilds are recorded in changedElementIds; the directly
                // changed elements are already in changes.
                var graphicElement = createGraphicElement(element, context);
                if (graphicElement != null)
                {
                    updatePageGraphicElement(pageGraphicElements, graphicElement);
                    changedElementIds.Add(element.Id);
                }
            }

            // Bridges and priorities are computed over the whole cache, and both passes record the
            // ids they alter.
            FindBridges(pageGraphicElements, changedElementIds);
            SetFBoxesPriority(model, context.PageId, changedElementIds);

            if (changedElementIds.Any())
            {
                foreach (var changedId in changedElementIds.Where(eltId => !changes.ContainsKey(eltId)))
                {
                    // Mutates the caller's dictionary, which is how the event raised after this
                    // call learns about side-effect updates.
                    changes.Add(changedId, ChangeType.GraphicUpdate);
                }
            }
        }

        private static Dictionary<Type, Type> _graphicTypes;

        /// <summary>
        /// Lookup is by exact type, so a subclass of a registered model type has no graphic unless
        /// it is registered itself; two types naming the same ModelType make Add throw, which
        /// surfaces as TypeInitializationException.
        /// </summary>
        static FuplaGraphicModel()
        {
            _graphicTypes = new Dictionary<Type, Type>();
            var assembly = Assembly.GetExecutingAssembly();
            var types = assembly.GetTypes();
            foreach (var type in types)
            {
                var attributes = type.GetCustomAttributes(true).OfType<RelatedModelAttribute>();
                foreach(var attribute in attributes)
                {
                    _graphicTypes.Add(attribute.ModelType, type);
                }
            }
        }

        /// <summary>
        /// The returned KeyCollection is a live view of the cache, so it changes with later events
        /// and page loads.
        /// </summary>
        public ICollection<FuplaId> LoadGraphicalElements(FuplaId pageId, bool reload)
        {
            PageLoad(model, pageId, reload);
            return pageGraphicElements.Keys;
        }

        public IGraphicElement GetGraphicalElement(FuplaId eltId)
        {
            IGraphicElement element;
            if (!pageGraphicElements.TryGetValue(eltId, out element))
            {
                return null;
            }
            return element;
        }

        /// <summary>
        /// Lazy iterator: the cache is read when the caller enumerates, and ids without a graphic
        /// are silently skipped.
        /// </summary>
        public IEnumerable<IGraphicElement> GetGraphicalElements(IEnumerable<FuplaId> elementIds)
        {
            foreach (var elementId in elementIds)
            {
                IGraphicElement graphicElt;
                if (pageGraphicElements.TryGetValue(elementId, out graphicElt))
                {
                    yield return graphicElt;
                }
            }
        }

        public void RefreshGraphicalElements(IEnumerable<FuplaId> eltIds)
        {
            // Duplicate ids make ToDictionary throw; with no ids, the refresh returns at once but
            // ChangedDisplayableElements is still raised with an empty map.
            var changes = new Dictionary<FuplaId, ChangeType>(eltIds.ToDictionary(eltId => eltId, eltId => ChangeType.GraphicUpdate));
            RefreshGraphicalElements(changes);
            if (ChangedDisplayableElements != null)
            {
                ChangedDisplayableElements(changes);
            }
        }

        /// <summary>
        /// The context is built from the element's own id rather than currentPageId, and the result
        /// is not stored in the cache.
        /// </summary>
        public IGraphicElement GenerateGraphicElement(IModelElement element)
        {
            var context = new InstanciationContext(model, element.Id);
            return createGraphicElement(element, context);
        }

        private IGraphicElement createGraphicElement(IModelElement element, InstanciationContext context)
        {
            Type type;
            if (!_graphicTypes.TryGetValue(element.GetType(), out type))
            {
                return null;
            }

            // The graphic type needs a public constructor taking the element and the context,
            // otherwise CreateInstance throws MissingMethodException.
            var graphicElement = (IGraphicElement)Activator.CreateInstance(type, element, context);
            return graphicElement;
        }

        private bool hasGraphicEquivalent(IModelElement element)
        {
            Type type;
            return _graphicTypes.TryGetValue(element.GetType(), out type);
        }

        private void PageLoad(IFuplaModel model, FuplaId pageId, bool reload)
        {
            // With reload false, a repeated load of the current page keeps the existing cache.
            if (!reload && currentPageId.Equals(pageId))
            {
                return;
            }
            pageGraphicElements.Clear();

            var context = new InstanciationContext(model, pageId);

            // WARNING - Two pass process
            // Create probe before connectable elements
            // Indeed, probe cells shapes are shared between the graphic circle (IOElement)  and graphic link (if connected and active)
            // Graphic link is drawn by IOElement (see the property IsLogicalElement)
            var pageElements = model.EnumerateElements<IModelElement>(pageId).ToList();

            foreach (var element in pageElements.Where(elt => elt is IConnectableModelElement))
            {
                var graphicElement = createGraphicElement(element, context);
                if (graphicElement != null)
                {
                    // Add throws if two elements produce graphics with the same Id.
                    pageGraphicElements.Add(graphicElement.Id, graphicElement);
                }
            }

            foreach (var element in pageElements.Where(elt => !(elt is IConnectableModelElement)))
            {
                var graphicElement = createGraphicElement(element, context);
                if (graphicElement != null)
                {
                    pageGraphicElements.Add(graphicElement.Id, graphicElement);
                }
            }
            // A null set means no ids are recorded, since a full load reports nothing as changed.
            FindBridges(pageGraphicElements, null);
            SetFBoxesPriority(this.model, pageId, null);

            // Set only after the cache is rebuilt, so RefreshGraphicalElements compares against
            // the loaded page.
            currentPageId = pageId;
        }

        /// <summary>
        /// Marks each point where a vertical line segment crosses a horizontal one without sharing
        /// an endpoint by inserting a bridge point into the horizontal line's path; bridge points
        /// that no longer match a crossing are removed afterwards.
        /// </summary>
        private void FindBridges(Dictionary<FuplaId, IGraphicElement> graphicElements, ISet<FuplaId> changedElementIds)
        {
            // sweep down algorithm
            var bridgeSweepEvents = new List<BridgeSweepEvent>();
            var secondPassLinks = new Dictionary<LinkedListNode<PointGraphic>, FuplaId>();

            foreach (var line in graphicElements.Select(element => element.Value).OfType<LineGraphic>())
            {
                // pt1 is the start of the current segment; bridge points are skipped, so a segment
                // spans across them from one real point to the next.
                var pt1 = line.Path.First;
                for (var pt2 = pt1; pt2.Next != null; pt2 = pt2.Next)
                {
                    var pt3 = pt2.Next;
                    if (!pt3.Value.IsBridge)
                    {
                        // Ignore segments created in a previous pass
                        var bridgeSegment = new BridgeSegment(pt1, pt3, line);
                        // Equal X gives a vertical segment, queued as one event and handled by the
                        // query branch of the sweep.
                        if (pt1.Value.Point.X == pt3.Value.Point.X)
                        {
                            bridgeSweepEvents.Add(new BridgeSweepEvent(pt1.Value.Point, bridgeSegment));
                        }
                        else
                        {
                            // The left-end flag goes to the endpoint with the smaller X; for
                            // (10,5) to (2,5), the event at (10,5) gets false and the one at (2,5)
                            // gets true.
                            bridgeSweepEvents.Add(new BridgeSweepEvent(pt1.Value.Point, bridgeSegment,
                                bridgeSegment.Pt1.Value.Point.X <= bridgeSegment.Pt2.Value.Point.X));
                            bridgeSweepEvents.Add(new BridgeSweepEvent(pt3.Value.Point, bridgeSegment,
                                bridgeSegment.Pt2.Value.Point.X < bridgeSegment.Pt1.Value.Point.X));
                        }
                        pt1 = pt3;
                    }
                    else
                    {
                        // Every existing bridge is queued for removal and survives only if the
                        // sweep finds its crossing again.
                        secondPassLinks.Add(pt3, line.Id);
                    }
                }
            }

            bridgeSweepEvents.Sort();

            var range = new BridgeSegmentRangeSet();

            foreach (var bridgeSweepEvent in bridgeSweepEvents)
            {
                if (bridgeSweepEvent.IsLeftEndPoint && bridgeSweepEvent.EventType == EventType.HSegment )
                {
                    // Horizontal segments are active between their left and right end events.
                    range.Add(bridgeSweepEvent.Segment);
                }
                else if (!bridgeSweepEvent.IsLeftEndPoint && bridgeSweepEvent.EventType == EventType.HSegment )
                {
                    range.Remove(bridgeSweepEvent.Segment);
                }
                else
                {
                    var bottom = Math.Min(bridgeSweepEvent.Segment.Pt1.Value.Point.Y, bridgeSweepEvent.Segment.Pt2.Value.Point.Y);
                    var top = Math.Max(bridgeSweepEvent.Segment.Pt1.Value.Point.Y, bridgeSweepEvent.Segment.Pt2.Value.Point.Y);
                    // Active horizontal segments whose Y lies between the vertical segment's ends
                    // are crossing candidates.
                    var intersectingSegments = range.GetViewBetween(bottom, top);
                    foreach (var segmentNode in intersectingSegments)
                    {
                        foreach (var segment in segmentNode.Segments)
                        {
                            // Condition created to restrict walking if more than 2 connections
                            if (!segment.Pt1.Value.Point.Equals(bridgeSweepEvent.Segment.Pt1.Value.Point)
                                && !segment.Pt2.Value.Point.Equals(bridgeSweepEvent.Segment.Pt1.Value.Point)
                                && !segment.Pt1.Value.Point.Equals(bridgeSweepEvent.Segment.Pt2.Value.Point)
                                && !segment.Pt2.Value.Point.Equals(bridgeSweepEvent.Segment.Pt2.Value.Point)
                                )
                            {
                                // The crossing point takes the vertical segment's X and the
                                // horizontal segment's Y.
                                var intersection = new PointGraphic(new Point(bridgeSweepEvent.Pt.X, segment.Pt1.Value.Point.Y), true);
                                // Insert into path
                                if (segment.Pt1.Value.Point.X < segment.Pt2.Value.Point.X)
                                {
                                    var prevElement = segment.Pt2.Previous;
                                    // An existing bridge at the same point is kept by taking it
                                    // off the removal list, and no duplicate is inserted; continue
                                    // moves to the next segment.
                                    if (prevElement.Value.IsBridge && prevElement.Value.Point.Equals(intersection.Point))
                                    {
                                        secondPassLinks.Remove(prevElement);
                                        continue;
                                    }
                                    else
                                    {
                                        segment.Line.Path.AddBefore(segment.Pt2, intersection);
                                        if (changedElementIds != null)
                                        {
                                            changedElementIds.Add(segment.Line.Id);
                                        }
                                    }
                                }
                                else
                                {
                                    var nextElement = segment.Pt1.Next;
                                    if (nextElement.Value.IsBridge && nextElement.Value.Point.Equals(intersection.Point))
                                    {
                                        secondPassLinks.Remove(nextElement);
                                        continue;
                                    }
                                    else
                                    {
                                        segment.Line.Path.AddAfter(segment.Pt1, intersection);
                                        if (changedElementIds != null)
                                        {
                                            changedElementIds.Add(segment.Line.Id);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            foreach (var iterator in secondPassLinks)
            {
                // Remaining entries are bridges whose crossing no longer exists; removing them
                // changes the path, so the line id is recorded.
                iterator.Key.List.Remove(iterator.Key);
                if (changedElementIds != null)
                {
                    changedElementIds.Add(iterator.Value);
                }
            }
            secondPassLinks.Clear();
        }

        private void SetFBoxesPriority(IFuplaModel model, FuplaId pageId, ISet<FuplaId> changedElementIds)
        {
            // FBoxes get priorities 1, 2, 3 and so on in build order; an FBox without a cached
            // graphic is skipped without using a number, so for order [A, B missing, C] A gets 1
            // and C gets 2.
            List<FBox> orderedFBoxes = CompilerHelper.GetFBoxBuildOrder(model, pageId).ToList();
            if (orderedFBoxes.Any())
            {
                int priority = 0;
                foreach (var fBox in orderedFBoxes)
                {
                    IGraphicElement elt;
                    if(pageGraphicElements.TryGetValue(fBox.Id, out elt))
                    {
                        // The cache entry for an FBox id is cast to FBoxGraphic and throws
                        // InvalidCastException if it is another graphic type.
                        var graphicFBox = (FBoxGraphic)elt;
                        graphicFBox.Priority = ++priority;
                        if (changedElementIds != null)
                        {
                            changedElementIds.Add(fBox.Id);
                        }
                    }
                }
            }
            else // Degroup mode
            {
                // With no build order, every cached FBox graphic gets -1; in the ordered branch,
                // FBox graphics not in the order keep their earlier priority.
                foreach (var graphicFBox in pageGraphicElements.Values.Where(elt => elt is FBoxGraphic).Cast<FBoxGraphic>())
                {
                    graphicFBox.Priority = -1;
                    if (changedElementIds != null)
                    {
                        changedElementIds.Add(graphicFBox.Id);
                    }
                }
            }
        }

        private void updatePageGraphicElement(Dictionary<FuplaId, IGraphicElement> pageGraphicElts, IGraphicElement graphicElt)
        {
            // Replaces the entry for an existing Id or adds a new one, so a rebuilt graphic always
            // supersedes the old one.
            if (pageGraphicElts.ContainsKey(graphicElt.Id))
            {
                pageGraphicElts[graphicElt.Id] = graphicElt;
                return;
            }
            // Add new 
            pageGraphicElts.Add(graphicElt.Id, graphicElt);
        }
    }
}
