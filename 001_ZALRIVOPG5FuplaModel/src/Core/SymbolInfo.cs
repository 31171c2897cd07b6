/*
 * Holds one symbol definition: its id, name, scope, type string, address expression, comment, tags
 * and a SymbolContents object. Every constructor runs Init first, which derives the media type
 * from the type string and splits the address expression into address, size and initial value; the
 * constructor then builds its own SymbolContents. Read-only properties classify the symbol as
 * absolute, hidden or indexed by testing for an empty name or for the characters '[', ']' and '+'.
 * Equals compares most fields case-insensitively, and GetHashCode mixes a subset of those fields,
 * so equal objects hash alike.
 */
using System;
using System.Collections.Generic;
using ElveRo.PG5.SymbolDB;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.Helpers;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
    public class SymbolInfo
    {
        /// <summary>
        /// Any of these characters in a name or address expression marks it as indexed, for example
        /// "Motor[2]" or "Base+4".
        /// </summary>
        static readonly char[] indexationChars = new char[] { '[', ']', '+' };

        public int Id { get; private set; }

        public string Name { get; private set; }

        public SymbolScope Scope { get; private set; }

        public SymbolMediaType MediaType { get; private set; }

        public string Type { get; private set; }

        public string AddressExpression { get; private set; }

        public string Comment { get; private set; }

        public string Tags { get; private set; }

        public SymbolContents TextDbContent { get; private set; }


        public string Address { get; private set; }

        public string Size { get; private set; }

        public string InitValue { get; private set; }

        public bool IsAbsolute { get { return string.IsNullOrEmpty(Name); } }

        public bool IsHiddenConstant
        {
            // Gives the same result as the unnamed branch of IsHidden.
            get { return string.IsNullOrEmpty(Name) && (MediaType == SymbolMediaType.MB || MediaType == SymbolMediaType.TE); }
        }

        public bool IsHidden
        {
            get
            {
                // An unnamed symbol is hidden only when its media type is MB or TE. A named one is
                // hidden when its name holds an indexation character, so "Motor[2]" is hidden and
                // "Motor" is not.
                return string.IsNullOrEmpty(Name) ?
                    MediaType == SymbolMediaType.MB || MediaType == SymbolMediaType.TE :
                    Name.IndexOfAny(indexationChars) != -1;
            }
        }

        public bool IsIndexed
        {
            get
            {
                // Unlike IsHidden, this also checks the address expression, and it tests both
                // strings for null because either may be unset.
                return (Name != null && Name.IndexOfAny(indexationChars) != -1)
                    || (AddressExpression != null && AddressExpression.IndexOfAny(indexationChars) != -1);
            }
        }

        public SymbolInfo(int id, string name, SymbolScope scope, string type, string addressExpression, string comment, string tags)
        {
            Init(id, name, scope, type, addressExpression, comment, tags);
            TextDbContent = new SymbolContents();
        }

        public SymbolInfo(int id, string name, SymbolScope scope, string type, string addressExpression, string comment, string tags,
            int contentSize, int contentFormat, IEnumerable<SymbolContentItem> contentItems)
        {
            Init(id, name, scope, type, addressExpression, comment, tags);
            // The new contents receive this instance together with the size, format and items,
            // rather than being built empty.
            TextDbContent = new SymbolContents(this, contentSize, contentFormat, contentItems);
        }

        public SymbolInfo(int id, string name, SymbolScope scope, string type, string addressExpression, string comment, string tags, SymbolContents textDbContent)
        {
            Init(id, name, scope, type, addressExpression, comment, tags);
            // A null content argument falls back to an empty SymbolContents, so TextDbContent is
            // set by every constructor.
            TextDbContent = textDbContent != null ? new SymbolContents(this, textDbContent) : new SymbolContents();
        }

        /// <summary>
        /// Copies the source with a different scope. The contents are rebuilt from the source's
        /// size, format and items, which relies on TextDbContent never being null.
        /// </summary>
        public SymbolInfo(SymbolInfo source, SymbolScope scope)
            : this(source.Id, source.Name, scope, source.Type, source.AddressExpression, source.Comment, source.Tags,
            source.TextDbContent.Size, source.TextDbContent.Format, source.TextDbContent.Items)
        { }

        /// <summary>
        /// Copies the source, keeping its scope, under a new id.
        /// </summary>
        internal SymbolInfo(SymbolInfo source, int newId)
            : this(newId, source.Name, source.Scope, source.Type, source.AddressExpression, source.Comment, source.Tags,
            source.TextDbContent.Size, source.TextDbContent.Format, source.TextDbContent.Items)
        { }

        void Init(int id, string name, SymbolScope scope, string type, string addressExpression, string comment, string tags)
        {
            Id = id;
            Name = name;
            Scope = scope;
            Type = type;
            // MediaType is derived here from Type, so the two stay consistent.
            MediaType = SymbolTypesConverter.GetSymbolMediaType(type);
            AddressExpression = addressExpression;
            Comment = comment;
            Tags = tags;

            // If parsing returns null, Address, Size and InitValue stay null. ADR takes precedence
            // over AS when both are present.
            var parsedAddress = SymbolChecker.SplitAddressDefinitionString(addressExpression);
            if (parsedAddress != null)
            {
                if (parsedAddress.ContainsKey(SymbolAddressField.ADR))
                {
                    Address = parsedAddress[SymbolAddressField.ADR];
                }
                else if (parsedAddress.ContainsKey(SymbolAddressField.AS))
                {
                    Address = parsedAddress[SymbolAddressField.AS];
                }
                if (parsedAddress.ContainsKey(SymbolAddressField.SIZE))
                {
                    Size = parsedAddress[SymbolAddressField.SIZE];
                }
                if (parsedAddress.ContainsKey(SymbolAddressField.INIT))
                {
                    InitValue = parsedAddress[SymbolAddressField.INIT];
                }
            }
        }

        public string GetUserDescription()
        {
            // A symbol named "Pump" with GROUPED scope, type "R", address "100" and comment
            // "speed" gives "Pump PEQU R 100 ;speed". An unnamed symbol starts directly with the
            // keyword, and an empty comment leaves a trailing space.
            return string.Format("{0}{1} {2} {3} {4}{5}", Name,
                (!string.IsNullOrEmpty(Name) ? " " : string.Empty) +
                    (Scope == SymbolScope.GROUPED ? "PEQU" : (Scope == SymbolScope.EXTERN ? "EXTN" : "EQU")),
                Type, AddressExpression, !string.IsNullOrEmpty(Comment) ? ";" : string.Empty, Comment);
        }

        public override bool Equals(object obj)
        {
            var item = obj as SymbolInfo;
            if (item == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Type is compared only through MediaType, and Size, Address and InitValue only
            // through the AddressExpression they come from.
            return Id == item.Id
                && string.Equals(Name, item.Name, StringComparison.OrdinalIgnoreCase)
                && Scope == item.Scope
                && MediaType == item.MediaType
                && string.Equals(AddressExpression, item.AddressExpression, StringComparison.OrdinalIgnoreCase)
                && string.Equals(Comment, item.Comment, StringComparison.OrdinalIgnoreCase)
                && string.Equals(Tags, item.Tags, StringComparison.OrdinalIgnoreCase)
                && TextDbContent.Equals(item.TextDbContent);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Only fields that Equals also compares, with the same case-insensitivity, enter
                // the hash, so equal objects get equal hashes. The unchecked block lets the
                // multiplications wrap on overflow.
                int hash = Id;
                hash = hash * 31 + (Name != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(Name) : 0);
                hash = hash * 31 + Scope.GetHashCode();
                hash = hash * 31 + MediaType.GetHashCode();
                hash = hash * 31 + (AddressExpression != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(AddressExpression) : 0);
                return hash;
            }
        }
    }
}
