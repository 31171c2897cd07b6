/*
 * Reads the probe section of a page. Each value is parsed into a position, label position, display
 * format and macro function number. Each parsed value is stored as a VisitorProbe in the context's
 * Probes list for later use during page processing. The handler is its own model and formatter,
 * and only reading is implemented.
 */
using System;
using System.Collections.Generic;
using ZALRIVO.PG5.Fupla.Model.Core.Serialization;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.ProjectManagement;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;
using ZALRIVO.PG5.Fupla.Services.Serialization;

namespace ZALRIVO.PG5.Fupla.Model.Core.Visitors
{
    internal partial class BaseFuplaIniFileVisitor
    {
        private class ProbeListHandler : IniFileSectionHandler, IIniFormatter
        {
            public ProbeListHandler(IFuplaModel model, ISymbolsManager symbolsMgr, NetworkLabelHandling.INetworkLabelManager labelMgr, IReportSender reportSender)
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
                // Keys are ignored; every value is treated as one probe.
                foreach (var val in keyValues.Values)
                {
                    Point position, labelPos;
                    ProbeFileValues.DisplayFormat displayFormat;
                    int macroFuncNo;
                    Report report;
                    if (!ProbeParser.ParseProbe(val, out position, out labelPos, out displayFormat,
                                                out macroFuncNo, out report))
                    {
                        // The check is on the sender rather than on the report, so the parser's
                        // report is forwarded as given whenever a sender exists; the entry is then
                        // skipped with continue.
                        if (_reportSender != null)
                        {
                            _reportSender.ThrowReport(report);                            
                        }
                        continue;
                    }
                    ((IniContext) context).Probes.Add(new VisitorProbe(position, labelPos, displayFormat, macroFuncNo));
                }
            }

            #endregion
        }
    }
}
