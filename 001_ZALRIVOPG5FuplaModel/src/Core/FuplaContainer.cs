/*
 * Maintains an ordered tree of model elements. Each container keeps its direct children plus an
 * index that maps every deeper descendant id to the direct child through which it is reached, so
 * lookups, inserts, moves, removals and deletions are routed down one level at a time until the
 * owning container handles them. Attaching a child subscribes this container to the child's change
 * events, and child containers also report their own additions and removals upward so every
 * ancestor can keep its index current. Changes reach listeners as added, deleted, moved or
 * property events or, for page-content elements, as a keyed displayable-change map. A stack of
 * event modes set through EnableEvents decides whether each change is raised at once, buffered and
 * merged until emission resumes, or dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Model.Core.Serialization;
using ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling;
using ZALRIVO.PG5.Fupla.Model.Helpers;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
    public class FuplaContainer : PropertyContainer, IFuplaContainer, ISymbolsContainer, INetworkLabelsContainer, IMacroIdContainer, IModelElement, IConnected
    {
        #region Private attributes

        /// <summary>
        /// Buffers filled only while the current events mode is Suspend. They stay null until
        /// EnableEvents first makes Suspend current, and a deep copy resets them to null. Added and
        /// deleted ids cancel each other per id, so after an add followed by a delete only the
        /// deleted set holds the id.
        /// </summary>
        private HashSet<FuplaId> _addedElements = null;
        private HashSet<FuplaId> _deletedElements = null;
        private HashSet<Tuple<FuplaId, CorePropertyTag, int>> _updatedProperties = null;
        private HashSet<FuplaId> _movedElements = null;
        private HashSet<FuplaId> _movedEltsPosition = null;
        /// <summary>
        /// Holds one merged change per page-content element id while suspended;
        /// NotifierOnChangedDisplayableElements folds each incoming change into the stored one
        /// instead of queueing both.
        /// </summary>
        private Dictionary<FuplaId, ChangeType> _changedDisplayableElements = null;


        #endregion

        #region Events

        /// <summary>
        /// Internal channel for keeping indexes in step, separate from the public change events. A
        /// child container raises it after its own index is updated, so each ancestor that
        /// subscribed through ConnectEvents(FuplaContainer) can index the new element in turn. The
        /// delegate lives in a private field so the handler can invoke it directly and DeepCopy can
        /// clear it.
        /// </summary>
        internal delegate void AddedContainerElementsEventHandler(IModelElement element, FuplaId containerId);
        private AddedContainerElementsEventHandler AddedContainerElementsEvent = null;
        internal event AddedContainerElementsEventHandler AddedContainerElements
        {
            add
            {
                AddedContainerElementsEvent = (AddedContainerElementsEventHandler)System.Delegate.Combine(AddedContainerElementsEvent, value);
            }
            remove
            {
                AddedContainerElementsEvent = (AddedContainerElementsEventHandler)System.Delegate.Remove(AddedContainerElementsEvent, value);
            }
        }

        /// <summary>
        /// Counterpart raised after a child container has dropped an element and its descendants
        /// from its index, letting every ancestor drop the same ids.
        /// </summary>
        internal delegate void DeletedContainerElementsEventHandler(IModelElement element, FuplaId containerId);
        private DeletedContainerElementsEventHandler DeletedContainerElementsEvent = null;
        internal event DeletedContainerElementsEventHandler DeletedContainerElements
        {
            add
            {
                DeletedContainerElementsEvent = (DeletedContainerElementsEventHandler)System.Delegate.Combine(DeletedContainerElementsEvent, value);
            }
            remove
            {
                DeletedContainerElementsEvent = (DeletedContainerElementsEventHandler)System.Delegate.Remove(DeletedContainerElementsEvent, value);
            }
        }

        /// <summary>
        /// Subscribes this container to a child container's internal add and remove notifications.
        /// insertElement calls it for each FuplaContainer child and removeElement undoes it, so
        /// index updates made at any depth travel up the whole parent chain.
        /// </summary>
        private void ConnectEvents(FuplaContainer container)
        {
            container.AddedContainerElements += new AddedContainerElementsEventHandler(container_OnAddedContainerElements);
            container.DeletedContainerElements += new DeletedContainerElementsEventHandler(container_OnDeletedContainerElements);
        }

        /// <summary>
        /// Removing freshly created delegates works because delegate equality compares target
        /// object and method, so these remove exactly the instances ConnectEvents added.
        /// </summary>
        private void DisconnectEvents(FuplaContainer container)
        {
            container.AddedContainerElements -= new AddedContainerElementsEventHandler(container_OnAddedContainerElements);
            container.DeletedContainerElements -= new DeletedContainerElementsEventHandler(container_OnDeletedContainerElements);
        }

        /// <summary>
        /// containerId is the container that directly received the element. When that is this
        /// container, the element is a direct child held in _childElements, so its own id is not
        /// indexed and its descendants map to it. Otherwise the element and its descendants map to
        /// the direct child leading to containerId. Example: root R holds C, which holds P;
        /// inserting X into P indexes nothing for X in P, adds X to C mapped to P, and adds X to R
        /// mapped to C, since R already maps P to C.
        /// </summary>
        private void container_OnAddedContainerElements(IModelElement element, FuplaId containerId)
        {
            IModelElement container = null;
            if (!containerId.Equals(Id))
            {
                // When neither lookup finds containerId, the method returns before indexing and
                // before raising the event, so the ancestors above also never index the element.
                if (!_childElements.TryGetElement(containerId, out container) && !_index.TryGetValue(containerId, out container))
                {
                    return;
                }
            }
            else
            {
                container = element;
            }

            if (!containerId.Equals(Id))
            {
                // Dictionary.Add throws when the id is already a key, so each element id must be
                // unique within the whole subtree held by this container.
                _index.Add(element.Id, container);
            }

            if (container != null)
            {
                // An added container brings its existing subtree along. This class's
                // EnumerateElements skips deleted children and their contents, so those ids are
                // not indexed.
                IFuplaContainer fuplaEltContainer = element as IFuplaContainer;
                if (fuplaEltContainer != null)
                {
                    foreach (IModelElement elt in fuplaEltContainer.EnumerateElements<IModelElement>())
                    {
                        _index.Add(elt.Id, container);
                    }
                }
            }

            // Forwarded with the original containerId, so the parent resolves its own route to
            // that same container.
            if (AddedContainerElementsEvent != null)
            {
                AddedContainerElementsEvent(element, containerId);
            }
        }

        /// <summary>
        /// Mirror of the add handler. The element's own id is removed only when it sat below a
        /// direct child, then its non-deleted descendants are removed, and the call is passed
        /// upward. Dictionary.Remove ignores ids that are absent.
        /// </summary>
        private void container_OnDeletedContainerElements(IModelElement element, FuplaId containerId)
        {
            if (!containerId.Equals(Id))
            {
                _index.Remove(element.Id);
            }

            IFuplaContainer container = element as IFuplaContainer;
            if (container != null)
            {
                foreach (IModelElement elt in container.EnumerateElements<IModelElement>())
                {
                    _index.Remove(elt.Id);
                }
            }

            if (DeletedContainerElementsEvent != null)
            {
                DeletedContainerElementsEvent(element, containerId);
            }
        }

        /// <summary>
        /// Public change events. They are raised only while the current mode is Emit; notifications
        /// from children and from this container's own operations pass through the same mode check
        /// in the handlers below.
        /// </summary>
        public event AddedElementsEventHandler AddedElements;

        public event DeletedElementsEventHandler DeletedElements;
        public event UpdatedElementsPropertyEventHandler UpdatedElementsProperty;
        public event MovedElementsEventHandler MovedElements;
        public event DisplayableElementsChangeEventHandler ChangedDisplayableElements;

        /// <summary>
        /// Relays a child's public change events into this container's handlers. A child's change
        /// is therefore raised, buffered or dropped here according to this container's own mode,
        /// independently of the mode the child is in.
        /// </summary>
        protected virtual void ConnectEvents(IFuplaNotifier notifier)
        {
            notifier.AddedElements += new AddedElementsEventHandler(notifier_OnAddedElements);
            notifier.DeletedElements += new DeletedElementsEventHandler(notifier_OnDeletedElements);
            notifier.UpdatedElementsProperty += new UpdatedElementsPropertyEventHandler(notifier_OnUpdatedElementsProperty);
            notifier.MovedElements += new MovedElementsEventHandler(notifier_OnMovedElements);
            notifier.ChangedDisplayableElements += new DisplayableElementsChangeEventHandler(NotifierOnChangedDisplayableElements);
        }

        protected virtual void DisconnectEvents(IFuplaNotifier notifier)
        {
            notifier.AddedElements -= new AddedElementsEventHandler(notifier_OnAddedElements);
            notifier.DeletedElements -= new DeletedElementsEventHandler(notifier_OnDeletedElements);
            notifier.UpdatedElementsProperty -= new UpdatedElementsPropertyEventHandler(notifier_OnUpdatedElementsProperty);
            notifier.MovedElements -= new MovedElementsEventHandler(notifier_OnMovedElements);
            notifier.ChangedDisplayableElements -= new DisplayableElementsChangeEventHandler(NotifierOnChangedDisplayableElements);
        }

        /// <summary>
        /// Splits newly added or restored elements by RelatesToPageContent. Page-content elements
        /// go out as ChangeType.Add entries in one displayable-change map, the rest as one id list
        /// through the added handler. The plain id list is sent before the map, and an element
        /// repeated in the input makes Dictionary.Add throw.
        /// </summary>
        private void notifyAddedElements(IEnumerable<IModelElement> elements)
        {
            Dictionary<FuplaId, ChangeType> displayableEltsChange = new Dictionary<FuplaId, ChangeType>();
            List<FuplaId> notDisplayableElts = new List<FuplaId>();
            foreach (IModelElement elt in elements)
            {
                if (elt.RelatesToPageContent)
                {
                    displayableEltsChange.Add(elt.Id, ChangeType.Add);
                }
                else
                {
                    notDisplayableElts.Add(elt.Id);
                }
            }
            if (notDisplayableElts.Count > 0)
            {
                notifier_OnAddedElements(notDisplayableElts);
            }
            if (displayableEltsChange.Count > 0)
            {
                NotifierOnChangedDisplayableElements(displayableEltsChange);
            }
        }

        /// <summary>
        /// Same split for deleted elements, with page-content elements tagged ChangeType.Delete.
        /// </summary>
        private void notifyDeletedElements(IEnumerable<IModelElement> elements)
        {
            Dictionary<FuplaId, ChangeType> displayableEltsChange = new Dictionary<FuplaId, ChangeType>();
            List<FuplaId> notDisplayableElts = new List<FuplaId>();
            foreach (IModelElement elt in elements)
            {
                if (elt.RelatesToPageContent)
                {
                    displayableEltsChange.Add(elt.Id, ChangeType.Delete);
                }
                else
                {
                    notDisplayableElts.Add(elt.Id);
                }
            }
            if (notDisplayableElts.Count > 0)
            {
                notifier_OnDeletedElements(notDisplayableElts);
            }
            if (displayableEltsChange.Count > 0)
            {
                NotifierOnChangedDisplayableElements(displayableEltsChange);
            }
        }

        /// <summary>
        /// A move of a page-content element is reported as a displayable Update; any other element
        /// produces a one-id moved notification.
        /// </summary>
        private void notifyMovedElement(IModelElement element)
        {
            if (element.RelatesToPageContent)
            {
                Dictionary<FuplaId, ChangeType> displayableEltsChange = new Dictionary<FuplaId, ChangeType> { { element.Id, ChangeType.Update } };
                NotifierOnChangedDisplayableElements(displayableEltsChange);
            }
            else
            {
                List<FuplaId> movedElts = new List<FuplaId> { element.Id };
                notifier_OnMovedElements(movedElts);
            }
        }

        /// <summary>
        /// Entry point for added ids coming from children and from this container. Emit raises
        /// AddedElements at once. Suspend records each id and drops a pending deletion of the same
        /// id, so the later of add and delete wins. Discard lands in default and drops them. The
        /// Suspend branch relies on EnableEvents having created the buffers.
        /// </summary>
        private void notifier_OnAddedElements(IEnumerable<FuplaId> eltIds)
        {
            EventsMode mode = currentEventsMode;
            switch (mode)
            {
                case EventsMode.Emit:
                    if (AddedElements != null)
                    {
                        AddedElements(eltIds);
                    }
                    break;
                case EventsMode.Suspend:
                    foreach (FuplaId id in eltIds)
                    {
                        _deletedElements.Remove(id);
                        _addedElements.Add(id);
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Mirror for deletions: a pending addition of the same id is dropped and the deletion is
        /// recorded instead.
        /// </summary>
        private void notifier_OnDeletedElements(IEnumerable<FuplaId> eltIds)
        {
            EventsMode mode = currentEventsMode;
            switch (mode)
            {
                case EventsMode.Emit:
                    if (DeletedElements != null)
                    {
                        DeletedElements(eltIds);
                    }
                    break;
                case EventsMode.Suspend:
                    foreach (FuplaId id in eltIds)
                    {
                        _addedElements.Remove(id);
                        _deletedElements.Add(id);
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Property updates buffer as (element id, property tag, item id) tuples. The set keeps one
        /// entry per identical tuple, so repeated updates of the same item while suspended are
        /// emitted once.
        /// </summary>
        private void notifier_OnUpdatedElementsProperty(IEnumerable<Tuple<FuplaId, CorePropertyTag, int>> eltsInfo)
        {
            EventsMode mode = currentEventsMode;
            switch (mode)
            {
                case EventsMode.Emit:
                    if (UpdatedElementsProperty != null)
                    {
                        UpdatedElementsProperty(eltsInfo);
                    }
                    break;
                case EventsMode.Suspend:
                    foreach (Tuple<FuplaId, CorePropertyTag, int> info in eltsInfo)
                    {
                        _updatedProperties.Add(info);
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Protected so derived containers can report their own page-content changes through the
        /// same mode check. While suspended it merges each change into the one already stored for
        /// that element id.
        /// </summary>
        protected void NotifierOnChangedDisplayableElements(IDictionary<FuplaId, ChangeType> changes)
        {
            switch (currentEventsMode)
            {
                case EventsMode.Emit:
                    if (ChangedDisplayableElements != null)
                    {
                        ChangedDisplayableElements(changes);
                    }
                    break;
                case EventsMode.Suspend:
                    // Merge rules for an id already pending. An incoming Add cancels a pending
                    // Delete and replaces a pending Update. An incoming Delete cancels a pending
                    // Add and replaces a pending Update. A repeated Add or Delete, and any
                    // incoming Update, leave the stored value alone. Example: Delete then Add of
                    // id 7 removes the entry, so nothing is emitted for 7; Add then Update keeps
                    // Add.
                    ChangeType cumulatedTypeForAnElement;
                    foreach (var change in changes)
                    {
                        if (!_changedDisplayableElements.TryGetValue(change.Key, out cumulatedTypeForAnElement))
                        {
                            _changedDisplayableElements.Add(change.Key, change.Value);
                        }
                        else
                        {
                            switch (change.Value)
                            {
                                case ChangeType.Add:
                                    switch (cumulatedTypeForAnElement)
                                    {
                                        case ChangeType.Delete:
                                            _changedDisplayableElements.Remove(change.Key);
                                            break;
                                        case ChangeType.Update:
                                            _changedDisplayableElements.Remove(change.Key);
                                            _changedDisplayableElements.Add(change.Key, change.Value);
                                            break;
                                        default:
                                            break;
                                    }
                                    break;
                                case ChangeType.Delete:
                                    switch (cumulatedTypeForAnElement)
                                    {
                                        case ChangeType.Delete:
                                            break;
                                        case ChangeType.Add:
                                            _changedDisplayableElements.Remove(change.Key);
                                            break;
                                        case ChangeType.Update:
                                            _changedDisplayableElements.Remove(change.Key);
                                            _changedDisplayableElements.Add(change.Key, change.Value);
                                            break;
                                        default:
                                            break;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    break;

                default:
                    break;
            }

        }

        /// <summary>
        /// Moved ids are buffered in a set, so several moves of one element while suspended are
        /// emitted once.
        /// </summary>
        private void notifier_OnMovedElements(IEnumerable<FuplaId> eltIds)
        {
            EventsMode mode = currentEventsMode;
            switch (mode)
            {
                case EventsMode.Emit:
                    if (MovedElements != null)
                    {
                        MovedElements(eltIds);
                    }
                    break;
                case EventsMode.Suspend:
                    foreach (FuplaId id in eltIds)
                    {
                        _movedElements.Add(id);
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Every single-property change of a child is passed into the shared property handler,
        /// where mode and buffering apply.
        /// </summary>
        protected virtual void ConnectEvents(IPropertyContainer propertyContainer)
        {
            propertyContainer.UpdatedProperty += new UpdatedPropertyEventHandler(propertyContainer_OnUpdatedProperty);
        }

        protected virtual void DisconnectEvents(IPropertyContainer propertyContainer)
        {
            propertyContainer.UpdatedProperty -= new UpdatedPropertyEventHandler(propertyContainer_OnUpdatedProperty);
        }

        protected virtual void ConnectEvents(IPositionableModelElement positionableElement)
        {
            positionableElement.MovedPosition += new MovedPositionEventHandler(positionable_OnMovedPosition);
        }

        protected virtual void DisconnectEvents(IPositionableModelElement positionableElement)
        {
            positionableElement.MovedPosition -= new MovedPositionEventHandler(positionable_OnMovedPosition);
        }

        /// <summary>
        /// Position, stretch and path changes of child elements are all reported as
        /// ChangeType.Update displayable changes.
        /// </summary>
        private void positionable_OnMovedPosition(FuplaId elementId)
        {
            Dictionary<FuplaId, ChangeType> displayableEltsChange = new Dictionary<FuplaId, ChangeType> { { elementId, ChangeType.Update } };
            NotifierOnChangedDisplayableElements(displayableEltsChange);
        }

        protected virtual void ConnectEvents(IStretchableModelElement stretchableElement)
        {
            stretchableElement.Stretched += new StretchedEventHandler(stretchable_OnStretched);
        }

        protected virtual void DisconnectEvents(IStretchableModelElement stretchableElement)
        {
            stretchableElement.Stretched -= new StretchedEventHandler(stretchable_OnStretched);
        }

        protected virtual void ConnectEvents(IVectorized vectorizedElt)
        {
            vectorizedElt.UpdatedPath += new UpdatedPathEventHandler(vectorized_OnUpdatedPath);
        }

        protected virtual void DisconnectEvents(IVectorized vectorizedElt)
        {
            vectorizedElt.UpdatedPath -= new UpdatedPathEventHandler(vectorized_OnUpdatedPath);
        }

        private void stretchable_OnStretched(FuplaId elementId)
        {
            Dictionary<FuplaId, ChangeType> displayableEltsChange = new Dictionary<FuplaId, ChangeType> { { elementId, ChangeType.Update } };
            NotifierOnChangedDisplayableElements(displayableEltsChange);
        }

        /// <summary>
        /// Wraps one change in a single-item list so the shared list-based handler can apply the
        /// mode and buffering.
        /// </summary>
        private void propertyContainer_OnUpdatedProperty(FuplaId elementId, CorePropertyTag property, int itemId)
        {
            notifier_OnUpdatedElementsProperty(new List<Tuple<FuplaId, CorePropertyTag, int>> { new Tuple<FuplaId, CorePropertyTag, int>(elementId, property, itemId) });
        }

        private void vectorized_OnUpdatedPath(FuplaId elementId)
        {
            Dictionary<FuplaId, ChangeType> displayableEltsChange = new Dictionary<FuplaId, ChangeType> { { elementId, ChangeType.Update } };
            NotifierOnChangedDisplayableElements(displayableEltsChange);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Set by insertElement when an element is attached and cleared by removeElement. Every
        /// routed operation starts from it to find the container that directly holds an element.
        /// </summary>
        public FuplaId ParentId { get; set; }

        /// <summary>
        /// A plain container counts as non-page content, so its own additions, deletions and moves
        /// travel through AddedElements, DeletedElements and MovedElements rather than through the
        /// displayable-change map.
        /// </summary>
        public virtual bool RelatesToPageContent
        {
            get { return false; }
        }

        /// <summary>
        /// A null subset means every child is copied, subject only to the page rule.
        /// </summary>
        public virtual IModelElement DeepCopy(DeepCopyContext context)
        {
            return DeepCopy(null, context);
        }

        /// <summary>
        /// Starts from a shallow copy of this container, then rebuilds its children and index by
        /// deep-copying the selected children and attaching each copy through AddElement. That call
        /// re-creates the subscriptions and index entries for the copy.
        /// </summary>
        internal virtual IModelElement DeepCopy(ICollection<FuplaId> elementIdsSubSet, DeepCopyContext context)
        {
            // Create containerCopy
            FuplaContainer containerCopy = (FuplaContainer)DeepCopy();

            // Remove event managing
            containerCopy.AddedContainerElementsEvent = null;
            // The shallow copy must not keep this container's subscribers, buffers or events mode.
            // Otherwise events from the copy would reach listeners of the original.
            containerCopy.DeletedContainerElementsEvent = null;
            containerCopy.AddedElements = null;
            containerCopy.DeletedElements = null;
            containerCopy.UpdatedElementsProperty = null;
            containerCopy.MovedElements = null;
            containerCopy.ChangedDisplayableElements = null;
            containerCopy._addedElements = null;
            containerCopy._deletedElements = null;
            containerCopy._updatedProperties = null;
            containerCopy._movedElements = null;
            containerCopy._movedEltsPosition = null;
            containerCopy._changedDisplayableElements = null;
            // An empty stack makes the copy start in Emit mode.
            containerCopy.eventsModeStack = new Stack<EventsMode>();

            // Create new child element collection
            containerCopy._childElements = new ModelElementCollection();

            // Create new child element index
            containerCopy._index = new Dictionary<FuplaId, IModelElement>();

            // Create element ids subset, if necessary
            HashSet<FuplaId> subsetEltIds = null;
            // For each indexed descendant whose id is in the subset, takes the id of the direct
            // child leading to it, so a child container is copied whenever something requested
            // lies inside it. Example: subset {X} with X indexed under C yields {C}; C is copied,
            // and its own recursive call keeps only X plus internal elements.
            if (elementIdsSubSet != null)
            {
                subsetEltIds = new HashSet<FuplaId>(_index.Where(kvp => elementIdsSubSet.Contains(kvp.Key)).Select(kvp => kvp.Value.Id));
            }

            // Map new child element collection and index
            Dictionary<ConnectionPoint, ConnectionPoint> connectionPointsMap = new Dictionary<ConnectionPoint, ConnectionPoint>();
            foreach (IModelElement child in _childElements)
            {
                // Model-internal children are always copied, whatever the subset says.
                bool ctxtEltMustBeDuplicated = elementIdsSubSet == null || child.IsModelInternal ||
                                               elementIdsSubSet.Contains(child.Id) || subsetEltIds.Contains(child.Id);
                if (ctxtEltMustBeDuplicated)
                {
                    // Pages are skipped unless context.CopyChildPages is set, even when the subset
                    // names them.
                    bool elementIsPage = (child is FuplaPage);
                    bool mustCopyPage = context.CopyChildPages;
                    if (!elementIsPage || mustCopyPage)
                    {
                        // This element must be copied
                        FuplaContainer childContainer = child as FuplaContainer;
                        // Nested containers recurse with the same subset, while other elements
                        // copy themselves. manageSymbols is false, so the copy registers no
                        // symbol, network label or macro id references here.
                        IModelElement elementCopy = childContainer != null ? childContainer.DeepCopy(elementIdsSubSet, context) : child.DeepCopy(context);
                        containerCopy.AddElement(elementCopy, false);

                        IConnectableModelElement connectableElt = child as IConnectableModelElement;
                        if (connectableElt != null)
                        {
                            IConnectableModelElement connectableEltCopy = (IConnectableModelElement)elementCopy;
                            // Original and copied connection points are paired by enumeration
                            // order, and only when both sides have the same count; otherwise this
                            // element's points stay out of the map.
                            if (connectableElt.ConnectionPoints.Count == connectableEltCopy.ConnectionPoints.Count)
                            {
                                // Fill connectionPointsMap
                                IEnumerator<ConnectionPoint> enumConnectEltCp = connectableElt.ConnectionPoints.GetEnumerator();
                                IEnumerator<ConnectionPoint> enumConnectEltCopyCp = connectableEltCopy.ConnectionPoints.GetEnumerator();
                                while (enumConnectEltCp.MoveNext() && enumConnectEltCopyCp.MoveNext())
                                {
                                    connectionPointsMap.Add(enumConnectEltCp.Current, enumConnectEltCopyCp.Current);

                                }
                            }
                        }
                    }
                }
            }

            // Each non-deleted IConnected child of the copy receives the map, including nested
            // container copies that pass it to their own children, so references to original
            // points are redirected to the copied ones.
            if (connectionPointsMap.Count > 0)
            {
                // Update connection points
                foreach (IConnected eltToUpdate in containerCopy.EnumerateChildElements<IConnected>())
                {
                    eltToUpdate.UpdateConnectionPoints(connectionPointsMap);
                }
            }

            return containerCopy;
        }

        /// <summary>
        /// The reference id 0 serves as no reference. When no child has that id, insertElement
        /// appends at the end. Listeners are notified only if insertion succeeded.
        /// </summary>
        public virtual bool AddElement(IModelElement newElement, bool manageSymbols = true)
        {
            bool added = insertElement(Id, ElementInsertionType.After, (FuplaId)0, newElement, manageSymbols);
            if (added)
            {
                notifyAddedElements(new List<IModelElement> { newElement });
            }
            return added;
        }

        /// <summary>
        /// Appends into any container of the subtree, found by routing from here. Returns false for
        /// a null id, for a deleted container on the route, or for an id that does not lead to a
        /// FuplaContainer.
        /// </summary>
        public virtual bool AddElement(FuplaId containerId, IModelElement newElement, bool manageSymbols = true)
        {
            if (containerId == null)
                return false;

            bool added = insertElement(containerId, ElementInsertionType.After, (FuplaId)0, newElement, manageSymbols);
            if (added)
            {
                notifyAddedElements(new List<IModelElement> { newElement });
            }
            return added;
        }

        /// <summary>
        /// Uses Before with reference id 0, so when no child has that id the element goes to the
        /// front of the target container.
        /// </summary>
        public virtual bool InsertElement(FuplaId containerId, IModelElement newElement, bool manageSymbols)
        {
            if (containerId == null)
                return false;

            bool added = insertElement(containerId, ElementInsertionType.Before, (FuplaId)0, newElement, manageSymbols);
            if (added)
            {
                notifyAddedElements(new List<IModelElement> { newElement });
            }
            return added;
        }

        /// <summary>
        /// Places the new element right before an existing one, in that element's own possibly
        /// nested container. GetElement finds neither deleted elements nor elements below deleted
        /// containers, so those references lead to false without inserting anything.
        /// </summary>
        public virtual bool InsertElementBefore(FuplaId elementBeforeId, IModelElement newElement, bool manageSymbols = true)
        {
            IModelElement elementBefore = GetElement(elementBeforeId);
            if (elementBefore == null)
                return false;

            bool added = insertElement(elementBefore.ParentId, ElementInsertionType.Before, elementBeforeId, newElement, manageSymbols);
            if (added)
            {
                notifyAddedElements(new List<IModelElement> { newElement });
            }
            return added;
        }

        public virtual bool InsertElementAfter(FuplaId elementAfterId, IModelElement newElement, bool manageSymbols = true)
        {
            IModelElement elementAfter = GetElement(elementAfterId);
            if (elementAfter == null)
                return false;

            bool added = insertElement(elementAfter.ParentId, ElementInsertionType.After, elementAfterId, newElement, manageSymbols);
            if (added)
            {
                notifyAddedElements(new List<IModelElement> { newElement });
            }
            return added;
        }

        /// <summary>
        /// Moves an element to the end of another container. No reference element is passed, so a
        /// target equal to the element's current container yields false. A successful move sends
        /// only the move notification, never added or deleted events.
        /// </summary>
        public bool MoveElement(FuplaId containerId, FuplaId elementToMoveId)
        {
            if (containerId == null)
                return false;

            IModelElement elementToMove = GetElement(elementToMoveId);
            if (elementToMove == null)
                return false;

            bool eltMoved = moveElement(containerId, ElementInsertionType.After, null, elementToMove);
            if (eltMoved)
            {
                notifyMovedElement(elementToMove);
            }
            return eltMoved;
        }

        /// <summary>
        /// Moves the element next to a reference element, into the reference's container; when that
        /// container differs from the current one, the element is detached and reinserted there.
        /// </summary>
        public bool MoveElementBefore(FuplaId elementBeforeId, FuplaId elementToMoveId)
        {
            IModelElement elementBefore = GetElement(elementBeforeId);
            IModelElement elementToMove = GetElement(elementToMoveId);
            if (elementBefore == null || elementToMove == null)
                return false;

            bool eltMoved = moveElement(elementBefore.ParentId, ElementInsertionType.Before, elementBefore, elementToMove);
            if (eltMoved)
            {
                notifyMovedElement(elementToMove);
            }
            return eltMoved;
        }

        public bool MoveElementAfter(FuplaId elementAfterId, FuplaId elementToMoveId)
        {
            IModelElement elementAfter = GetElement(elementAfterId);
            IModelElement elementToMove = GetElement(elementToMoveId);
            if (elementAfter == null || elementToMove == null)
                return false;

            bool eltMoved = moveElement(elementAfter.ParentId, ElementInsertionType.After, elementAfter, elementToMove);
            if (eltMoved)
            {
                notifyMovedElement(elementToMove);
            }
            return eltMoved;
        }

        /// <summary>
        /// Shifts the element one position within its own container; the collection's MoveElementUp
        /// and MoveElementDown decide the result at either end.
        /// </summary>
        public bool MoveElementUp(FuplaId elementToMoveId)
        {
            IModelElement elementToMove = GetElement(elementToMoveId);
            if (elementToMove == null)
                return false;

            bool eltMoved = moveElementInContainer(true, elementToMove);
            if (eltMoved)
            {
                notifyMovedElement(elementToMove);
            }
            return eltMoved;
        }

        public bool MoveElementDown(FuplaId elementToMoveId)
        {
            IModelElement elementToMove = GetElement(elementToMoveId);
            if (elementToMove == null)
                return false;

            bool eltMoved = moveElementInContainer(false, elementToMove);
            if (eltMoved)
            {
                notifyMovedElement(elementToMove);
            }
            return eltMoved;
        }

        /// <summary>
        /// Within one container, the collection's MoveElementInPlaceOf does the work. Across
        /// containers, insertElement treats InPlace like Before and inserts at the reference's
        /// index.
        /// </summary>
        public bool MoveElementInPlaceOf(FuplaId refElementId, FuplaId elementToMoveId)
        {
            IModelElement refElement = GetElement(refElementId);
            IModelElement elementToMove = GetElement(elementToMoveId);
            if (refElement == null || elementToMove == null)
                return false;

            bool eltMoved = moveElement(refElement.ParentId, ElementInsertionType.InPlace, refElement, elementToMove);
            if (eltMoved)
            {
                notifyMovedElement(elementToMove);
            }
            return eltMoved;
        }

        /// <summary>
        /// Routes down to the container that holds the element, following its ParentId. The owner
        /// reorders its own collection, and every other level passes the call to the next hop.
        /// Returns false if the element is not a known child of its recorded parent or if a deleted
        /// container lies on the route.
        /// </summary>
        private bool moveElementInContainer(bool moveUp, IModelElement elementToMove)
        {
            if (elementToMove.ParentId.Equals(Id))
            {
                if (!_childElements.IsDefined(elementToMove.Id))
                {
                    return false;
                }

                if (!moveUp)
                {
                    return _childElements.MoveElementDown(elementToMove.Id);
                }
                else
                {
                    return _childElements.MoveElementUp(elementToMove.Id);
                }
            }
            else
            {
                IModelElement container;
                // Routing pattern used throughout. A direct-child hit with a null result is
                // treated as a deleted container and ends the call. A non-null hit becomes the
                // next hop. With no hit, _index supplies the direct child that leads to the
                // target. A next hop that is not a FuplaContainer gives false.
                if (_childElements.TryGetValidElement(elementToMove.ParentId, out container) && container == null)
                {
                    // Parent element is marked as deleted
                    return false;
                }
                else if (container != null || _index.TryGetValue(elementToMove.ParentId, out container))
                {
                    FuplaContainer parentContainer = (container as FuplaContainer);
                    if (parentContainer != null)
                    {
                        return parentContainer.moveElementInContainer(moveUp, elementToMove);
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// If the target is the element's current container, the call is routed down to it and the
        /// collection reorders the element relative to refElement. Otherwise the next hop towards
        /// the target is resolved first, the element is detached by removeElement routed from this
        /// container, and it is then inserted under the target.
        /// </summary>
        private bool moveElement(FuplaId containerId, ElementInsertionType insertionType, IModelElement refElement, IModelElement elementToMove)
        {
            if (containerId.Equals(elementToMove.ParentId))
            {
                if (containerId.Equals(Id))
                {
                    if (refElement == null)
                        return false;

                    switch (insertionType)
                    {
                        case ElementInsertionType.Before:
                            return _childElements.MoveElementBefore(refElement.Id, elementToMove.Id);
                        case ElementInsertionType.After:
                            return _childElements.MoveElementAfter(refElement.Id, elementToMove.Id);
                        case ElementInsertionType.InPlace:
                            return _childElements.MoveElementInPlaceOf(refElement.Id, elementToMove.Id);
                        default:
                            return false;
                    }
                }
                else
                {
                    IModelElement container;
                    if (_childElements.TryGetValidElement(containerId, out container) && container == null)
                    {
                        // Parent element is marked as deleted
                        return false;
                    }
                    else if (container != null || _index.TryGetValue(containerId, out container))
                    {
                        FuplaContainer eltContainer = (container as FuplaContainer);
                        if (eltContainer != null)
                        {
                            return eltContainer.moveElement(containerId, insertionType, refElement, elementToMove);
                        }
                    }
                    return false;
                }
            }
            else
            {
                IModelElement container;
                if (_childElements.TryGetValidElement(containerId, out container) && container == null)
                {
                    // Parent element is marked as deleted
                    return false;
                }
                else if (container != null || _index.TryGetValue(containerId, out container))
                {
                    // Reinsertion passes manageSymbols false, so symbol, network label and macro
                    // id references are not registered a second time. Index entries are dropped
                    // and re-created by the removal and the insertion as they travel up through
                    // the internal events.
                    FuplaContainer eltContainer = (container as FuplaContainer);
                    // The target is found before the removal. The element's ParentId is cleared
                    // and its event subscriptions are dropped before it is attached again.
                    if (eltContainer != null && removeElement(elementToMove))
                    {
                        // Call private method on another element => Warning! deleted state of elt to move can be handled manually if necessary
                        return eltContainer.insertElement(containerId, insertionType,
                                                          refElement != null ? refElement.Id : (FuplaId)0,
                                                          elementToMove, false);
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Detaches an element from its owner's collection, whereas DeleteElement leaves it in
        /// place. The owner refuses when it is itself deleted, clears ParentId, drops every
        /// subscription insertElement made, and prunes the element's descendants from the indexes
        /// here and in every ancestor. No public event is raised; the caller, moveElement, reports
        /// the move.
        /// </summary>
        private bool removeElement(IModelElement element)
        {
            if (element.ParentId.Equals(Id))
            {
                if (CoreHelper.IsDeleted(this))
                    return false;

                if (_childElements.Remove(element.Id))
                {
                    element.ParentId = null;

                    IFuplaNotifier notifier = element as IFuplaNotifier;
                    if (notifier != null)
                    {
                        DisconnectEvents(notifier);
                    }
                    IPropertyContainer propContainer = element as IPropertyContainer;
                    if (propContainer != null)
                    {
                        DisconnectEvents(propContainer);
                    }
                    IPositionableModelElement positionableElt = element as IPositionableModelElement;
                    if (positionableElt != null)
                    {
                        DisconnectEvents(positionableElt);
                    }
                    IStretchableModelElement stretchableElt = element as IStretchableModelElement;
                    if (stretchableElt != null)
                    {
                        DisconnectEvents(stretchableElt);
                    }
                    IVectorized vectorizedElt = element as IVectorized;
                    if (vectorizedElt != null)
                    {
                        DisconnectEvents(vectorizedElt);
                    }
                    // Called with this container's id, so only the element's descendants are
                    // looked up in _index here, while ancestors also remove the element's own id.
                    container_OnDeletedContainerElements(element, Id);
                    FuplaContainer subContainer = element as FuplaContainer;
                    if (subContainer != null)
                    {
                        DisconnectEvents(subContainer);
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                IModelElement container;
                if (_childElements.TryGetValidElement(element.ParentId, out container) && container == null)
                {
                    // Parent element is marked as deleted
                    return false;
                }
                else if (container != null || _index.TryGetValue(element.ParentId, out container))
                {
                    FuplaContainer fuplaContainer = container as FuplaContainer;
                    if (fuplaContainer != null)
                    {
                        return fuplaContainer.removeElement(element);
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Before and InPlace insert at the reference's position; After inserts one past it.
        /// </summary>
        private enum ElementInsertionType { Before, After, InPlace }

        /// <summary>
        /// Routes down to the container whose id is containerId and inserts there. The reference
        /// child supplies the position; without one, Before and InPlace insert at index 0 and After
        /// appends. Then ParentId is set, this container subscribes to every event source the
        /// element offers, references are registered if requested, and the index handler runs and
        /// travels upward. Returns false when the target is deleted or the route fails.
        /// </summary>
        private bool insertElement(FuplaId containerId, ElementInsertionType insertionType, FuplaId refElementId, IModelElement newElement, bool manageSymbols)
        {
            IModelElement refElement = null;
            if (containerId.Equals(Id))
            {
                if (CoreHelper.IsDeleted(this))
                    return false;

                refElement = _childElements.GetElement(refElementId, false);
                switch (insertionType)
                {
                    case ElementInsertionType.Before:
                    case ElementInsertionType.InPlace:
                        if (refElement != null)
                        {
                            _childElements.Insert(_childElements.IndexOf(refElement), newElement);
                        }
                        else
                        {
                            _childElements.Insert(0, newElement);
                        }
                        break;

                    case ElementInsertionType.After:
                        if (refElement != null)
                        {
                            // Example: children [A, B] with reference A give index 0, so the new
                            // element goes to index 1 and the order becomes [A, new, B].
                            int index = _childElements.IndexOf(refElement);
                            index++;
                            _childElements.Insert(index, newElement);
                        }
                        else
                        {
                            _childElements.Add(newElement);
                        }
                        break;
                }
                newElement.ParentId = Id;

                FuplaContainer fuplaContainer = newElement as FuplaContainer;
                if (fuplaContainer != null)
                {
                    ConnectEvents(fuplaContainer);
                }
                IFuplaNotifier notifier = newElement as IFuplaNotifier;
                if (notifier != null)
                {
                    ConnectEvents(notifier);
                }
                IPropertyContainer propContainer = newElement as IPropertyContainer;
                if (propContainer != null)
                {
                    ConnectEvents(propContainer);
                }
                IPositionableModelElement positionableElt = newElement as IPositionableModelElement;
                if (positionableElt != null)
                {
                    ConnectEvents(positionableElt);
                }
                IStretchableModelElement stretchableElt = newElement as IStretchableModelElement;
                if (stretchableElt != null)
                {
                    ConnectEvents(stretchableElt);
                }
                IVectorized vectorizedElt = newElement as IVectorized;
                if (vectorizedElt != null)
                {
                    ConnectEvents(vectorizedElt);
                }

                // Moves and deep-copy additions pass false here, so only fresh insertions register
                // symbol, network label and macro id references.
                if (manageSymbols)
                {
                    newElement.UpdateSymbolsReferences(true);
                    newElement.UpdateNetworkLabelsReferences(true);
                    newElement.UpdateMacroIdReferences(true);
                }
                // Runs last, once the element is in the collection and wired, so the index covers
                // the element's subtree before ancestors are told.
                container_OnAddedContainerElements(newElement, Id);
                return true;
            }
            else
            {
                IModelElement container;
                if (_childElements.TryGetValidElement(containerId, out container) && container == null)
                {
                    // Parent element is marked as deleted
                    return false;
                }
                else if (container != null || _index.TryGetValue(containerId, out container))
                {
                    FuplaContainer fuplaContainer = container as FuplaContainer;
                    if (fuplaContainer != null)
                    {
                        return fuplaContainer.insertElement(containerId, insertionType, refElementId, newElement, manageSymbols);
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Returns the neighbour within the element's own container, never across containers.
        /// Direct children are answered by the collection and deeper ids are forwarded through
        /// _index. Returns null for a null or unknown id, and this method adds no deleted-state
        /// check of its own.
        /// </summary>
        public IModelElement GetElementBefore(FuplaId elementId)
        {
            if (elementId == null)
                return null;

            if (_childElements.IsDefined(elementId))
            {
                return _childElements.GetPreviousElement(elementId);
            }
            else
            {
                IModelElement container;
                if (_index.TryGetValue(elementId, out container))
                {
                    IFuplaContainer fuplaContainer = container as IFuplaContainer;
                    if (fuplaContainer != null)
                    {
                        return fuplaContainer.GetElementBefore(elementId);
                    }
                }
            }

            return null;
        }

        public IModelElement GetElementAfter(FuplaId elementId)
        {
            if (elementId == null)
                return null;

            if (_childElements.IsDefined(elementId))
            {
                return _childElements.GetNextElement(elementId);
            }
            else
            {
                IModelElement container;
                if (_index.TryGetValue(elementId, out container))
                {
                    IFuplaContainer fuplaContainer = container as IFuplaContainer;
                    if (fuplaContainer != null)
                    {
                        return fuplaContainer.GetElementAfter(elementId);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Get elements count of a container
        /// </summary>
        /// <param name="containerId">Id of the container whose number of elements is needed</param>
        /// <returns>
        /// -1 meens that element id is undefined or id doesn't match an IFuplaContainer.
        /// 0 or positive integer means that element id matched a IFuplaContainer.
        /// </returns>
        public int GetElementsCount(FuplaId containerId)
        {
            if (containerId == null)
                return -1;

            // Routed like insertElement. -1 also results when this container, or a container on
            // the route, is marked deleted.
            if (containerId.Equals(Id))
            {
                if (CoreHelper.IsDeleted(this))
                {
                    return -1;
                }
                return _childElements.GetElementsCount();
            }
            else
            {
                IModelElement container;
                if (_childElements.TryGetValidElement(containerId, out container) && container == null)
                {
                    // Parent element is marked as deleted
                    return -1;
                }
                else if (container != null || _index.TryGetValue(containerId, out container))
                {
                    FuplaContainer fuplaContainer = container as FuplaContainer;
                    if (fuplaContainer != null)
                    {
                        return fuplaContainer.GetElementsCount(containerId);
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Get index of a child element within its container
        /// </summary>
        /// <param name="elementId">Id of the element checked</param>
        /// <returns>Index of the element if found, otherwise -1</returns>
        public int GetElementIndex(FuplaId elementId)
        {
            if (elementId == null)
                return -1;

            // The result is the position within the element's own container, found by forwarding
            // deeper ids through _index.
            if (_childElements.IsDefined(elementId))
            {
                return _childElements.GetElementIndex(elementId);
            }
            else
            {
                IModelElement container;
                if (_index.TryGetValue(elementId, out container))
                {
                    IFuplaContainer fuplaContainer = container as IFuplaContainer;
                    if (fuplaContainer != null)
                    {
                        return fuplaContainer.GetElementIndex(elementId);
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the element at a position within the given container, routed like insertElement.
        /// Returns null when a deleted container is on the route or the id leads nowhere.
        /// </summary>
        public IModelElement GetElement(FuplaId containerId, int elementIndex)
        {
            if (containerId.Equals(Id))
            {
                return _childElements.GetElementAt(elementIndex);
            }
            else
            {
                IModelElement container;
                if (_childElements.TryGetValidElement(containerId, out container) && container == null)
                {
                    // Parent element is marked as deleted
                    return null;
                }
                else if (container != null || _index.TryGetValue(containerId, out container))
                {
                    IFuplaContainer fuplaContainer = container as IFuplaContainer;
                    if (fuplaContainer != null)
                    {
                        return fuplaContainer.GetElement(containerId, elementIndex);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves any id in the subtree, including this container's own. The deleted check runs
        /// at every level of the recursion, so an element below a deleted container is never
        /// returned, and a deleted direct child is treated as not found.
        /// </summary>
        public IModelElement GetElement(FuplaId eltId)
        {
            if (eltId == null)
                return null;

            if (CoreHelper.IsDeleted(this))
                return null;

            if (eltId.Equals(Id))
            {
                return this;
            }

            IModelElement elt;
            if (_childElements.TryGetValidElement(eltId, out elt))
            {
                return elt;
            }

            if (_index.TryGetValue(eltId, out elt))
            {
                IFuplaContainer fuplaContainer = elt as IFuplaContainer;
                if (fuplaContainer != null)
                {
                    return fuplaContainer.GetElement(eltId);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns default(T), which is null for reference types, when the id is unknown, deleted
        /// or of another type.
        /// </summary>
        public T GetElement<T>(FuplaId eltId)
        {
            IModelElement elt = GetElement(eltId);
            return elt is T ? (T)elt : default(T);
        }
            
        /// <summary>
        /// Routes like GetElement, but skips the deleted check on this container and looks up
        /// direct children with TryGetElement rather than TryGetValidElement.
        /// </summary>
        public IModelElement GetAnyElement(FuplaId eltId)
        {
            if (eltId == null)
                return null;
        
            if (eltId.Equals(Id))
            {
                return this;
            }
        
            IModelElement elt;
            if (_childElements.TryGetElement(eltId, out elt))
            {
                return elt;
            }
        
            if (_index.TryGetValue(eltId, out elt))
            {
                IFuplaContainer fuplaContainer = elt as IFuplaContainer;
                if (fuplaContainer != null)
                {
                    return fuplaContainer.GetAnyElement(eltId);
                }
            }
        
            return null;
        }
        
        public T GetAnyElement<T>(FuplaId eltId)
        {
            IModelElement elt = GetAnyElement(eltId);
            return elt is T ? (T)elt : default(T);
        }

        /// <summary>
        /// The container is resolved through GetElement, so a deleted or unknown id, or one that is
        /// not an IFuplaContainer, yields nothing.
        /// </summary>
        public virtual IEnumerable<T> EnumerateElements<T>(FuplaId containerId)
        {
            IFuplaContainer container = GetElement(containerId) as IFuplaContainer;
            if (container != null)
            {
                foreach (T element in container.EnumerateElements<T>())
                {
                    yield return element;
                }
            }
        }

        /// <summary>
        /// Depth-first and pre-order over non-deleted elements. Each child is yielded before its
        /// own descendants, and a child that is both T and a container yields itself and then its
        /// contents. Deleted children are skipped together with their whole subtree.
        /// </summary>
        public virtual IEnumerable<T> EnumerateElements<T>()
        {
            foreach (IModelElement child in EnumerateChildElements())
            {
                if (child is T)
                {
                    yield return (T)child;
                }
                
                IFuplaContainer container = child as IFuplaContainer;
                if (container != null)
                {
                    foreach (T element2 in container.EnumerateElements<T>())
                    {
                        yield return element2;
                    }
                }
            }
        }

        /// <summary>
        /// This method must be used with care since it enumerates also elements marked as deleted
        /// </summary>
        public virtual IEnumerable<ModelElementStatus> EnumerateElementsStatus<T>()
        {
            // Walks every child, deleted or not. removed is computed only for a child matching T,
            // and only then are the statuses from its subtree marked through SetAsRemoved. A
            // deleted child that is not T passes its descendants' statuses on unchanged.
            foreach (IModelElement child in _childElements)
            {
                bool removed = false;
                if (child is T)
                {
                    IDeletable deletableElt = child as IDeletable;
                    removed = deletableElt != null ? deletableElt.IsDeleted : false;
                    yield return new ModelElementStatus(child, removed);
                }
                
                IFuplaContainer container = child as IFuplaContainer;
                if (container != null)
                {
                    foreach (ModelElementStatus elt in container.EnumerateElementsStatus<T>())
                    {
                        if (removed)
                        {
                            elt.SetAsRemoved();
                        }
                        yield return elt;
                    }
                }
            }
        }

        /// <summary>
        /// Lists the direct children of the resolved container, one level only.
        /// </summary>
        public virtual IEnumerable<T> EnumerateChildElements<T>(FuplaId containerId)
        {
            IFuplaContainer container = GetElement(containerId) as IFuplaContainer;
            if (container != null)
            {
                foreach (T element in container.EnumerateChildElements<T>())
                {
                    yield return element;
                }
            }
        }

        /// <summary>
        /// Filters the non-deleted direct children by type, without recursion.
        /// </summary>
        public virtual IEnumerable<T> EnumerateChildElements<T>()
        {
            foreach (T child in EnumerateChildElements().Where(elt => elt is T).Cast<T>())
            {
                yield return child;
            }
        }

        /// <summary>
        /// Children that do not implement IDeletable are always included; the others only while
        /// IsDeleted is false. The symbol and label queries below use this filtered view, while the
        /// setters and reference updates walk _childElements with deleted children included.
        /// </summary>
        protected virtual IEnumerable<IModelElement> EnumerateChildElements()
        {
            foreach (IModelElement child in _childElements.Where(elt => { IDeletable d = elt as IDeletable; return d == null || !d.IsDeleted; }))
            {
                yield return child;
            }
        }

        /// <summary>
        /// One-level counterpart of EnumerateElementsStatus; every child of type T is reported with
        /// its removed flag.
        /// </summary>
        public IEnumerable<ModelElementStatus> EnumerateChildElementsStatus<T>()
        {
            foreach (IModelElement child in _childElements)
            {
                if (child is T)
                {
                    IDeletable deletableElt = child as IDeletable;
                    bool removed = deletableElt != null ? deletableElt.IsDeleted : false;
                    yield return new ModelElementStatus(child, removed);
                }
            }
        }

        /// <summary>
        /// Marks elements as deleted or, with delete false, restores them. Direct children are
        /// handled here, already-deleted ones included, because TryGetElement is used. Leftover ids
        /// go as one list to each distinct direct child that _index associates with any of them.
        /// eltIds is enumerated several times, so it needs to be a repeatable collection.
        /// </summary>
        public bool DeleteElements(IEnumerable<FuplaId> eltIds, IEnumerable<SymbolScope> deletedScopes, bool delete = true)
        {
            List<IModelElement> deletedElements = new List<IModelElement>();
            foreach (FuplaId elementId in eltIds)
            {
                IModelElement child;
                if (_childElements.TryGetElement(elementId, out child))
                {
                    IDeletable deletable = child as IDeletable;
                    if (deletable != null)
                    {
                        deletable.Delete(delete, deletedScopes);
                        deletedElements.Add(child);
                    }
                }
            }

            // Example: children A and container C holding X. Deleting [A, X] marks A here and
            // leaves [X]. That list goes to C, which marks X and notifies at its own level. A is
            // then reported here and the result is true.
            bool result = false;
            if (deletedElements.Count != eltIds.Count())
            {
                // Manage elements ids that are not in _childElements

                // This is inefficient when there are more than one FuplaContainer matching the elements Id !
                List<FuplaId> elementIds = eltIds.Except(deletedElements.Select(elt => elt.Id)).ToList();
                // Distinct hands each leading child the list once; each receives the whole
                // leftover list, and ids outside its subtree match neither its children nor its
                // index.
                IEnumerable<IModelElement> containers = _index.Where(kvp => elementIds.Contains(kvp.Key)).Select(kvp => kvp.Value).Distinct();
                foreach (IFuplaContainer subContainer in containers.OfType<IFuplaContainer>())
                {
                    if (subContainer.DeleteElements(elementIds, deletedScopes, delete))
                    {
                        result = true;
                    }
                }
            }
            if (deletedElements.Count > 0)
            {
                // Restoring an element is reported as an addition, so listeners see it reappear.
                if (delete)
                    notifyDeletedElements(deletedElements);
                else
                    notifyAddedElements(deletedElements);
                result = true;
            }
            return result;
        }

        /// <summary>
        /// A deletable direct child is marked or restored and reported here. Any other id is
        /// forwarded to the child that _index routes it to. A direct child that is not IDeletable
        /// has no index entry, so the result is false.
        /// </summary>
        public bool DeleteElement(FuplaId eltId, IEnumerable<SymbolScope> deletedScopes = null, bool delete = true)
        {
            if (eltId == null)
                return false;

            IModelElement child;
            if (_childElements.TryGetElement(eltId, out child))
            {
                IDeletable deletable = child as IDeletable;
                if (deletable != null)
                {
                    deletable.Delete(delete, deletedScopes);
                    if (delete)
                        notifyDeletedElements(new IModelElement[] { child });
                    else
                        notifyAddedElements(new IModelElement[] { child });

                    return true;
                }
            }

            IModelElement container;
            // This is inefficient when there are more than one FuplaContainer matching the element Id !
            if (_index.TryGetValue(eltId, out container))
            {
                FuplaContainer fuplaContainer = container as FuplaContainer;
                if (fuplaContainer != null)
                {
                    return fuplaContainer.DeleteElement(eltId, deletedScopes, delete);
                }
            }

            return false;
        }

        #endregion

        #region Private attributes

        /// <summary>
        /// Ordered direct children; elements marked deleted stay in this collection.
        /// </summary>
        private ModelElementCollection _childElements = new ModelElementCollection();
        /// <summary>
        /// Maps every descendant id below the direct children to the direct child whose subtree
        /// holds it; direct children themselves are not keys. Only the internal added and deleted
        /// handlers change it.
        /// </summary>
        private Dictionary<FuplaId, IModelElement> _index = new Dictionary<FuplaId, IModelElement>();

        #endregion

        #region Events management

        /// <summary>
        /// Apart from Discard, the most recently pushed mode applies, and an empty stack means
        /// Emit. Example: pushing Suspend then Discard gives Discard; one pop leaves Suspend, and a
        /// second pop returns to Emit.
        /// </summary>
        private EventsMode currentEventsMode
        {
            get
            {
                // Discard mode has priority over suspend mode
                if (eventsModeStack.Any(mode => mode == EventsMode.Discard))
                {
                    return EventsMode.Discard;
                }
                if (eventsModeStack.Any())
                {
                    return eventsModeStack.Peek();
                }
                return EventsMode.Emit;
            }
        }

        /// <summary>
        /// Each Suspend or Discard pushes one level and each EnableEvents(Emit) pops one, so calls
        /// must be paired; an Emit request on an empty stack changes nothing.
        /// </summary>
        private Stack<EventsMode> eventsModeStack = new Stack<EventsMode>();
        /// <summary>
        /// Guards the flush in EnableEvents, so a listener that calls EnableEvents while buffered
        /// events are being raised does not start a nested flush.
        /// </summary>
        private bool _emittingEvents = false;
        /// <summary>
        /// Returns the mode that was current before the call, not the requested one. After updating
        /// the stack it acts on the resulting mode: reaching Emit flushes the buffers, reaching
        /// Suspend creates any missing buffers, and Discard leaves buffers untouched.
        /// </summary>
        public EventsMode EnableEvents(EventsMode newMode)
        {
            EventsMode previousMode = currentEventsMode;
            switch (newMode)
            {
                case EventsMode.Emit:
                    if (eventsModeStack.Any())
                    {
                        eventsModeStack.Pop();
                    }
                    break;
                case EventsMode.Suspend:
                case EventsMode.Discard:
                    eventsModeStack.Push(newMode);
                    break;
            }

            switch (currentEventsMode)
            {
                case EventsMode.Emit:
                    if (!_emittingEvents)
                    {
                        _emittingEvents = true;
                        // Flush order is additions, deletions, property updates, moves, then
                        // displayable changes; each set goes through its normal handler, which now
                        // sees Emit, and is cleared afterwards. Changes buffered under Suspend
                        // stay held while a Discard sits on top and are emitted once Emit is
                        // reached again.
                        if (_addedElements != null && _addedElements.Count > 0)
                        {
                            notifier_OnAddedElements(_addedElements);
                            _addedElements.Clear();
                        }
                        if (_deletedElements != null && _deletedElements.Count > 0)
                        {
                            notifier_OnDeletedElements(_deletedElements);
                            _deletedElements.Clear();
                        }
                        if (_updatedProperties != null && _updatedProperties.Count > 0)
                        {
                            notifier_OnUpdatedElementsProperty(_updatedProperties);
                            _updatedProperties.Clear();
                        }
                        if (_movedElements != null && _movedElements.Count > 0)
                        {
                            notifier_OnMovedElements(_movedElements);
                            _movedElements.Clear();
                        }
                        if (_changedDisplayableElements != null && _changedDisplayableElements.Count > 0)
                        {
                            NotifierOnChangedDisplayableElements(_changedDisplayableElements);
                            _changedDisplayableElements.Clear();
                        }
                        _emittingEvents = false;
                    }
                    break;
                case EventsMode.Suspend:
                    // Buffers are created here on demand, and the Suspend branches of the handlers
                    // depend on them existing.
                    if (_addedElements == null)
                    {
                        _addedElements = new HashSet<FuplaId>();
                    }
                    if (_deletedElements == null)
                    {
                        _deletedElements = new HashSet<FuplaId>();
                    }
                    if (_updatedProperties == null)
                    {
                        _updatedProperties = new HashSet<Tuple<FuplaId, CorePropertyTag, int>>();
                    }
                    if (_movedElements == null)
                    {
                        _movedElements = new HashSet<FuplaId>();
                    }
                    if (_movedEltsPosition == null)
                    {
                        _movedEltsPosition = new HashSet<FuplaId>();
                    }
                    if (_changedDisplayableElements == null)
                    {
                        _changedDisplayableElements = new Dictionary<FuplaId, ChangeType>();
                    }
                    break;
                case EventsMode.Discard:
                    break;

                default:
                    break;
            }

            return previousMode;
        }

        #endregion

        /// <summary>
        /// Disposes direct children, deleted ones included; nothing is detached or unsubscribed
        /// here.
        /// </summary>
        public void Dispose()
        {
            foreach (IModelElement child in _childElements)
            {
                child.Dispose();
            }
        }

        public virtual void Accept(IFuplaModelVisitor visitor)
        {
        }

        /// <summary>
        /// When a parent is deep-copied, internal children are copied regardless of the subset. A
        /// plain container is not internal, so it is copied only when selected or when it leads to
        /// a selected element.
        /// </summary>
        public virtual bool IsModelInternal
        {
            get { return false; }
        }

        #region IMacroIdContainer

        /// <summary>
        /// Hands the allocator to every direct child, deleted ones included; child containers pass
        /// it further down in the same way.
        /// </summary>
        public virtual void SetMacroIdAllocator(IMacroIdAllocator macroIdAllocator)
        {
            foreach (IModelElement child in _childElements)
            {
                child.SetMacroIdAllocator(macroIdAllocator);
            }
        }

        /// <summary>
        /// add chooses between registering references (true, as insertElement passes) and releasing
        /// them; it is applied to all direct children, deleted ones included.
        /// </summary>
        public virtual void UpdateMacroIdReferences(bool add)
        {
            foreach (IModelElement child in _childElements)
            {
                child.UpdateMacroIdReferences(add);
            }
        }

        #endregion

        #region ISymbolsContainer

        /// <summary>
        /// Hands the symbol manager to every direct child, deleted ones included.
        /// </summary>
        public virtual void SetSymbolManager(ISymbolsManager symbolMgr)
        {
            foreach (IModelElement child in _childElements)
            {
                child.SetSymbolManager(symbolMgr);
            }
        }

        #region INetworkLabelsContainer

        /// <summary>
        /// Hands the network label manager to every direct child, deleted ones included.
        /// </summary>
        public virtual void SetNetworkLabelManager(INetworkLabelManager networkLabelMgr)
        {
            foreach (IModelElement child in _childElements)
            {
                child.SetNetworkLabelManager(networkLabelMgr);
            }
        }

        public virtual void UpdateNetworkLabelsReferences(bool add)
        {
            foreach (IModelElement child in _childElements)
            {
                child.UpdateNetworkLabelsReferences(add);
            }
        }

        /// <summary>
        /// Passes the label id conversion table unchanged to every direct child.
        /// </summary>
        public virtual void UpdateNetworkLabelIds(IDictionary<LabelId, LabelId> labelIdConversionDictionary)
        {
            foreach (IModelElement child in _childElements)
            {
                child.UpdateNetworkLabelIds(labelIdConversionDictionary);
            }
        }

        /// <summary>
        /// Only non-deleted children contribute, and ids used by several children appear once per
        /// use, with no de-duplication.
        /// </summary>
        public virtual IEnumerable<LabelId> EnumerateUsedNetworkLabelIds()
        {
            return EnumerateChildElements().SelectMany(child => child.EnumerateUsedNetworkLabelIds());
        }

        #endregion

        /// <summary>
        /// managedScopes is forwarded as given, null included, to every direct child.
        /// </summary>
        public virtual void UpdateSymbolsReferences(bool add, IEnumerable<SymbolScope> managedScopes = null)
        {
            foreach (IModelElement child in _childElements)
            {
                child.UpdateSymbolsReferences(add, managedScopes);
            }
        }

        public virtual void ResetPredefinedSymbolsReferences()
        {
            foreach (IModelElement child in _childElements)
            {
                child.ResetPredefinedSymbolsReferences();
            }
        }

        public virtual void UpdateSymbolId(IDictionary<int, int> symbolIdConversionDictionary)
        {
            foreach (IModelElement child in _childElements)
            {
                child.UpdateSymbolId(symbolIdConversionDictionary);
            }
        }

        /// <summary>
        /// Evaluated lazily, so children are queried only as the caller enumerates.
        /// </summary>
        public virtual IEnumerable<FuplaId> EnumerateElementsIdsUsingSymbol(int symbolId)
        {
            foreach (IModelElement child in EnumerateChildElements())
            {
                foreach (FuplaId eltId in child.EnumerateElementsIdsUsingSymbol(symbolId))
                {
                    yield return eltId;
                }
            }
        }

        public virtual IEnumerable<Tuple<FuplaId, ItemId>> EnumerateSymbolContainerItemIds()
        {
            return EnumerateChildElements().SelectMany(child => child.EnumerateSymbolContainerItemIds());
        }

        public virtual IEnumerable<int> EnumerateUsedSymbolIds()
        {
            return EnumerateChildElements().SelectMany(child => child.EnumerateUsedSymbolIds());
        }

        /// <summary>
        /// Routed like GetElement. A direct child is asked with the same eltId. 0 is returned for a
        /// null, unknown or own id, for a deleted container, or when the next hop is not an
        /// ISymbolsContainer.
        /// </summary>
        public virtual int GetUsedSymbolId(FuplaId eltId, ItemId itemId)
        {
            if (eltId == null)
                return 0;

            if (CoreHelper.IsDeleted(this))
                return 0;

            if (eltId.Equals(Id))
            {
                return 0;
            }

            IModelElement elt;
            if (_childElements.TryGetValidElement(eltId, out elt))
            {
                return elt.GetUsedSymbolId(eltId, itemId);
            }

            if (_index.TryGetValue(eltId, out elt))
            {
                ISymbolsContainer symbolContainer = elt as ISymbolsContainer;
                if (symbolContainer != null)
                {
                    return symbolContainer.GetUsedSymbolId(eltId, itemId);
                }
            }

            return 0;
        }

        public virtual IEnumerable<int> EnumerateUsedPredefinedSymbolIds()
        {
            return EnumerateChildElements().SelectMany(child => child.EnumerateUsedPredefinedSymbolIds());
        }

        /// <summary>
        /// Same routing as GetUsedSymbolId, with false in every case that yields 0 there.
        /// </summary>
        public virtual bool IsCompatibleSymbolMedia(FuplaId eltId, ItemId itemId, SymbolMediaType symbolMedia)
        {
            if (eltId == null)
                return false;

            if (CoreHelper.IsDeleted(this))
                return false;

            if (eltId.Equals(Id))
            {
                return false;
            }

            IModelElement elt;
            if (_childElements.TryGetValidElement(eltId, out elt))
            {
                return elt.IsCompatibleSymbolMedia(eltId, itemId, symbolMedia);
            }

            if (_index.TryGetValue(eltId, out elt))
            {
                ISymbolsContainer symbolContainer = elt as ISymbolsContainer;
                if (symbolContainer != null)
                {
                    return symbolContainer.IsCompatibleSymbolMedia(eltId, itemId, symbolMedia);
                }
            }

            return false;
        }

        /// <summary>
        /// Same routing as GetUsedSymbolId, with INVALID in every case that yields 0 there.
        /// </summary>
        public virtual SymbolMediaType GetDefaultSymbolMedia(FuplaId eltId, ItemId itemId)
        {
            if (eltId == null)
                return SymbolMediaType.INVALID;

            if (CoreHelper.IsDeleted(this))
                return SymbolMediaType.INVALID;

            if (eltId.Equals(Id))
            {
                return SymbolMediaType.INVALID;
            }

            IModelElement elt;
            if (_childElements.TryGetValidElement(eltId, out elt))
            {
                return elt.GetDefaultSymbolMedia(eltId, itemId);
            }

            if (_index.TryGetValue(eltId, out elt))
            {
                ISymbolsContainer symbolContainer = elt as ISymbolsContainer;
                if (symbolContainer != null)
                {
                    return symbolContainer.GetDefaultSymbolMedia(eltId, itemId);
                }
            }

            return SymbolMediaType.INVALID;
        }

        /// <summary>
        /// Routed exactly like GetDefaultSymbolMedia, with INVALID for the same not-found cases.
        /// </summary>
        public virtual SymbolMediaType GetContextSymbolMedia(FuplaId eltId, ItemId itemId)
        {
            if (eltId == null)
                return SymbolMediaType.INVALID;

            if (CoreHelper.IsDeleted(this))
                return SymbolMediaType.INVALID;

            if (eltId.Equals(Id))
            {
                return SymbolMediaType.INVALID;
            }

            IModelElement elt;
            if (_childElements.TryGetValidElement(eltId, out elt))
            {
                return elt.GetContextSymbolMedia(eltId, itemId);
            }

            if (_index.TryGetValue(eltId, out elt))
            {
                ISymbolsContainer symbolContainer = elt as ISymbolsContainer;
                if (symbolContainer != null)
                {
                    return symbolContainer.GetContextSymbolMedia(eltId, itemId);
                }
            }

            return SymbolMediaType.INVALID;
        }

        #endregion

        #region IMoveable

        /// <summary>
        /// Only non-deleted direct children that are IMoveable are shifted, and each receives
        /// shiftChildElements to decide about its own contents.
        /// </summary>
        public virtual void ShiftPosition(Point offset, bool shiftChildElements)
        {
            foreach (IMoveable child in this.EnumerateChildElements<IMoveable>())
            {
                child.ShiftPosition(offset, shiftChildElements);
            }
        }

        #endregion


        #region IConnected

        /// <summary>
        /// DeepCopy uses this to redirect connection references; the whole map goes to each
        /// non-deleted IConnectedModelElement direct child.
        /// </summary>
        public virtual void UpdateConnectionPoints(Dictionary<ConnectionPoint, ConnectionPoint> newConnectionPoints)
        {
            foreach (IConnectedModelElement child in EnumerateChildElements<IConnectedModelElement>())
            {
                child.UpdateConnectionPoints(newConnectionPoints);
            }
        }

        /// <summary>
        /// Yields nothing; the container itself contributes no connection points.
        /// </summary>
        public virtual IEnumerable<ConnectionPoint> EnumerateConnectionPoints()
        {
            yield break;
        }

        #endregion

    }
}
