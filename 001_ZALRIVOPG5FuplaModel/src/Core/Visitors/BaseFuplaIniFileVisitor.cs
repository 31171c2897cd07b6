/*
 * Builds a Fupla model from an INI-style file by visitation. VisitBegin asks derived classes for
 * the model and its managers, and creates a fresh context, the fixed section handlers and a
 * network builder. VisitSection dispatches each section by name, either to a fixed handler or to a
 * function box handler registered by the current page's FBOX section. VisitEnd finishes the last
 * page and clears the context. Networks are built in page post-processing, which runs before each
 * new PAGE section and at the end. The visitor expects VisitBegin first, then the sections in file
 * order, then VisitEnd.
 */
using System;
using System.Collections.Generic;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;
using ZALRIVO.PG5.Fupla.Services.Serialization;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Model.Core.Serialization;
using ZALRIVO.PG5.Fupla.Libraries;
using ZALRIVO.PG5.Fupla.Services.Helpers;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Services.ProjectManagement;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling;

namespace ZALRIVO.PG5.Fupla.Model.Core.Visitors
{
    internal partial class BaseFuplaIniFileVisitor : IIniFileVisitor
    {
        #region Protected fields

        protected IFuplaModel _model;
        protected ISymbolsManager _symbolsManager;
        protected INetworkLabelManager networkLabelManager;
        protected IReportSender _reportSender;
        protected NetworkBuilder _networkBuilder;

        protected IniContext _context;

        /// <summary>
        /// Keyed by exact section name with the default comparer, so lookups are case-sensitive.
        /// </summary>
        protected Dictionary<string, IniFileSectionHandler> _sectionHandlers = new Dictionary<string, IniFileSectionHandler>();

        #endregion

        #region Ctors

        public BaseFuplaIniFileVisitor(IReportSender reportSender)
        {
            _reportSender = reportSender;
        }

        #endregion

        #region Properties and methods

        public IFuplaModel GetModel()
        {
            return _model;
        }

        /// <summary>
        /// These three hooks throw by default; VisitBegin calls all of them, so a derived class
        /// must override each one.
        /// </summary>
        protected virtual IFuplaModel CreateModel(string fileName)
        {
            throw new NotImplementedException("BaseFuplaIniFileVisitor derived classes must implement the CreateModel method");
        }

        protected virtual ISymbolsManager GetModelSymbolsManager(IFuplaModel model)
        {
            throw new NotImplementedException("BaseFuplaIniFileVisitor derived classes must implement the GetModelSymbolsManager method");
        }

        protected virtual INetworkLabelManager GetModelNetworkLabelsManager(IFuplaModel model)
        {
            throw new NotImplementedException("BaseFuplaIniFileVisitor derived classes must implement the GetModelNetworkLabelsManager method");
        }

        public virtual void VisitBegin(string fileName)
        {
            _model = CreateModel(fileName);
            // The model also serves as the context's macro id allocator.
            _context = new IniContext(_model);
            _symbolsManager = GetModelSymbolsManager(_model);
            networkLabelManager = GetModelNetworkLabelsManager(_model);

            // Clearing lets one visitor run over several files; new handlers also reset
            // PageHandler's open group, and Add would throw on the existing keys otherwise.
            _sectionHandlers.Clear();
            _sectionHandlers.Add("PAGE", new PageHandler(_model, _symbolsManager, networkLabelManager, _reportSender));
            _sectionHandlers.Add("FBOX", new FBoxListHandler(_model, _symbolsManager, networkLabelManager, _reportSender));
            _sectionHandlers.Add("HLINE", new HLineListHandler(_model, _symbolsManager, networkLabelManager, _reportSender));
            _sectionHandlers.Add("VLINE", new VLineListHandler(_model, _symbolsManager, networkLabelManager, _reportSender));
            _sectionHandlers.Add("NETWORK", new NetworkHandler(_model, _symbolsManager, networkLabelManager, _reportSender));
            _sectionHandlers.Add("COMMENT", new CommentListHandler(_model, _symbolsManager, networkLabelManager, _reportSender));
            _sectionHandlers.Add("CONNS", new ConnectorListHandler(_model, _symbolsManager, networkLabelManager, _reportSender));
            _sectionHandlers.Add("PROBES", new ProbeListHandler(_model, _symbolsManager, networkLabelManager, _reportSender));
            _networkBuilder = new NetworkBuilder(_model, _reportSender);
        }

        public virtual void VisitSection(string section, Dictionary<string, string> keyValues)
        {
            IniFileSectionHandler handler;
            // Fixed section names win over function box keys; a section matching neither is
            // ignored without a report.
            if (!_sectionHandlers.TryGetValue(section, out handler) && !_context.FBoxHandlers.TryGetValue(section, out handler))
            {
                return;
            }
            if (handler.StartNewPage())
            {
                // Runs before the PAGE handler replaces CurrentPageId, because changing it clears
                // the page data the network builder needs.
                pagePostProcessing(_context);
            }
            // The order matters: the model object is created or fetched, then filled by the
            // formatter, then post-processed by the handler.
            object model = handler.GetOrCreateModel(_context);
            IIniFormatter formatter = handler.GetFormatter();
            formatter.Deserialize(section, keyValues, model, _context);
            handler.PostDeserialization(_context, model);
        }

        public virtual void VisitTextLine(string line)
        {
        }

        public virtual void VisitEnd()
        {
            pagePostProcessing(_context);
            _context.Clear();
        }

        /// <summary>
        /// Always false, and VisitTextLine is empty.
        /// </summary>
        public virtual bool VisitTextLines { get { return false; } }

        #endregion

        #region Private methods

        private void pagePostProcessing(IniContext context)
        {
            // Example: at the first PAGE section no current page exists yet, so nothing is built;
            // network building also needs a page container to be set.
            if (context.PageContainerId == null || context.CurrentPageId == null)
            {
                return;
            }

            _networkBuilder.BuildNetworks(context);
        }
 
        #endregion
    }
}
