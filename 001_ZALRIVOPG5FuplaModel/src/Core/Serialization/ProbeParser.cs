/*
 * Reads and writes a probe as one comma-separated line of six fields: attach X, attach Y, position
 * X, position Y, a display format written as TYP(n), and the number of decimals. ParseProbe fills
 * its outputs in that order. At the first field that fails, it returns false with an
 * InvalidProbeDefinition report holding the whole line. FormatProbe writes the attach point found
 * by ProbeHelper.FindAttachment together with the probe's own values.
 */
using System;
using System.Linq;
using System.Text;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Model.Core.Reports;
using ZALRIVO.PG5.Fupla.Model.Helpers;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.ProbeFileValues;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;

namespace ZALRIVO.PG5.Fupla.Model.Core.Serialization
{
	/// <summary> Parseur de définition de Probe </summary>
	class ProbeParser
	{
		/// <summary> Parser une ligne de probe </summary>
		public static bool ParseProbe( string definition, out Point position, out Point attachPoint,
			out DisplayFormat format, out int decimals, out Report report )
		{
			// Defaults are set first so every early return leaves all outputs assigned.
			position = new Point();
			attachPoint = new Point();
			format = DisplayFormat.BINARY;
			decimals = 0;
			report = null;

			// Empty entries are dropped, so "1,,2" counts as two fields; a line needs exactly six
			// non-empty fields.
			string[] definitionValues = definition.Split( new char[] {','}, System.StringSplitOptions.RemoveEmptyEntries );

			if( definitionValues.Length != 6 )
			{
				report = new InvalidProbeDefinition( definition );
				return false;
			}

			int x, y;

			if( !int.TryParse( definitionValues[0], out x ) ||
				!int.TryParse( definitionValues[1], out y ) )
			{
				report = new InvalidProbeDefinition( definition );
				return false;
			}

			attachPoint = new Point( x, y );

			if( !int.TryParse( definitionValues[2], out x ) ||
				!int.TryParse( definitionValues[3], out y ) )
			{
				report = new InvalidProbeDefinition( definition );
				return false;
			}

			position = new Point( x, y );

			int formatValue;
			StringBuilder strBuilder = new StringBuilder();

			// Only digits are kept, so "TYP(3)" yields "3"; a minus sign is dropped too, and a
			// field with no digits fails the parse below.
			foreach( char c in definitionValues[4].Where( c => char.IsDigit( c ) ) )
			{
				strBuilder.Append( c );
			}

			if( !int.TryParse( strBuilder.ToString(), out formatValue ) )
			{
				report = new InvalidProbeDefinition( definition );
				return false;
			}

			// Rejects numbers that are not declared members of DisplayFormat.
			if( !Enum.IsDefined( typeof (DisplayFormat), formatValue ) )
			{
				report = new InvalidProbeDefinition( definition );
				return false;
			}

			format = (DisplayFormat)Enum.ToObject( typeof (DisplayFormat), formatValue );

			if( !int.TryParse( definitionValues[5], out decimals ) )
			{
				report = new InvalidProbeDefinition( definition );
				return false;
			}

			return true;
		}

		/// <summary> formater une ligne de probe </summary>
		public static bool FormatProbe( Probe probe, IFuplaModel model, out string formattedProbe, out Report report )
		{
			report = null;
			FuplaId networkId;
			Point attachPoint;
			Point testPoint;
			ProbeHelper.FindAttachment( model, probe, out networkId, out attachPoint, out testPoint );
			// Example: attach (10,20), position (12,18), format 3 and 2 decimals give
			// "10,20,12,18,TYP(3),2", the field order ParseProbe reads.
			formattedProbe = string.Format( "{0},{1},{2},{3},TYP({4}),{5}", testPoint.X, testPoint.Y,
				probe.Position.X, probe.Position.Y, (int)probe.DisplayFormat, probe.Decimals );
			// Never fails here; report stays null.
			return true;
		}
	}
}
