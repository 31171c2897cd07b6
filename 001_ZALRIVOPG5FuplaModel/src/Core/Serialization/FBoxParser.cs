using System;
using System.Collections.Generic;
using System.Text;

namespace ZALRIVO.PG5.Fupla.Model.Core.Serialization
{
	public class FBoxParser
	{
		/// <summary>
		/// Formats a list type "LABEL_IDX=ID"
		/// </summary>
		public static string FormatPredefinedIndexedSymbolReferences(IEnumerable<PredefinedSymbolRef> predefIndexedSymbolRefs)
		{
			// Produces entries like "LBL_3=42" separated by single spaces; references with symbol
			// id 0 are left out.
			StringBuilder idsBuilder = new StringBuilder();
			foreach (PredefinedSymbolRef predefSymbLabelRef in predefIndexedSymbolRefs)
			{
				// ignorer l'ID 0
				if (predefSymbLabelRef.SymbolId != 0)
				{
					if (idsBuilder.Length != 0)
						idsBuilder.Append(" ");
					idsBuilder.AppendFormat("{0}_{1}={2}", predefSymbLabelRef.ReferencedSymbolLabel, predefSymbLabelRef.SymbolIndex, predefSymbLabelRef.SymbolId);
				}
			}
			
			return idsBuilder.ToString();
		}
		
        /// <summary>
        /// Parses a string in format LabelId=SymbolId or LabelID*=SymbolID
        /// </summary>
		public static void ParsePredefinedIndexedSymbolReferences(string value, Action<string, int, int> getPredefinedIndexedSymbolRef)
		{
			if (string.IsNullOrEmpty(value))
				return;
			
			// "IdL1=0" or "idl1_1=0 id*0_1=2"


			// Split different references of LIDS or STRS string in FBox
			var referencesSplit = value.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);
			if (referencesSplit.Length == 0)
				return;

			var equalSplitChars = new[] { '=' };
			var underscoreSplitChars = new[] { '_' };

			// Split a reference id to get an array 
            foreach (var reference in referencesSplit)
			{
				// Empty pieces are dropped, so "a_1==5" still splits into two parts.
				var splitRefIdValue = reference.Split(equalSplitChars, StringSplitOptions.RemoveEmptyEntries);

				if (splitRefIdValue.Length != 2)
					continue;

				// id
				int pinValue;
				int.TryParse(splitRefIdValue[1], out pinValue);

				// A name containing an underscore, as in "a_b_1=5", yields three parts and the
				// token is dropped.
				var splitRefIdIdx = splitRefIdValue[0].Split(underscoreSplitChars, StringSplitOptions.RemoveEmptyEntries);

				if (splitRefIdIdx.Length != 2) 
					continue;

				// idx
				int pinIndex;
				int.TryParse(splitRefIdIdx[1], out pinIndex);


				// Symbol ref exists, is filled with value
				getPredefinedIndexedSymbolRef(splitRefIdIdx[0], pinIndex, pinValue);
			}
		}
	}
}
