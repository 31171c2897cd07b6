/*
 * Reads a page's connector section into the model. Each value whose key matches Conn followed by
 * digits is parsed into a position, symbol id, network io type and numeric label. Each parsed
 * value becomes a Connector on the current page. The handler acts as its own model and formatter,
 * and Serialize is not implemented.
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
        private class ConnectorListHandler : IniFileSectionHandler, IIniFormatter
        {
            #region Ctors

            public ConnectorListHandler(IFuplaModel model, ISymbolsManager symbolsMgr, INetworkLabelManager labelMgr, IReportSender reportSender)
                : base(model, symbolsMgr, labelMgr, reportSender)
            {
            }
            #endregion

            #region Public methods
            public override object GetOrCreateModel(IniContext context)
            {
                // Deserialize adds connectors directly to _model, so the handler returns itself as
                // the deserialization target.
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
                // Only keys like Conn0 or Conn15 are read; other keys in the section are ignored.
                IniFileDataHelper.GetValues(keyValues, @"Conn[0-9]+",
                                            (key, val) =>
                                                {
                                                    Point position;
                                                    int symbolId;
                                                    uint label;
                                                    NetworkIoType ioType;
                                                    Report report;
                                                    if (
                                                        !ConnectorParser.ParseConnector(val, out position, out symbolId,
                                                                                        out ioType, out label,
                                                                                        out report))
                                                    {
                                                        if (report != null)
                                                        {
                                                            _reportSender.ThrowReport(report);
                                                        }
                                                        return;
                                                    }

                                                    // The connector receives both the symbols manager
                                                    // and the network label manager along with the
                                                    // parsed label, so it can resolve its symbol and
                                                    // network label through them.
                                                    Connector connector = new Connector(_symbolsMgr, networkLabelMgr, position,
                                                                                        symbolId, label, ioType);
                                                    var context_ = (IniContext) context;
                                                    // Placed on the page that the last PAGE section made
                                                    // current in the context.
                                                    _model.AddElement(context_.CurrentPageId, connector, false);
                                                    return;
                                                });
            }

            #endregion

        }
    }
}
