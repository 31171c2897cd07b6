/*
 * Holds a network label's name and its LabelId, and can be built only inside this assembly.
 */
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;

namespace ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling
{
	/// <summary>
	/// Contains the information about a network label
	/// </summary>
	public class NetworkLabelInfo
	{
		public string Name { get; private set; }
		public LabelId LabelId { get; private set; }
		
		/// <summary>
		/// Takes an id above every LabelId created so far, from LabelId's shared counter.
		/// </summary>
		internal NetworkLabelInfo(string name) : this(name, new LabelId())
		{
		}
		
		internal NetworkLabelInfo(string name, LabelId labelId)
		{
			Name = name;
			LabelId = labelId;
		}
	}
}
