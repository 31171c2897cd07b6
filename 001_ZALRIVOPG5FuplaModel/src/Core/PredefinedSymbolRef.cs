using System;
using ZALRIVO.PG5.Fupla.Libraries;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Services;
namespace ZALRIVO.PG5.Fupla.Model.Core
{
    public class PredefinedSymbolRef : ICloneable
    {
        private readonly PredefinedSymbol symbolDefinition;

        /// <summary>
        /// Each instance, clones included, gets a new process-wide ItemId.
        /// </summary>
        private readonly ItemId itemId = new ItemId();

        /// <summary>
        /// Gets the item id.
        /// </summary>
        public ItemId ItemId
        {
            get
            {
                return this.itemId;
            }
        }

        /// <summary>
        /// Gets the Id of the referenced symbol.
        /// </summary>
        public int SymbolId { get; private set; }

        /// <summary>
        /// Gets the Label of the referenced symbol.
        /// </summary>
        public string ReferencedSymbolLabel
        {
            get
            {
                return this.symbolDefinition.ReferencedSymbolLabel;
            }
        }

        /// <summary>
        /// Gets the Name of the referenced symbol.
        /// </summary>
        public string ReferencedSymbolName
        {
            get
            {
                return this.symbolDefinition.ReferencedSymbolName.ToString();
            }
        }

        /// <summary>
        /// Gets the Name of the symbol
        /// </summary>
        public string SymbolName
        {
            get
            {
                return symbolDefinition.SymbolName.ToString();
            }
        }

        /// <summary>
        /// Gets the Comment of the symbol
        /// </summary>
        public string SymbolComment
        {
            get
            {
                return symbolDefinition.Comment.ToString();
            }
        }

        /// <summary>
        /// Gets the predefined symbol index
        /// </summary>
        public int SymbolIndex
        {
            get
            {
                return symbolDefinition.Index;
            }
        }

        /// <summary>
        /// Gets the MediaType of the symbol
        /// </summary>
        public SymbolMediaType SymbolMediaType
        {
            get
            {
                return symbolDefinition.MediaType;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is the base of predefined indexed symbols.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is the base of predefined indexed symbols; otherwise, <c>false</c>.
        /// </value>
        public bool IsBaseOfPredefinedIndexedSymbols
        {
            get
            {
                return this.symbolDefinition.IsBaseOfPredefinedIndexedSymbols();
            }
        }

        #region Constructors

        public PredefinedSymbolRef( PredefinedSymbol definition )
        {
            this.symbolDefinition = definition;
        }

        public PredefinedSymbolRef( PredefinedSymbolRef src )
        {
            this.SymbolId = src.SymbolId;
            // Copies the symbol definition as well so the clone does not share it with the source.
            this.symbolDefinition = new PredefinedSymbol( src.symbolDefinition );
        }

        #endregion

        #region Methods

        /// <summary>
        /// SymbolId is set separately because the constructor from a definition leaves it at 0.
        /// </summary>
        public void SetSymbolId( int symbolId )
        {
            this.SymbolId = symbolId;
        }

        #endregion

        public object Clone()
        {
            return new PredefinedSymbolRef( this );
        }
    }
}
