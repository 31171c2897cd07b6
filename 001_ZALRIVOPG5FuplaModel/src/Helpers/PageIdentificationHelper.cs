using System;
using System.Collections.Generic;
using System.Linq;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Services;

namespace ZALRIVO.PG5.Fupla.Model.Helpers
{
    public class PageIdentificationHelper
    {
        #region Méthodes statiques

        /// <summary>
        /// Parse le nom identifiant de la page
        /// </summary>
        /// <param name="model">Modèle fupla</param>
        /// <param name="pageIdentification">le nom de la page</param>
        public static FuplaPage ParsePageIdentification(IFuplaModel model, string pageIdentification)
        {
            int blockSymbolId;
            int pageIdInt;

            if (string.IsNullOrEmpty(pageIdentification))
                return null;

            var tokens = pageIdentification.Split(new[] { '_', '-' }, StringSplitOptions.RemoveEmptyEntries);

            // Because empty parts are removed, "12__0" is accepted, but a third part makes the
            // text invalid.
            if (tokens.Length != 2)
                return null;

            if (!int.TryParse(tokens[0], out blockSymbolId))
                return null;
            if (!int.TryParse(tokens[1], out pageIdInt))
                return null;

            var block = model.EnumerateElements<FuplaBlock>().FirstOrDefault(bl => bl.SymbolId == blockSymbolId);

            if (block == null)
                return null;

            var pages = getNavigablePages(model, block);

            if (pageIdInt < 0 || pageIdInt >= pages.Count)
                return null;

            var page = pages[pageIdInt];

            return page;
        }

        /// <summary>
        /// Formate l'identification de la page en une chaing de caractères
        /// </summary>
        /// <param name="model">Modèle fupla</param>
        /// <param name="pageId">Id de la page</param>
        public static string FormatPageIdentification(IFuplaModel model, FuplaId pageId)
        {
            var block = FuplaContextHelper.GetElementBlock(model, pageId);
            if (block == null)
                return string.Empty;

            return string.Format("{0}_{1}", block.SymbolId, getNavigablePages(model, block).FindIndex(pge => pge.Id == pageId));
        }

        /// <summary>
        /// The block's navigable pages, in order: the index in a page identification counts these.
        /// </summary>
        private static List<FuplaPage> getNavigablePages(IFuplaModel model, FuplaBlock block)
        {
            return model.EnumerateElements<FuplaPage>(block.Id).Where(pge => pge.IsNavigable).ToList();
        }

        #endregion
    }
}
