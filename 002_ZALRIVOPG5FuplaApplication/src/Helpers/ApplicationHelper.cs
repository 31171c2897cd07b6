/*
 * Refreshes the translated labels of every FBox in a model from the FBox types the library manager
 * currently holds. It returns at once while libraries are still loading, and otherwise looks up
 * each macro name at most once per call when a type is found.
 */
using ZALRIVO.PG5.Fupla.Libraries;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Services;

namespace ZALRIVO.PG5.Fupla.Application.Helpers
{
    public static class ApplicationHelper
    {
        /// <summary>
        /// Updates translated labels according to the FBoxLibrary language settings
        /// </summary>
        /// <param name="fboxLibrary">Library manager</param>
        /// <param name="targetModel">Model</param>
        public static void UpdateTranslatedLabels(LibraryManager fboxLibrary, IFuplaModel targetModel)
        {
            if (fboxLibrary.LoadingLibraries)
            {
                return;
            }

            var libFboxTypes = new System.Collections.Generic.Dictionary<string, FBoxType>();
            foreach (var fbox in targetModel.EnumerateElements<FBox>())
            {
                var fboxType = fbox.GetFBoxType();

                FBoxType newFboxType;
                // Types that are found are cached by macro name. A macro with no type is not
                // cached, so it is looked up again for each of its instances, and those instances
                // keep their current labels.
                if (!libFboxTypes.TryGetValue(fboxType.MacroName, out newFboxType))
                {
                    newFboxType = fboxLibrary.GetFBoxType(fboxType.MacroName);
                    if (newFboxType == null)
                    {
                        continue;
                    }

                    libFboxTypes.Add(fboxType.MacroName, newFboxType);
                }

                fbox.UpdateTranslatedLabels(newFboxType);
            }
        }
    }
}
