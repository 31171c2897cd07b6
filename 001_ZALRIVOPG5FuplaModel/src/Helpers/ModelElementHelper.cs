using ZALRIVO.PG5.Fupla.Model.Core;

namespace ZALRIVO.PG5.Fupla.Model.Helpers
{
    public class ModelElementHelper
    {
        #region Méthodes statiques

        /// <summary>
        /// identifie si un élément peut être connecté
        /// </summary>
        /// <param name="element">Element à tester</param>
        public static bool IsConnectableElement(IModelElement element)
        {
            return element is IConnectableModelElement;
        }

        /// <summary>
        /// identifie si un élément peut être positionné
        /// </summary>
        /// <param name="element">Element à tester</param>
        public static bool IsPositionableElement(IModelElement element)
        {
            return element is IPositionableModelElement;
        }

        /// <summary>
        /// identifie si un élément est un conteneur
        /// </summary>
        /// <param name="element">Element à tester.</param>
        public static bool IsContainer(IModelElement element)
        {
            return element is IFuplaContainer;
        }

        /// <summary>
        /// identifie si un élément peut être affiché
        /// </summary>
        /// <param name="element">Element à tester.</param>
        public static bool IsDisplayableElement(IModelElement element)
        {
            return element is IDisplayableModelElement;
        }

		#endregion
    }
}
