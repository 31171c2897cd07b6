using System.Collections.Generic;
using System.Linq;
using System;

using ElveRo.PG5.SymbolDB;
using Medias = ElveRo.PG5.SymbolDB.Symbols.Medias;
using Scopes = ElveRo.PG5.SymbolDB.Symbols.Scopes;
using SymbolFields = ElveRo.PG5.SymbolDB.Symbols.SymbolFields;

using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.Helpers;
using ZALRIVO.PG5.Fupla.Model.Core;

namespace ZALRIVO.PG5.Fupla.Application.Helpers
{
	/// <summary>
	/// This class offers helper methods for symbol handling
	/// </summary>
	public class SymbolHandling
	{
		#region public methods
		/// <summary>
		/// parse a symbol description 
		/// </summary>
		/// <param name="symbolDescription">the description</param>
		/// <param name="targetMediaType">the target network media type</param>
		/// <param name="defaultMediaType">the default media type</param>
		/// <param name="symbolDb">the symbol database to use for parsing</param>
		/// <param name="checkresult">out: 0 if no error</param>
		/// <returns>a symbol info</returns>
		public static SymbolInfo ParseSymbol(string symbolDescription, SymbolMediaType targetMediaType, SymbolMediaType defaultMediaType, SymbolDataBase symbolDb, out int checkresult)
		{
			// An empty or null description is reported as address-not-found and no SymbolInfo is
			// built.
			if (string.IsNullOrEmpty(symbolDescription) == true)
			{
				checkresult = ((int)(SymbolChecker.SymbolCheckResult.SymbolAddressNotFound));
				return null;
			}

			Medias medias = ConvertToSymbolsMedias(targetMediaType);

			// OK is only the provisional result; a null split returns null while still reporting
			// OK.
			checkresult = ((int)(SymbolChecker.SymbolCheckResult.OK));
			Dictionary<SymbolFields, string> symbolParts = SymbolChecker.SplitSymbolDefinitionLine(symbolDescription);
			if (symbolParts == null)
			{
				return null;
			}

			string symbolName = symbolParts.ContainsKey(SymbolFields.Symbol) ? symbolParts[SymbolFields.Symbol] : string.Empty;
			string newMediaString = symbolParts.ContainsKey(SymbolFields.Type) ? symbolParts[SymbolFields.Type] : string.Empty;

			// An address is taken from the planning zone only when a default media type exists and
			// no value was typed.
			if ((defaultMediaType != SymbolMediaType.None) && (symbolParts.ContainsKey(SymbolFields.Value) == false))
			{
				//
				// No address specified. We take it from planning zone
				//

				// First, verify the media type is valid
				SymbolMediaType mapped = SymbolTypesConverter.GetSymbolMediaType(newMediaString);
				// If the typed type is unknown, a nameless entry becomes a comment and a named one
				// takes the planning zone type; the type entry is rewritten before validation so
				// the validator sees the substitute.
				if (mapped == SymbolMediaType.Unknown)
				{
					// We run here when media type is undefined.
					// It may occur if symbol used is not in our symbolDb
					if (string.IsNullOrEmpty(symbolName))
					{
						// User maybe wants to add a comment
						newMediaString = SymbolTypesConverter.GetDefaultSymbolMediaString(SymbolMediaType.Comment);
					}
					else
					{
						// Set it to planning zone type (error case) 
						newMediaString = SymbolTypesConverter.GetDefaultSymbolMediaString(defaultMediaType);
					}
					symbolParts[SymbolFields.Type] = newMediaString;
				}
			}
			// Validation runs on the possibly rewritten parts, but a failing result does not stop
			// the SymbolInfo from being built.
			checkresult = ((int)(SymbolChecker.ValidateSymbolDefinition(symbolParts, symbolDb, medias)));
			SymbolScope symbolScope = SymbolScope.None;
			if (symbolParts.ContainsKey(SymbolFields.Scope))
			{
				// Scope strings that are neither Local, Global nor Const leave the scope as None.
				switch (Symbols.StringToScope(symbolParts[SymbolFields.Scope]))
				{
					case Scopes.Local:
						symbolScope = SymbolScope.Local;
						break;
					case Scopes.Global:
						symbolScope = SymbolScope.Global;
						break;
					case Scopes.Const:
						symbolScope = SymbolScope.Const;
						break;
				}
			}

			// With both a name and a value present, the whole raw description becomes the name;
			// with more than two parts the input is rejected as null.
			if (symbolParts.ContainsKey(SymbolFields.Value) && !string.IsNullOrEmpty(symbolName))
			{
				// User was working on a case of smb.exe symbol string ":;Comment" typed too fast.
				symbolName = symbolDescription;
				if (symbolParts.Count > 2) // if more the name and the comments
					return null;
			}

			// The id is 0 here, so the result is not yet tied to a database entry.
			return new SymbolInfo(0, symbolName,
				symbolScope,
				newMediaString,
				symbolParts.ContainsKey(SymbolFields.Address) ? symbolParts[SymbolFields.Address] : string.Empty,
				symbolParts.ContainsKey(SymbolFields.Comment) ? symbolParts[SymbolFields.Comment] : string.Empty,
				  string.Empty);
		}

		/// <summary>
		/// Retrieve an error string for defined check result.
		/// </summary>
		/// <param name="checkresult">the check result</param>
		/// <returns>the string or null</returns>
		public static string GetErrorString(int checkresult)
		{
			return SymbolChecker.GetErrorString(checkresult);
		}

		/// <summary>
		/// Compare a symbol info to another
		/// </summary>
		/// <param name="newSymbol">the info to test</param>
		/// <param name="existingSymbol">the other info to test</param>
		/// <returns>whether infos are equivalent</returns>
		public static bool AreEquivalent(SymbolInfo newSymbol, SymbolInfo existingSymbol)
		{
			// A match test, not a symmetric equality: the name must always match ignoring case,
			// but an Unknown media, a None scope or an empty field in newSymbol matches any
			// value. Swapping the arguments can change the result.
			bool result = string.Equals(newSymbol.Name, existingSymbol.Name, StringComparison.OrdinalIgnoreCase) &&
				(newSymbol.MediaType == SymbolMediaType.Unknown || newSymbol.MediaType == existingSymbol.MediaType) &&
				(newSymbol.Scope == SymbolScope.None || newSymbol.Scope == existingSymbol.Scope) &&
				(string.IsNullOrEmpty(newSymbol.AddressExpression) || string.Equals(newSymbol.AddressExpression, existingSymbol.AddressExpression, StringComparison.OrdinalIgnoreCase)) &&
				(string.IsNullOrEmpty(newSymbol.Comment) || string.Equals(newSymbol.Comment, existingSymbol.Comment, StringComparison.OrdinalIgnoreCase))
				;
			return result;
		}
		/// <summary>
		/// Retrieve the symbol ids used in page and attached to FuplaModel symbol handler.
		/// </summary>
		/// <param name="model">the model to test</param>
		/// <param name="elementId">the id of the element to test</param>
		/// <returns>the symbol ids used in model.</returns>
		public static HashSet<int> GetUsedSymbolIdsIntersection(IFuplaModel model, FuplaId elementId)
		{
			return new HashSet<int>(from info in model.EnumerateUsedSymbolsIntersection(elementId) select info.Id);
		}
		#endregion

		#region private method
		/// <summary>
		/// Convert SymbolMediaType to SymbolDataBase.Medias value
		/// </summary>
		/// <param name="mediaType">the SymbolMediaType to convert</param>
		/// <returns>the Medias equivalent value</returns>
		private static Medias ConvertToSymbolsMedias(SymbolMediaType mediaType)
		{
			switch (mediaType)
			{
				case SymbolMediaType.Address:
					return Medias.NoType;
				case SymbolMediaType.BitInput:
					return Medias.I;
				case SymbolMediaType.BitMarker:
					return Medias.M;
				case SymbolMediaType.BitOutput:
					return Medias.Q;
				case SymbolMediaType.Channel:
					return Medias.KF;
				case SymbolMediaType.Comment:
					return Medias.Comment;
				case SymbolMediaType.Load:
					return Medias.SC;
				case SymbolMediaType.LoopControl:
					return Medias.X;
				case SymbolMediaType.MnemonicList:
					return Medias.Inst;
				case SymbolMediaType.Number:
					return Medias.NbreIm;
				case SymbolMediaType.NumInterface:
					return Medias.if_;
				case SymbolMediaType.Register:
					return Medias.IBWR;
				case SymbolMediaType.WordInput:
					return Medias.RE;
				case SymbolMediaType.WordMarker:
					return Medias.RM;
				case SymbolMediaType.WordOutput:
					return Medias.RA;
				case SymbolMediaType.Analog:
					return Medias.KW;
				case SymbolMediaType.Jump:
					return Medias.SB;
				case SymbolMediaType.MnemonicString:
					return Medias.Instx;
				case SymbolMediaType.NotDefined:
					return Medias.IF;
				case SymbolMediaType.Index:
					return Medias.BZ;
				default:
					// Media types not listed map to All, which leaves the validator unrestricted
					// by media.
					return Medias.All;
			}
		}
		#endregion
		#region public methods
		/// <summary>
		/// find the symbols matching the input info type
		/// </summary>
		/// <param name="model">the model containing the symbols</param>
		/// <param name="info">the info to use for search</param>
		/// <returns>the enumeration or null</returns>
		public static IEnumerable<SymbolInfo> FindSymbols(IFuplaModel model, SymbolInfo info)
		{
			IEnumerable<SymbolInfo> result;
			// A name takes precedence; type and address then play no part in the search.
			if (string.IsNullOrEmpty(info.Name) == false)
			{
				//
				// Search for symbol with name
				//
				result = model.EnumerateFilteredSymbolInfo(new SymbolDatabaseFilter(info.Name));
			}
			else if (info.IsHidden)
			{
				//
				// Search for symbol with type AND address expression - Special rule applying to HIDDEN symbols
				//
				var symbols = model.EnumerateFilteredSymbolInfo(new SymbolDatabaseFilter(string.Empty, new[] { SymbolTypesConverter.GetSymbolMediaType(info.Type) }, info.AddressExpression, false));
				// Hidden symbols match only on type and address together (last flag false) and
				// only hidden results are kept.
				result = from inf in symbols where inf.IsHidden == true select inf;
			}
			else
			{
				//
				// Search for symbol with type OR address expression - Normal rule
				//
				var symbols = model.EnumerateFilteredSymbolInfo(new SymbolDatabaseFilter(string.Empty, new[] { SymbolTypesConverter.GetSymbolMediaType(info.Type) }, info.AddressExpression, true));
				// Visible symbols match on type or address (last flag true), and hidden results
				// are excluded.
				result = from inf in symbols where inf.IsHidden == false select inf;
			}
			return result;
		}
		/// <summary>
		/// Retrieve first matching symbol info inside model.
		/// </summary>
		/// <param name="model">the model to test</param>
		/// <param name="info">the info created</param>
		/// <returns>a compatible symbol info or null</returns>
		public static SymbolInfo FindFirstSymbol(IFuplaModel model, SymbolInfo info)
		{
			SymbolInfo inf = FindSymbols(model, info).FirstOrDefault();
			return inf;
		}
		#endregion
	}
}
