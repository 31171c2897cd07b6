/*
 * Resolves, once at construction, the block and page that contain a given model element. It then
 * exposes their ids, 0 when unresolved, and derives the page's position and the page count from
 * the block's live pages.
 */
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.Helpers;
using ZALRIVO.PG5.Fupla.Services;
using System.Linq;

namespace ZALRIVO.PG5.Fupla.Model.CoreGraphic
{
    public class InstanciationContext
    {
        public IFuplaModel Model { get; private set; }

        public FuplaId BlockId {
            get {
                return ( this.Block == null ? 0 : this.Block.Id );
            }
        }

        public FuplaBlock Block { get; private set; }
        public FuplaId PageId {
            get {
                return ( this.Page == null ? 0 : this.Page.Id );
            }
        }

        public FuplaPage Page { get; private set; }

        public int PageNumber {
            get {
                if ( this.Page == null || this.Block == null ) {
                    return 0;
                }
                // Counts the pages before the current one, so the third page gives 2 before
                // GetPageNumber converts it; a page not found in the block yields the total page
                // count.
                int currentPageNum = this.Block.EnumerateElements<FuplaPage>().TakeWhile( pageElt => ! pageElt.Id.Equals( this.Page.Id ) ).Count();
                return FuplaContextHelper.GetPageNumber( currentPageNum );
            }
        }

        public int PageCount
        {
            get
            {
                if ( this.Block == null ) {
                    return 0;
                }
                return this.Block.EnumerateElements<FuplaPage>().Count();
            }
        }

        public InstanciationContext( IFuplaModel model, FuplaId eltId )
        {
            this.Model = model;
            this.Block = FuplaContextHelper.GetElementBlock( this.Model, eltId );
            this.Page = FuplaContextHelper.GetElementPage( this.Model, eltId );
        }
    }
}
