/*
 * Extends a library static FBox parameter with a symbol id that can be changed after construction
 * and an ItemId that belongs to this instance.
 */
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;

/*
 * Fupla model class: part of a model for external FBoxes handling
 */

namespace ZALRIVO.PG5.Fupla.Model.Core
{
    public class FBoxStaticParam : Libraries.FBoxStatic, IFuplaCollectionItem
    {
        private readonly ItemId _itemId = new ItemId();

        public FBoxStaticParam(Libraries.FBoxStatic source, int symbolId)
            : base(source)
        {
            SymbolId = symbolId;
        }

        /// <summary>
        /// Copies the base data and the symbol id, while the field initializer gives the copy a new
        /// ItemId instance, so Clone never shares the source's ItemId.
        /// </summary>
        public FBoxStaticParam(FBoxStaticParam src)
            : this(src, src.SymbolId)
        {
        }

        public ItemId ItemId { get { return _itemId; } }

        public int SymbolId { get; private set; }

        public void SetSymbolId(int symbolId)
        {
            SymbolId = symbolId;
        }

        public override object Clone()
        {
            return new FBoxStaticParam(this);
        }
    }
}
