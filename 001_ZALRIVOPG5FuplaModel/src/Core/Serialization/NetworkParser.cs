/*
 * Converts between network objects and a one-line text definition. The text starts with a media
 * type code character, then holds triples of connection type token, x and y, separated by spaces
 * or ')'. ParseNetwork reads that form and reports each connection through a callback;
 * FormatNetwork and FormatLinkedNetworks write it back from a network's end connection points, and
 * the three lookup tables below are shared by both directions. Failures return false and, apart
 * from empty input, a report describing the problem.
 */
namespace ZALRIVO.PG5.Fupla.Model.Core.Serialization
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Reports;
    using IdAllocators;
    using ZALRIVO.PG5.Fupla.Services;
    using ZALRIVO.PG5.Fupla.Services.BasicTypes;
    using ZALRIVO.PG5.Fupla.Services.Helpers;
    using ZALRIVO.PG5.Fupla.Services.ReportHandling;
    using ElveRo.PG5.SymbolDB;

    internal class NetworkParser
    {
        #region private properties

        /// <summary>
        /// Each io character appears twice; lookups by character take the first match, so parsing
        /// 'i' gives InputPassive and 'o' gives OuputActive, while formatting matches on the
        /// normalized io type and writes the character of the first entry that matches.
        /// </summary>
        private static List<Tuple<char, NetworkIoType>> _networkIoTypes =
            new List<Tuple<char, NetworkIoType>>()
            {
                // Passive input 
                new Tuple<char, NetworkIoType>('i', NetworkIoType.InputPassive), 
                // Active input
                new Tuple<char, NetworkIoType>('i', NetworkIoType.InputActive), 
                // Active output
                new Tuple<char, NetworkIoType>('o', NetworkIoType.OuputActive),
                // Passive output
                new Tuple<char, NetworkIoType>('o', NetworkIoType.OuputPassive),
            };

        private static List<Tuple<char, NetworkConnectedElement>> _networkConnectedElements =
            new List<Tuple<char, NetworkConnectedElement>>()
            {
                // Feedback
                new Tuple<char, NetworkConnectedElement>('f', NetworkConnectedElement.Feedback), 
            };

        private static List<Tuple<char, NetworkConnectionAttribute>> _networkConnectionAttribute =
            new List<Tuple<char, NetworkConnectionAttribute>>()
            {
                // Inverted 
                new Tuple<char, NetworkConnectionAttribute>('-', NetworkConnectionAttribute.Inverted), 
            };

        #endregion

        #region public methods

        public static bool ParseNetwork(
            string definition,
            Action<NetworkMediaType, NetworkIoType, NetworkConnectedElement, NetworkConnectionAttribute, Point>
                defineConnection, out Report report)
        {
            // A null or empty definition returns false with report left null, unlike every other
            // failure below.
            report = null;
            if (string.IsNullOrEmpty(definition))
            {
                return false;
            }

            NetworkMediaType mediaType = NetworkMediaType.UNDEFINED;
            // Only the first character is the media code; an unknown code fails with
            // InvalidNetworkMediaType before any token is read.
            if (!NetworkMediaTypeConverter.GetTypeFromCode(definition[0], ref mediaType))
            {
                report = new InvalidNetworkMediaType(definition);
                return false;
            }

            // After the media character the rest is split; for example a remainder of "i 3 4)o- 7
            // 4" yields six tokens, that is two triples.
            var splittedDefinition = definition.Substring(1).Split(new[] { ' ', ')' });
            // An empty remainder still splits into one empty token, so this check rejects it as
            // not a multiple of three.
            if (splittedDefinition.Length % 3 != 0 || splittedDefinition.Length == 0)
            {
                report = new InvalidNetworkDefinition(definition);
                return false;
            }

            for (var i = 0; i < splittedDefinition.Length; i += 3)
            {
                var ioType = NetworkIoType.UNDEFINED;
                var networkConnectedElement = NetworkConnectedElement.UNDEFINED;
                var networkConnectionAttribute = NetworkConnectionAttribute.UNDEFINED;

                // The first character of the type token must be an io character; later characters
                // set feedback or inversion in any order, and unknown ones are ignored.
                foreach (char connInfo in splittedDefinition[i])
                {
                    if (ioType == NetworkIoType.UNDEFINED)
                    {
                        var ioTypeEntry = _networkIoTypes.Find(t => t.Item1 == connInfo);
                        if (ioTypeEntry == null)
                        {
                            report = new InvalidNetworkIoType(definition);
                            return false;
                        }
                        ioType = ioTypeEntry.Item2;
                    }
                    else
                    {
                        var connectedElementEntry = _networkConnectedElements.Find(t => t.Item1 == connInfo);
                        if (connectedElementEntry != null)
                        {
                            networkConnectedElement = connectedElementEntry.Item2;
                        }
                        else
                        {
                            var attributeEntry = _networkConnectionAttribute.Find(t => t.Item1 == connInfo);
                            if (attributeEntry != null)
                            {
                                networkConnectionAttribute = attributeEntry.Item2;
                            }
                        }
                    }   
                }

                int x, y;
                if (!int.TryParse(splittedDefinition[i + 1], out x) || !int.TryParse(splittedDefinition[i + 2], out y))
                {
                    report = new InvalidNetworkConnPosition(definition);
                    return false;
                }

                var position = new Point(x, y);

                // Connections are reported as soon as their triple is read, so a later malformed
                // triple leaves earlier callbacks already made.
                defineConnection(mediaType, ioType, networkConnectedElement, networkConnectionAttribute, position);
            }

            return true;
        }

        /// <summary>
        /// Writes several networks that share a label as one definition: the media code comes from
        /// the first network, and because only the first point of the first network lacks the ')'
        /// prefix, the points of all networks form one continuous list that ParseNetwork reads back
        /// as a single network. An empty list gives an empty string and true.
        /// </summary>
        public static bool FormatLinkedNetworks(KeyValuePair<LabelId, List<Network>> linkedNetworks,
            SymbolDataBase symbolDb, out string formattedNetwork, out Report report)
        {
            formattedNetwork = null;
            report = null;

            var networkBuilder = new StringBuilder();
            var first = true;
            char networkMediaType = (char)0;

            foreach (var network in linkedNetworks.Value)
            {
                if (networkMediaType == 0)
                {
                    var mediaType = GetNetworkMediaType(network, symbolDb);
                    if (!NetworkMediaTypeConverter.GetCodeFromType(mediaType, out networkMediaType))
                    {
                        report = new InvalidModelData("Could not convert media type");
                        return false;
                    }
                    networkBuilder.Append(networkMediaType);
                }

                string formattedConnectionPoints;
                // The report comes from the point formatter; on failure the partial text is
                // discarded.
                if (!FormatNetworkConnectionPoints(network, first, out formattedConnectionPoints, out report))
                {
                    return false;
                }

                networkBuilder.Append(formattedConnectionPoints);
                first = false;
            }
            formattedNetwork = networkBuilder.ToString();
            return true;
        }

        /// <summary>
        /// Single-network form of FormatLinkedNetworks: media code followed by that network's
        /// points, the first without a ')' prefix.
        /// </summary>
        public static bool FormatNetwork(Network network, SymbolDataBase symbolDb, out string formattedNetwork,
            out Report report)
        {
            formattedNetwork = null;
            report = null;

            var networkBuilder = new StringBuilder();

            var mediaType = GetNetworkMediaType(network, symbolDb);
            char networkMediaType;
            if (!NetworkMediaTypeConverter.GetCodeFromType(mediaType, out networkMediaType))
            {
                report = new InvalidModelData("Could not convert media type");
                return false;
            }

            networkBuilder.Append(networkMediaType);

            string formattedConnectionPoints;
            if (!FormatNetworkConnectionPoints(network, true, out formattedConnectionPoints, out report))
            {
                return false;
            }

            networkBuilder.Append(formattedConnectionPoints);
            formattedNetwork = networkBuilder.ToString();
            return true;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Only network-end points are written, in enumeration order; each becomes the io
        /// character, then '-' when inverted, then 'f' when owned by an FBox, then x and y. For
        /// example an inverted input on an FBox at (12, 4) that is not the first point is written
        /// as ")i-f 12 4".
        /// </summary>
        private static bool FormatNetworkConnectionPoints(Network network, bool isFirstNetwork,
            out string formattedConnectionPoints, out Report report)
        {
            formattedConnectionPoints = null;
            report = null;

            var connectionPointsBuilder = new StringBuilder();
            var counter = 0;

            foreach (var connPoint in network.EnumerateConnectionPoints())
            {
                // A point whose normalized io type matches no table entry aborts formatting with a
                // report.
                var matchedIoType = _networkIoTypes.Find(t => t.Item2.NormalizedIoType() == connPoint.IoType.NormalizedIoType());
                if (matchedIoType == null)
                {
                    report = new InvalidModelData("Could not convert IO type");
                    return false;
                }

                var connectedElement = String.Empty;
                if (connPoint.Owner is FBox)
                {
                    var feedbackEntry = _networkConnectedElements.Find(t => t.Item2 == NetworkConnectedElement.Feedback);
                    if (feedbackEntry != null)
                    {
                        connectedElement = feedbackEntry.Item1.ToString();
                    }
                }

                var connectionAttribute = string.Empty;
                if (connPoint.Inverted)
                {
                    var invertedEntry = _networkConnectionAttribute.Find(t => t.Item2 == NetworkConnectionAttribute.Inverted);
                    if (invertedEntry != null)
                    {
                        connectionAttribute = invertedEntry.Item1.ToString();
                    }
                }

                var location = connPoint.Position;

                connectionPointsBuilder.AppendFormat(
                    "{0}{1}{2}{3} {4} {5}", 
                    (isFirstNetwork && counter == 0) ? string.Empty : ")", 
                    matchedIoType.Item1, 
                    connectionAttribute,
                    connectedElement,
                    location.X, 
                    location.Y);
                counter++;
            }
            formattedConnectionPoints = connectionPointsBuilder.ToString();
            return true;
        }

        /// <summary>
        /// The first connection point decides: a defined media type is returned directly. Undefined
        /// points and points with no media of their own (connectors) fall back to the type of their
        /// linked symbol, and points with no usable result are skipped.
        /// </summary>
        private static NetworkMediaType GetNetworkMediaType(Network network, SymbolDataBase symbolsDb)
        {
            foreach (var connPt in network.EnumerateConnectionPoints())
            {
                if (connPt.MediaType == NetworkMediaType.UNDEFINED || connPt.MediaType == NetworkMediaType.None)
                {
                    var connector = connPt.Owner as Connector;
                    if (connector == null || !connector.IsLinkedToSymbol())
                    {
                        continue;
                    }

                    // The connector's linked element id is looked up in the symbol database, and
                    // that symbol's media type is converted to a network media type.
                    var symbolMediaType =
                        SymbolTypesConverter.GetSymbolMediaType(symbolsDb.SymbolTypeFromID(connector.LinkedElementId));

                    var networkMediaType = SymbolTypesConverter.ConvertToNetworkMediaType(symbolMediaType);
                    if (networkMediaType == NetworkMediaType.UNDEFINED)
                    {
                        continue;
                    }

                    return networkMediaType;
                }

                return connPt.MediaType;
            }
            // Reached when no point gives a usable type, including a network without end
            // connection points.
            return NetworkMediaType.None;
        }

        #endregion
    }
}
