using System.Collections.Generic;
using System.Linq;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.CoreGraphic;
using ZALRIVO.PG5.Fupla.Services;
using System;
using ZALRIVO.PG5.Fupla.Services.FBoxDefinition.Operands;

namespace ZALRIVO.PG5.Fupla.Model.Helpers
{
    public static class FuplaContextHelper
    {
        #region Méthodes statiques

        /// <summary>
        /// Récupère un bloc à partir d'un élément
        /// </summary>
        /// <param name="model">Modèle fupla</param>
        /// <param name="eltId">Id de l'élément dont on souhaite récupérer le bloc de code</param>
        /// <returns>Le bloc contenant l'élément s'il est défini</returns>
        public static FuplaBlock GetElementBlock(this IFuplaContainer model, FuplaId eltId)
        {
            if (eltId == null)
                return null;

            var id = eltId;

            while (true)
            {
                var elt = model.GetElement(id);
                if (elt == null)
                    return null;

                var block = elt as FuplaBlock;
                if (block != null)
                    return block;

                id = elt.ParentId;
            }
        }

        /// <summary>
        /// Récupère un bloc à partir d'un élément sélectionné ou non
        /// </summary>
        /// <param name="model">Modèle fupla</param>
        /// <param name="eltId">Id de l'élément dont on souhaite récupérer le bloc de code</param>
        /// <returns>Le bloc contenant l'élément s'il est défini</returns>
        public static FuplaBlock GetAnyElementBlock(IFuplaContainer model, FuplaId eltId)
        {
            if (eltId == null)
                return null;

            var id = eltId;

            while (true)
            {
                var elt = model.GetAnyElement(id);
                if (elt == null)
                    return null;

                var block = elt as FuplaBlock;
                if (block != null)
                    return block;

                id = elt.ParentId;
            }
        }

        /// <summary>
        /// Récupère la page à partir d'un élément
        /// </summary>
        /// <param name="model">Modèle fupla</param>
        /// <param name="eltId">Id de l'élément dont on souhaite récupérer la page de code</param>
        /// <returns>La page contenant l'élément s'il est défini</returns>
        public static FuplaPage GetElementPage(this IFuplaContainer model, FuplaId eltId)
        {
            if (eltId == null)
                return null;

            // A missing element passes null to the overload below, which returns null.
            return GetElementPage(model, model.GetElement(eltId));
        }

        /// <summary>
        /// Récupère la page à partir d'un élément
        /// </summary>
        /// <param name="model">Modèle fupla</param>
        /// <param name="elt">Elément dont on souhaite récupérer la page de code</param>
        /// <returns>La page contenant l'élément s'il est défini</returns>
        public static FuplaPage GetElementPage(IFuplaContainer model, IModelElement elt)
        {
            if (elt == null)
                return null;

            do
            {
                var page = elt as FuplaPage;
                if (page != null)
                    return page;
                // A page that is not in the model as seen by GetElement stops the walk with null.
                elt = model.GetElement(elt.ParentId);
            } while (elt != null);

            return null;
        }

        /// <summary>
        /// Récupère la page à partir d'un élément sélectionné ou non
        /// </summary>
        /// <param name="model">Modèle fupla</param>
        /// <param name="eltId">Id de l'élément dont on souhaite récupérer la page de code</param>
        /// <returns>La page contenant l'élément s'il est défini</returns>
        public static FuplaPage GetAnyElementPage(IFuplaContainer model, FuplaId eltId)
        {
            if (eltId == null)
                return null;

            var id = eltId;
            do
            {
                var elt = model.GetAnyElement(id);
                if (elt == null)
                    return null;

                var page = elt as FuplaPage;
                if (page != null)
                    return page;

                // A null parent id ends the loop without another lookup.
                id = elt.ParentId;
            } while (id != null);

            return null;
        }

        /// <summary>
        /// Récupère le bloc de code à partir de sa nom
        /// </summary>
        /// <param name="model">Modèle fupla</param>
        /// <param name="blockName">Nom du bloc de code</param>
        /// <returns>Le bloc de code</returns>
        public static FuplaBlock GetBlock(IFuplaModel model, string blockName)
        {
            // The comparison is exact and case-sensitive. A block with a null name throws here.
            var block = model.EnumerateChildElements<FuplaBlock>().FirstOrDefault(bl => bl.Name.Equals(blockName));
            return block;
        }

        /// <summary>
        /// Récupère le bloc de code à partir de son identifiant de symbole
        /// </summary>
        /// <param name="model">Modèle fupla</param>
        /// <param name="blockSymbolId">Identifiant de symbole du bloc</param>
        /// <returns>Le bloc de code</returns>
        public static FuplaBlock GetBlockFromSymbolId(IFuplaModel model, int blockSymbolId)
        {
            var block = model.EnumerateChildElements<FuplaBlock>().FirstOrDefault(bl => bl.SymbolId == blockSymbolId);
            return block;
        }

        /// <summary>
        /// Récupère le bloc de code à partir de type de bloc (OB, FB, FC, DB) et la valeur de celui-ci
        /// </summary>
        /// <param name="model">Modèle fupla</param>
        /// <param name="blockType">Type de bloc (OB, FB, FC, DB)</param>
        /// <param name="blockValue">valeur de celui-ci (1, 50, 1020, ...)</param>
        /// <returns>Le bloc de code</returns>
        public static FuplaBlock GetBlock(IFuplaModel model, BlockType blockType, string blockValue)
        {
            // The block value is compared as a string, so "050" does not match "50".
            var block = model.EnumerateChildElements<FuplaBlock>().FirstOrDefault(bl => bl.Type == blockType && bl.Expression == blockValue);
            return block;
        }

        /// <summary>
        /// Récupère la page du bloc de code correspondant à celui-ci
        /// </summary>
        /// <param name="model">Modèle fupla</param>
        /// <param name="block">Bloc de code dont on souhaite la page</param>
        /// <param name="pageNumber">Number de la page à trouver</param>
        /// <returns>La page spécifé (null si non trouvée)</returns>
        public static FuplaPage GetPage(IFuplaModel model, FuplaBlock block, int pageNumber)
        {
            // Every page of the block is scanned and builds a new context, and the first page
            // whose number matches wins.
            foreach (var page in block.EnumerateElements<FuplaPage>())
            {
                var context = new InstanciationContext(model, page.Id);

                if (context.PageNumber == pageNumber)
                    return page;
            }
            return null;
        }

        /// <summary>
        /// Test si l'élément est un enfant, ou descendant, d'un autre élément du modèle.
        /// </summary>
        /// <param name="testedElement">Element dont on souhaite vérifier la branche</param>
        /// <param name="parentId">Id de l'élément supposé parent ou ancêtre</param>
        /// <returns>si l'élément fait bien partie du modèle indiqué</returns>
        public static bool IsChildOf(this IModelElement testedElement, FuplaId parentId, IFuplaModel model)
        {
            // Only the ancestors are checked, so an element is not its own child. The first
            // comparison reads the parent id directly, which lets a direct parent match even when
            // the lookup fails.
            var elt = testedElement;

            do
            {
                var parent = elt.ParentId;

                if (parent == parentId)
                    return true;

                elt = model.GetAnyElement(elt.ParentId);

            } while (elt != null);


            return false;
        }

        /// <summary>
        /// Retourne un "snapshot" du modèle en temps que liste de block/pages
        /// </summary>
        /// <param name="model">Modèle fupla</param>
        /// <returns>Le snapshot du modèle</returns>
        public static Dictionary<FuplaId, List<FuplaId>> GetPagesSnapshot(IFuplaModel model)
        {
            var dictionary = new Dictionary<FuplaId, List<FuplaId>>();

            foreach (var block in model.EnumerateChildElements<FuplaBlock>())
            {
                var pageIds = new List<FuplaId>();
                dictionary.Add(block.Id, pageIds);
                foreach (var page in block.EnumerateElements<FuplaPage>())
                {
                    pageIds.Add(page.Id);
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Retourne l'index de la page au sein de la liste des pages du programme
        /// </summary>
        /// <param name="pageNumber">Numero de la page dans le modèle</param>
        /// <returns>Index de la page</returns>
        public static int GetPageIndex(int pageNumber)
        {
            return pageNumber - 1;
        }
        
        /// <summary>
        /// Retourne le numéro de page au sein de la collection des pages du programme
        /// </summary>
        /// <param name="pageIndex">Index dans la liste des pages du programme</param>
        /// <returns>Numéro de la page</returns>
        public static int GetPageNumber(int pageIndex)
        {
            return pageIndex + 1;
        }

        #endregion
    }
}
