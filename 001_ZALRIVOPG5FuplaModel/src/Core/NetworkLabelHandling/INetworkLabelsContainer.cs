using System.Collections.Generic;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;

namespace ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling
{
	/// <summary>
	/// Definisce le caratteristiche di un oggetto del modello Core che può contenere etichette di rete.
	/// </summary>
	public interface INetworkLabelsContainer
	{
		void SetNetworkLabelManager(INetworkLabelManager networkLabelMgr);

		void UpdateNetworkLabelsReferences( bool add );

		/// <summary>
		/// Maps each old LabelId to its replacement, so labels can be renumbered after a copy
		/// between managers.
		/// </summary>
		void UpdateNetworkLabelIds(IDictionary<LabelId, LabelId> labelIdConversionDictionary);

		IEnumerable<LabelId> EnumerateUsedNetworkLabelIds();
	} 
}
