using System.Collections.Generic;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.Helpers;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
	/// <summary>
	/// Definisce l'insieme dei servizi atti ad aggiornare il conteggio dei riferimenti di un simbolo.
	/// </summary>
	public interface ISymbolsReferencer
	{
		/// <summary>
		/// addRef chooses the direction: true adds a reference, false releases one. Pairing each
		/// add with a matching release keeps the count balanced.
		/// </summary>
		void UpdateReference(int symbolId, FuplaId containerId, ItemId itemId, CorePropertyTag tag, IEnumerable<SymbolScope> managedScopes, bool addRef);
	}
}
