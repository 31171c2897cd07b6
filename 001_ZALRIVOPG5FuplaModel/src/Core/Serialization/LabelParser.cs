/*
 * Reads and writes network label definitions as tab-separated text. ParseLabel expects the fields
 * id, name and reference count, and FormatLabel writes them in that order.
 */
using System;

using ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling;
using ZALRIVO.PG5.Fupla.Model.Core.Reports;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;


namespace ZALRIVO.PG5.Fupla.Model.Core.Serialization
{
	internal class LabelParser
	{
		/// <summary>
		/// All out values are reset first. Null or empty input returns false with no report, while
		/// malformed input returns false with an InvalidLabelDefinition. "7\tStart\t3" gives id 7,
		/// name "Start" and count 3, and any fields after the third are ignored.
		/// </summary>
		public static bool ParseLabel(string definition, out int labelId, out string name, out int count, out Report report)
		{
			labelId = 0;
			name = string.Empty;
			count = 0;
			report = null;
			if (string.IsNullOrEmpty(definition))
				return false;

			var parts = definition.Split('\t');
			if (parts.Length < 3)
			{
				report = new InvalidLabelDefinition(definition);
				return false;
			}

			if (!int.TryParse(parts[0], out labelId))
			{
				report = new InvalidLabelDefinition(definition);
				return false;
			}

			name = parts[1];

			if (!int.TryParse(parts[2], out count))
			{
				report = new InvalidLabelDefinition(definition);
				return false;
			}

			return true;
		}

		public static string FormatLabel(NetworkLabelReference labelRef)
		{
			return string.Format("{0}\t{1}\t{2}", labelRef.LabelInfo.LabelId, labelRef.LabelInfo.Name, labelRef.ReferenceCount);
		}

		public static string FormatTemplateLabel(NetworkLabelReference labelRef)
		{
			// The template layout has eight tab-separated fields: id, "Local", name, "LABEL", an
			// empty field, reference count and two trailing empty fields.
			return string.Format("{0}\tLocal\t{1}\tLABEL\t\t{2}\t\t", labelRef.LabelInfo.LabelId, labelRef.LabelInfo.Name, labelRef.ReferenceCount);
		}
	}
}
