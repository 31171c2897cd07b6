using System;

using ElveRo.PG5.LanguageManagement;

using ZALRIVO.PG5.Fupla.Services.ReportHandling;

namespace ZALRIVO.PG5.Fupla.Services.Helpers
{
    /// <summary>
    /// Looks texts up in a language manager and fills in their parameters.
    /// </summary>
    public static class TranslationHelper
    {
        /// <summary>
        /// The translation of a text of the section, formatted with the parameters; the text
        /// itself when the language file lacks it.
        /// </summary>
        public static string GetTranslation( LanguageManager languageManager, string section, string untranslated, object[] parameters )
        {
            string text = languageManager.GetText( section, untranslated );
            if ( parameters == null || parameters.Length == 0 ) {
                return text;
            }
            try {
                return string.Format( text, parameters );
            }
            catch ( FormatException ) {
                return text;
            }
        }

        /// <summary>
        /// The message of a report: the text keyed by its number in the section of its source.
        /// </summary>
        public static string GetTranslation( LanguageManager languageManager, Report report )
        {
            return GetTranslation( languageManager, report.Source.ToString(), report.Number.ToString(), report.Parameters );
        }
    }
}
