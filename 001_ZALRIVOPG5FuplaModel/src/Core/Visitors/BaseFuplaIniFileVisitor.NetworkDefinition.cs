/*
 * Raw record of one network as read from a NETWORK section: the source text, its media type and
 * the connections reported by the parser. Instances are collected in
 * IniContext.NetworksDefinitions for page post-processing.
 */
using System;
using System.Collections.Generic;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.Helpers;
using ZALRIVO.PG5.Fupla.Services.Serialization;

namespace ZALRIVO.PG5.Fupla.Model.Core.Visitors
{
    internal partial class BaseFuplaIniFileVisitor
    {
        internal class NetworkDefinition
        {
            #region Ctors

            /// <summary>
            /// Each tuple holds io type, connected element, connection attribute and point, in the
            /// order the network parser reports them.
            /// </summary>
            private List<Tuple<NetworkIoType, NetworkConnectedElement, NetworkConnectionAttribute, Point>> _connections =
                        new List<Tuple<NetworkIoType, NetworkConnectedElement, NetworkConnectionAttribute, Point>>();

            public NetworkDefinition(string definition, NetworkMediaType mediaType)
            {
                Definition = definition;
                MediaType = mediaType;
            }

            #endregion

            #region Properties

            public string Definition { get; private set; }

            public NetworkMediaType MediaType { get; private set; }

            /// <summary>
            /// The list itself is returned, so callers such as NetworkHandler add connections to it
            /// directly.
            /// </summary>
            public List<Tuple<NetworkIoType, NetworkConnectedElement, NetworkConnectionAttribute, Point>> Connections
            {
                get
                {
                    return _connections;
                }
            }

            #endregion
        }
    }
}
