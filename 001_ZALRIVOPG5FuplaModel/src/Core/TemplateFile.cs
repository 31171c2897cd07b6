/*
 * Models a Fupla template as a container that owns its own symbol database, flagged as a template
 * database. It also owns a symbol manager over that database, a network label manager and a macro
 * id allocator. Most symbol, label and macro members forward to these, and the creation methods
 * hand them to FuplaModelRoutines. Every element added or inserted is first given the three
 * managers. Symbol changes raised by the database become graphic-update notifications for the
 * elements using that symbol. Accept walks the header, the resources, the text and tag content,
 * and then the pages.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ElveRo.PG5.SymbolDB;
using ZALRIVO.PG5.Fupla.Libraries;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling;
using ZALRIVO.PG5.Fupla.Model.Core.Serialization;
using ZALRIVO.PG5.Fupla.Model.Core.SymbolHandling;
using ZALRIVO.PG5.Fupla.Model.Helpers;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.Helpers;
using ZALRIVO.PG5.Fupla.Services.ProbeFileValues;

/*
 * Fupla template model
 */

namespace ZALRIVO.PG5.Fupla.Model.Core
{
    /// <summary>
    /// Implements the model, network label and macro id interfaces by delegating to the managers
    /// built in the private constructor.
    /// </summary>
    public class TemplateFile : FuplaContainer,
                                IFuplaModel,
                                INetworkLabelHandler,
                                IMacroIdAllocator
    {
        public string FullFileName { get; set; }

        /// <summary>
        /// Setting FullFileName directly only stores the name, while this method also registers the
        /// name as owner of the symbol database, passing false as the second argument.
        /// </summary>
        public void SetFullFileName(string fileName)
        {
            FullFileName = fileName;
            SymbolsDb.SetOwner(fileName, false);
        }

        /// <summary>
        /// Constant true for every TemplateFile.
        /// </summary>
        public bool IsTemplate
        {
            get { return true; }
        }

        /// <summary>
        /// Created along with the template; in this class only its code page is set, from the
        /// source model's header.
        /// </summary>
        private readonly TemplateFileHeader fileHeader = new TemplateFileHeader();
        public IModelHeader FileHeader
        {
            get { return fileHeader; }
        }

        /// <summary>
        /// Wraps SymbolsDb and is handed both to every added element and to the creation routines,
        /// so both work against the same database.
        /// </summary>
        internal SymbolsManager SymbolMgr;
        internal NetworkLabelManager NetworkLabelMgr { get; private set; }
        private readonly MacroIdAllocator macroIdAllocator;

        /// <summary>
        /// Copies only the code page from the source header. No symbols, labels or elements of the
        /// source are taken over, and the file name stays empty.
        /// </summary>
        internal TemplateFile(IFuplaModel source)
            : this()
        {
            fileHeader.CodePage = source.FileHeader.CodePage;
        }

        /// <summary>
        /// After the shared setup, records the file name and makes it the owner of the symbol
        /// database.
        /// </summary>
        internal TemplateFile(string fileName)
            : this()
        {
            SetFullFileName(fileName);
        }

        /// <summary>
        /// Order matters here. The symbol database is created, initialised and subscribed to before
        /// SymbolsManager wraps it. The managers built here are the instances that AddElement and
        /// the Insert overrides later hand to each new element. FullFileName starts as an empty
        /// string rather than null.
        /// </summary>
        private TemplateFile()
        {
            FullFileName = string.Empty;

            // init symbol database
            SymbolsDb = new SymbolDataBase();
            SymbolsDb.Init(true);
            SymbolsDb.SymbolChangedEvent += SymbolsDbOnSymbolChangedEvent;

            // we identify the symbol db as a template one
            SymbolsDb.TemplateDB = true;

            // construct symbol manager
            SymbolMgr = new SymbolsManager(SymbolsDb);

            // construct network label manager
            NetworkLabelMgr = new NetworkLabelManager();

            // construct macro Id allocator
            macroIdAllocator = new MacroIdAllocator();
        }

        /// <summary>
        /// Marks each element that uses the changed symbol for a graphic update and ignores the
        /// change text. Distinct is needed because ToDictionary throws on a repeated key, which
        /// would happen if an element were listed more than once.
        /// </summary>
        private void SymbolsDbOnSymbolChangedEvent(int symId, string sChange)
        {
            Dictionary<FuplaId, ChangeType> dicChangedElements = EnumerateElementsIdsUsingSymbol(symId).Distinct().ToDictionary(eltId => eltId, eltId => ChangeType.GraphicUpdate);
            NotifierOnChangedDisplayableElements(dicChangedElements);
        }

        // create objects

        public FuplaBlock CreateBlock(BlockType blockType, int blockValue, string comment)
        {
            // The creation methods forward to FuplaModelRoutines with this template's symbol
            // manager, plus the network label manager for connectors and templates.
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

        /// <summary>
        /// Both FBox overloads also pass this template itself to the routine.
        /// </summary>
        public FBox CreateFBox(FBoxType type)
        {
            return FuplaModelRoutines.CreateFBox(SymbolMgr, this, type);
        }

        public FBox CreateFBox(FBoxType type, FBox sourceFBox)
        {
            return FuplaModelRoutines.CreateFBox(SymbolMgr, this, type, sourceFBox);
        }

        public FuplaPage CreateGroup(int groupId, string groupName)
        {
            return FuplaModelRoutines.CreateGroup(SymbolMgr, groupId, groupName);
        }

        public Connector CreateSymbolConnector(Point position, uint width, bool isOutput, int symbolId)
        {
            return FuplaModelRoutines.CreateSymbolConnector(SymbolMgr, NetworkLabelMgr, position, width, isOutput, symbolId);
        }

        public Connector CreateNetworkLabelConnector(Point position, uint width, bool isOutput, bool allocateNewName)
        {
            return FuplaModelRoutines.CreateNetworkLabelConnector(SymbolMgr, NetworkLabelMgr, position, width, isOutput, allocateNewName);
        }

        /// <summary>
        /// Probes are constructed directly without any manager; managers are attached only if the
        /// probe is later passed to AddElement or an Insert override.
        /// </summary>
        public Probe CreateProbe(Point position, DisplayFormat format, int nbDecimals, ConnectionPoint testPoint)
        {
            return new Probe(position, format, nbDecimals, testPoint);
        }

        public Probe CreateProbe(Point position, DisplayFormat format, int nbDecimals)
        {
            return new Probe(position, format, nbDecimals);
        }

        /// <summary>
        /// Builds a new template from pages of this one, passing this template as the source with
        /// its managers and handing copyChildPages on unchanged.
        /// </summary>
        public TemplateFile CreateTemplateFromPages(ICollection<FuplaId> sourcePageIds, bool copyChildPages)
        {
            return FuplaModelRoutines.CreateTemplateFromPages(this, SymbolMgr, NetworkLabelMgr, sourcePageIds, copyChildPages);
        }

        public TemplateFile CreateTemplateFromPageElements(ICollection<FuplaId> sourcePageElementIds, bool resetPredefinedSymbols, bool deleteInconsistentNetworks)
        {
            return FuplaModelRoutines.CreateTemplateFromPageElements(this, SymbolMgr, NetworkLabelMgr, sourcePageElementIds, resetPredefinedSymbols, deleteInconsistentNetworks);
        }

        // symbol handling implementation

        public SymbolDataBase SymbolsDb { get; private set; }

        public IEnumerable<SymbolInfo> EnumerateFilteredSymbolInfo(SymbolDatabaseFilter symbolFilter)
        {
            return SymbolMgr.EnumerateFilteredSymbolInfo(symbolFilter);
        }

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
        
        public int CreateSymbolClone(SymbolInfo info)
        {
            throw new NotImplementedException();
        }

        public int CreateSymbol(SymbolInfo info)
        {
            return SymbolMgr.CreateSymbol(info);
        }

        public int CreateBlockSymbol(BlockType blockType, int blockValue, string comment)
        {
            throw new NotImplementedException("FuplaTemplate does not manage blocks");
        }

        /// <summary>
        /// delete defaults to true, and both arguments are passed on to the symbol manager.
        /// </summary>
        public bool DeleteSymbol(int symbolId, bool delete = true)
        {
            return SymbolMgr.DeleteSymbol(symbolId, delete);
        }

        public bool UpdateSymbol(int symbolId, string name, string type, string expression, string comment, SymbolScope scope,
                                 string tags, SymbolContents textDbContent, bool controlFields, bool enableNotification)
        {
            return SymbolMgr.UpdateSymbol(symbolId, name, type, expression, comment, scope, tags, textDbContent, controlFields, enableNotification);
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
        /// Runs lazily as an iterator, so the element lookup happens on first enumeration rather
        /// than at call time. An unknown id yields nothing. The HashSet drops repeated ids, so
        /// symbol ids 5, 5, 7 give two SymbolInfo results.
        /// </summary>
        public IEnumerable<SymbolInfo> EnumerateUsedSymbols(FuplaId elementId)
        {
            var element = GetElement(elementId);
            if (element == null)
            {
                yield break;
            }

            foreach (int symbolId in new HashSet<int>(element.EnumerateUsedSymbolIds()))
            {
                yield return SymbolMgr.GetSymbolInfo(symbolId);
            }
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

        // macro ID handling implementation

        public MacroId GetMacroId(int macroIdValue)
        {
            // Macro ids come from the allocator built in the constructor, the same one attached to
            // every added element.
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

        // network label handling implementation

        public bool IsValidLabelName(string name)
        {
            return NetworkLabelMgr.IsValidLabelName(name);
        }

        public LabelId GetOrCreateNetworkLabel(string name)
        {
            return NetworkLabelMgr.GetOrCreateNetworkLabel(name);
        }

        /// <summary>
        /// Explicit implementation, reachable only through INetworkLabelHandler, while the
        /// name-based overload stays public.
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

        // file handling implementation

        public override bool AddElement(FuplaId containerId,
                                        IModelElement newElement,
                                        bool manageSymbols = true)
        {
            // This and each following add or insert override attach the symbol manager, network
            // label manager and macro id allocator before calling the base, and the element keeps
            // them even when the base returns false.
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

        public override bool InsertElement(FuplaId containerId,
                                           IModelElement newElement,
                                           bool manageSymbols)
        {
            newElement.SetSymbolManager(SymbolMgr);
            newElement.SetNetworkLabelManager(NetworkLabelMgr);
            newElement.SetMacroIdAllocator(macroIdAllocator);
            return base.InsertElement(containerId, newElement, manageSymbols);
        }

        public override bool InsertElementAfter(FuplaId elementAfterId, IModelElement newElement,
                                                bool manageSymbols = true)
        {
            newElement.SetSymbolManager(SymbolMgr);
            newElement.SetNetworkLabelManager(NetworkLabelMgr);
            newElement.SetMacroIdAllocator(macroIdAllocator);
            return base.InsertElementAfter(elementAfterId, newElement, manageSymbols);
        }

        public override bool InsertElementBefore(FuplaId elementBeforeId, IModelElement newElement,
                                                 bool manageSymbols = true)
        {
            newElement.SetSymbolManager(SymbolMgr);
            newElement.SetNetworkLabelManager(NetworkLabelMgr);
            newElement.SetMacroIdAllocator(macroIdAllocator);
            return base.InsertElementBefore(elementBeforeId, newElement, manageSymbols);
        }

        /// <summary>
        /// The visit order is fixed. First the header, then resources between begin and end calls,
        /// with symbols before network labels. Next come the symbol database's text and tag
        /// content, and finally each FuplaPage from EnumerateElements between the page begin and
        /// end calls.
        /// </summary>
        public override void Accept(IFuplaModelVisitor visitor)
        {
            fileHeader.Accept(visitor);

            // visit resources
            visitor.VisitResourcesBegin();
            visitor.VisitSymbolResources(SymbolsDb);
            NetworkLabelMgr.Accept(visitor);
            visitor.VisitResourcesEnd();

            // visit file additional info
            visitor.VisitTextContent(SymbolsDb);
            visitor.VisitTagContent(SymbolsDb);

            // visit pages
            visitor.VisitPagesBegin();
            foreach (var page in EnumerateElements<FuplaPage>())
            {
                page.Accept(visitor);
            }
            visitor.VisitPagesEnd();
        }

        // access to front-end services

        public bool SetPropertyValue(FuplaId eltId, ItemId itemId, CorePropertyTag property, object value)
        {
            // Returns false when the element is unknown or is not an IPropertyContainer, and
            // otherwise returns true whatever the container does with the value.
            var element = GetElement(eltId);
            if (element == null)
            {
                return false;
            }

            var container = element as IPropertyContainer;
            if (container == null)
            {
                return false;
            }
            container.SetPropertyValue(property, itemId, value);
            return true;
        }

        public bool GetPropertyValue(FuplaId eltId, ItemId itemId, CorePropertyTag property, out object value)
        {
            // On either failure value is set to null and false is returned; otherwise value holds
            // what the container reports, which may itself be null.
            var element = GetElement(eltId);
            if (element == null)
            {
                value = null;
                return false;
            }

            var container = element as IPropertyContainer;
            if (container == null)
            {
                value = null;
                return false;
            }
            value = container.GetPropertyValue(property, itemId);
            return true;
        }

        public bool HasProperty(FuplaId eltId, ItemId itemId, CorePropertyTag property)
        {
            var element = GetElement(eltId);
            if (element == null)
            {
                return false;
            }

            var container = element as IPropertyContainer;
            if (container == null)
            {
                return false;
            }
            return container.HasProperty(property, itemId);
        }

        public bool ShiftPosition(FuplaId eltId, Point offset, bool shiftChildElements = true)
        {
            // Only elements implementing IMoveable can be shifted, and shiftChildElements, which
            // defaults to true, is handed to the element unchanged.
            var element = GetElement(eltId);
            if (element == null)
            {
                return false;
            }

            var moveable = element as IMoveable;
            if (moveable == null)
            {
                return false;
            }
            moveable.ShiftPosition(offset, shiftChildElements);
            return true;
        }

        public bool UpdateLinePath(FuplaId lineId, IEnumerable<Point> points)
        {
            throw new NotImplementedException();
        }
    }
}
