/*
 * Works out which FBox instances in a model are behind their library, replaces one instance with a
 * newer macro, and describes how two FBox types differ as a set of flags. Each check finds an
 * instance's library from its macro name through the LibraryManager and then applies the static
 * IsUpdatableFBox rule, so ContainUpdatableFBoxes, IsUpdatableFBox and
 * IsSingleFBoxUpdateFunctionallySafe all use one definition of updatable. UpdateFBoxInstance
 * builds the replacement and copies parameters into it. It then adds the replacement to the model,
 * deletes the original, reroutes the original's connections and records Add and Delete entries in
 * the caller's action list. GetComparisonStatus ORs together flags from field checks, a positional
 * pass over adjusts, and the Compare overloads for inputs, outputs, constants and statics.
 */
using ZALRIVO.PG5.Fupla.Application.Actions;
using ZALRIVO.PG5.Fupla.Application.Definitions;
using ZALRIVO.PG5.Fupla.Application.FBoxProcess.Replacement;
using ZALRIVO.PG5.Fupla.Libraries;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.CoreGraphic;
using ZALRIVO.PG5.Fupla.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALRIVO.PG5.Fupla.Application.FBoxProcess.Update
{
    /// <summary>
    /// Class which provides utilities for updating the FBoxes defined in a model.
    /// </summary>
    public class FBoxUpdateHelper
    {
        /// <summary>
        /// Both references are set once by the constructor. The model is read and changed in place,
        /// and the library manager maps a macro name to the library that holds it.
        /// </summary>
        private readonly IFuplaModel model;
        private readonly LibraryManager libraryManager;

        public FBoxUpdateHelper(IFuplaModel model, LibraryManager libraryManager)
        {
            this.model = model;
            this.libraryManager = libraryManager;
        }

        /// <summary>
        /// Check if the model contains FBoxes that can be updated
        /// </summary>
        /// <returns>True if the model contains FBoxes that can be updated</returns>
        public bool ContainUpdatableFBoxes()
        {
            // Stops at the first updatable instance. FBoxes whose macro belongs to no library are
            // skipped, and an empty model yields false.
            foreach (var fbox in model.EnumerateElements<FBox>())
            {
                var fboxLibrary = this.libraryManager.GetLibOfMacro(fbox.GetFBoxType().MacroName);

                if (fboxLibrary != null && IsUpdatableFBox(fboxLibrary, fbox))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Check if the FBox instance can be updated
        /// </summary>
        /// <param name="fboxId">Id of the FBox instance in the model</param>
        /// <returns>True if the FBox pointed by the id can be updated</returns>
        public bool IsUpdatableFBox(FuplaId fboxId)
        {
            // A missing element, or a macro with no library, counts as not updatable.
            if (!this.GetFBoxLibrary(fboxId, out var fboxLibrary, out var fbox))
            {
                return false;
            }

            return IsUpdatableFBox(fboxLibrary, fbox);
        }

        /// <summary>
        /// Check for the given FBox if updating it alone is functionally safe, i.e.: no other updatable FBox of the same library exists in the model
        /// </summary>
        /// <param name="fboxId">Id of the FBox instance in the model</param>
        /// <returns>True if the FBox can be updated in a safe way</returns>
        public bool IsSingleFBoxUpdateFunctionallySafe(FuplaId fboxId)
        {
            if (!this.GetFBoxLibrary(fboxId, out var fboxLibrary, out var fbox))
            {
                return false;
            }
            // An instance that is not itself updatable is reported safe without scanning the rest
            // of the model.
            if (!IsUpdatableFBox(fboxLibrary, fbox))
            {
                return true;
            }

            // Any other instance, told apart by Id, that is updatable and whose library has the
            // same LibId makes a lone update unsafe. For example, two outdated boxes from one
            // library give false for each, while one outdated box whose siblings are all current
            // gives true.
            foreach (var modelFbox in model.EnumerateElements<FBox>().Where(mfb => mfb.Id != fbox.Id))
            {
                var modelFboxLibrary = this.libraryManager.GetLibOfMacro(modelFbox.GetFBoxType().MacroName);

                if (modelFboxLibrary != null &&
                    IsUpdatableFBox(modelFboxLibrary, modelFbox) &&
                    fboxLibrary.LibId.Equals(modelFboxLibrary.LibId))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Update the given FBox instance
        /// </summary>
        /// <param name="fboxId">Id of the FBox to be updated</param>
        /// <param name="newMacroName">Name of the new macro associated to the FBox and contained in the same library</param>
        /// <param name="connPointsMigration">List of old connection point ids sorted by new connection point ids</param>
        /// <param name="status">Status of update operation</param>
        /// <returns>The id of the replacement FBox if the update operation succeeded, otherwise a default FuplaId</returns>
        public FuplaId UpdateFBoxInstance(FuplaId fboxId, string newMacroName, Dictionary<ConnectionPoint, ConnectionPoint> connPointsMigration, ICollection<ModelActionInfo> modelActionInfos, out ItemUpdateStatus status)
        {
            // Failures up to the AddElement call return FuplaId 0 with a status before the new
            // FBox is added to the model.
            var fbox = this.model.GetElement<FBox>(fboxId);
            if (fbox == null)
            {
                status = ItemUpdateStatus.CannotUpdateAutomatically;
                return 0;
            }
            var newMacroFboxLibrary = this.libraryManager.GetLibOfMacro(newMacroName);
            if (newMacroFboxLibrary == null)
            {
                status = ItemUpdateStatus.CannotUpdateAutomatically;
                return 0;
            }
            var newFboxType = newMacroFboxLibrary.GetFBoxFromMacro(newMacroName);
            if (newFboxType == null)
            {
                status = ItemUpdateStatus.CannotUpdateAutomatically;
                return 0;
            }
            // The replacement is created from the new type together with the old instance.
            // Parameters are then copied from old to new in a fixed order: statics, predefined
            // indexed symbol references, adjusts, constants.
            var newFbox = this.model.CreateFBox(newFboxType, fbox);

            // copy/past static params

            FBoxReplacementHelper.CopyPasteStaticParams(fbox, newFbox, false);

            // Only the copies passed true have their result checked. A failed symbol reference
            // copy maps to CannotMatchStaticParam and a failed constant copy to
            // CannotMatchConstantParam; the two copies passed false are made without a check.
            if (!FBoxReplacementHelper.CopyPastePredefinedIndexedSymbolRefs(fbox, newFbox, true))
            {
                status = ItemUpdateStatus.CannotMatchStaticParam;
                return 0;
            }

            FBoxReplacementHelper.CopyPasteAdjustParams(fbox, newFbox, false);

            if (!FBoxReplacementHelper.CopyPasteConstantParams(fbox, newFbox, true))
            {
                status = ItemUpdateStatus.CannotMatchConstantParam;
                return 0;
            }

            // add new FBox into model

            model.AddElement(fbox.ParentId, newFbox, true);
            // The Add entry is recorded as soon as the new FBox is in the model, and it stays in
            // the list even if routing fails later.
            modelActionInfos.Add(new ModelActionInfo((int)newFbox.Id, ModelActionType.Add));

            // Route connections

            // hack to be sure NetworkAssignations are done
            fbox.ConnectionPoints.EnumerateElements().ToList().ForEach(cp => _ = cp.Position);

            // Both lists are captured before the old FBox is deleted, so its connection points can
            // still be handed to the routing helper afterwards.
            var inputConnectionPoints = fbox.ConnectionPoints.EnumerateElements<InputConnectionPoint>().ToList();
            var outputConnectionPoints = fbox.ConnectionPoints.EnumerateElements<OutputConnectionPoint>().ToList();

            // Routing runs after this deletion, so the old connection points are matched to the
            // new ones with the original FBox no longer in the model.
            model.DeleteElement(fbox.Id, null, true);

            var result = FBoxIoReplacementHelper.UpdateConnectionPoints(model, inputConnectionPoints, newFbox.ConnectionPoints.EnumerateElements<InputConnectionPoint>(), modelActionInfos);
            // Outputs are routed only when all inputs succeeded, so the first failing status,
            // whether from inputs or outputs, is the one mapped below.
            if (result == GridProcessStatus.Success)
            {
                result = FBoxIoReplacementHelper.UpdateConnectionPoints(model, outputConnectionPoints, newFbox.ConnectionPoints.EnumerateElements<OutputConnectionPoint>(), modelActionInfos);
            }

            if (result != GridProcessStatus.Success)
            {
                // CannotRoute becomes CannotFindRoute; every other failing status becomes
                // CannotMatchConnectionPoint.
                switch (result)
                {
                    case GridProcessStatus.CannotRoute:
                        status = ItemUpdateStatus.CannotFindRoute;
                        break;

                    default:
                        status = ItemUpdateStatus.CannotMatchConnectionPoint;
                        break;
                }

                model.DeleteElement(fbox.Id, null, false);

                return 0; // No connection found
            }

            // The old FBox's Delete entry is recorded only after both routing passes succeed.
            modelActionInfos.Add(new ModelActionInfo((int)fbox.Id, ModelActionType.Delete));

            // Afterwards no further error since FBox has been succesfully replaced
            // Underlying documents are changed and must not be undone
            status = ItemUpdateStatus.NoError;
            return newFbox.Id;
        }

        /// <summary>
        /// Compare two fBox type and check for any differences
        /// </summary>
        /// <param name="oldType">Old FBox type</param>
        /// <param name="newType">Updated FBox type</param>
        /// <returns>Status of the comparison</returns>
        public FBoxTypeComparisonStatus GetComparisonStatus(FBoxType oldType, FBoxType newType)
        {
            // Starts from None and ORs in one flag per differing aspect, so an identical pair
            // returns None and several differences combine. For example, a wider box with changed
            // face text gives Width | FaceText.
            var status = FBoxTypeComparisonStatus.None;

            if (oldType.Width != newType.Width)
            {
                status |= FBoxTypeComparisonStatus.Width;
            }

            // Face texts are compared by their string form rather than as objects.
            if (oldType.FaceText.ToString() != newType.FaceText.ToString())
            {
                status |= FBoxTypeComparisonStatus.FaceText;
            }

            if (oldType.FacePosition != newType.FacePosition)
            {
                status |= FBoxTypeComparisonStatus.FacePos;
            }

            // The static object.Equals treats two nulls as equal and otherwise uses the first
            // value's Equals.
            if (!Equals(oldType.StretchInfos, newType.StretchInfos))
            {
                status |= FBoxTypeComparisonStatus.Stretch;
            }

            if (oldType.AcceptName != newType.AcceptName)
            {
                status |= FBoxTypeComparisonStatus.AcceptName;
            }

            if (oldType.AcceptReference != newType.AcceptReference)
            {
                status |= FBoxTypeComparisonStatus.AcceptRef;
            }

            if (oldType.DownloadInRunCompatible != newType.DownloadInRunCompatible)
            {
                status |= FBoxTypeComparisonStatus.DownloadInRunCompatible;
            }

            // Adjusts are paired by position, and the loop ends when either sequence runs out, so
            // extra trailing adjusts raise no flag. With 3 old and 4 new adjusts, only the first 3
            // pairs are compared.
            var oldAdusts = oldType.Adjusts.GetEnumerator();
            var newAdusts = newType.Adjusts.GetEnumerator();
            while (newAdusts.MoveNext())
            {
                if (!oldAdusts.MoveNext())
                {
                    break;
                }

                if (!oldAdusts.Current.Label.Equals(newAdusts.Current.Label))
                {
                    status |= FBoxTypeComparisonStatus.AdjustLabel;
                }

                if (!oldAdusts.Current.Range.Equals(newAdusts.Current.Range))
                {
                    status |= FBoxTypeComparisonStatus.AdjustRange;
                }

                if (oldAdusts.Current.FormatModifier != newAdusts.Current.FormatModifier)
                {
                    status |= FBoxTypeComparisonStatus.AdjustFormat;
                }

                if (oldAdusts.Current.Type != newAdusts.Current.Type)
                {
                    status |= FBoxTypeComparisonStatus.AdjustType;
                }
            }

            // These out values are reused by all four Compare calls, and each call overwrites them
            // before they are read.
            bool sameOrder;
            bool sameType;
            bool newElt;
            bool removedElt;

            // The flags are read only when Compare reports a difference. Compare returns false
            // exactly when one of the four values signals a change, so no difference is skipped.
            if (!Compare(oldType.Inputs, newType.Inputs, out sameOrder, out sameType, out newElt, out removedElt))
            {
                if (!sameOrder)
                {
                    status |= FBoxTypeComparisonStatus.InputOrder;
                }
                if (!sameType)
                {
                    status |= FBoxTypeComparisonStatus.InputType;
                }
                if (newElt)
                {
                    status |= FBoxTypeComparisonStatus.InputNew;
                }
                if (removedElt)
                {
                    status |= FBoxTypeComparisonStatus.InputRemoved;
                }
            }

            if (!Compare(oldType.Outputs, newType.Outputs, out sameOrder, out sameType, out newElt, out removedElt))
            {
                if (!sameOrder)
                {
                    status |= FBoxTypeComparisonStatus.OutputOrder;
                }
                if (!sameType)
                {
                    status |= FBoxTypeComparisonStatus.OutputType;
                }
                if (newElt)
                {
                    status |= FBoxTypeComparisonStatus.OutputNew;
                }
                if (removedElt)
                {
                    status |= FBoxTypeComparisonStatus.OutputRemoved;
                }
            }

            if (!Compare(oldType.Constants, newType.Constants, out sameOrder, out sameType, out newElt, out removedElt))
            {
                if (!sameOrder)
                {
                    status |= FBoxTypeComparisonStatus.ConstantOrder;
                }
                if (!sameType)
                {
                    status |= FBoxTypeComparisonStatus.ConstantType;
                }
                if (newElt)
                {
                    status |= FBoxTypeComparisonStatus.ConstantNew;
                }
                if (removedElt)
                {
                    status |= FBoxTypeComparisonStatus.ConstantRemoved;
                }
            }

            if (!Compare(oldType.Statics, newType.Statics, out sameOrder, out sameType, out newElt, out removedElt))
            {
                if (!sameOrder)
                {
                    status |= FBoxTypeComparisonStatus.StaticOrder;
                }
                if (!sameType)
                {
                    status |= FBoxTypeComparisonStatus.StaticType;
                }
                if (newElt)
                {
                    status |= FBoxTypeComparisonStatus.StaticNew;
                }
                if (removedElt)
                {
                    status |= FBoxTypeComparisonStatus.StaticRemoved;
                }
            }

            return status;
        }

        /// <summary>
        /// Each new IO is matched to the first old IO with the same label. Matched IOs at
        /// different indexes clear sameOrder. Removal is judged only by count: 4 old and 3 new sets
        /// removedElt, while a rename with equal counts shows as a new element only. Returns true
        /// only when no flag is raised.
        /// </summary>
        private static bool Compare<T>(IList<T> oldIos, IList<T> newIos, out bool sameOrder, out bool sameType, out bool newElt, out bool removedElt) where T : FBoxIo
        {
            sameOrder = true;
            sameType = true;
            newElt = false;
            removedElt = false;

            foreach (var newIo in newIos)
            {
                var oldIo = oldIos.FirstOrDefault(io => io.Label.Equals(newIo.Label));
                if (oldIo == null)
                {
                    newElt = true;
                    continue;
                }

                if (newIos.IndexOf(newIo) != oldIos.IndexOf(oldIo))
                {
                    sameOrder = false;
                }

                if (newIo.Type != oldIo.Type)
                {
                    sameType = false;
                }
            }

            if (newIos.Count < oldIos.Count)
            {
                removedElt = true;
            }

            return sameOrder && sameType && !newElt && !removedElt;
        }

        /// <summary>
        /// Matches entries the same way as the generic overload, but a type change here means a
        /// different UsedSymbolMediaType. Example: old labels [X, Y, Z] and new [X, Z] set
        /// removedElt since 2 &lt; 3, and sameOrder is cleared because Z moves from index 2 to
        /// index 1.
        /// </summary>
        private static bool Compare(IList<FBoxStatic> oldConsts, IList<FBoxStatic> newConsts, out bool sameOrder, out bool sameType, out bool newElt, out bool removedElt)
        {
            sameOrder = true;
            sameType = true;
            newElt = false;
            removedElt = false;

            foreach (var newConst in newConsts)
            {
                var oldConst = oldConsts.FirstOrDefault(cst => cst.Label.Equals(newConst.Label));
                if (oldConst == null)
                {
                    newElt = true;
                    continue;
                }

                if (newConsts.IndexOf(newConst) != oldConsts.IndexOf(oldConst))
                {
                    sameOrder = false;
                }

                if (newConst.UsedSymbolMediaType != oldConst.UsedSymbolMediaType)
                {
                    sameType = false;
                }
            }

            if (newConsts.Count < oldConsts.Count)
            {
                removedElt = true;
            }

            return sameOrder && sameType && !newElt && !removedElt;
        }

        /// <summary>
        /// fbox is set whenever the element exists, even when the library lookup fails and false is
        /// returned; fboxLibrary stays null in that case.
        /// </summary>
        private bool GetFBoxLibrary(FuplaId fboxId, out FBoxLibrary fboxLibrary, out FBox fbox)
        {
            fboxLibrary = null;
            fbox = this.model.GetElement<FBox>(fboxId);

            if (fbox == null)
            {
                return false;
            }

            fboxLibrary = this.libraryManager.GetLibOfMacro(fbox.GetFBoxType().MacroName);
            
            return fboxLibrary != null;
        }

        /// <summary>
        /// An instance counts as updatable in three cases: its macro is no longer found in its
        /// library; its own version number is lower than the library's (for example 3 against 4);
        /// or the library reports the macro as Beta, None or Unavailable. A version that is not
        /// lower, with any other status, gives false.
        /// </summary>
        private static bool IsUpdatableFBox(FBoxLibrary fboxLibrary, FBox fbox) 
        {
            var fboxType = fboxLibrary.GetFBoxFromMacro(fbox.GetFBoxType().MacroName);

            if (fboxType == null)
            {
                return true;
            }

            var status = fboxLibrary.GetMacroStatus(fbox.GetFBoxType().MacroName, out _);

            // Versions are compared as integers through ToInt.
            return fbox.GetFBoxType().Version.ToInt() < fboxType.Version.ToInt()
                || status == FBoxStatus.Beta
                || status == FBoxStatus.None
                || status == FBoxStatus.Unavailable;
        }
    }
}
