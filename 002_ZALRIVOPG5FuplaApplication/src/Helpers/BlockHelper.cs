/*
 * Builds readable description strings for Fupla blocks, pages and elements, and looks up a block's
 * pages by index. GetPositionDescription resolves an element to its block or page. It then puts
 * GetBlockDescription's text and a page number from InstanciationContext into translated format
 * strings. GetPageFromIndex and GetPageCount both work over the same FuplaPage children of a
 * block. All methods are static and keep no state.
 */
using System;
using System.Linq;

using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.Helpers;
using ZALRIVO.PG5.Fupla.Model.CoreGraphic;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Application;

namespace ZALRIVO.PG5.Fupla.Application.Helpers
{
    public class BlockHelper
    {
        static public string GetBlockDescription(IFuplaModel model, FuplaId elementId)
        {
            var block = model.GetElementBlock(elementId);
            // When the model finds no block for the id, an empty string is returned rather than
            // null, so callers can put the result straight into a format.
            if (block == null)
            {
                return string.Empty;
            }
            return GetBlockDescription(block);
        }

        static public string GetBlockDescription(FuplaBlock block)
        {
            // Each listed block type gets a short prefix followed by its name, or by its
            // expression when the name is null or empty; e.g. an FB with an empty name and
            // expression "12" gives "FB 12". Any other type gives an empty string.
            switch (block.Type)
            {
                case BlockType.TimeSwitch:
                    // Name field not supported in Timeswtich blocks!
                    return string.Format("TR {0}", block.Expression);
                case BlockType.Staircase:
                    // Name field not supported in TimeladderoffdelaySwitch blocks!
                    return string.Format("ST {0}", block.Expression);
                case BlockType.COB:
                    return string.Format("COB {0}", string.IsNullOrEmpty(block.Name) ? block.Expression : block.Name);
                case BlockType.XOB:
                    return string.Format("XOB {0}", string.IsNullOrEmpty(block.Name) ? block.Expression : block.Name);
                case BlockType.FB:
                    return string.Format("FB {0}", string.IsNullOrEmpty(block.Name) ? block.Expression : block.Name);
                case BlockType.PB:
                    return string.Format("PB {0}", string.IsNullOrEmpty(block.Name) ? block.Expression : block.Name);
                default:
                    return string.Empty;
            }
        }

        static public string GetPositionDescription(IFuplaModel model, FuplaId elementid)
        {
            // Description for global networkos
            var element = model.GetElement(elementid);
            if (element == null)
                return null;
            // A block element is described by its own block text inside the translated
            // "BlockDescription" format.
            if (element is FuplaBlock)
            {
                return string.Format(FuplaAppTranslationHelper.GetTranslation("BlockDescription"), GetBlockDescription(model, element.Id));
            }

            // Description for COB or XOB networks
            FuplaPage page;
            // A page element is used as it is; any other element is mapped to the page that the
            // model finds for it.
            if (element is FuplaPage)
                page = element as FuplaPage;
            else
                page = model.GetElementPage(elementid);
            if (page == null)
                return null;

            var context = new InstanciationContext(model, page.Id);
            // GetBlockDescription is called with the page id, so the text names the block the
            // model finds for that page, while the page number comes from a context built for the
            // same page.
            return string.Format(FuplaAppTranslationHelper.GetTranslation("BlockAndPageDescription"), GetBlockDescription(model, page.Id), context.PageNumber);
        }

        static public string GetPageDescription(IFuplaModel model, FuplaId elementId)
        {
            var context = new InstanciationContext(model, elementId);
            // This returns an empty string when no page is found, whereas GetPositionDescription
            // returns null in that case.
            if (context.Page == null)
                return string.Empty;
            // The arguments are page number, page count, grid width and grid height in that order,
            // so the translated text must use placeholders 0 to 3 to match.
            return string.Format(FuplaAppTranslationHelper.GetTranslation("PageDescription"),
                                context.PageNumber, context.PageCount,
                                context.Page.GridWidth, context.Page.GridHeight);
        }

        static public int GetPageFromIndex(IFuplaModel model, int blockID, int pageIndex)
        {
            var block = model.GetElement<FuplaBlock>(blockID);
            if (block == null)
                return -1;
            var pages = block.EnumerateElements<FuplaPage>().ToList();
            // Index 0 is the first page in enumeration order.
            if (pageIndex < 0 || pageIndex >= pages.Count)
                return -1;
            // Returns the page's id, not the page, so callers can look it up again in the model;
            // -1 means no block or an index outside the pages.
            return pages[pageIndex].Id;
        }

        static public int GetPageCount(IFuplaModel model, int blockID)
        {
            var block = model.GetElement<FuplaBlock>(blockID);
            // A missing block counts as zero pages; valid indices for GetPageFromIndex run from 0
            // to this count minus one.
            if (block == null)
                return 0;
            return block.EnumerateElements<FuplaPage>().Count();
        }
    }
}
