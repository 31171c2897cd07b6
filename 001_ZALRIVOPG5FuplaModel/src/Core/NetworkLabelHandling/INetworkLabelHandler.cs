using System.Collections.Generic;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Services;

namespace ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling
{
	/// <summary>
	/// Definisce l'operazione di un gestore di etichette da un implementazione con lo scopo di limitarne l'utilizzo.
	/// </summary>
	public interface INetworkLabelHandler
	{
		bool IsValidLabelName(string name);

		LabelId GetOrCreateNetworkLabel(string name);
		
		/// <summary>
		/// allocateNewName lets the handler pick the label name itself, instead of taking one from
		/// the caller.
		/// </summary>
		LabelId GetOrCreateNetworkLabel(bool allocateNewName);

		string GetNetworkLabelName(LabelId labelId);

		/// <summary>
		/// Each result is marked NewNetworkLabel or ExistingNetworkLabel against the target handler
		/// and steers label import.
		/// </summary>
		IEnumerable<NetworkLabelComparisonInfo> CompareNetworkLabels(INetworkLabelHandler targetHandler);

		IEnumerable<NetworkLabelInfo> EnumerateUsedNetworkLabels();
	}

	/// <summary>
	/// Definisce le possibili politiche di importazione in base al paragone di due etichette di rete equivalenti
	/// </summary>
	public enum NetworkLabelComparisonStatus
	{
		NewNetworkLabel,
		ExistingNetworkLabel
	}
}
