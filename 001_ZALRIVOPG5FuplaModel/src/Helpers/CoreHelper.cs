using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.CoreGraphic;

namespace ZALRIVO.PG5.Fupla.Model.Helpers
{
    public static class CoreHelper
    {
        #region Méthodes statiques
        /// <summary>
        /// Test si l'élément est supprimé ou non
        /// </summary>
        /// <param name="element">The element.</param>
        public static bool IsDeleted(this IModelElement element)
        {
            // Elements that cannot be deleted always count as not deleted.
            return element is IDeletable && ((IDeletable) element).IsDeleted;
        }
        #endregion
    }
}
