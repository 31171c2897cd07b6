/*
 * Symbol bookkeeping for an element or a whole model. It takes a symbol manager, adds or removes
 * symbol references, optionally limited to given scopes, and resets references to predefined
 * symbols. It remaps symbol ids through a dictionary and lists used ids and the elements or
 * element items that use a symbol. For a single element item it tests whether a symbol media type
 * fits, and gives its default and context media.
 */
using System;
using System.Collections.Generic;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.Symbols;

namespace ZALRIVO.PG5.Fupla.Model
{
	public interface ISymbolsContainer
	{
		void SetSymbolManager(ISymbolsManager symbolMgr);

		void UpdateSymbolsReferences(bool add, IEnumerable<SymbolScope> managedScopes = null);

		void ResetPredefinedSymbolsReferences();

		void UpdateSymbolId(IDictionary<int, int> symbolIdConversionDictionary);

		IEnumerable<FuplaId> EnumerateElementsIdsUsingSymbol(int symbolId);

		IEnumerable<Tuple<FuplaId, ItemId>> EnumerateSymbolContainerItemIds();

		IEnumerable<int> EnumerateUsedSymbolIds();

		int GetUsedSymbolId(FuplaId eltId, ItemId itemId);

		IEnumerable<int> EnumerateUsedPredefinedSymbolIds();

		bool IsCompatibleSymbolMedia(FuplaId eltId, ItemId itemId, SymbolMediaType symbolMedia);

		SymbolMediaType GetDefaultSymbolMedia(FuplaId eltId, ItemId itemId);

		SymbolMediaType GetContextSymbolMedia(FuplaId eltId, ItemId itemId);
	}
}
