/*
 * Keeps ordered lists of a Fupla model's pages and blocks so the UI can step between pages and
 * decide whether a page or block may be moved or dropped. The constructor and each change handler
 * rebuild these lists from the model when a changed element is a page or a block. After a handler
 * runs, the three Automatic* properties say which page to select or activate and whether
 * properties should follow; callers read them after the handler returns. Every handler clears
 * these properties first. (FuplaId)0 is returned or stored whenever no page applies.
 */
using System.Collections.Generic;
using System.Linq;
using ZALRIVO.PG5.Fupla.Application.Helpers;
using ZALRIVO.PG5.Fupla.Model;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.Helpers;
using ZALRIVO.PG5.Fupla.Services;

namespace ZALRIVO.PG5.Fupla.Application.NavigationModel
{
    /// <summary>
    /// One instance serves one model, passed once to the constructor. Navigation and move queries
    /// read the cached lists, so they reflect the model as of the last rebuild.
    /// </summary>
    public class PageNavigationModel
    {
        //**************************************************************
        //**************************************************************

        private IFuplaModel           _model = null;
        /// <summary>
        /// Visible and Popup pages in model enumeration order, used for next/previous stepping
        /// across containers. Entries flagged IsRemoved are kept and skipped only during the
        /// search.
        /// </summary>
        private List<ModelElementStatus>                  _flatPagesList = new List<ModelElementStatus>();
        /// <summary>
        /// Visible, Invisible and Popup pages grouped by ParentId. Grouping only creates keys that
        /// have at least one page, so no stored list is empty.
        /// </summary>
        private Dictionary<FuplaId, List<ModelElementStatus>> _pagesByContainer = new Dictionary<FuplaId, List<ModelElementStatus>>();
        /// <summary>
        /// Blocks whose status is not IsRemoved, in enumeration order. canMoveBlock uses it to find
        /// a block's neighbour.
        /// </summary>
        private List<ModelElementStatus>                  _blocksList = new List<ModelElementStatus>();

        //**************************************************************
        //**************************************************************

        public PageNavigationModel(IFuplaModel model)
        {
            _model = model;
            
            // The lists must exist before any query runs. The Automatic* values are set only after
            // the lists are built.
            this.buildPagesList();

            this.AutomaticNavigationPageId       = (FuplaId)0;
            this.AutomaticPageNavigationAction   = PageNavigationAction.DoNothing;
        }

        //**************************************************************
        //**************************************************************

        public void OnAddedElements(IEnumerable<FuplaId> elementIds, FuplaId activePageId)
        {
            // Materialised once because the ids are enumerated several times: during the rebuild,
            // by FirstOrDefault and in later lookups.
            List<FuplaId> changedElementIds = elementIds.ToList();

            this.updateNavigationModel(changedElementIds);

            this.resetAutomaticNavigationInfos();

            // Only the first id decides where to navigate. With an empty input it is the default
            // FuplaId, and the helper lookups then decide the outcome.
            FuplaId firstChangedElementId = changedElementIds.FirstOrDefault();
            FuplaPage page = FuplaContextHelper.GetElementPage(
                this._model,
                firstChangedElementId);

            if (page != null)
            {
                this.AutomaticNavigationPageId = page.Id;
                this.AutomaticPageNavigationAction = PageNavigationAction.SelectPage;

                // The added element is itself a page, so it is selected and its properties are
                // synchronised. If an element inside the already active page was added, the action
                // stays SelectPage.
                if (page.Id.Equals(firstChangedElementId))
                {
                    this.AutomaticPropertiesSynchronization = true;
                }
                else if (!activePageId.Equals(page.Id))
                {
                    this.AutomaticPageNavigationAction = PageNavigationAction.ActivatePage;
                }
            }
            else
            {
                FuplaBlock block = FuplaContextHelper.GetElementBlock(
                    this._model,
                    firstChangedElementId);

                if (block != null)
                {
                    // An element added under a block but outside any page leads to the block's
                    // first page that is not removed. This id can be (FuplaId)0 while the action
                    // is still ActivatePage.
                    this.AutomaticNavigationPageId = this.GetFirstNavigablePageId(block.Id);
                    this.AutomaticPageNavigationAction = PageNavigationAction.ActivatePage;
                    this.AutomaticPropertiesSynchronization = true;
                }
            }
        }

        public void OnDeletedElements(IEnumerable<FuplaId> elementIds, FuplaId activePageId)
        {
            List<FuplaId> changedElementIds = elementIds.ToList();

            this.updateNavigationModel(changedElementIds);

            this.resetAutomaticNavigationInfos();

            // GetAnyElement is used here and not GetElement, so the active page can still be found
            // while it is being deleted.
            IModelElement activePage = this._model.GetAnyElement(activePageId);

            if (activePage == null)
            {
                // The active page is unknown. Starting from id 0, FindIndex normally gives -1, so
                // the previous search starts at -2 and returns 0. The next search then starts at
                // index 0, which in effect activates the first navigable page.
                this.computeNewPageActivation((FuplaId)0);

                return;
            }

            // Navigation is needed only if the active page itself or one of its ancestors was
            // deleted. Deleting other elements leaves the action at DoNothing.
            bool findCurrentPageRemoved = changedElementIds.Any(
                changedElementId => changedElementId == activePageId ||
                                    FuplaContextHelper.IsChildOf(activePage, changedElementId, this._model));

            if (findCurrentPageRemoved)
            {
                this.computeNewPageActivation(activePage.Id);
            }
        }

        private void computeNewPageActivation(FuplaId fromPageId)
        {
            // The previous page is preferred, and the next page is used only when there is none.
            // Because the deleted entries are still in the list with IsRemoved set, both searches
            // skip over them.
            this.AutomaticNavigationPageId = this.GetPreviousNavigablePageId(fromPageId);

            if (this.AutomaticNavigationPageId == (FuplaId)0)
            {
                this.AutomaticNavigationPageId = this.GetNextNavigablePageId(fromPageId);
            }

            // If both searches find nothing, the action stays DoNothing from the earlier reset.
            if (this.AutomaticNavigationPageId != (FuplaId)0)
            {
                this.AutomaticPageNavigationAction = PageNavigationAction.ActivatePage;
            }
        }

        public void OnUpdatedElements(IEnumerable<FuplaId> elementIds, FuplaId activePageId)
        {
            List<FuplaId> changedElementIds = elementIds.ToList();

            this.updateNavigationModel(changedElementIds);

            this.resetAutomaticNavigationInfos();

            FuplaId firstChangedElementId = changedElementIds.FirstOrDefault();
            FuplaPage page = FuplaContextHelper.GetElementPage(
                this._model,
                firstChangedElementId);

            if (page != null)
            {
                this.AutomaticNavigationPageId = page.Id;
                this.AutomaticPageNavigationAction = PageNavigationAction.SelectPage;

                if (page.Id.Equals(firstChangedElementId))
                {
                    this.AutomaticPropertiesSynchronization = true;
                }
                else if (!activePageId.Equals(page.Id))
                {
                    this.AutomaticPageNavigationAction = PageNavigationAction.ActivatePage;
                }
            }
            else
            {
                FuplaBlock block = FuplaContextHelper.GetElementBlock(
                    this._model,
                    firstChangedElementId);

                if (block != null)
                {
                    // This differs from OnAddedElements: for an update the block's own id is
                    // selected, not one of its pages, and the action is SelectPage.
                    this.AutomaticNavigationPageId = block.Id;
                    this.AutomaticPageNavigationAction = PageNavigationAction.SelectPage;
                    this.AutomaticPropertiesSynchronization = true;
                }
            }
        }

        //**************************************************************
        /// <summary>
        /// On enlève ou on ajoute des éléments qui contiennent des pages
        /// </summary>
        public void OnDisplayableElementsChange(IDictionary<FuplaId, ChangeType> elements, FuplaId activePageId)
        {
            // Only the keys are used. The ChangeType values do not affect the outcome.
            List<FuplaId> changedElementIds = elements.Select(kvp => kvp.Key).ToList();

            this.updateNavigationModel(changedElementIds);

            this.resetAutomaticNavigationInfos();

            FuplaId firstChangedElementId = changedElementIds.FirstOrDefault();
            // GetAnyElementPage is used here. This branch never sets
            // AutomaticPropertiesSynchronization, so it stays false after the reset.
            FuplaPage page = FuplaContextHelper.GetAnyElementPage(
                this._model,
                firstChangedElementId);

            if (page != null)
            {
                this.AutomaticNavigationPageId = page.Id;
                this.AutomaticPageNavigationAction = PageNavigationAction.SelectPage;

                if (!activePageId.Equals(page.Id))
                {
                    this.AutomaticPageNavigationAction = PageNavigationAction.ActivatePage;
                }
            }
        }

        //**************************************************************
        //**************************************************************

        public FuplaId AutomaticNavigationPageId { get; private set; }

        /// <summary>
        /// Set only by the constructor and the On* handlers. Each handler resets all three
        /// automatic values before it computes new ones.
        /// </summary>
        public PageNavigationAction AutomaticPageNavigationAction { get; private set; }

        public bool AutomaticPropertiesSynchronization { get; private set; }

        //**************************************************************
        //**************************************************************

        public FuplaId GetBlockFirstNavigablePageId(FuplaId pageId)
        {
            // pageId must be a page. Its ParentId is used as the container key in
            // _pagesByContainer.
            IModelElement fromElement = this._model.GetElement(pageId);
            if (fromElement == null)
            {
                return (FuplaId)0;
            }

            return GetFirstNavigablePageId(fromElement.ParentId);
        }

        public FuplaId GetFirstNavigablePageId(FuplaId blockId)
        {
            List<ModelElementStatus> pagesList = null;

            if (!this._pagesByContainer.TryGetValue(blockId, out pagesList))
            {
                return (FuplaId)0;
            }

            // The search starts at index 0 and moves forward past removed entries. If every page
            // in the container is removed, the result is (FuplaId)0.
            return this.getNextNavigablePageId(pagesList, 0);
        }

        public FuplaId GetBlockLastNavigablePageId(FuplaId pageId)
        {
            IModelElement fromElement = this._model.GetElement(pageId);
            if (fromElement == null)
            {
                return (FuplaId)0;
            }

            return GetLastNavigablePageId(fromElement.ParentId);
        }

        public FuplaId GetLastNavigablePageId(FuplaId blockId)
        {
            List<ModelElementStatus> pagesList = null;

            if (!this._pagesByContainer.TryGetValue(blockId, out pagesList))
            {
                return (FuplaId)0;
            }

            // Count - 1 is always valid here because the grouped lists are never empty. The search
            // moves backwards past removed entries.
            return this.getPreviousNavigablePageId(pagesList, pagesList.Count - 1);
        }

        public FuplaId GetNextNavigablePageId(FuplaId pageId)
        {
            int pageIndex;
            try
            {
                // FindIndex returns -1 for an unknown id. The next search then starts at index 0,
                // so the first navigable page in the flat list is returned. If any exception is
                // thrown, the result is (FuplaId)0.
                pageIndex = this._flatPagesList.FindIndex((status) => { return status.Element.Id.Equals(pageId); });
            }
            catch
            {
                return (FuplaId)0;
            }
            // Example: flat list [A, B(removed), C] with pageId A gives index 0. The search starts
            // at 1, skips B and returns C.
            return this.getNextNavigablePageId(this._flatPagesList, pageIndex + 1);
        }

        public FuplaId GetPreviousNavigablePageId(FuplaId pageId)
        {
            int pageIndex;
            try
            {
                pageIndex = this._flatPagesList.FindIndex((status) => { return status.Element.Id.Equals(pageId); });
            }
            catch
            {
                return (FuplaId)0;
            }
            // For an unknown id, -1 - 1 = -2 is out of range, so the result is (FuplaId)0. Callers
            // can rely on this to fall back to GetNextNavigablePageId.
            return this.getPreviousNavigablePageId(this._flatPagesList, pageIndex - 1);
        }

        public bool CanMoveBlockOrPage(FuplaId itemId, bool moveUp)
        {
            // GetElement is used, so an id that it cannot resolve yields false.
            IModelElement element = this._model.GetElement(itemId);

            if (element == null)
            {
                return false;
            }

            if (element is FuplaPage)
            {
                return this.canMovePage(element, moveUp);
            }
            else if (element is FuplaBlock)
            {
                return this.canMoveBlock(element, moveUp);
            }

            // Any element that is neither a page nor a block cannot be moved.
            return false;
        }

        public bool CanDropBlockOrPage(FuplaId draggedItemId, FuplaId mouseOverItemId)
        {
            // Une page/block ne peut pas se poser sur elle-même
            if (draggedItemId.Equals(mouseOverItemId))
            {
                return false;
            }

            IModelElement draggedItemElement = this._model.GetElement(draggedItemId);
            IModelElement mouseOverItemElement = this._model.GetElement(mouseOverItemId);

            // On ne connait pas l'élément positionné sous la souris, ni l'élément en cours de déplacement
            if (draggedItemElement == null || mouseOverItemElement == null)
            {
                return false;
            }

            FuplaPage draggedPageElement = draggedItemElement as FuplaPage;
            FuplaPage mouseOverPageElement = mouseOverItemElement as FuplaPage;

            // On ne peut pas poser une page invisible à l'intérieur d'un groupe
            if (draggedPageElement != null && mouseOverPageElement != null)
            {
                // This check applies only when both sides are pages. Invisible pages may still be
                // dropped outside groups.
                if (draggedPageElement.PageType == PageType.Invisible &&
                    PageGroupingHelper.IsInsideGroup(mouseOverPageElement))
                {
                    return false;
                }
            }

            // On ne peut pas non plus déplacer les blocs sur des pages
            if (draggedItemElement is FuplaBlock && mouseOverItemElement is FuplaPage)
            {
                return false;
            }

            // A drop is refused if either side is an XOB 16 block. This rule
            // is checked last, after the page and type rules.
            return !this.isXOB16Block(draggedItemElement) && !this.isXOB16Block(mouseOverItemElement);
        }

        //**************************************************************
        //**************************************************************

        private bool canMovePage(IModelElement pageElement, bool moveUp)
        {
            List<ModelElementStatus> pagesList = null;
            if (!_pagesByContainer.TryGetValue(pageElement.ParentId, out pagesList))
            {
                return false;
            }

            // The container list also holds pages flagged IsRemoved and Invisible pages, so these
            // count as neighbours here.
            int pageIndex = pagesList.FindIndex((status) => { return status.Element.Id.Equals(pageElement.Id); });

            if (pageIndex == -1)
            {
                return false;
            }

            // Example: a page at index 0 with moveUp gives -1, which is refused. The last index
            // moving down gives Count, which is also refused.
            int otherPageIndex = moveUp ? pageIndex - 1 : pageIndex + 1;
            if (otherPageIndex < 0 || otherPageIndex >= pagesList.Count)
            {
                return false;
            }

            return true;
        }

        private bool canMoveBlock(IModelElement blockElement, bool moveUp)
        {
            // Blocks are compared across the whole model, not inside a container. A block that was
            // removed or was never listed gives -1.
            int blockIndex = this._blocksList.FindIndex((status) => { return status.Element.Id.Equals(blockElement.Id); });

            if (blockIndex == -1)
            {
                return false;
            }

            int otherBlockIndex = moveUp ? blockIndex - 1 : blockIndex + 1;
            if (otherBlockIndex < 0 || otherBlockIndex >= this._blocksList.Count)
            {
                return false;
            }

            // The neighbour is the block this one would swap with.
            IModelElement otherBlockElement = this._blocksList[otherBlockIndex].Element;
            // A move is refused when either this block or the neighbour it would swap with is a
            // XOB 16 block.
            return !this.isXOB16Block(otherBlockElement) && !this.isXOB16Block(blockElement);
        }

        private bool isXOB16Block(IModelElement blockElement)
        {
            FuplaBlock block = blockElement as FuplaBlock;
            if (block == null)
            {
                return false;
            }

            // A block is treated as XOB 16 only when its type is XOB and its Expression text is
            // exactly "16". Any other text, even with spaces, does not match.
            return block.Type == BlockType.XOB && block.Expression == "16";
        }

        private FuplaId getNextNavigablePageId(IList<ModelElementStatus> list, int proposedPageIndex)
        {
            // An index out of range returns (FuplaId)0 right away. This is what callers such as
            // GetNextNavigablePageId rely on.
            if (proposedPageIndex < 0 || proposedPageIndex >= list.Count)
            {
                return (FuplaId)0;
            }

            ModelElementStatus status;
            do
            {
                status = list[proposedPageIndex];

                if (!status.IsRemoved)
                {
                    return status.Element.Id;
                }

                // The search moves forward until it finds a status that is not removed or reaches
                // the end of the list.
                proposedPageIndex++;
            } while (proposedPageIndex < list.Count);

            return (FuplaId)0;
        }

        private FuplaId getPreviousNavigablePageId(IList<ModelElementStatus> list, int proposedPageIndex)
        {
            if (proposedPageIndex < 0 || proposedPageIndex >= list.Count)
            {
                return (FuplaId)0;
            }

            ModelElementStatus status;
            do
            {
                status = list[proposedPageIndex];

                if (!status.IsRemoved)
                {
                    return status.Element.Id;
                }

                // This mirrors the forward search, moving towards index 0.
                proposedPageIndex--;
            } while (proposedPageIndex >= 0);

            return (FuplaId)0;
        }

        //**************************************************************
        //**************************************************************

        private void buildPagesList()
        {
            // Pages of any other PageType never take part in navigation. Removed pages are kept
            // with their status so the searches can skip them.
            List<ModelElementStatus> pagesListElements = this._model
                .EnumerateElementsStatus<FuplaPage>()
                .Where(status =>
                    ((FuplaPage) status.Element).PageType == PageType.Visible ||
                    ((FuplaPage) status.Element).PageType == PageType.Invisible ||
                    ((FuplaPage) status.Element).PageType == PageType.Popup)
                .ToList();

            // Invisible pages are left out of the flat list. They appear only in the per-container
            // lists, so they can be moved but are never reached by next/previous stepping.
            _flatPagesList = pagesListElements
                .Where(status =>
                    ((FuplaPage) status.Element).PageType == PageType.Visible ||
                    ((FuplaPage) status.Element).PageType == PageType.Popup)
                .ToList();

            // ToDictionary cannot fail on duplicate keys here, because GroupBy yields each
            // ParentId once.
            _pagesByContainer = pagesListElements
                .GroupBy(status => status.Element.ParentId)
                .ToDictionary(group => group.Key, group => group.ToList());

            // Unlike the page lists, removed blocks are filtered out at build time.
            _blocksList = this._model.EnumerateChildElementsStatus<FuplaBlock>()
                .Where(status => !status.IsRemoved)
                .ToList();
        }

        //**************************************************************
        //**************************************************************

        private void updateNavigationModel(IEnumerable<FuplaId> changedElementIds)
        {
            List<FuplaId> changedElementIdsList = changedElementIds.ToList();

            // GetAnyElement lets deleted pages and blocks also trigger the rebuild. Changes to
            // other elements keep the current lists.
            if (changedElementIdsList.Select(id => this._model.GetAnyElement(id))
                .Any(element => element is FuplaPage || element is FuplaBlock))
            {
                buildPagesList();
            }
        }

        private void resetAutomaticNavigationInfos()
        {
            // All handlers call this right after the rebuild, so no value from the previous event
            // survives.
            this.AutomaticNavigationPageId = (FuplaId)0;
            this.AutomaticPageNavigationAction = PageNavigationAction.DoNothing;
            this.AutomaticPropertiesSynchronization = false;
        }
    }
}
