/*
 * Assigns fixed numbers, 1 to 17, to the report entries for model data that is invalid or
 * unexpected.
 */
using ZALRIVO.PG5.Fupla.Services.Reporting;

namespace ZALRIVO.PG5.Fupla.Model.Core.Reports
{
	/// <summary>
	/// Definisce il numero univoco degli elementi di report correlati al modello.
	/// </summary>
	public enum FuplaModelReportNumber
	{
		/// <summary>
		/// Each value is set explicitly, so every kind keeps its number when members are added or
		/// reordered, and no member takes zero.
		/// </summary>
		IncompatibleNetworkMediaType = 1,
		InvalidCommentDefinition = 2,
		InvalidConnectorDefinition = 3,
		InvalidConnectorIoType = 4,
		InvalidConnectorLinkedElement = 5,
		InvalidConnectorPosition = 6,
		InvalidConnectorWidth = 7,
		InvalidLabelDefinition = 8,
		InvalidModelData = 9,
		InvalidNetworkConnectionPoint = 10,
		InvalidNetworkConnPosition = 11,
		InvalidNetworkDefinition = 12,
		InvalidNetworkIoType = 13,
		InvalidNetworkMediaType = 14,
		InvalidProbeDefinition = 15,
		UnexpectedLineOrientation = 16,
		UnexpectedLineStartPoint = 17
	}
}
