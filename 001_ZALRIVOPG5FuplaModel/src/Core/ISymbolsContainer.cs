using System.Collections.Generic;
using ZALRIVO.PG5.Fupla.Model.Core.SymbolHandling;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.Helpers;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
	/// <summary>
	/// Definisce la funzionalità dell'insieme degli elementi del modello responsabile dell'aggiornamento
	/// dei riferimenti a simboli.
	/// 
	/// Attraverso questo componente vengono gestite le notifiche automatiche di simboli referenziati inglobando
	/// il simbolo in oggetto attraverso la definizione delle politiche di scambio dei simboli.
	/// </summary>
	public interface ISymbolsHandler
	{
		bool ExistSymbol(string symbolName);

		bool ExistSymbol(SymbolInfo info);

		/// <summary>
		/// created reports whether a new symbol was added, so the caller knows a lookup did not
		/// just return an existing id.
		/// </summary>
		int GetOrCreateSymbolId(string symbolName, out bool created);

		int GetOrCreateSymbolId(SymbolInfo info, out bool created);

		/// <summary>
		/// Returns an int id for the new symbol, just like CreateSymbol.
		/// </summary>
		int CreateSymbolClone(SymbolInfo info);

		int CreateSymbol(SymbolInfo info);

		int CreateBlockSymbol(BlockType blockType, int blockValue, string comment);

		/// <summary>
		/// delete defaults to true, so a call with a single argument always asks for full deletion.
		/// </summary>
		bool DeleteSymbol(int symbolId, bool delete = true);

		/// <summary>
		/// enableNotification controls whether this change raises the automatic symbol
		/// notifications described above.
		/// </summary>
		bool UpdateSymbol(int symbolId, string name, string type, string expression, string comment, SymbolScope scope,
			string tags, SymbolContents textDbContent, bool controlFields, bool enableNotification);

		SymbolInfo GetSymbolInfo(int symbolId);
		
		SymbolInfo GetSymbolInfo(string symbolName);

		string GetSymbolField(int symbolId, string symField);

		SymbolMediaType GetSymbolMediaType(int symbolId);

		bool SetSymbolField(int symbolId, string symField, string symValue, bool enableNotification);

		IEnumerable<SymbolInfo> EnumerateUsedSymbols();

		IEnumerable<SymbolInfo> EnumerateUsedSymbols(FuplaId elementId);

		IEnumerable<SymbolInfo> EnumerateUsedSymbols(IEnumerable<SymbolScope> scopesFilter);

		/// <summary>
		/// Listed apart from the EnumerateUsedSymbols(FuplaId) overload, so its result can differ
		/// from the per-element list.
		/// </summary>
		IEnumerable<SymbolInfo> EnumerateUsedSymbolsIntersection(FuplaId elementId);

		/// <summary>
		/// Each result pairs a symbol with a SymbolComparisonStatus, which drives the choice of
		/// import policy.
		/// </summary>
		IEnumerable<SymbolComparisonInfo> CompareSymbols(ISymbolsHandler targetHandler);

		string GenerateSymbolGroupName(string groupNameTemplate);
		
		IEnumerable<string> EnumerateSymbolGroups();

		IEnumerable<SymbolInfo> EnumerateFilteredSymbolInfo(SymbolDatabaseFilter symbolFilter);
	}
}

namespace ZALRIVO.PG5.Fupla.Model.Core.SymbolHandling
{
	/// <summary>
	/// Definisce le possibili politiche di importazione in base al paragone di due simboli equivalenti
	/// </summary>
	public enum SymbolComparisonStatus
	{
		/// <summary>
		/// Each value marks how a source symbol relates to its match in the target handler when
		/// importing.
		/// </summary>
		ExistingSymbol,
		NewSymbol,
		ModifiedSymbol,
		ModifiedSymbolComment
	}
}
