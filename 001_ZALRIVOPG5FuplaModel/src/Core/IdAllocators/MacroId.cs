using System.Diagnostics;

namespace ZALRIVO.PG5.Fupla.Model.Core.IdAllocators
{
	/// <summary>
	/// Unlike LabelId, this type has no allocator of its own; the id is whatever the internal
	/// constructor receives.
	/// </summary>
	[DebuggerDisplay("Id = {this.id}")]
	public class MacroId
	{
		private readonly int id;
		
		internal MacroId(int id)
		{
			this.id = id;
		}
		
		/// <summary>
		/// A null MacroId converts to 0.
		/// </summary>
		public static implicit operator int(MacroId macroId)
		{
			return macroId != null ? macroId.id : 0;
		}

		/// <summary>
		/// Equality is by id value, not by reference, so two separate instances with the same id
		/// compare equal.
		/// </summary>
		public static bool operator == (MacroId left, MacroId right)
		{
			// If left in null, return true if right is null too 
			if (Equals(left, null)) return Equals(right, null);
			
			// If right is null, we already know the answer
			// otherwise use the standard equals method
			return left.Equals(right);
		}

		public static bool operator != (MacroId left, MacroId right)
		{
			return !(left == right);
		}

		public override string ToString()
		{
			return id.ToString();
		}

		public override bool Equals(object obj)
		{
			MacroId other = obj as MacroId;
			if (other == null) return false;
			return id == other.id;
		}
		
		public override int GetHashCode()
		{
			return id.GetHashCode();
		}
	}
}
