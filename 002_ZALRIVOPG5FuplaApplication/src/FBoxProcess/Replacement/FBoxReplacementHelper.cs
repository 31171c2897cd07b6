using System;
using System.Collections.Generic;
using System.Linq;
using ZALRIVO.PG5.Fupla.Application.Actions;
using ZALRIVO.PG5.Fupla.Application.CollisionHandling;
using ZALRIVO.PG5.Fupla.Application.Definitions;
using ZALRIVO.PG5.Fupla.Application.Helpers;
using ZALRIVO.PG5.Fupla.Libraries;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Model.Helpers;
using ZALRIVO.PG5.Fupla.Router;
using ZALRIVO.PG5.Fupla.Router.Model;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;

namespace ZALRIVO.PG5.Fupla.Application.FBoxProcess.Replacement
{
    public class FBoxReplacementHelper
    {
        private readonly IFuplaModel model;

        public FBoxReplacementHelper(IFuplaModel model)
        {
            this.model = model;
        }

        /// <summary>
        /// Checks whether newFBox, on its layer, covers exactly one block of a different type whose
        /// connected I/O fits the new block. As a side effect, newFBox's stretch and names are set
        /// when it fits and reset when it does not. replaceableFBoxId is a fresh id whenever the
        /// result is false.
        /// </summary>
        public bool CanInPlaceReplace(FBox newFBox, FuplaId pageId, out FuplaId replaceableFBoxId)
        {
            replaceableFBoxId = new FuplaId();

            var page = model.GetElement<FuplaPage>(pageId);
            if (page == null) return false;

            var fuplaElementLocator = new FuplaElementLocator(page);

            // Special: accept if there is exactly one block encapsulated by the new one, and the blocks are
            //          not the same type.
            FBox encapsulatedBlock = null;
            // The loop keeps the first colliding block and clears it when a second one appears.
            // With zero or two or more blocks the result is null, so only a single covered block
            // qualifies.
            foreach (var b in fuplaElementLocator.EnumerateCollisions(newFBox.BoundingRect, newFBox.Layer)
                                                 .Where(elt => elt is FBox)
                                                 .Cast<FBox>())
            {
                if (encapsulatedBlock == null)
                {
                    encapsulatedBlock = b;
                    continue;
                }

                encapsulatedBlock = null;
                break;
            }
            // The block type names are compared ignoring case. Replacing a block with another of
            // the same type is refused.
            if (encapsulatedBlock != null && 
                string.Equals(encapsulatedBlock.GetFBoxType().MacroName, newFBox.GetFBoxType().MacroName, StringComparison.OrdinalIgnoreCase))
            {
                encapsulatedBlock = null;
            }
                
            {
                // Temporarily store the StretchValue. It is restored if encapsulatedBlock is not accepted.
                var storedStretchValue = newFBox.StretchValue;
                if (encapsulatedBlock != null)
                {
                    // The stretch is taken from the covered block before the connection points are
                    // compared. This means the new block's points are checked at the size it will
                    // have after replacement.
                    newFBox.StretchValue = encapsulatedBlock.StretchValue;

                    // If Input/Output connection points configuration does not match, accept is null
                    if (!FBoxIoReplacementHelper.AreConnectionPointsMatching(
                            encapsulatedBlock.ConnectionPoints.EnumerateElements<InputConnectionPoint>().Where(
                                cp => cp.ConnectedElements.EnumerateElements().Any()),
                            newFBox.ConnectionPoints.EnumerateElements<InputConnectionPoint>()) ||
                        !FBoxIoReplacementHelper.AreConnectionPointsMatching(
                            encapsulatedBlock.ConnectionPoints.EnumerateElements<OutputConnectionPoint>()
                                             .Where(cp => cp.ConnectedElements.EnumerateElements().Any()),
                            newFBox.ConnectionPoints.EnumerateElements<OutputConnectionPoint>()))
                    {
                        encapsulatedBlock = null;
                    }
                }

                // On acceptance the names are copied now, so the new block shows the identity it
                // will take over. On rejection they are cleared, and the stretch is put back so a
                // refused probe leaves the block as it was before the call.
                if (encapsulatedBlock != null)
                {
                    // Valid -> Store data
                    newFBox.SetPropertyValue(CorePropertyTag.Name, encapsulatedBlock.UserDefinedName);
                    newFBox.SetPropertyValue(CorePropertyTag.ReferencedFBoxName, encapsulatedBlock.ReferencedFBoxName);
                }
                else
                {
                    // Invalid -> Restore
                    newFBox.StretchValue = storedStretchValue;
                    newFBox.SetPropertyValue(CorePropertyTag.Name, null);
                    newFBox.SetPropertyValue(CorePropertyTag.ReferencedFBoxName, null);
                }

                if (encapsulatedBlock == null)
                {
                    return false;
                }

                replaceableFBoxId = encapsulatedBlock.Id;
                return true;
            }
        }

        /// <summary>
        /// Replaces block fboxId with newFBox at the same position and stretch. Parameters are
        /// copied, wires are migrated, and overlapping foreign lines are rerouted. Every change is
        /// appended to modelActionInfos. incompletePropertyPaste is true when some parameter of the
        /// original found no counterpart.
        /// </summary>
        public GridProcessStatus ReplaceFBoxInstance(FuplaId fboxId, FBox newFBox, Dictionary<ConnectionPoint, ConnectionPoint> connPointsMigration, ICollection<ModelActionInfo> modelActionInfos, out bool incompletePropertyPaste)
        {
            incompletePropertyPaste = false;

            var original = model.GetElement<FBox>(fboxId);
            if (original == null) return GridProcessStatus.Failure;

            newFBox.SetPosition(original.Position);
            newFBox.StretchValue = original.StretchValue;

            var page = FuplaContextHelper.GetElementPage(model, original);
            if (page == null) return GridProcessStatus.Failure;

            var fuplaElementLocator = new FuplaElementLocator(page);

            // The original block is excluded from the overlap search. It always overlaps its own
            // replacement and is handled separately.
            var colliding = fuplaElementLocator.EnumerateOverlaps(new List<Rect> { newFBox.BoundingRect }, CollisionLayer.Layer0, OverlappingDetectionMode.OverlappingPoint, new List<FuplaId> { fboxId }).ToList();


            // We are going to delete the elements colliding with the block
            //  -> if we find anything we can't delete then we can't process replacement
            if (colliding.Any(elt => elt is IConnectableModelElement || elt is FuplaPage))
            {
                return GridProcessStatus.CannotFindSpace;
            }

            // Prepare to route after replacement.
            // Do not route networks connected to the original block
            var connectedNetworks = new HashSet<FuplaId>(original.ConnectionPoints.EnumerateElements().Select(cp => cp.NetworkId).Distinct());
            // Only lines of other networks are rerouted. Lines of networks attached to the
            // original block move with its connection points during migration, so routing them
            // here would do the work twice.
            var linesToRoute = colliding.Where(element =>
            {
                var l = element as Line;
                if (l == null) return false;
                return !connectedNetworks.Contains(l.NetworkId);
            }).Cast<Line>().ToList();


            // Each copy runs in non-strict mode, so every parameter that matches is still copied.
            // The flag only reports that some source parameter had no counterpart. The || keeps an
            // earlier true, and later copies still run because the left side is the call, not the
            // flag.
            incompletePropertyPaste = !CopyPasteStaticParams(original, newFBox, false);
            incompletePropertyPaste = !CopyPastePredefinedIndexedSymbolRefs(original, newFBox, false) || incompletePropertyPaste;
            incompletePropertyPaste = !CopyPasteAdjustParams(original, newFBox, false) || incompletePropertyPaste;
            incompletePropertyPaste = !CopyPasteConstantParams(original, newFBox, false) || incompletePropertyPaste;

            // The new block is added before the original is deleted. While connection points
            // migrate, both blocks exist, so each wire has a target to move to.
            model.AddElement(original.ParentId, newFBox);

            modelActionInfos.Add(new ModelActionInfo((int)newFBox.Id, ModelActionType.Add));

            // The connected inputs and outputs are captured before the original is deleted, so the
            // migration still knows which points carried wires. Unconnected points are left out,
            // so they never have to find a partner on the new block.
            var inputs = original.ConnectionPoints.EnumerateElements<InputConnectionPoint>().Where(cp => cp.ConnectedElements.EnumerateElements().Any()).ToList();
            var outputs = original.ConnectionPoints.EnumerateElements<OutputConnectionPoint>().Where(cp => cp.ConnectedElements.EnumerateElements().Any()).ToList();

            model.DeleteElement(original.Id);

            // Migrate connection points
            var result = FBoxIoReplacementHelper.UpdateConnectionPoints(this.model, inputs, newFBox.ConnectionPoints.EnumerateElements<InputConnectionPoint>(), modelActionInfos);
            if (result == GridProcessStatus.Success)
            {
                result = FBoxIoReplacementHelper.UpdateConnectionPoints(this.model, outputs, newFBox.ConnectionPoints.EnumerateElements<OutputConnectionPoint>(), modelActionInfos);
            }
            if (result == GridProcessStatus.Success)
            {
                modelActionInfos.Add(new ModelActionInfo((int)original.Id, ModelActionType.Delete));
            }
            else
            {
                // Error during connections migration -> Restore block
                model.DeleteElement(original.Id, null, false);
            }

            // Routing is skipped after a failed migration or when no foreign line overlaps the new
            // block.
            if (result == GridProcessStatus.Success && linesToRoute.Any())
            {
                // A null route result stops here with CannotRoute. Lines, names and comments are
                // then not updated, although the block swap and wire migration above have already
                // been recorded.
                var router = new FuplaRouter(page);
                var networks = router.RouteLines(linesToRoute);
                if (networks == null) return GridProcessStatus.CannotRoute;

                // Update the lines in the model.
                RouteResultHelper.UpdateModelNetworks(model, linesToRoute.Select(l => l.Id).ToList(), networks, modelActionInfos);
            }

            // Names and the comment are copied last, and only on success, so the new block carries
            // the original's identity only when the replacement has completed.
            if (result == GridProcessStatus.Success)
            {
                newFBox.SetPropertyValue(CorePropertyTag.Name, original.UserDefinedName);
                newFBox.SetPropertyValue(CorePropertyTag.UserComment, original.UserComment);
                newFBox.SetPropertyValue(CorePropertyTag.ReferencedFBoxName, original.ReferencedFBoxName);
            }

            return result;
        }

        /// <summary>
        ///     Copies static parameters from a source block to a target block
        /// </summary>
        /// <param name="source">The parameters source block</param>
        /// <param name="target">The block for which parameters are updated</param>
        /// <param name="mustMatch">If true, parameters must match into the target block. Copy is stopped on mismatch.</param>
        /// <returns>
        ///     True if all parameters copied successfully
        ///     False, if mustMatch is true, and parameters can not be copied
        /// </returns>
        public static bool CopyPasteStaticParams(FBox source, FBox target, bool mustMatch)
        {
            var copied = true;
            foreach (var staticPrm in source.StaticParams.Values)
            {
                // Static parameters the block type does not let the user define are skipped. They
                // never count as a mismatch.
                if (!source.GetFBoxType().IsUserDefinableStaticVariable(staticPrm.Label))
                {
                    continue;
                }

                var targetParam =
                    target.StaticParams.Values.FirstOrDefault(
                        sta => sta.Label.Equals(staticPrm.Label, StringComparison.OrdinalIgnoreCase));
                if (targetParam == null)
                {
                    // Not matching label -> error
                    copied = false;
                    if (mustMatch)
                    {
                        return false;
                    }
                    continue;
                }

                // A symbol id of 0 is not copied, so the target keeps its own value for it.
                if (staticPrm.SymbolId != 0)
                {
                    targetParam.SetSymbolId(staticPrm.SymbolId);
                }
            }
            return copied;
        }

        /// <summary>
        ///     Copies Predefined Indexed Symbol Refs from a source block to a target block
        /// </summary>
        /// <param name="source">The parameters source block</param>
        /// <param name="target">The block for which parameters are updated</param>
        /// <param name="mustMatch">If true, parameters must match into the target block. Copy is stopped on mismatch.</param>
        /// <returns>
        ///     True if all parameters copied successfully
        ///     False, if mustMatch is true, and parameters can not be copied
        /// </returns>
        public static bool CopyPastePredefinedIndexedSymbolRefs(
            FBox source, FBox target, bool mustMatch)
        {
            var copied = true;

            foreach (var symbolRef in source.PredefinedIndexedSymbolRefs.Values)
            {
                var targetSymbolRef =
                    target.PredefinedIndexedSymbolRefs.Values.FirstOrDefault(
                        symRef => symRef.SymbolName.Equals(symbolRef.SymbolName, StringComparison.OrdinalIgnoreCase));

                if (targetSymbolRef == null)
                {
                    // Mismatch -> error
                    copied = false;
                    if (mustMatch)
                    {
                        return false;
                    }
                    continue;
                }

                // A symbol id of 0 is not copied, so the target reference keeps its current value.
                if (symbolRef.SymbolId != 0)
                {
                    targetSymbolRef.SetSymbolId(symbolRef.SymbolId);
                }
            }

            return copied;
        }

        /// <summary>
        ///     Copies adjust parameters from a source block to a target block
        /// </summary>
        /// <param name="source">The parameters source block</param>
        /// <param name="target">The block for which parameters are updated</param>
        /// <param name="mustMatch">If true, parameters must match into the target block. Copy is stopped on mismatch.</param>
        /// <returns>
        ///     True if all parameters copied successfully
        ///     False, if mustMatch is true, and parameters can not be copied
        /// </returns>
        public static bool CopyPasteAdjustParams(FBox source, FBox target, bool mustMatch)
        {
            var copied = true;

            foreach (var adjPrm in source.AdjustParams.Values)
            {
                var targetAdjPrm =
                    target.AdjustParams.Values.FirstOrDefault(
                        adj =>
                        adj.GetAdjustDefinition().Label.Equals(adjPrm.GetAdjustDefinition().Label,
                                                               StringComparison.OrdinalIgnoreCase) &&
                        adj.GetAdjustDefinition().StaticIndex == adjPrm.GetAdjustDefinition().StaticIndex);

                if (targetAdjPrm == null)
                {
                    // Mismatch -> error
                    copied = false;
                    if (mustMatch)
                    {
                        return false;
                    }
                    continue;
                }

                // Only values the user set are copied. Defaults stay as the target type defines
                // them.
                if (adjPrm.HasUserValue())
                {
                    targetAdjPrm.Value = adjPrm.Value;
                }
            }

            return copied;
        }

        /// <summary>
        ///     Copies constant parameters from a source block to a target block
        /// </summary>
        /// <param name="source">The parameters source block</param>
        /// <param name="target">The block for which parameters are updated</param>
        /// <param name="mustMatch">If true, parameters must match into the target block. Copy is stopped on mismatch.</param>
        /// <returns>
        ///     True if all parameters copied successfully
        ///     False, if mustMatch is true, and parameters can not be copied
        /// </returns>
        public static bool CopyPasteConstantParams(FBox source, FBox target, bool mustMatch)
        {
            var copied = true;

            foreach (var constPrm in source.ConstantParams.Values)
            {
                var targetConstPrm = target.ConstantParams.Values.FirstOrDefault(cst => cst.Label.Equals(constPrm.Label, StringComparison.OrdinalIgnoreCase));

                if (targetConstPrm == null)
                {
                    // Mismatch -> error
                    copied = false;
                    if (mustMatch)
                    {
                        return false;
                    }
                    continue;
                }

                // A symbol id of 0 is not copied, so the target constant keeps its own value.
                if (constPrm.SymbolId != 0)
                {
                    targetConstPrm.SetSymbolId(constPrm.SymbolId);
                }
            }

            return copied;
        }

    }
}
