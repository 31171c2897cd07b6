/*
 * Collects the horizontal line segments of the current page. Each value is parsed by
 * LineParser.ParseHLines, and each segment it reports is stored in the context's HLineSegments.
 * The segments stay there for page post-processing, which hands the context to the network
 * builder.
 */
using System;
using System.Collections.Generic;
using ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling;
using ZALRIVO.PG5.Fupla.Model.Core.Serialization;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.Helpers;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;
using ZALRIVO.PG5.Fupla.Services.Serialization;

namespace ZALRIVO.PG5.Fupla.Model.Core.Visitors
{
    internal partial class BaseFuplaIniFileVisitor
    {
        private class HLineListHandler : IniFileSectionHandler, IIniFormatter
        {
            public HLineListHandler(IFuplaModel model, ISymbolsManager symbolsMgr, INetworkLabelManager labelMgr, IReportSender reportSender)
                : base(model, symbolsMgr, labelMgr, reportSender)
            {
            }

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
                // Keys are ignored and every value is parsed; this handler sends no reports of its
                // own.
                foreach (string definition in keyValues.Values)
                {
                    // The callback can fire several times per value, once per segment given by its
                    // two end points.
                    LineParser.ParseHLines(definition, (p1, p2) => ((IniContext)context).HLineSegments.Add(new VisitorSegment(p1, p2)));
                }
            }
        }
    }
}
