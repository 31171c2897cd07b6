/*
 * Pairs a network label with the set of container ids that use it, and its reference count is the
 * size of that set. Adding a container that is already present, or removing one that is absent,
 * leaves the count unchanged, because the set keeps no duplicates. A visitor sees the label only
 * while at least one container references it.
 */
using System.Collections.Generic;
using ZALRIVO.PG5.Fupla.Model.Core.Serialization;
using ZALRIVO.PG5.Fupla.Services;

namespace ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling
{
	public class NetworkLabelReference : IVisitableFuplaModel
    {
		public NetworkLabelInfo LabelInfo { get; private set; }
		public int ReferenceCount { get { return containerIds.Count; } } 

		private HashSet<FuplaId> containerIds = new HashSet<FuplaId>();

		internal NetworkLabelReference(NetworkLabelInfo info)
		{
			LabelInfo = info;
		}

		internal void AddReference(FuplaId containerId)
		{
			containerIds.Add(containerId);
		}

		internal void RemoveReference(FuplaId containerId)
		{
			containerIds.Remove(containerId);
		}

		internal bool IsReferencedBy(FuplaId containerId)
		{
			return containerIds.Contains(containerId);
		}

		#region IVisitableFuplaModel members

		public void Accept(IFuplaModelVisitor visitor)
		{
			// Only referenced network labels are visible, unused network labels are only kept for internal use
			if (ReferenceCount == 0)
				return;

			visitor.VisitNetworkLabelResource(this);
		}

		public bool IsModelInternal { get { return false; } }

		#endregion
	}
}
