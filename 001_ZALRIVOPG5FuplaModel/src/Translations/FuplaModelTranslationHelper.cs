/*
 * Looks up translated messages for the Fupla model through one shared language manager loaded from
 * a single text resource, and every string lookup uses the Message section.
 */
using ElveRo.PG5.LanguageManagement;

using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.Helpers;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;

namespace ZALRIVO.PG5.Fupla.Model.Translations
{
    /// <summary>
    /// Class used to get translated strings
    /// </summary>
    internal class FuplaModelTranslationHelper
    {
        /// <summary>
        /// Language Manager used to get the translations
        /// </summary>
        private static readonly LanguageManager _languageMgr;

        /// <summary>
        /// The static constructor runs once before the first lookup, so every call shares the same
        /// manager.
        /// </summary>
        static FuplaModelTranslationHelper()
        {
            _languageMgr = new LanguageManager("FuplaModel.saiatext");
        }

        public static string GetTranslation(string untranslatedString)
        {
            return TranslationHelper.GetTranslation(_languageMgr, "Message", untranslatedString, null);
        }

        public static string GetTranslation(string untranslatedString, params object[] parameters)
        {
            return TranslationHelper.GetTranslation(_languageMgr, "Message", untranslatedString, parameters);
        }

        /// <summary>
        /// Reports go to the helper overload that takes no section name or parameters.
        /// </summary>
        public static string GetTranslation(Report report)
        {
            return TranslationHelper.GetTranslation(_languageMgr, report);
        }
    }
}
