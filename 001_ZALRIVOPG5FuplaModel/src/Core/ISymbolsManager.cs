using System.Collections.Generic;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.Helpers;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
	/// <summary>
	/// Definisce l'insieme dele operazioni assicurate da un gestore di simboli.
	/// </summary>
	public interface ISymbolsManager : ISymbolsHandler, ISymbolsReferencer
	{
		/// <summary>
		/// exceptSymbolIds defaults to null; the symbol ids it lists are left out of the copy.
		/// </summary>
		void CopyUsedSymbols( FuplaId containerId, ISymbolsHandler targetHandler, ICollection<int> exceptSymbolIds = null );
	} 
}
