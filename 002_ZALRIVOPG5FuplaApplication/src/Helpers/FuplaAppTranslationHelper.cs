/*
 * Translates application messages and reports through one LanguageManager, loaded from
 * "FuplaApp.saiatext" and shared by every call; each overload forwards to
 * TranslationHelper.GetTranslation.
 */
using System;
using ElveRo.PG5.LanguageManagement;
using ZALRIVO.PG5.Fupla.Services.Helpers;

namespace ZALRIVO.PG5.Fupla.Application.Helpers
{
    public class FuplaAppTranslationHelper
    {
        private static readonly LanguageManager _languageMgr;

        /// <summary>
        /// Runs once, before the first GetTranslation call, so the language file is loaded a single
        /// time.
        /// </summary>
        static FuplaAppTranslationHelper()
        {
            //Loading language file
            FuplaAppTranslationHelper._languageMgr = new LanguageManager("FuplaApp.saiatext");
        }

        public static string GetTranslation(String untranslatedString)
        {
            // Same lookup as the params overload, but with null in place of parameters.
            return TranslationHelper.GetTranslation(_languageMgr, "Messages", untranslatedString, null);
        }

        public static string GetTranslation(String untranslatedString, params Object[] parameters)
        {
            return TranslationHelper.GetTranslation(_languageMgr, "Messages", untranslatedString, parameters);
        }

        public static string GetTranslation(ZALRIVO.PG5.Fupla.Services.ReportHandling.Report report)
        {
            return TranslationHelper.GetTranslation(_languageMgr, report);
        }
    }
}
