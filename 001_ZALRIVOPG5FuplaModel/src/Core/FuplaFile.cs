/*
 * Holds an in-memory model of a FUP file and provides static load and save routines for it.
 * FuplaFile is a container of blocks that owns one symbol database, a SymbolsManager over that
 * database, a network label manager and a macro id allocator, all created in the constructor.
 * Every element added or inserted through the container overrides is wired to those per-file
 * services, so all elements share the same symbol, label and macro-id state. Most interface
 * members forward to those managers or to FuplaModelRoutines. FuplaModelService loads by working
 * out a code page, building an IniFile reader and letting a visitor build the model; it saves by
 * driving a writer visitor through Accept and then writing the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ElveRo.PG5.SymbolDB;
using ZALRIVO.PG5.Fupla.Libraries;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling;
using ZALRIVO.PG5.Fupla.Model.Core.Serialization;
using ZALRIVO.PG5.Fupla.Model.Core.SymbolHandling;
using ZALRIVO.PG5.Fupla.Model.Core.Visitors;
using ZALRIVO.PG5.Fupla.Model.Core.Writers;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.Helpers;
using ZALRIVO.PG5.Fupla.Services.ProbeFileValues;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;
using ZALRIVO.PG5.Fupla.Services.Serialization;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
  /// <summary>
  /// Model of the content of a FUP file or a CFC file.
  /// </summary>
  public class FuplaFile : FuplaContainer, IFuplaModel
  {
    #region Members

    /// <summary>
    /// One allocator per file. The five add/insert overrides hand it to each new element, and the
    /// IMacroIdAllocator members forward to it, so elements and callers draw ids from the same
    /// pool.
    /// </summary>
    private readonly MacroIdAllocator macroIdAllocator;

    #endregion

    #region Properties

    /// <summary>
    /// Get/set the full name of the file behind the model.
    /// </summary>
    public string FullFileName { get; private set; }

    /// <summary>
    /// To modify the file name attached to this file.
    /// </summary>
    /// <param name="fileName">new target file.</param>
    public void SetFullFileName(string fileName)
    {
      FullFileName = fileName;
      // Keeps the symbol database's owner in step with the file name. SymbolsDb must already exist
      // here, which is why the name-taking constructor chains to the default one before calling
      // this method.
      SymbolsDb.SetOwner(fileName, false);
    }

    /// <summary>
    /// Get the flag indicating if this model represents a template.
    /// </summary>
    public bool IsTemplate
    {
      // FuplaFile never reports itself as a template; templates are modelled by TemplateFile.
      get { return false; }
    }

    /// <summary>
    /// Get the header of this file
    /// </summary>
    public IModelHeader FileHeader
    {
      // Returns the same fileHeader instance that the registered property lambdas read and write,
      // so values set through CorePropertyTag are visible here and are used on save.
      get { return fileHeader; }
    }

    /// <summary>
    /// Hosts the 'Symbol.SDB' database of this file
    /// </summary>
    public SymbolDataBase SymbolsDb { get; private set; }
    /// <summary>
    /// Object for same object management of the 'Symbol.SDB' database of this file
    /// </summary>
    internal SymbolsManager SymbolMgr { get; private set; }
    /// <summary>
    /// Get manager for Network Labels
    /// </summary>
    internal NetworkLabelManager NetworkLabelMgr { get; private set; }

    #endregion

    #region Fields

    /// <summary>
    /// Initialised at declaration, so it already exists when the constructor calls
    /// registerProperties and the lambdas capture it.
    /// </summary>
    private readonly FuplaFileHeader fileHeader = new FuplaFileHeader();

    #endregion

    #region Constructors

    public FuplaFile()
    {
      // Starts as an empty string rather than null, so reading the name before SetFullFileName is
      // called gives an empty string.
      FullFileName = String.Empty;

      SymbolsDb = new SymbolDataBase();
      SymbolsDb.Init(true);
      // Subscribing here routes every symbol change in this database to
      // SymbolsDbOnSymbolChangedEvent, which turns it into graphic updates of the elements using
      // that symbol.
      SymbolsDb.SymbolChangedEvent += SymbolsDbOnSymbolChangedEvent;
      // The manager wraps this same SymbolsDb instance, so changes made through SymbolMgr and
      // through SymbolsDb act on the same data.
      SymbolMgr = new SymbolsManager(SymbolsDb);
      NetworkLabelMgr = new NetworkLabelManager();

      macroIdAllocator = new MacroIdAllocator();

      // Runs last in the constructor; the registered getters and setters only touch fileHeader.
      registerProperties();
    }

    /// <summary>
    /// Chains to the default constructor first so that SymbolsDb exists before SetFullFileName
    /// calls SetOwner on it.
    /// </summary>
    internal FuplaFile(string fileName)
      : this()
    {
      SetFullFileName(fileName);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Maps five CorePropertyTag values onto header fields; the id argument is ignored. Comment and
    /// Author use 'as string', so a non-string value stores null. LogChanges and CodePage unbox
    /// with casts, so a value of the wrong type, or null, throws. Version uses a cast to string, so
    /// null is accepted but another type throws InvalidCastException.
    /// </summary>
    private void registerProperties()
    {
      RegisterProperty(CorePropertyTag.Comment, (id, obj) => fileHeader.Comment = obj as string, id => fileHeader.Comment);
      RegisterProperty(CorePropertyTag.LogChanges, (id, obj) => fileHeader.LogOnlineChanges = (bool)obj,
                       id => fileHeader.LogOnlineChanges);
      RegisterProperty(CorePropertyTag.CodePage, (id, obj) => fileHeader.CodePage = (int)obj, id => fileHeader.CodePage);
      RegisterProperty(CorePropertyTag.Version, (id, obj) => fileHeader.ModuleVersion = (string)obj, id => fileHeader.ModuleVersion);
      RegisterProperty(CorePropertyTag.Author, (id, obj) => fileHeader.Author = obj as string, id => fileHeader.Author);
      ConnectEvents((IPropertyContainer)this);
    }

    /// <summary>
    /// When a symbol has changed, we will notify this change to all the concerned elements in the page
    /// </summary>
    /// <param name="symId">ID number of symbol that has been changed</param>
    /// <param name="sChange">Information about what has been changed in the symbol</param>
    private void SymbolsDbOnSymbolChangedEvent(int symId, string sChange)
    {
      // An element can be reported more than once for the same symbol, and ToDictionary throws on
      // duplicate keys, so Distinct is required. Example: ids 7, 7, 9 become {7: GraphicUpdate, 9:
      // GraphicUpdate}. The sChange text is not used; every affected element gets the same change
      // type.
      Dictionary<FuplaId, ChangeType> changedPageElements =
        EnumerateElementsIdsUsingSymbol(symId).Distinct().ToDictionary(eltId => eltId, eltId => ChangeType.GraphicUpdate);
      NotifierOnChangedDisplayableElements(changedPageElements);
    }

    #endregion

    #region IFuplaModel - Methods

    public IEnumerable<SymbolInfo> EnumerateFilteredSymbolInfo(SymbolDatabaseFilter symbolFilter)
    {
      return SymbolMgr.EnumerateFilteredSymbolInfo(symbolFilter);
    }

    public FuplaBlock CreateBlock(BlockType blockType, int blockValue, string comment)
    {
      return FuplaModelRoutines.CreateBlock(SymbolMgr, blockType, blockValue, comment);
    }

    public FuplaPage CreatePage(int width, int height)
    {
      return FuplaModelRoutines.CreatePage(SymbolMgr, width, height);
    }

    public FuplaPage CreatePageSeparator(int groupId)
    {
      return FuplaModelRoutines.CreatePageSeparator(SymbolMgr, groupId);
    }

    public FuplaPage CreateGroup(int groupId, string groupName)
    {
      return FuplaModelRoutines.CreateGroup(SymbolMgr, groupId, groupName);
    }

    public FBox CreateFBox(FBoxType type)
    {
      // Unlike the block and page factories, the FBox factories also receive this file, in
      // addition to the symbol manager.
      return FuplaModelRoutines.CreateFBox(SymbolMgr, this, type);
    }

    public FBox CreateFBox(FBoxType type, FBox sourceFBox)
    {
      return FuplaModelRoutines.CreateFBox(SymbolMgr, this, type, sourceFBox);
    }

    public Connector CreateSymbolConnector(Point position, uint width, bool isOutput, int symbolId)
    {
      return FuplaModelRoutines.CreateSymbolConnector(SymbolMgr, NetworkLabelMgr, position, width, isOutput, symbolId);
    }

    public Connector CreateNetworkLabelConnector(Point position, uint width, bool isOutput, bool allocateNewName)
    {
      return FuplaModelRoutines.CreateNetworkLabelConnector(SymbolMgr, NetworkLabelMgr, position, width, isOutput, allocateNewName);
    }

    public Probe CreateProbe(Point position, DisplayFormat format, int nbDecimals, ConnectionPoint testPoint)
    {
      // Probes are built directly, with no symbol or label manager attached, unlike the other
      // factory methods.
      return new Probe(position, format, nbDecimals, testPoint);
    }

    public Probe CreateProbe(Point position, DisplayFormat format, int nbDecimals)
    {
      return new Probe(position, format, nbDecimals);
    }

    /// <summary>
    /// Returns false when the id is unknown or the element is not a property container. True only
    /// means the value was passed on to the container; it does not say whether the value was
    /// accepted or changed.
    /// </summary>
    public bool SetPropertyValue(FuplaId eltId, ItemId itemId, CorePropertyTag property, object value)
    {
      IModelElement elt = GetElement(eltId);
      if(elt == null) return false;
      IPropertyContainer propEltContainer = elt as IPropertyContainer;  // is property container?
      if(propEltContainer == null) return false;
      propEltContainer.SetPropertyValue(property, itemId, value);
      return true;
    }

    public bool GetPropertyValue(FuplaId eltId, ItemId itemId, CorePropertyTag property, out object value)
    {
      IModelElement elt = GetElement(eltId);
      // value is set to null on every failure path because an out parameter must be assigned
      // before returning.
      if(elt == null) { value = null; return false; }
      IPropertyContainer propEltContainer = elt as IPropertyContainer; // is property container?
      if(propEltContainer == null) { value = null; return false; }
      value = propEltContainer.GetPropertyValue(property, itemId);
      return true;
    }

    public bool HasProperty(FuplaId eltId, ItemId itemId, CorePropertyTag property)
    {
      IModelElement elt = GetElement(eltId);
      if(elt == null) return false;
      IPropertyContainer propEltContainer = elt as IPropertyContainer; // is property container?
      if(propEltContainer == null) return false;
      return propEltContainer.HasProperty(property, itemId);
    }

    /// <summary>
    /// Returns false for unknown ids and for elements that are not IMoveable. shiftChildElements is
    /// passed on unchanged and defaults to moving children as well.
    /// </summary>
    public bool ShiftPosition(FuplaId eltId, Point offset, bool shiftChildElements = true)
    {
      IModelElement elt = GetElement(eltId);
      if(elt == null) return false;
      IMoveable moveableElt = elt as IMoveable;  // is moveable?
      if(moveableElt == null) return false;
      moveableElt.ShiftPosition(offset, shiftChildElements);
      return true;
    }

    public bool UpdateLinePath(FuplaId lineId, IEnumerable<Point> points)
    {
      IModelElement elt = GetElement(lineId);
      if(elt == null) return false;
      Line line = elt as Line;  // is a line?
      if(line == null) return false;
      // Besides unknown ids and non-line elements, false also comes from Line.UpdatePath when it
      // does not accept the given points.
      return line.UpdatePath(points);
    }

    #endregion

    #region IMacroIdAllocator - Methods

    public MacroId GetMacroId(int macroIdValue)
    {
      return macroIdAllocator.GetMacroId(macroIdValue);
    }

    public MacroId CreateMacroId()
    {
      return macroIdAllocator.CreateMacroId();
    }

    public MacroId GetOrCreateMacroId(int macroIdValue, string macroTypeName)
    {
      return macroIdAllocator.GetOrCreateMacroId(macroIdValue, macroTypeName);
    }

    public void UpdateReference(MacroId macroId, string macroTypeName, bool addRef)
    {
      macroIdAllocator.UpdateReference(macroId, macroTypeName, addRef);
    }

    public MacroId GetHighestAllocatedMacroId()
    {
      return macroIdAllocator.GetHighestAllocatedMacroId();
    }

    #endregion

    #region FuplaContainer - Methods

    /// <summary>
    /// Each of the five add/insert overrides attaches the file's symbol manager, label manager and
    /// macro id allocator before calling the base method. They are attached even when the base call
    /// then returns false. Any new add or insert path should attach the same three.
    /// </summary>
    public override bool AddElement(FuplaId containerId, IModelElement newElement, bool manageSymbols = true)
    {
      newElement.SetSymbolManager(SymbolMgr);
      newElement.SetNetworkLabelManager(NetworkLabelMgr);
      newElement.SetMacroIdAllocator(macroIdAllocator);
      return base.AddElement(containerId, newElement, manageSymbols);
    }

    public override bool AddElement(IModelElement newElement, bool manageSymbols = true)
    {
      newElement.SetSymbolManager(SymbolMgr);
      newElement.SetNetworkLabelManager(NetworkLabelMgr);
      newElement.SetMacroIdAllocator(macroIdAllocator);
      return base.AddElement(newElement, manageSymbols);
    }

    public override bool InsertElement(FuplaId containerId, IModelElement newElement, bool manageSymbols)
    {
      newElement.SetSymbolManager(SymbolMgr);
      newElement.SetNetworkLabelManager(NetworkLabelMgr);
      newElement.SetMacroIdAllocator(macroIdAllocator);
      return base.InsertElement(containerId, newElement, manageSymbols);
    }

    public override bool InsertElementAfter(FuplaId elementAfterId, IModelElement newElement, bool manageSymbols = true)
    {
      newElement.SetSymbolManager(SymbolMgr);
      newElement.SetNetworkLabelManager(NetworkLabelMgr);
      newElement.SetMacroIdAllocator(macroIdAllocator);
      return base.InsertElementAfter(elementAfterId, newElement, manageSymbols);
    }

    public override bool InsertElementBefore(FuplaId elementBeforeId, IModelElement newElement, bool manageSymbols = true)
    {
      newElement.SetSymbolManager(SymbolMgr);
      newElement.SetNetworkLabelManager(NetworkLabelMgr);
      newElement.SetMacroIdAllocator(macroIdAllocator);
      return base.InsertElementBefore(elementBeforeId, newElement, manageSymbols);
    }

    /// <summary>
    /// Fixes the order a visitor sees: header, then each FuplaBlock between VisitBlocksBegin and
    /// VisitBlocksEnd, then symbol resources and network labels between the resource markers, and
    /// finally database content and text content. Writers emit output in this sequence. Only
    /// elements of type FuplaBlock are enumerated at this level.
    /// </summary>
    public override void Accept(IFuplaModelVisitor visitor)
    {
      fileHeader.Accept(visitor);
      visitor.VisitBlocksBegin();

      foreach(FuplaBlock block in this.EnumerateElements<FuplaBlock>())
        block.Accept(visitor);

      visitor.VisitBlocksEnd();

      visitor.VisitResourcesBegin();
      visitor.VisitSymbolResources(SymbolsDb);
      NetworkLabelMgr.Accept(visitor);
      visitor.VisitResourcesEnd();

      visitor.VisitDbContent(SymbolsDb);
      visitor.VisitTextContent(SymbolsDb);
    }

    #endregion

    #region ISymbolsHandler - Methods

    /// <summary>
    /// The ISymbolsHandler members are thin forwards to SymbolMgr, which holds all symbol logic for
    /// this file.
    /// </summary>
    public bool ExistSymbol(string symbolName)
    {
      return SymbolMgr.ExistSymbol(symbolName);
    }

    public bool ExistSymbol(SymbolInfo info)
    {
      return SymbolMgr.ExistSymbol(info);
    }

    public int GetOrCreateSymbolId(string symbolName, out bool created)
    {
      return SymbolMgr.GetOrCreateSymbolId(symbolName, out created);
    }

    public int GetOrCreateSymbolId(SymbolInfo info, out bool created)
    {
      return SymbolMgr.GetOrCreateSymbolId(info, out created);
    }

    public int CreateSymbol(SymbolInfo info)
    {
      return SymbolMgr.CreateSymbol(info);
    }

    public int CreateSymbolClone(SymbolInfo info)
    {
      return SymbolMgr.CreateSymbolClone(info);
    }

    public int CreateBlockSymbol(BlockType blockType, int blockValue, string comment)
    {
      return SymbolMgr.CreateBlockSymbol(blockType, blockValue, comment);
    }

    public bool DeleteSymbol(int symbolId, bool delete = true)
    {
      return SymbolMgr.DeleteSymbol(symbolId, delete);
    }

    public bool UpdateSymbol(
      int symbolId, string name, string type, string expression, string comment, SymbolScope scope, string tags,
      SymbolContents textDbContent, bool controlFields, bool enableNotification)
    {
      // Here we call the dedicated function of symbol manager ...
      return SymbolMgr.UpdateSymbol(symbolId, name, type, expression, comment, scope, tags, textDbContent, controlFields,
                                    enableNotification);
    }

    public SymbolInfo GetSymbolInfo(int symbolId)
    {
      return SymbolMgr.GetSymbolInfo(symbolId);
    }

    public SymbolInfo GetSymbolInfo(string symbolName)
    {
      return SymbolMgr.GetSymbolInfo(symbolName);
    }

    public string GetSymbolField(int symbolId, string symField)
    {
      return SymbolMgr.GetSymbolField(symbolId, symField);
    }

    public SymbolMediaType GetSymbolMediaType(int symbolId)
    {
      return SymbolMgr.GetSymbolMediaType(symbolId);
    }

    public bool SetSymbolField(int symbolId, string symField, string symValue, bool enableNotification)
    {
      return SymbolMgr.SetSymbolField(symbolId, symField, symValue, enableNotification);
    }

    public IEnumerable<SymbolInfo> EnumerateUsedSymbols()
    {
      return SymbolMgr.EnumerateUsedSymbols();
    }

    /// <summary>
    /// This is an iterator, so GetElement runs only when enumeration starts, not when the method is
    /// called. An unknown id yields an empty sequence. The HashSet removes repeated ids, so each
    /// symbol appears once. For example, ids 3, 5, 3 yield the info for 3 and 5, in HashSet order.
    /// </summary>
    public IEnumerable<SymbolInfo> EnumerateUsedSymbols(FuplaId elementId)
    {
      IModelElement usingElement = GetElement(elementId);
      if(usingElement == null) yield break;
      HashSet<int> symIds = new HashSet<int>(usingElement.EnumerateUsedSymbolIds());
      foreach(int symId in symIds)
        yield return SymbolMgr.GetSymbolInfo(symId);
    }

    public IEnumerable<SymbolInfo> EnumerateUsedSymbols(IEnumerable<SymbolScope> scopesFilter)
    {
      return SymbolMgr.EnumerateUsedSymbols(scopesFilter);
    }

    public IEnumerable<SymbolInfo> EnumerateUsedSymbolsIntersection(FuplaId elementId)
    {
      return SymbolMgr.EnumerateUsedSymbolsIntersection(elementId);
    }

    public IEnumerable<SymbolComparisonInfo> CompareSymbols(ISymbolsHandler targetHandler)
    {
      return SymbolMgr.CompareSymbols(targetHandler);
    }

    public string GenerateSymbolGroupName(string groupNameTemplate)
    {
      return SymbolMgr.GenerateSymbolGroupName(groupNameTemplate);
    }

    public IEnumerable<string> EnumerateSymbolGroups()
    {
      return SymbolMgr.EnumerateSymbolGroups();
    }

    #endregion

    #region INetworkLabelHandler - Methods

    public bool IsValidLabelName(string name)
    {
      return NetworkLabelMgr.IsValidLabelName(name);
    }

    public LabelId GetOrCreateNetworkLabel(string name)
    {
      return NetworkLabelMgr.GetOrCreateNetworkLabel(name);
    }

    /// <summary>
    /// Explicit interface implementation: the bool overload can only be called through an
    /// INetworkLabelHandler reference, while the string overload is public on FuplaFile.
    /// </summary>
    LabelId INetworkLabelHandler.GetOrCreateNetworkLabel(bool allocateNewName)
    {
      return NetworkLabelMgr.GetOrCreateNetworkLabel(allocateNewName);
    }

    public string GetNetworkLabelName(LabelId labelId)
    {
      return NetworkLabelMgr.GetNetworkLabelName(labelId);
    }

    public IEnumerable<NetworkLabelComparisonInfo> CompareNetworkLabels(INetworkLabelHandler targetHandler)
    {
      return NetworkLabelMgr.CompareNetworkLabels(targetHandler);
    }

    public IEnumerable<NetworkLabelInfo> EnumerateUsedNetworkLabels()
    {
      return NetworkLabelMgr.EnumerateUsedNetworkLabels();
    }

    #endregion

    #region TemplateHandling - Methods

    /// <summary>
    /// Template creation receives this file together with its managers; the actual copying is done
    /// in FuplaModelRoutines.
    /// </summary>
    public TemplateFile CreateTemplateFromPages(ICollection<FuplaId> sourcePageIds, bool copyChildPages)
    {
      return FuplaModelRoutines.CreateTemplateFromPages(this, SymbolMgr, NetworkLabelMgr, sourcePageIds, copyChildPages);
    }

    public TemplateFile CreateTemplateFromPageElements(ICollection<FuplaId> sourcePageElementIds, bool resetPredefinedSymbols,
                                                       bool deleteInconsistentNetworks)
    {
      return FuplaModelRoutines.CreateTemplateFromPageElements(this, SymbolMgr, NetworkLabelMgr, sourcePageElementIds,
                                                               resetPredefinedSymbols, deleteInconsistentNetworks);
    }

    #endregion
  }

  /// <summary>
  /// The service API allows to load and save FUP files.
  /// </summary>
  public static class FuplaModelService
  {
    #region Externals

    /// <summary>
    /// Win32 call that reads one key from an INI-format file into the buffer, using the given
    /// default when the key is missing; it binds to Kernel32 and so needs Windows.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("Kernel32.dll")]
    private static extern int GetPrivateProfileString(
      string section, string key, string defValue, System.Text.StringBuilder retValue, int size, string filePath);

    #endregion

    #region Methods

    /// <summary>
    /// Loads a foreign FUP file content.
    /// </summary>
    /// <param name="fileName">Name of file to open</param>
    /// <param name="reportSender">Logging object</param>
    /// <returns>Read data or null value in case of a problem even with CFC files.</returns>
    public static FuplaFile LoadFuplaFile(string fileName, IReportSender reportSender)
    {
      // FileInfo.Extension keeps the original case, and the comparison below is case-sensitive, so
      // 'plant.FUP' gives '.FUP' and the method returns null. A null extension from getExtension
      // also returns null.
      string ext = getExtension(fileName);

      // we only manage FUP files.
      if(ext != ".fup") return null;
      
      // getting CodePage from ini file.
      int codePage = 0;
      // The buffer capacity and the size passed to the Win32 call are both 100, so the call cannot
      // write past the buffer.
      StringBuilder tmpValue = new StringBuilder(100);
      GetPrivateProfileString("FILEHEADER", "CodePage", "", tmpValue, 100, fileName);
      // A missing CodePage key leaves the empty default, so codePage stays 0. A non-numeric value
      // makes int.Parse throw FormatException, which is not caught here.
      if(tmpValue.Length != 0) codePage = int.Parse(tmpValue.ToString());

      // get file content
      FuplaFile rslt;
      IniFile fuplaFile = new IniFile(ReaderType.File, fileName, codePage, reportSender);
      var fileVisitor = new FupFileVisitor(reportSender);
      fuplaFile.Accept(fileVisitor);
      // The 'as' cast gives null when the visitor produced no model or a model of another type,
      // which matches the documented null result.
      rslt = fileVisitor.GetModel() as FuplaFile;
      return rslt;
    }

    /// <summary>
    /// Saves FuplaFile content including embedded templates in the pages
    /// </summary>
    /// <param name="model">Fupla model to save</param>
    /// <param name="fileName">Name of file where model is to be saved</param>
    /// <param name="reportSender">Logging object</param>
    /// <returns>True if successful</returns>
    public static bool SaveFuplaFile(FuplaFile model, string fileName, IReportSender reportSender)
    {
      // The writer is given the model's own symbol database and label manager. Accept then walks
      // the model in the order set by FuplaFile.Accept before anything is written.
      FuplaIniFileWriter writer = new FuplaIniFileWriter(model, model.SymbolsDb, model.NetworkLabelMgr, reportSender);
      model.Accept(writer);
      // The code page stored in the header, possibly set through CorePropertyTag.CodePage, is what
      // the writer receives when saving.
      return writer.SaveToFile(fileName, model.FileHeader.CodePage);
    }

    /// <summary>
    /// Loads a template file content.
    /// </summary>
    /// <param name="fileName">Name of file to open</param>
    /// <param name="reportSender">Logging object</param>
    /// <returns>Read data or null value in case of a problem.</returns>
    public static TemplateFile LoadTemplateFromFile(string fileName, IReportSender reportSender)
    {
      //1. Get Codepage from template file
      int codePage = 0;
      // Only the first line is read and parsed as a template header to get the code page. If the
      // file is missing or that line is empty, codePage stays 0 and loading continues with that
      // value.
      if(File.Exists(fileName))
      {
        using(StreamReader strReader = new StreamReader(fileName))
        {
          string line = strReader.ReadLine();
          if(!string.IsNullOrEmpty(line))
          {
            TemplateFileHeader fileHeader = new TemplateFileHeader();
            TemplateFileHeader.TemplateFileHeaderFormatter.Deserialize(line, fileHeader);
            codePage = fileHeader.CodePage;
          }
        }
      }

      // 2. Get file content
      IniFile tplFile = new IniFile(ReaderType.File, fileName, codePage, reportSender);
      FxpFileVisitor visitor = new FxpFileVisitor(reportSender);
      tplFile.Accept(visitor);
      TemplateFile rslt = visitor.GetModel() as TemplateFile;
      return rslt;
    }

    /// <summary>
    /// Loads a template file content form Base64 string.
    /// </summary>
    /// <param name="serializedTemplate">Serialized template data Base64 string</param>
    /// <param name="reportSender">Logging object</param>
    /// <returns>Read data or null value in case of a problem.</returns>
    public static TemplateFile LoadTemplateFromBase64String(string serializedTemplate, IReportSender reportSender)
    {
      //1. Decode Base64 string
      byte[] converted = Convert.FromBase64String(serializedTemplate);
      // Base64 text that is not valid makes FromBase64String throw FormatException. Because the
      // bytes are already decoded as UTF-8 here, the string reader below is given code page 0.
      string rawTemplate = Encoding.UTF8.GetString(converted);

      // 2. Get file content
      IniFile tplFile = new IniFile(ReaderType.String, rawTemplate, 0, reportSender);
      FxpFileVisitor visitor = new FxpFileVisitor(reportSender);
      tplFile.Accept(visitor);
      return visitor.GetModel() as TemplateFile;
    }

    /// <summary>
    /// Saves TemplateFile content
    /// </summary>
    /// <param name="model">Fupla template model to save</param>
    /// <param name="fileName">Name of file where model is to be saved</param>
    /// <param name="reportSender">Logging object</param>
    /// <returns>True if successful</returns>
    public static bool SaveTemplateToFile(TemplateFile model, string fileName, IReportSender reportSender)
    {
      TemplateFileWriter writer = new TemplateFileWriter(model, model.SymbolsDb, model.NetworkLabelMgr, reportSender);
      model.Accept(writer);
      return writer.SaveToFile(fileName, model.FileHeader.CodePage);
    }

    /// <summary>
    /// Saves TemplateFile content to base64 string
    /// </summary>
    /// <param name="model">Fupla template model to save</param>
    /// <param name="reportSender">Logging object</param>
    /// <returns>True if successful</returns>
    public static string SaveTemplateToBase64String(TemplateFile model, IReportSender reportSender)
    {
      // The inverse of LoadTemplateFromBase64String: the writer's text output is encoded as UTF-8
      // bytes and then as Base64, so the two methods round-trip.
      TemplateFileWriter writer = new TemplateFileWriter(model, model.SymbolsDb, model.NetworkLabelMgr, reportSender);
      model.Accept(writer);
      string rawData = writer.SaveToString();
      byte[] rawTemplate = Encoding.UTF8.GetBytes(rawData);
      return Convert.ToBase64String(rawTemplate);
    }

    /// <summary>
    /// Loads a probe file content.
    /// </summary>
    /// <param name="probesFileName">Name of probes file to open</param>
    /// <param name="targetModel">Target FUP file model (can be null)</param>
    /// <param name="infos">Output information on probe file</param>
    /// <param name="reportSender">Logging object</param>
    /// <returns>False if PRB file does not exist.</returns>
    public static bool LoadProbeFile(string probesFileName, IFuplaModel targetModel, out ProbeFileInfos infos, IReportSender reportSender)
    {
      // infos must be assigned before the early return. A missing file gives false with infos left
      // null.
      infos = null;
      if(!File.Exists(probesFileName)) return false;

      IniFile prbFile = new IniFile(ReaderType.File, probesFileName, 0, reportSender);
      PrbFileVisitor visitor = new PrbFileVisitor(targetModel, reportSender);
      prbFile.Accept(visitor);
      // Of everything the visitor reads, only the saved current page id is kept in infos. Once the
      // file exists, the method returns true regardless of what the file contains.
      infos = new ProbeFileInfos(visitor.SavedCurrentPageId);
      return true;
    }

    #endregion

    #region Privates

    /// <summary>
    /// Any exception from FileInfo, such as for a null or malformed path, is turned into null, so
    /// LoadFuplaFile returns null instead of throwing. Example: 'C:\data\plant.fup' gives '.fup'.
    /// </summary>
    private static string getExtension(string fileName)
    {
      try
      {
        FileInfo inf = new FileInfo(fileName);
        return inf.Extension;
      }
      catch
      {
        return null;
      }
    }

    #endregion
  }
}
