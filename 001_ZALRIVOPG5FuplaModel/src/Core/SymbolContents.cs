/*
 * Describes a symbol's content as a size, a format and an ordered list of value/comment items. The
 * id, name and media type come either from a linked SymbolInfo or from the values given at
 * construction. When a parent is set, those three properties read through to it. Constructors that
 * take items copy each one into a new SymbolContentItem, so later edits to the source items don't
 * reach this list.
 */
using System.Collections.Generic;
using System.Linq;
using ZALRIVO.PG5.Fupla.Services;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
    public class SymbolContents
    {
        public const int UNDEFINED_SIZE = -1;

        #region Membres

        public int SymbolId
        {
            get { return parent != null ? parent.Id : symbolId; }
        }

        public string SymbolName
        {
            get { return parent != null ? parent.Name : symbolName; }
        }

        public SymbolMediaType MediaType
        {
            get { return parent != null ? parent.MediaType : mediaType; }
        }

        public int Size
        {
            get { return size; }
        }

        public int Format
        {
            get { return format; }
        }

        public List<SymbolContentItem> Items
        {
            get { return items; }
        }

	    #endregion

        #region Constructeur

        /// <summary>
        /// Chains to the three-argument constructor for id, name and media type, then sets size and
        /// format and copies the items. A null items sequence throws.
        /// </summary>
        public SymbolContents(int symbolId, string symbolName, SymbolMediaType mediaType, int size, int format, IEnumerable<SymbolContentItem> items) : this(symbolId, symbolName, mediaType)
        {
            this.size = size;
            this.format = format;
            this.items.AddRange(items.Select(item => new SymbolContentItem(item)));
        }

        public SymbolContents(int symbolId, string symbolName, SymbolMediaType mediaType)
        {
            this.symbolId = symbolId;
            this.symbolName = symbolName;
            this.mediaType = mediaType;
        }

        public SymbolContents(SymbolInfo parent, int size, int format, IEnumerable<SymbolContentItem> items)
        {
            this.parent = parent;
            this.size = size;
            this.format = format;
            this.items.AddRange(items.Select(item => new SymbolContentItem(item)));
        }

        public SymbolContents(SymbolInfo parent, SymbolContents textDbContent)
        {
            this.parent = parent;
            size = textDbContent.Size;
            format = textDbContent.Format;
            items.AddRange(textDbContent.Items.Select(item => new SymbolContentItem(item)));
        }

        /// <summary>
        /// Leaves size at UNDEFINED_SIZE (-1), the name empty, no parent and no items.
        /// </summary>
        public SymbolContents() { }

        private string symbolName = string.Empty;

        /// <summary>
        /// The value -1 marks a size that hasn't been set; SetSize or a constructor overwrites it.
        /// </summary>
        private int size = UNDEFINED_SIZE;
        private readonly List<SymbolContentItem> items = new List<SymbolContentItem>();

        #endregion

        #region Methodes

        public void SetSize(int size)
        {
            this.size = size;
        }

        public void SetFormat(int format)
        {
            this.format = format;
        }

        /// <summary>
        /// The media type, possibly read from the parent, decides what is stored. Text-database
        /// types keep the comment, buffer types store an empty comment, and any other media type
        /// adds nothing.
        /// </summary>
        public void AddItem(string initValue, string comment)
        {
            switch (MediaType)
            {
                case SymbolMediaType.TextDbAnalog:
                case SymbolMediaType.TextDbDigital:
                    items.Add(new SymbolContentItem(initValue, comment));
                    break;
                case SymbolMediaType.BufferBoolean:
                case SymbolMediaType.BufferNumeric:
                    items.Add(new SymbolContentItem(initValue, string.Empty));
                    break;
            }
        }

        #endregion

        private int symbolId;
        private SymbolMediaType mediaType;
        private int format;

        /// <summary>
        /// reference sur la source commune a toutes les copies de cet objet
        /// </summary>
        private SymbolInfo parent;

		public override bool Equals(object obj)
		{
			SymbolContents other = obj as SymbolContents;
			if (other == null)
				return false;
			
			if (ReferenceEquals(this, obj))
				return true;

			// Only size, format and items count here, not id, name or media type. SequenceEqual
			// uses SymbolContentItem.Equals, so lists of different lengths, or the same items in
			// another order, are unequal.
			return Size == other.Size && Format == other.Format && Items.SequenceEqual(other.Items);
		}
	}
}
