/*
 * Model reports set the report source to the model and pass the report number as an int, along
 * with a level and parameters. They look up a localized message when built. The three subclasses
 * report an invalid label, comment or probe definition at level Error1, with the offending text as
 * the only parameter.
 */
using ZALRIVO.PG5.Fupla.Model.Translations;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;

namespace ZALRIVO.PG5.Fupla.Model.Core.Reports
{
	public class FuplaModelReport : Report
	{
		/// <summary> Constructeur </summary>
		public FuplaModelReport( FuplaModelReportNumber modelReportNumber, ReportLevel level,
			params object[] reportParameters ) :
			base( ReportSource.Model, (int)modelReportNumber, level, reportParameters )
		{
			// Set in the constructor, so a report has its translated text as soon as it exists.
			LocalizedMessage = FuplaModelTranslationHelper.GetTranslation( this );
		}

		/// <summary> formater le point spécifié </summary>
		protected static string FormatPoint( Point point )
		{
			return string.Format( "({0},{1})", point.X, point.Y );
		}

		/// <summary> formater la ligne spécifiée </summary>
		protected static string FormatLine( Point lineStart, Point lineEnd )
		{
			// Example: points (1,2) and (3,4) give "[(1,2) - (3,4)]".
			return string.Format( "[{0} - {1}]", FormatPoint( lineStart ), FormatPoint( lineEnd ) );
		}
	}

	public class InvalidLabelDefinition : FuplaModelReport
	{
		public InvalidLabelDefinition( string definition )
			: base( FuplaModelReportNumber.InvalidLabelDefinition, ReportLevel.Error1, definition )
		{
		}
	}

	public class InvalidCommentDefinition : FuplaModelReport
	{
		public InvalidCommentDefinition( string definition )
			: base( FuplaModelReportNumber.InvalidCommentDefinition, ReportLevel.Error1, definition )
		{
		}
	}

	public class InvalidProbeDefinition : FuplaModelReport
	{
		public InvalidProbeDefinition( string definition )
			: base( FuplaModelReportNumber.InvalidProbeDefinition, ReportLevel.Error1, definition )
		{
		}
	}
}
