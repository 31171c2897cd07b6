using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;

namespace ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling
{
	/// <summary>
	/// Result of the comparison of a network label against the labels of a page
	/// </summary>
	public class NetworkLabelComparisonInfo
	{
		public string LabelName { get; private set; }
		public LabelId SearchedId { get; private set; }
		public NetworkLabelComparisonStatus Status { get; private set; }

		public NetworkLabelComparisonInfo(string name, LabelId searchedId, NetworkLabelComparisonStatus status)
		{
			LabelName = name;
			SearchedId = searchedId;
			Status = status;
		}
	}
}
