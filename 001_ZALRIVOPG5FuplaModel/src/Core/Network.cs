/*
 * Represents a drawn network as a container whose Line children carry the connection points; the
 * network itself uses no symbols, so each symbol and label enumeration yields nothing. Connection
 * points are gathered from all lines and deduplicated, and most queries then keep only network
 * ends, which also drive the media type lookup. Deletion only sets a flag that makes Accept skip
 * the visitor. Adding a vectorized element subscribes to it, so any path update is reported as an
 * update of this network.
 */
namespace ZALRIVO.PG5.Fupla.Model.Core
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using IdAllocators;
    using Serialization;
    using ZALRIVO.PG5.Fupla.Model.Helpers;
    using Services;
    using Services.ExtensionsMethods;

    [DebuggerDisplay("Network {(int)Id}: {LinesCount} lines, {ConnectionPointCount} connection points")]
    public class Network : FuplaContainer, IDeletable
    {
        public override Boolean RelatesToPageContent
        {
            get { return true; }
        }

        public Boolean IsDeleted { get; private set; }

        public int LinesCount
        {
            // Both counts re-enumerate the children on every read, so each read costs a full pass.
            get { return EnumerateChildElements<Line>().Count(); }
        }

        public int ConnectionPointCount
        {
            get { return EnumerateConnectionPoints().Count(); }
        }

        /// <summary>
        /// A point shared by several lines is counted once thanks to Distinct; points that are not
        /// network ends are dropped.
        /// </summary>
        public override IEnumerable<ConnectionPoint> EnumerateConnectionPoints()
        {
            return EnumerateChildElements<Line>()
                .SelectMany(line => line.EnumerateConnectionPoints())
                .Distinct()
                .Where(connPt => connPt.IsNetworkEnd);
        }

        /// <summary>
        /// Same as EnumerateConnectionPoints but keeps points that are not network ends.
        /// </summary>
        public IEnumerable<ConnectionPoint> EnumerateAllConnectionPoints()
        {
            return EnumerateChildElements<Line>()
                .SelectMany(line => line.EnumerateConnectionPoints())
                .Distinct();
        }

        /// <summary>
        /// Passing false ignores label connection points, so a network whose only exclusive output
        /// is a label reports false.
        /// </summary>
        public bool HasExclusiveOutputConnected(bool includeNetworkLabels = true)
        {
            return EnumerateConnectionPoints().Any(connPt => connPt.IsExclusiveOutput && (includeNetworkLabels || !connPt.IsLabel));
        }

        public bool HasOutputConnected(bool includeNetworkLabels = true)
        {
            return EnumerateConnectionPoints().Any(connPt => connPt.IsOutput && (includeNetworkLabels || !connPt.IsLabel));
        }

        /// <summary>
        /// Only the flag is stored; passing false makes the network visible to visitors again.
        /// </summary>
        public void Delete(Boolean delete, IEnumerable<SymbolScope> deletedScopes)
        {
            IsDeleted = delete;
        }

        /// <summary>
        /// The subscription is made only after the base container accepted the element.
        /// </summary>
        public override bool AddElement(IModelElement newElement, Boolean manageSymbols = true)
        {
            var ok = base.AddElement(newElement, manageSymbols);
            if (ok)
            {
                var vectorizedElt = newElement as IVectorized;
                if (vectorizedElt != null)
                {
                    vectorizedElt.UpdatedPath += vectorizedElt_OnUpdatedPath;
                }
            }

            return ok;
        }

        /// <summary>
        /// The id of the changed element is not forwarded; the notification always names the
        /// network's own Id.
        /// </summary>
        private void vectorizedElt_OnUpdatedPath(FuplaId elementId)
        {
            NotifierOnChangedDisplayableElements(
                new Dictionary<FuplaId, ChangeType> { { Id, ChangeType.Update } });
        }

        public override IEnumerable<FuplaId> EnumerateElementsIdsUsingSymbol(int symbolId)
        {
            yield break;
        }

        public override IEnumerable<Tuple<FuplaId, ItemId>> EnumerateSymbolContainerItemIds()
        {
            yield break;
        }

        public override IEnumerable<LabelId> EnumerateUsedNetworkLabelIds()
        {
            yield break;
        }

        public override IEnumerable<int> EnumerateUsedSymbolIds()
        {
            yield break;
        }

        public override int GetUsedSymbolId(FuplaId eltId, ItemId itemId)
        {
            return 0;
        }

        public override IEnumerable<int> EnumerateUsedPredefinedSymbolIds()
        {
            yield break;
        }

        public NetworkMediaType GetMediaType()
        {
            return NetworkHelper.FindNetworkMediaType(EnumerateConnectionPoints());
        }

        /// <summary>
        /// Deleted networks are skipped here, so a visitor never sees them through this method.
        /// </summary>
        public override void Accept(IFuplaModelVisitor visitor)
        {
            if (IsDeleted)
            {
                return;
            }

            visitor.VisitNetwork(this);
        }
    }
}
