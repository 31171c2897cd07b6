/*
 * Reads the NETWORK section of a page. Each value is a network definition passed to NetworkParser,
 * which calls back once per connection. The connections are grouped into one NetworkDefinition per
 * value and stored in the context for network building at page end. The handler is its own model
 * and formatter, and only reading is implemented.
 */
using System;
using System.Collections.Generic;
using ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling;
using ZALRIVO.PG5.Fupla.Model.Core.Serialization;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.Helpers;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;
using ZALRIVO.PG5.Fupla.Services.Serialization;


namespace ZALRIVO.PG5.Fupla.Model.Core.Visitors
{
    internal partial class BaseFuplaIniFileVisitor
    {
        private class NetworkHandler : IniFileSectionHandler, IIniFormatter
        {
            public NetworkHandler(IFuplaModel model, ISymbolsManager symbolsMgr, INetworkLabelManager labelMgr, IReportSender reportSender)
                : base(model, symbolsMgr, labelMgr, reportSender)
            {
            }

            #region Public methods

            public override object GetOrCreateModel(IniContext context)
            {
                return this;
            }

            public override IIniFormatter GetFormatter()
            {
                return this;
            }

            public void Serialize(object source, out string sectionName, Dictionary<string, string> keyValues, object context)
            {
                throw new NotImplementedException();
            }

            public void Deserialize(string sectionName, Dictionary<string, string> keyValues, object target, object context)
            {
                foreach (string definition in keyValues.Values)
                {
                    // Reset for each value, so each definition string yields its own network.
                    NetworkDefinition network = null;
                    Report report;
                    if (!NetworkParser.ParseNetwork(definition, (mediaType, ioType, connectedElement, connectionAttribute, point) =>
                    {
                        if (network == null)
                        {
                            // Created lazily on the first connection, taking that callback's media
                            // type; later callbacks' media types are not used. A definition that
                            // reports no connection adds no network.
                            network = new NetworkDefinition(definition, mediaType);
                            ((IniContext) context).NetworksDefinitions.Add(network);
                        }
                        network.Connections.Add(new Tuple<NetworkIoType, NetworkConnectedElement, NetworkConnectionAttribute, Point>(
                            ioType, connectedElement, connectionAttribute, point));
                    }, out report))
                    {
                        // A failure reports only when the parser supplied a report; the loop then
                        // continues with the next value.
                        if (report != null)
                            {
                                _reportSender.ThrowReport(report);
                            }
                    }
                }
            }

            #endregion
        }
    }
}
