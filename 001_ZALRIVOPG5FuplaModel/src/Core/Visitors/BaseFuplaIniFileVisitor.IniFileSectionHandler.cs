/*
 * Base class for the handlers of single INI sections. It keeps the model, the symbol and network
 * label managers, and the report sender given at construction. For each section the visitor calls
 * StartNewPage, GetOrCreateModel, GetFormatter, the formatter's Deserialize, and then
 * PostDeserialization.
 */
using ZALRIVO.PG5.Fupla.Libraries;
using ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.Helpers;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;
using ZALRIVO.PG5.Fupla.Services.Serialization;

namespace ZALRIVO.PG5.Fupla.Model.Core.Visitors
{
    internal partial class BaseFuplaIniFileVisitor
    {
        internal abstract class IniFileSectionHandler
        {
            #region Abstract methods

            /// <summary>
            /// Returns the object the formatter fills; the list handlers return themselves, while
            /// page and function box handlers create new model objects.
            /// </summary>
            public abstract object GetOrCreateModel(IniContext context);

            public abstract IIniFormatter GetFormatter();

            #endregion

            #region Ctors

            protected IniFileSectionHandler(IFuplaModel model, ISymbolsManager symbolMgr, INetworkLabelManager networkLabelMgr, IReportSender reportSender)
            {
                _model = model;
                _symbolsMgr = symbolMgr;
                this.networkLabelMgr = networkLabelMgr;
                _reportSender = reportSender;
            }
            #endregion

            #region Properties and methods

            protected IFuplaModel _model { get; private set; }

            protected ISymbolsManager _symbolsMgr { get; private set; }

            protected INetworkLabelManager networkLabelMgr { get; private set; }

            protected IReportSender _reportSender { get; private set; }

            /// <summary>
            /// Returning true makes the visitor post-process the previous page before this section;
            /// PageHandler overrides it to true.
            /// </summary>
            public virtual bool StartNewPage()
            {
                return false;
            }

            /// <summary>
            /// Empty by default; called last, after the formatter has filled the object.
            /// </summary>
            public virtual void PostDeserialization(IniContext context, object deserializedObject)
            {
            }

            #endregion
        }
    }
}
