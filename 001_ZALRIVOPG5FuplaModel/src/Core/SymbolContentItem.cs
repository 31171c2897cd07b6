/*
 * Holds one value and its comment. Two items are equal when their runtime types match exactly and
 * both strings are equal, with null matching null.
 */
using System;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
    public class SymbolContentItem
    {
        public string Value;
        public string Comment;

        public SymbolContentItem(string value, string comment)
        {
            Value = value;
            Comment = comment;
        }

        public SymbolContentItem(SymbolContentItem source)
        {
            Value = source.Value;
            Comment = source.Comment;
        }

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != GetType()) return false;
			SymbolContentItem other = (SymbolContentItem)obj;
			return string.Equals(Value, other.Value) && string.Equals(Comment, other.Comment);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int hashCode = Value != null ? Value.GetHashCode() : 0;
				// Multiplying by 397 before the XOR keeps an item from hashing the same as one
				// with Value and Comment swapped.
				hashCode = (hashCode*397) ^ (Comment != null ? Comment.GetHashCode() : 0);
				return hashCode;
			}
		}
	}
}
