using System.Collections.Generic;
using System.Linq;

using ZALRIVO.PG5.Fupla.Services;

namespace ZALRIVO.PG5.Fupla.Libraries
{
    /// <summary>
    /// A resource of an FBox that a symbol is linked to; variables with equal label and media are equal.
    /// </summary>
    public abstract class FBoxVariable
    {
        protected FBoxVariable(string label, SymbolMediaType usedSymbolMediaType)
        {
            Label = label;
            UsedSymbolMediaType = usedSymbolMediaType;
        }

        public string Label { get; }
        public SymbolMediaType UsedSymbolMediaType { get; }

        public override bool Equals(object obj)
        {
            var other = obj as FBoxVariable;
            return other != null && other.Label == Label && other.UsedSymbolMediaType == UsedSymbolMediaType;
        }

        public override int GetHashCode()
        {
            return Label.GetHashCode();
        }
    }

    /// <summary>
    /// A static resource of an FBox type, with the predefined symbols of its elements in index order.
    /// </summary>
    public class FBoxStatic : FBoxVariable
    {
        private readonly List<PredefinedSymbol> _predefinedIndexedSymbols = new List<PredefinedSymbol>();

        internal FBoxStatic(string label, SymbolMediaType usedSymbolMediaType)
            : base(label, usedSymbolMediaType)
        {
        }

        /// <summary>
        /// Copies the static and its predefined symbols.
        /// </summary>
        public FBoxStatic(FBoxStatic source)
            : base(source.Label, source.UsedSymbolMediaType)
        {
            _predefinedIndexedSymbols.AddRange(source._predefinedIndexedSymbols.Select(sym => new PredefinedSymbol(sym)));
        }

        public IEnumerable<PredefinedSymbol> PredefinedIndexedSymbols { get { return _predefinedIndexedSymbols; } }

        public virtual object Clone()
        {
            return new FBoxStatic(this);
        }

        internal void SetPredefinedSymbol(PredefinedSymbol symbol)
        {
            _predefinedIndexedSymbols.RemoveAll(sym => sym.Index == symbol.Index);
            _predefinedIndexedSymbols.Add(symbol);
            _predefinedIndexedSymbols.Sort((a, b) => a.Index.CompareTo(b.Index));
        }
    }

    /// <summary>
    /// A symbol an FBox type proposes for element Index of a static.
    /// </summary>
    public class PredefinedSymbol
    {
        public PredefinedSymbol()
            : this(null, string.Empty, string.Empty, 0)
        {
        }

        public PredefinedSymbol(PredefinedSymbol source)
        {
            SymbolName = source.SymbolName;
            Comment = source.Comment;
            ReferencedSymbolLabel = source.ReferencedSymbolLabel;
            Index = source.Index;
            MediaType = source.MediaType;
        }

        /// <param name="linkedStatic">The static, which gives the label and media type; may be null</param>
        public PredefinedSymbol(FBoxStatic linkedStatic, string symbolName, string comment, int index)
        {
            SymbolName = symbolName;
            Comment = comment;
            ReferencedSymbolLabel = linkedStatic != null ? linkedStatic.Label : string.Empty;
            MediaType = linkedStatic != null ? linkedStatic.UsedSymbolMediaType : SymbolMediaType.None;
            Index = index;
        }

        public string SymbolName { get; }
        public string Comment { get; }

        /// <summary>
        /// The label of the static; ReferencedSymbolName is the same.
        /// </summary>
        public string ReferencedSymbolLabel { get; }
        public string ReferencedSymbolName { get { return ReferencedSymbolLabel; } }
        public int Index { get; }
        public SymbolMediaType MediaType { get; }

        /// <summary>
        /// True for element 0, the static itself.
        /// </summary>
        public bool IsBaseOfPredefinedIndexedSymbols()
        {
            return Index == 0;
        }
    }
}
