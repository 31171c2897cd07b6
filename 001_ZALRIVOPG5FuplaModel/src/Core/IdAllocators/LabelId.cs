using System.Diagnostics;

namespace ZALRIVO.PG5.Fupla.Model.Core.IdAllocators
{
	/// <summary>
	/// Ids come from one counter shared by every instance, starting at 1, so 0 is never handed out
	/// by the parameterless constructor.
	/// </summary>
	[DebuggerDisplay("Id = {_id}")]
	public class LabelId
	{
		static private int        _nextId;
		static private readonly object _classLock;
		
		private int _id;

		/// <summary>
		/// The id 0 of unlabelled networks.
		/// </summary>
		public static LabelId NONE { get { return new LabelId(0); } }

		static LabelId()
		{
			_classLock = new object();
			_nextId = 1;
		}
		
		/// <summary>
		/// Takes the next id under the class lock, so concurrent constructors never receive the
		/// same value.
		/// </summary>
		public LabelId()
		{
			lock(_classLock)
			{
				_id = _nextId;
				++_nextId;
			}
		}
		
		/// <summary>
		/// this constructor must be used with caution, to avoid all id conflict issues
		/// </summary>
		public LabelId(int id)
		{
			lock(_classLock)
			{
				_id = id;
				
				if (id >= _nextId)
				{
					_nextId = id + 1;
				}
			}
		}
		
		/// <summary>
		/// A null LabelId converts to 0.
		/// </summary>
		public static implicit operator int(LabelId macroId)
		{
			return macroId != null ? macroId._id : 0;
		}
		
		/// <summary>
		/// Each conversion from int goes through the explicit-id constructor, so it also advances
		/// the shared counter.
		/// </summary>
		public static implicit operator LabelId(int id)
		{
			return new LabelId(id);
		}
		
		public static bool operator == (LabelId left, LabelId right)
		{
			// If left in null, return true if right is null too 
			if (Equals(left, null)) return Equals(right, null);
			
			// If right is null, we already know the answer
			// otherwise use the standard equals method
			return left.Equals(right);
		}

		public static bool operator != (LabelId left, LabelId right)
		{
			return !(left == right);
		}
		
		public override string ToString()
		{
			return _id.ToString();
		}

		public override bool Equals(object obj)
		{
			LabelId other = obj as LabelId;
			if (other == null) return false;
			return _id == other._id;
		}
		
		public override int GetHashCode()
		{
			return _id.GetHashCode();
		}
	}
}
