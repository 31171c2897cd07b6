/*
 * Holds the per-instance parameter data of a function box: constant parameters and adjustable
 * parameters. Each instance keeps a reference to a shared definition and adds its own state.
 * FBoxConstParam adds a symbol id. FBoxAdjustParam adds a predefined-symbol reference and an
 * optional user value that falls back to the definition's initial value. Both types implement
 * Clone through their copy constructors, which reuse the same definition object.
 */
using System;

using System.Collections.Generic;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Libraries;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
    public class FBoxConstParam : ICloneable
    {
        private readonly FBoxConst constDefinition;

        /// <summary>
        /// Initialised per instance, so a clone made through the copy constructor gets a new ItemId
        /// instead of the source's.
        /// </summary>
        private readonly ItemId _itemId = new ItemId();
        public ItemId ItemId { get { return _itemId; } }

        public int SymbolId { get; private set; }

        public FBoxConstParam(FBoxConst fBoxConst, int symbolId)
        {
            constDefinition = fBoxConst;
            SymbolId = symbolId;
        }

        /// <summary>
        /// Copies only the definition reference and SymbolId; both copies point at one FBoxConst.
        /// </summary>
        public FBoxConstParam(FBoxConstParam src)
            : this(src.constDefinition, src.SymbolId)
        {
        }

        public void SetSymbolId(int symbolId)
        {
            SymbolId = symbolId;
        }

        public object Clone()
        {
            return new FBoxConstParam(this);
        }

        public ICollection<SymbolMediaType> AcceptedMediaTypes
        {
            get { return constDefinition.AcceptedMedia; }
        }

        public string Label
        {
            // The definition is cast to FBoxIo to reach its Label, so a definition that is not an
            // FBoxIo throws InvalidCastException here.
            get { return ((FBoxIo)constDefinition).Label.ToString(); }
        }

        public FBoxConst GetDefinition()
        {
            return constDefinition;
        }
    }

    public class FBoxAdjustParam : IFBoxAdjust, IFuplaCollectionItem, ICloneable
    {
        private readonly FBoxAdjust _adjustDefinition;

        private readonly PredefinedSymbolRef predefinedSymbolRef;

        private readonly ItemId _itemId = new ItemId();

        public ItemId ItemId { get { return _itemId; } }

        /// <summary>
        /// Without a given symbol, a new empty PredefinedSymbol is wrapped, so predefinedSymbolRef
        /// is never left null.
        /// </summary>
        public FBoxAdjustParam(FBoxAdjust adjustDefinition)
        {
            _adjustDefinition = adjustDefinition;
            predefinedSymbolRef = new PredefinedSymbolRef(new PredefinedSymbol());
        }

        public FBoxAdjustParam(FBoxAdjust adjustDefinition, PredefinedSymbol predefinedSymbol)
        {
            _adjustDefinition = adjustDefinition;
            predefinedSymbolRef = new PredefinedSymbolRef(predefinedSymbol);
        }

        public FBoxAdjustParam(FBoxAdjustParam src)
        {
            _adjustDefinition = src._adjustDefinition;
            // A new PredefinedSymbolRef is built from the source's, so SetSymbolId on the copy
            // goes to a different ref object than on the source.
            predefinedSymbolRef = new PredefinedSymbolRef(src.predefinedSymbolRef);
            _value = src._value;
        }

        public PredefinedSymbolRef PredefinedSymbolRef
        {
            get { return predefinedSymbolRef; }
        }

        public void SetSymbolId(int symbolId)
        {
            predefinedSymbolRef.SetSymbolId(symbolId);
        }

        public AdjustType Type
        {
            get { return _adjustDefinition.Type; }
        }
       
        /// <summary>
        /// Null means "no user value": Value then returns the definition's InitValue, HasUserValue
        /// is false, and ResetToDefaultValue or assigning null restores that state.
        /// </summary>
        private object _value;
        public object Value
        {
            get { return _value ?? _adjustDefinition.InitValue; }
            set { _value = value; }
        }

        public FBoxAdjust GetAdjustDefinition()
        {
            return _adjustDefinition;
        }

        public bool HasUserValue()
        {
            return _value != null;
        }

        public void ResetToDefaultValue()
        {
            _value = null;
        }

        public  object Clone()
        {
            return new FBoxAdjustParam(this);
        }

        public bool HasPredefinedSymbol()
        {
            return _adjustDefinition.HasPredefinedSymbol();
        }
    }
}
