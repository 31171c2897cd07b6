/*
 * Handles function boxes in two steps. An FBOX section lists keys; FBoxListHandler registers one
 * FBoxHandler per key in the context, using the value as macro id. Later sections whose names
 * equal those keys are dispatched by the visitor to that FBoxHandler. The FBoxHandler creates an
 * FBox on the current page, and the FBox's own formatter fills it.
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
        private class FBoxHandler : IniFileSectionHandler
        {
            public FBoxHandler(IFuplaModel model, ISymbolsManager symbolsMgr, INetworkLabelManager labelMgr,
                IReportSender reportSender)
                : base(model, symbolsMgr, labelMgr, reportSender)
            {
            }

            #region Ctors

            /// <summary>
            /// Stays 0 when the handler is built without a macro id, i.e. when the FBOX value was
            /// not an integer.
            /// </summary>
            private readonly int macroId;

            public FBoxHandler(IFuplaModel model, ISymbolsManager symbolsMgr, INetworkLabelManager labelMgr,
                IReportSender reportSender, int newMacroId)
                : this(model, symbolsMgr, labelMgr, reportSender)
            {
                macroId = newMacroId;
            }
            #endregion

            public override object GetOrCreateModel(IniContext context)
            {
                FBox fBox = new FBox(_symbolsMgr, _model, macroId);
                // The box is added to the page before the formatter fills it from the section.
                _model.AddElement(context.CurrentPageId, fBox, false);
                return fBox;
            }

            public override IIniFormatter GetFormatter()
            {
                return new FBox.FBoxFormatter(_reportSender);
            }
        }

        private class FBoxListHandler : IniFileSectionHandler, IIniFormatter
        {
            public FBoxListHandler(IFuplaModel model, ISymbolsManager symbolsMgr, INetworkLabelManager labelMgr, IReportSender reportSender) : base (model, symbolsMgr, labelMgr, reportSender)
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
                foreach (var keyValue in keyValues)
                {
                    int result;
                    ((IniContext)context).FBoxHandlers.Add(keyValue.Key, int.TryParse(keyValue.Value, out result)
                        ? new FBoxHandler(_model, _symbolsMgr,  networkLabelMgr, _reportSender, result)
                        : new FBoxHandler(_model, _symbolsMgr, networkLabelMgr, _reportSender));
                }
            }
        }
    }
}
