/*
 * Reads the sections of a fupla file into a new FuplaFile model. VisitBegin registers one handler
 * per section name, and each handler gives the object a section fills (GetOrCreateModel) and the
 * formatter that reads the section's key-value pairs into it. The header and block handlers return
 * model objects with their own formatters. The resource, label, database-content and text-content
 * handlers act as their own formatter, import straight into the file's symbols database or label
 * manager, and refuse serialization. VisitEnd resolves symbol, network-label and macro-id
 * references once every section has been read.
 */
using System;
using System.Collections.Generic;

using ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;
using ZALRIVO.PG5.Fupla.Services.Serialization;
using ZALRIVO.PG5.Fupla.Services.Helpers;
using ZALRIVO.PG5.Fupla.Model.Core.Serialization;

using ElveRo.PG5.Importer;

namespace ZALRIVO.PG5.Fupla.Model.Core.Visitors
{
  class FupFileVisitor : BaseFuplaIniFileVisitor
  {
    /// <summary>
    /// Every FILEHEADER section writes into the header object the FuplaFile already owns; nothing
    /// new is created.
    /// </summary>
    private class HeaderHandler : IniFileSectionHandler
    {
      public HeaderHandler(IFuplaModel model, ISymbolsManager symbolsMgr, INetworkLabelManager labelMgr, IReportSender reportSender)
        : base(model, symbolsMgr, labelMgr, reportSender)
      { }

      public override object GetOrCreateModel(IniContext context)
      {
        return (_model as FuplaFile).FileHeader;
      }

      public override IIniFormatter GetFormatter()
      {
        return new FuplaFileHeader.FuplaFileHeaderFormatter();
      }
    }

    /// <summary>
    /// Unlike the header, each BLOCK section creates a fresh FuplaBlock that shares the file's
    /// symbol manager and is added under the file's own Id.
    /// </summary>
    private class BlockHandler : IniFileSectionHandler
    {
      public BlockHandler(IFuplaModel model, ISymbolsManager symbolsMgr, INetworkLabelManager labelMgr, IReportSender reportSender)
        : base(model, symbolsMgr, labelMgr, reportSender)
      { }

      public override object GetOrCreateModel(IniContext context)
      {
        var fuplaFile = (_model as FuplaFile);
        var block = new FuplaBlock(fuplaFile.SymbolMgr);
        (_model as IFuplaContainer).AddElement(fuplaFile.Id, block, false);
        // The context keeps the new block's id as its page container, so content read later
        // through this context can be tied to this block.
        context.PageContainerId = block.Id;
        return block;
      }

      public override IIniFormatter GetFormatter()
      {
        return new FuplaBlock.FuplaBlockFormatter();
      }

      /// <summary>
      /// Returning true marks each BLOCK section as the start of a new page.
      /// </summary>
      public override bool StartNewPage()
      {
        return true;
      }
    }

    /// <summary>
    /// Returns itself as both the target and the formatter, because the section's data goes into
    /// the symbols database rather than into a model object; the target argument of Deserialize is
    /// ignored.
    /// </summary>
    private class ResourcesListHandler : IniFileSectionHandler, IIniFormatter
    {
      public ResourcesListHandler(IFuplaModel model, ISymbolsManager symbolsMgr, INetworkLabelManager labelMgr, IReportSender reportSender)
        : base(model, symbolsMgr, labelMgr, reportSender)
      { }

      public override object GetOrCreateModel(IniContext context)
      {
        return this;
      }

      public override IIniFormatter GetFormatter()
      {
        return this;
      }

      #region IIniFormatter Members

      /// <summary>
      /// Writing is not supported, so this handler can only read RESOURCES sections.
      /// </summary>
      public void Serialize(object source, out string sectionName, Dictionary<string, string> keyValues, object context)
      {
        throw new NotSupportedException();
      }

      public void Deserialize(string sectionName, Dictionary<string, string> keyValues, object target, object context)
      {
        var fuplaFile = (_model as FuplaFile);
        // A new importer is created for every section read, and it loads the raw key-value pairs
        // into the file's SymbolsDb.
        ElveRo.PG5.Importer.FuplaImporter importer = new ElveRo.PG5.Importer.FuplaImporter();
        importer.LoadResources(keyValues, fuplaFile.SymbolsDb);
      }

      #endregion
    }


    private class LabelListHandler : IniFileSectionHandler, IIniFormatter
    {
      public LabelListHandler(IFuplaModel model, ISymbolsManager symbolsMgr, INetworkLabelManager labelMgr, IReportSender reportSender)
        : base(model, symbolsMgr, labelMgr, reportSender)
      { }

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
        throw new NotSupportedException();
      }

      public void Deserialize(string sectionName, Dictionary<string, string> keyValues, object target, object context)
      {
        // Only keys that match LABELNAME followed by digits are visited, for example LABELNAME0 or
        // LABELNAME12; every value is parsed into an id, a name and a usage.
        IniFileDataHelper.GetValues<string>(keyValues, "LABELNAME[0-9]+", (key, val) =>
          {
            int id;
            string name;
            int usage;
            Report error;


            // A value that fails to parse sends its error report when there is one and is skipped;
            // the other entries are still imported.
            if (!LabelParser.ParseLabel(val, out id, out name, out usage, out error))
            {
              if (error != null)
                _reportSender.ThrowReport(error);
              return;
            }
            var fuplaFile = (_model as FuplaFile);
            // The parsed integer id is cast to LabelId and registered with its name in the file's
            // network label manager.
            fuplaFile.NetworkLabelMgr.ImportNetworkLabel(new NetworkLabelInfo(name, (LabelId)id));
          });
      }
    }

    /// <summary>
    /// Follows the same self-formatting pattern as ResourcesListHandler, but imports database
    /// contents into the SymbolsDb.
    /// </summary>
    private class DbContentsListHandler : IniFileSectionHandler, IIniFormatter
    {
      public DbContentsListHandler(IFuplaModel model, ISymbolsManager symbolsMgr, INetworkLabelManager labelMgr, IReportSender reportSender)
        : base(model, symbolsMgr, labelMgr, reportSender)
      { }

      public override object GetOrCreateModel(IniContext context)
      {
        return this;
      }

      public override IIniFormatter GetFormatter()
      {
        return this;
      }

      #region IIniFormatter Members

      public void Serialize(object source, out string sectionName, Dictionary<string, string> keyValues, object context)
      {
        throw new NotSupportedException();
      }

      public void Deserialize(string sectionName, Dictionary<string, string> keyValues, object target, object context)
      {
        var fuplaFile = (_model as FuplaFile);
        ElveRo.PG5.Importer.FuplaImporter importer = new ElveRo.PG5.Importer.FuplaImporter();
        importer.LoadDbContents(keyValues, fuplaFile.SymbolsDb);
      }

      #endregion
    }

    /// <summary>
    /// Follows the same pattern again, importing text contents into the SymbolsDb.
    /// </summary>
    private class TextContentsListHandler : IniFileSectionHandler, IIniFormatter
    {
      public TextContentsListHandler(IFuplaModel model, ISymbolsManager symbolsMgr, INetworkLabelManager labelMgr, IReportSender reportSender)
        : base(model, symbolsMgr, labelMgr, reportSender)
      { }

      public override object GetOrCreateModel(IniContext context)
      {
        return this;
      }

      public override IIniFormatter GetFormatter()
      {
        return this;
      }


      #region IIniFormatter Members

      public void Serialize(object source, out string sectionName, Dictionary<string, string> keyValues, object context)
      {
        throw new NotSupportedException();
      }

      public void Deserialize(string sectionName, Dictionary<string, string> keyValues, object target, object context)
      {
        var fuplaFile = (_model as FuplaFile);
        ElveRo.PG5.Importer.FuplaImporter importer = new ElveRo.PG5.Importer.FuplaImporter();
        importer.LoadTextContents(keyValues, fuplaFile.SymbolsDb);
      }

      #endregion
    }


    public FupFileVisitor(IReportSender reportSender)
      : base(reportSender)
    { }

    protected override IFuplaModel CreateModel(string fileName)
    {
      return new FuplaFile(fileName);
    }

    /// <summary>
    /// The base visitor receives the symbol manager the FuplaFile owns, so symbols read from the
    /// file attach to that model.
    /// </summary>
    protected override ISymbolsManager GetModelSymbolsManager(IFuplaModel model)
    {
      return (model as FuplaFile).SymbolMgr;
    }

    protected override INetworkLabelManager GetModelNetworkLabelsManager(IFuplaModel model)
    {
      return (model as FuplaFile).NetworkLabelMgr;
    }


    /// <summary>
    /// The handlers keep _model and the managers as they are when constructed, so they get the
    /// values present after base.VisitBegin has run.
    /// </summary>
    public override void VisitBegin(string fileName)
    {
      base.VisitBegin(fileName);
      _sectionHandlers.Add("FILEHEADER", new HeaderHandler(_model, _symbolsManager, networkLabelManager, _reportSender));
      _sectionHandlers.Add("BLOCK", new BlockHandler(_model, _symbolsManager, networkLabelManager, _reportSender));
      _sectionHandlers.Add("RESOURCES", new ResourcesListHandler(_model, _symbolsManager, networkLabelManager, _reportSender));
      _sectionHandlers.Add("LABELLIST", new LabelListHandler(_model, _symbolsManager, networkLabelManager, _reportSender));
      _sectionHandlers.Add("DBCONTENTS", new DbContentsListHandler(_model, _symbolsManager, networkLabelManager, _reportSender));
      _sectionHandlers.Add("TEXTCONTENTS", new TextContentsListHandler(_model, _symbolsManager, networkLabelManager, _reportSender));
    }

    public override void VisitEnd()
    {
      base.VisitEnd();

      // Reference updates come after base.VisitEnd, when every block and label from the file is in
      // the model.
      _model.UpdateSymbolsReferences(true, null);
      _model.UpdateNetworkLabelsReferences(true);
      _model.UpdateMacroIdReferences(true);
    }
  }
}
