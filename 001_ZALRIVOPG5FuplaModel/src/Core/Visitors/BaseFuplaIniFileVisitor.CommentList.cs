/*
 * Reads a page's comment section into the model. Each value whose key matches Text followed by
 * digits is parsed into text, position and bold flag. Each parsed value becomes a Comment on the
 * current page. The handler is its own model and formatter, and only the reading direction is
 * implemented.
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
        private class CommentListHandler : IniFileSectionHandler, IIniFormatter
        {
            public CommentListHandler(IFuplaModel model, ISymbolsManager symbolsMgr, INetworkLabelManager labelMgr, IReportSender reportSender)
                : base(model, symbolsMgr, labelMgr, reportSender)
            {
            }

            public override object GetOrCreateModel(IniContext context)
            {
                // There is no separate model object: Deserialize writes straight into _model, so
                // the handler itself is returned as the target.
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
                // Keys are selected by the pattern Text plus digits, e.g. Text0 or Text12; the
                // lambda runs once per selected value.
                IniFileDataHelper.GetValues(keyValues, @"Text[0-9]+", (key, val) =>
                                              {

                                                  string text;
                                                  Point position;
                                                  bool bold;
                                                  Report report;
                                                  // A failed parse skips only this entry; its report
                                                  // is sent when the parser produced one, and the
                                                  // remaining entries are still processed.
                                                  if (!CommentParser.ParseComment(val, out text, out position, out bold, out report))
                                                  {
                                                      if (report != null)
                                                      {
                                                          _reportSender.ThrowReport(report);
                                                      }
                                                      return;
                                                  }
                                                  var comment = new Comment(text, position, bold);
                                                  var context_ = (IniContext)context;
                                                  // The comment goes to the page held in the context,
                                                  // so a PAGE section must already have set
                                                  // CurrentPageId.
                                                  _model.AddElement(context_.CurrentPageId, comment, false);
                                                  return;
                                              });
            }
        }
    }
}
