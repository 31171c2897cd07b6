using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Model.Core.Serialization;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.Tools;

namespace ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling
{
	/// <summary>
	/// Manages the network labels inside a page, and answers to queries
	/// </summary>
	internal class NetworkLabelManager : INetworkLabelManager
	{
		/// <summary>
		/// Generated names are this prefix followed by decimal digits, e.g. "_L12".
		/// </summary>
		private const string ROOT_LABEL_NAME = "_L";

		private readonly Dictionary<LabelId, NetworkLabelReference> networkLabels = new Dictionary<LabelId, NetworkLabelReference>();
		/// <summary>
		/// Matches only the whole name, so "_L3x" or "a_L3" are not counted as generated names.
		/// </summary>
		private readonly Regex nameRegex = new Regex(@"^" + ROOT_LABEL_NAME + @"([0-9]+)$");

		#region INetworkLabelManager members

		public bool IsValidLabelName(string name)
		{
			return nameRegex.IsMatch(name);
		}

		/// <summary>
		/// Searches the network label associated with the name passed in search, and returns its id
		/// If the label isn't found, generate a new ID
		/// </summary>
		public LabelId GetOrCreateNetworkLabel(string name)
		{
			if (string.IsNullOrEmpty(name))
				return 0;

			// Loop on existing network labels to look for the searched one
			foreach (NetworkLabelReference labelRef in networkLabels.Values)
			{
				if (labelRef.LabelInfo.Name.Equals(name))
					return labelRef.LabelInfo.LabelId;
			}

			// Not found, so create a new network label
			NetworkLabelInfo info = new NetworkLabelInfo(name);
			networkLabels.Add(info.LabelId, new NetworkLabelReference(info));
			return info.LabelId;
		}

		/// <summary>
		/// Return the first network label id using an already seen name
		/// If allocateNewName is true, generate a new name
		/// </summary>
		/// <param name="allocateNewName"></param>
		/// <returns></returns>
		public LabelId GetOrCreateNetworkLabel(bool allocateNewName)
		{
			NetworkLabelInfo foundLabel = null;
			if (!allocateNewName)
			{
				// Return the first network label, if any
				// use a natural sort comparison
				foundLabel = EnumerateUsedNetworkLabels().OrderByDescending(lab => lab.Name, new NaturalComparer()).FirstOrDefault();
				
			}

			// Not found, let's create a new network label
			if (allocateNewName || foundLabel == null)
			{
				// The new name is one past the highest index among all labels, including
				// unreferenced ones, so a released name is not reused.
				foundLabel = new NetworkLabelInfo(GetNextNetworkLabelName());
				networkLabels.Add(foundLabel.LabelId, new NetworkLabelReference(foundLabel));
			}

			return foundLabel.LabelId;
		}

		/// <summary>
		/// An unknown id gives an empty string rather than failing.
		/// </summary>
		public string GetNetworkLabelName(LabelId labelId)
		{
			NetworkLabelReference foundLabelRef;
			if (networkLabels.TryGetValue(labelId, out foundLabelRef))
				return foundLabelRef.LabelInfo.Name;
			return string.Empty;
		}

		/// <summary>
		/// Matches by name only, ignoring ids; the result is lazy and reads this manager's labels
		/// each time it is enumerated.
		/// </summary>
		public IEnumerable<NetworkLabelComparisonInfo> CompareNetworkLabels(INetworkLabelHandler targetHandler)
		{
            foreach(NetworkLabelInfo info in targetHandler.EnumerateUsedNetworkLabels())
            {
                NetworkLabelInfo searchedLabel = info;
                NetworkLabelReference searchedLabelReference = networkLabels.Values.FirstOrDefault(lab => lab.LabelInfo.Name == searchedLabel.Name);
                
                if (searchedLabelReference != null)
                {
                    yield return new NetworkLabelComparisonInfo(searchedLabel.Name, searchedLabel.LabelId, NetworkLabelComparisonStatus.ExistingNetworkLabel);
                }
                else
                {
                    yield return new NetworkLabelComparisonInfo(searchedLabel.Name, searchedLabel.LabelId, NetworkLabelComparisonStatus.NewNetworkLabel);
                } 
            }
		}

		public IEnumerable<NetworkLabelInfo> EnumerateUsedNetworkLabels()
		{
			return networkLabels.Values
                                .Where(labelRef => labelRef.ReferenceCount != 0)
                                .Select(labelRef => labelRef.LabelInfo);
		}

		/// <summary>
		/// Ids not registered here are ignored; references are per container, so adding the same
		/// container twice counts once.
		/// </summary>
		public void UpdateReference(LabelId networkLabelId, FuplaId containerId, bool addRef)
		{
			NetworkLabelReference labelRef;
			if (!networkLabels.TryGetValue(networkLabelId, out labelRef))
				return;

			if (addRef)
			{
				labelRef.AddReference(containerId);
			}
			else
			{
				labelRef.RemoveReference(containerId);
			}
		}

		/// <summary>
		/// Copies only labels referenced by the given container; the target keeps any entry it
		/// already has under the same id.
		/// </summary>
		public void CopyUsedNetworkLabels(FuplaId containerId, INetworkLabelManager targetManager)
		{
			foreach (NetworkLabelInfo labelInfo in networkLabels.Values.Where(labelRef => labelRef.IsReferencedBy(containerId)).Select(labelRef => labelRef.LabelInfo))
			{
				targetManager.ImportNetworkLabel(labelInfo);
			}
		}

		/// <summary>
		/// Imported labels start with no references, so they stay invisible to visitors until
		/// references are added.
		/// </summary>
		public void ImportNetworkLabel(NetworkLabelInfo info)
		{
			// If it already exists, do nothing here, it will be updated with new references when IVisitableFuplaModel visitors will navigate this object
			if (networkLabels.ContainsKey(info.LabelId))
				return;

			networkLabels.Add(info.LabelId, new NetworkLabelReference(info));
		}

		#endregion

		#region IVisitableFplaModel members

		public void Accept(IFuplaModelVisitor visitor)
		{
			foreach (NetworkLabelReference labelRef in networkLabels.Values)
			{
				labelRef.Accept(visitor);
			}
		}

		public bool IsModelInternal { get { return false; } }

		#endregion

		#region Private methods

		/// <summary>
		/// Look for the next free network label name
		/// </summary>
		/// <returns></returns>
		private string GetNextNetworkLabelName()
		{
			int maxNameIndex = 0;
			foreach (NetworkLabelInfo info in networkLabels.Values.Select(labelRef => labelRef.LabelInfo))
			{
				Match matchLabelIndex = nameRegex.Match(info.Name);
				
				// Get highest label index, and returns the next one
				int index;
				// A digit run too large for int fails TryParse and is skipped.
				if (matchLabelIndex.Success && int.TryParse(matchLabelIndex.Groups[1].Value, out index) && index > maxNameIndex)
					maxNameIndex = index;
			}

			++maxNameIndex;
			string networkLabelName = string.Format("{0}{1}", ROOT_LABEL_NAME, maxNameIndex);
			return networkLabelName;
		}

		#endregion
	}
}
