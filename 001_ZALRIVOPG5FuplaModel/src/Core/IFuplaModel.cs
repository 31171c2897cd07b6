/*
 * Contract of a whole Fupla document. It joins element containment, change events, property
 * access, symbol, network label and macro id handling with the file name, template flag and
 * header. It adds factories for blocks, pages, separators, groups, FBoxes, connectors, probes and
 * templates.
 */
using System.Collections.Generic;
using ZALRIVO.PG5.Fupla.Libraries;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.ProbeFileValues;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;
using ZALRIVO.PG5.Fupla.Model.Helpers;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
	public interface IFuplaModel : IElement, IFuplaContainer, IFuplaDataAccessor, ISymbolsHandler, ISymbolsContainer, INetworkLabelHandler, INetworkLabelsContainer, IMacroIdAllocator, IMacroIdContainer
	{
		#region Properties

		string FullFileName { get; }
		
		/// <summary>
		/// FullFileName has no property setter, so it can only be changed through this method.
		/// </summary>
		void SetFullFileName(string fileName);
		
		bool IsTemplate { get; }
		
		IModelHeader FileHeader { get; }
		
		#endregion

		#region IFuplaModel implementation

		FuplaBlock CreateBlock(BlockType blockType, int blockValue, string comment);

		FuplaPage CreatePage(int width, int height);
		
		FuplaPage CreatePageSeparator(int groupId);
		
		FBox CreateFBox(FBoxType type);

		FBox CreateFBox(FBoxType type, FBox sourceFBox);
		
		FuplaPage CreateGroup(int groupId, string groupName);

		Connector CreateSymbolConnector(Point position, uint width, bool isOutput, int symbolId);

		/// <summary>
		/// Unlike the symbol connector, this one takes no symbol id; the allocateNewName flag is
		/// passed in place of one.
		/// </summary>
		Connector CreateNetworkLabelConnector(Point position, uint width, bool isOutput, bool allocateNewName);

		Probe CreateProbe(Point position, DisplayFormat format, int nbDecimals, ConnectionPoint testPoint);

		Probe CreateProbe(Point position, DisplayFormat format, int nbDecimals);

		/// <summary>
		/// A template is built either from whole pages, optionally with their child pages, or from
		/// chosen page elements; for elements, flags decide whether predefined symbols are reset
		/// and inconsistent networks dropped.
		/// </summary>
		TemplateFile CreateTemplateFromPages(ICollection<FuplaId> sourcePageIds, bool copyChildPages);

		TemplateFile CreateTemplateFromPageElements(ICollection<FuplaId> sourcePageElementIds, bool resetPredefinedSymbols, bool deleteInconsistentNetworks);
		
		#endregion

		#region Symbols

// ReSharper disable once InconsistentNaming
		ElveRo.PG5.SymbolDB.SymbolDataBase SymbolsDb { get; }

		#endregion
	}
}
