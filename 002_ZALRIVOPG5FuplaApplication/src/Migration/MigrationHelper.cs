/*
 * Brings a diagram saved by an older PG5 version in line with the current libraries. DoMigration
 * reads the PG5 version stored in the model's file header. Depending on its major, minor and build
 * numbers, it runs up to three passes over the shared model, in a fixed order: copying FBox adjust
 * display formats from the library, correcting probe display formats, and merging duplicated
 * symbols. Each pass changes the model in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRIVO.PG5.Fupla.Libraries;
using ZALRIVO.PG5.Fupla.Model;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Services;

namespace ZALRIVO.PG5.Fupla.Application.Migration
{
	/// <summary>
	/// Implements the procedures used every time an old diagram is migrated
	/// </summary>
	public class MigrationHelper
	{
		private readonly ZALRIVO.PG5.Fupla.Model.Core.IFuplaModel model;

		private readonly ZALRIVO.PG5.Fupla.Libraries.LibraryManager libraryManager;

		public MigrationHelper(ZALRIVO.PG5.Fupla.Model.Core.IFuplaModel model, ZALRIVO.PG5.Fupla.Libraries.LibraryManager libraryManager)
		{
			this.model = model;
			this.libraryManager = libraryManager;
		}

		public void DoMigration()
		{
            ZALRIVO.PG5.Fupla.Libraries.ObjVersion objVersion = new ZALRIVO.PG5.Fupla.Libraries.ObjVersion(model.FileHeader.PG5Version);
			// Applies to version 2.2 only when the build is exactly 100 or at least 150. For
			// example, 2.2.120 is skipped and 2.2.160 is updated.
			if (objVersion.Major == 2u && objVersion.Minor == 2u)
			{
				if (objVersion.Build == 100u || objVersion.Build >= 150u)
				{
					updateAdjustFormats();
				}
			}
			// Runs for every 2.2 build below 200, for example 2.2.100 or 2.2.199.
			if (objVersion.Major == 2u && objVersion.Minor == 2u && objVersion.Build < 200u)
			{
				updateTextProbes();
			}
			// Runs for anything older than 2.2.200: all 1.x versions, 2.0 and 2.1 of any build,
			// and 2.2 builds below 200.
			if (objVersion.Major < 2u || objVersion.Major == 2u && objVersion.Minor < 2u || (objVersion.Major == 2u && objVersion.Minor == 2u && objVersion.Build < 200u))
			{
				eliminateDuplicatedSymbols();
			}
		}

		private void updateAdjustFormats()
		{
			foreach (ZALRIVO.PG5.Fupla.Model.Core.FBox item in ((ZALRIVO.PG5.Fupla.Model.Core.IFuplaContainer)model).EnumerateElements<ZALRIVO.PG5.Fupla.Model.Core.FBox>())
			{
				ZALRIVO.PG5.Fupla.Libraries.FBoxType fBoxType = libraryManager.GetFBoxType(item.GetFBoxType().MacroName);
				// Skips boxes whose macro is unknown to the library or whose stored version
				// differs from the library version. Only matching versions have adjust lists that
				// are assumed to line up position by position.
				if (fBoxType == null || !item.GetFBoxType().Version.Equals(fBoxType.Version))
				{
					continue;
				}
				IEnumerator<ZALRIVO.PG5.Fupla.Libraries.FBoxAdjust> enumerator = item.GetFBoxType().Adjusts.GetEnumerator();
				IEnumerator<ZALRIVO.PG5.Fupla.Libraries.FBoxAdjust> enumerator2 = fBoxType.Adjusts.GetEnumerator();
				// Pairs the diagram's adjusts with the library's by position. The loop stops at
				// the end of the shorter list, so extra entries on either side are left untouched.
				while (enumerator.MoveNext() && enumerator2.MoveNext())
				{
					ZALRIVO.PG5.Fupla.Libraries.FBoxAdjust current = enumerator.Current;
					ZALRIVO.PG5.Fupla.Libraries.FBoxAdjust current2 = enumerator2.Current;
					if (current.DisplayFormat != current2.DisplayFormat)
					{
						current.DisplayFormat = current2.DisplayFormat;
					}
					// The alternate view's format is copied only when both sides have an alternate
					// view.
					if (current.AlternateView != null && current2.AlternateView != null && current.AlternateView.DisplayFormat != current2.AlternateView.DisplayFormat)
					{
						current.AlternateView.DisplayFormat = current2.AlternateView.DisplayFormat;
					}
				}
			}
		}

		private void updateTextProbes()
		{
			ZALRIVO.PG5.Fupla.Services.ProbeFileValues.DisplayFormat luckyFormat;
			foreach (ZALRIVO.PG5.Fupla.Model.Core.Probe item in ((ZALRIVO.PG5.Fupla.Model.Core.IFuplaContainer)model).EnumerateElements<ZALRIVO.PG5.Fupla.Model.Core.Probe>())
			{
				// A probe is changed only if it has a test point, its media type maps to S8, and
				// it is not already S8. The new value is written through SetPropertyValue.
				if (item.TestPoint != null && ZALRIVO.PG5.Fupla.Application.Helpers.ProbeInstanciationHelper.GetProbeDisplayFormat(item.TestPoint.MediaType, out luckyFormat) && luckyFormat == ZALRIVO.PG5.Fupla.Services.ProbeFileValues.DisplayFormat.S8 && item.DisplayFormat != ZALRIVO.PG5.Fupla.Services.ProbeFileValues.DisplayFormat.S8)
				{
					((ZALRIVO.PG5.Fupla.Model.Core.PropertyContainer)item).SetPropertyValue(ZALRIVO.PG5.Fupla.Model.Core.CorePropertyTag.DisplayFormat, (object)luckyFormat);
				}
			}
		}

		private void eliminateDuplicatedSymbols()
		{
			List<ZALRIVO.PG5.Fupla.Model.Core.SymbolInfo> list = ((ZALRIVO.PG5.Fupla.Model.Core.ISymbolsHandler)model).EnumerateUsedSymbols().ToList();
			// Symbols are grouped by name, normalized type and address expression. Only groups
			// with more than one entry count as duplicates.
			List<IGrouping<Tuple<string, string, string>, ZALRIVO.PG5.Fupla.Model.Core.SymbolInfo>> list2 = list.GroupBy((ZALRIVO.PG5.Fupla.Model.Core.SymbolInfo sym) => Tuple.Create(sym.Name, normalizeType(sym), sym.AddressExpression)).Where((IGrouping<Tuple<string, string, string>, ZALRIVO.PG5.Fupla.Model.Core.SymbolInfo> grp) => grp.Count() > 1).ToList();
			if (!list2.Any())
			{
				return;
			}
			// Maps each duplicate's Id to the Id of the first symbol in its group. For example, a
			// group with Ids 4, 7 and 9 gives 7→4 and 9→4. Model events are suspended while
			// UpdateSymbolId rewrites the references and emitted again afterwards.
			Dictionary<int, int> dictionary = new Dictionary<int, int>();
			foreach (IGrouping<Tuple<string, string, string>, ZALRIVO.PG5.Fupla.Model.Core.SymbolInfo> item in list2)
			{
				ZALRIVO.PG5.Fupla.Model.Core.SymbolInfo symbolInfo = item.First();
				foreach (ZALRIVO.PG5.Fupla.Model.Core.SymbolInfo item2 in item.Skip(1))
				{
					dictionary.Add(item2.Id, symbolInfo.Id);
				}
			}
			((ZALRIVO.PG5.Fupla.Model.Core.IFuplaContainer)model).EnableEvents(ZALRIVO.PG5.Fupla.Model.Core.EventsMode.Suspend);
			((ZALRIVO.PG5.Fupla.Model.ISymbolsContainer)model).UpdateSymbolId(dictionary);
			((ZALRIVO.PG5.Fupla.Model.Core.IFuplaContainer)model).EnableEvents(ZALRIVO.PG5.Fupla.Model.Core.EventsMode.Emit);
		}

		/// <summary>
		/// Hidden BOOL constants are grouped under "CONST" instead of their own type string. This
		/// lets them merge with each other when name and address match.
		/// </summary>
		private static string normalizeType(ZALRIVO.PG5.Fupla.Model.Core.SymbolInfo symbol)
		{
			if (symbol.MediaType == ZALRIVO.PG5.Fupla.Services.SymbolMediaType.BOOL && symbol.IsHiddenConstant)
			{
				return "CONST";
			}
			return symbol.Type;
		}
	}
}
