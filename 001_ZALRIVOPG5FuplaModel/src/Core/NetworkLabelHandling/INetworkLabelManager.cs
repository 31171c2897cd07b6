using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Services;

namespace ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling
{
	/// <summary>
	/// Definisce l'insieme delle operazioni messe a disposizione di un manager di etichette.
	/// </summary>
	public interface INetworkLabelManager : INetworkLabelHandler
	{
		/// <summary>
		/// The count is kept per container; addRef false releases a reference that an earlier true
		/// call added.
		/// </summary>
		void UpdateReference(LabelId labelId, FuplaId containerId, bool addRef);

		void CopyUsedNetworkLabels(FuplaId containerId, INetworkLabelManager targetManager);

		void ImportNetworkLabel(NetworkLabelInfo info);
	}
}
