/*
 * Lookup helpers for online views map grid positions, lines and macros to network, FBox and adjust
 * ids, returning -1 or null when nothing matches. GetOnlineResource turns a clicked element into a
 * connection point (a probe is redirected to its parent) and passes it to the two private
 * GetNetworkResource overloads. The first overload collects the non-label end points of a network,
 * or of its whole label-linked group. The second picks the feeding symbol from those points. The
 * binary enumerations lazily yield network ids, line ids or FBox pin positions.
 */
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Model.Helpers;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using System.Collections.Generic;
using System.Linq;
using System;

namespace ZALRIVO.PG5.Fupla.Application.Helpers
{
    public class OnlineHelper
    {
        #region Network Methods

        /// <summary>
        /// Networks are scanned in enumeration order, and the first one with a connection point at
        /// gridpos wins.
        /// </summary>
        public static int GetNetworkIdFromPosition(IFuplaModel model, int pageid, Point gridpos)
        {
            foreach (var nw in model.EnumerateElements<Network>(pageid))
            {
                if (nw.EnumerateConnectionPoints().FirstOrDefault(conn => conn.Position == gridpos) != null)
                {
                    return nw.Id;
                }
            }
            return -1;
        }

        /// <summary>
        /// -1 means the model has no line with this id.
        /// </summary>
        public static int GetNetworkFromLine(IFuplaModel model, int lineid)
        {
            var line = model.GetElement<Line>(lineid);
            if (line == null)
            {
                return -1;
            }

            return line.NetworkId;
        }

        #endregion Network Methods
        #region Page Methods

        /// <summary>
        /// An iterator method, so the model is queried only as the caller enumerates.
        /// </summary>
        public static IEnumerable<FuplaId> EnumeratePageBinaryNetworkIds(IFuplaModel model, FuplaId pageid)
        {
            foreach (var network in model.EnumerateElements<Network>(pageid))
            {
                if (network.GetMediaType() == NetworkMediaType.Binary)
                {
                    yield return network.Id;
                }
            }
        }

        /// <summary>
        /// Yields one (FBox id, position) pair per binary connection point, so an FBox with three
        /// binary pins appears three times.
        /// </summary>
        public static IEnumerable<Tuple<FuplaId, Point>> EnumeratePageFBoxBinaryIos(IFuplaModel model, FuplaId pageId)
        {
            foreach (var fbox in model.EnumerateElements<FBox>(pageId))
            {
                var resourcePoints = from cp in fbox.ConnectionPoints.EnumerateElements() where cp.MediaType == NetworkMediaType.Binary select cp;
                foreach (var connPt in resourcePoints)
                {
                    yield return new Tuple<FuplaId, Point>(fbox.Id, connPt.Position);
                }
            }
        }

        #endregion Page Methods
        #region Line Methods

        /// <summary>
        /// Yields nothing if the network is missing or not binary; these checks run when
        /// enumeration starts, not at call time.
        /// </summary>
        public static IEnumerable<FuplaId> GetNetworkBinaryLines(IFuplaModel model, int networkId)
        {
            var network = model.GetElement<Network>(networkId);
            if ((network != null) && (network.GetMediaType() == NetworkMediaType.Binary))
            {
                foreach (var line in network.EnumerateChildElements<Line>())
                {
                    yield return line.Id;
                }
            }
        }

        #endregion Line Methods
        #region Resources Methods

        public static ConnectedSymbol GetOnlineResource(IFuplaModel model, int fupid, Point position)
        {
            var entity = model.GetElement(fupid);
            if (entity == null)
            {
                return null;
            }

            // A probe is resolved through its parent, and position is then matched against the
            // parent's connection points.
            var probe = entity as Probe;
            if (probe != null)
            {
                entity = model.GetElement(probe.ParentId);
                if (entity == null)
                {
                    return null;
                }
            }

            var connectableEntity = entity as IConnectableModelElement;
            if (connectableEntity != null)
            {
                var searchedCns = connectableEntity.ConnectionPoints.EnumerateElements().FirstOrDefault(cp => cp.Position == position);
                if (searchedCns == null)
                {
                    return null;
                }

                // A connected point is resolved through its whole network; an unconnected point is
                // passed alone as a one-element list.
                if (searchedCns.IsConnected)
                {
                    return GetNetworkResource(model, (int)searchedCns.NetworkId, position);
                }

                return GetNetworkResource(model, new List<ConnectionPoint> { searchedCns }, position);
            }

            // A network selected directly has no clicked position, so the default Point is passed
            // and no searched connection is looked up.
            var network = entity as Network;
            if (network != null)
            {
                return GetNetworkResource(model, network.Id);
            }

            return null;
        }

        private static ConnectedSymbol GetNetworkResource(IFuplaModel model, int networkId, Point position = default(Point))
        {
            // first check if network is the first one of a multiple network
            var networkPage = model.GetElementPage(networkId);
            if (networkPage == null)
            {
                return null;
            }

            // Networks are grouped by label, and the group that contains networkId is selected.
            var networkGroups = NetworkHelper.GroupNetworks(model.EnumerateChildElements<Network>(networkPage.Id));
            var networkGroup = (from pair in networkGroups.Enumerate() where pair.Value.Exists(net => net.Id == networkId) select pair).FirstOrDefault();
            IEnumerable<ConnectionPoint> networkConnectionPoints;
            // Key 0 is handled as a network without label partners, so only its own points are
            // used; otherwise the end points of every network in the group are merged.
            if (networkGroup.Key == (LabelId)0)
            {
                var network = networkGroup.Value.FirstOrDefault(netw => netw.Id == networkId);
                if (network == null)
                {
                    return null;
                }

                // Only network ends that are not labels are candidates; ToList materializes them
                // so the cast to ICollection in the final call succeeds.
                networkConnectionPoints = network.EnumerateConnectionPoints().Where(cp => cp.IsNetworkEnd && (!cp.IsLabel)).ToList();
            }
            else
            {
                networkConnectionPoints = networkGroup.Value.SelectMany(netw => netw.EnumerateConnectionPoints()).Where(cp => (cp.IsNetworkEnd && (!cp.IsLabel))).ToList();
            }

            return GetNetworkResource(model, (ICollection<ConnectionPoint>)networkConnectionPoints, position);
        }

        /// <summary>
        /// Candidates are tried in priority order: a connector linked to a symbol, then a binary
        /// output connector, then a continuation point; the first match decides the result.
        /// </summary>
        private static ConnectedSymbol GetNetworkResource(IFuplaModel model, ICollection<ConnectionPoint> networkConnectionPoints, Point searchedPosition = default(Point))
        {
            // Checks if exists a contact edge whose symbol is connected to the network
            var searchedConnection = !searchedPosition.IsEmpty ? networkConnectionPoints.FirstOrDefault(cp => cp.Position.Equals(searchedPosition)) : null;
            var testedConnector = (from cp in networkConnectionPoints where ((cp.Owner is Connector) && ((Connector)cp.Owner).IsLinkedToSymbol()) select cp.Owner as Connector).FirstOrDefault();
            if (testedConnector != null)
            {
                // The network id is read from the connector's own connection point, which may
                // belong to another network of the group.
                var networkId = testedConnector.ConnectionPoint.NetworkId;
                // With a matched searched point, inversion combines both points' flags; otherwise
                // only the resource point's flag is compared against the raw position.
                if (searchedConnection != null)
                {
                    // fully specified network resource information
                    return new ConnectedSymbol(model.GetSymbolInfo(testedConnector.SymbolId), testedConnector.ConnectionPoint, searchedConnection, networkId);
                }

                return new ConnectedSymbol(model.GetSymbolInfo(testedConnector.SymbolId), testedConnector.ConnectionPoint, searchedPosition, networkId);
            }

            // Checks for continuation edges or a binary network
            testedConnector = (from cp in networkConnectionPoints where (cp.IsOutput && (cp.Owner is Connector)) select cp.Owner as Connector).FirstOrDefault();
            if (testedConnector != null)
            {
                // if it's connected to a binary network return a K1 binary contact edge
                if (NetworkHelper.FindNetworkMediaType(testedConnector.ConnectionPoint) == NetworkMediaType.Binary)
                {
                    return new ConnectedSymbol(new SymbolInfo(0, string.Empty, SymbolScope.Binary, "K", "1", string.Empty, string.Empty), testedConnector.ConnectionPoint, searchedPosition, testedConnector.ConnectionPoint.NetworkId);
                }
            }

            // Last resort: a continuation point, reported with a null symbol, so callers get only
            // network id, position and inversion.
            var resourcePoint = networkConnectionPoints.FirstOrDefault(cp => cp.IoType == NetworkIoType.Continuation);
            if (resourcePoint != null)
            {
                var netId = resourcePoint.NetworkId;
                if (searchedConnection != null)
                {
                    return new ConnectedSymbol(null, resourcePoint, searchedConnection, netId);
                }

                return new ConnectedSymbol(null, resourcePoint, searchedPosition, netId);
            }

            // Null when no candidate matched.
            return null;
        }

        #endregion Resources Methods
        #region Adjust and FBox Methods

        /// <summary>
        /// Searches every FBox in the model, not one page, and returns the first whose MacroId
        /// matches.
        /// </summary>
        public static int GetFBoxIdFromMacroId(IFuplaModel model, int macroid)
        {
            var fbox = model.EnumerateElements<FBox>().FirstOrDefault(x => x.MacroId == macroid);
            if (fbox == null)
            {
                return -1;
            }

            return fbox.Id;
        }

        public static int GetAdjustIdFromIndex(FBox fbox, int index)
        {
            if (fbox == null)
            {
                return -1;
            }

            // An index at or past AdjustCount returns -1. For example, with 3 adjusts the valid
            // indexes are 0 to 2.
            if (fbox.GetFBoxType().AdjustCount <= index)
            {
                return -1;
            }

            var adj = fbox.GetFBoxType().Adjusts[index];
            // The type's adjust definition is matched to an instance parameter by static index
            // plus case-insensitive label, and both must agree.
            var fadj = fbox.AdjustParams.Values.FirstOrDefault(x => x.GetAdjustDefinition().StaticIndex == adj.StaticIndex && string.Compare(x.GetAdjustDefinition().Label, adj.Label, StringComparison.InvariantCultureIgnoreCase) == 0);
            if (fadj == null)
            {
                return -1;
            }

            // ItemId is the id of the matched adjust parameter, not the index passed in.
            return fadj.ItemId;
        }

        #endregion Adjust and FBox Methods
    }
}
