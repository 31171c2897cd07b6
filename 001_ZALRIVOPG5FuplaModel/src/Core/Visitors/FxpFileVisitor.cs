/*
 * Loads a template file into a TemplateFile model, working line by line because text lines are
 * visited. A "//IF:" line fills the file header. Other "//" marker lines open one of three
 * sections: symbol and label resources, text database entries, or symbol tags. Non-comment lines
 * inside an open section are buffered, and the next other comment line turns that buffer into
 * model content. Resources must be flushed before texts or tags, because _symbolIds, which maps
 * symbol names to resource IDs, is filled only while resources are converted. VisitEnd then
 * resolves symbol, network label and macro ID references across the whole model.
 */
namespace ZALRIVO.PG5.Fupla.Model.Core.Visitors
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
    using ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling;
    using ZALRIVO.PG5.Fupla.Model.Core.Serialization;
    using ZALRIVO.PG5.Fupla.Model.Helpers;
    using ZALRIVO.PG5.Fupla.Services;
    using ZALRIVO.PG5.Fupla.Services.BasicTypes;
    using ZALRIVO.PG5.Fupla.Services.DataStructures;
    using ZALRIVO.PG5.Fupla.Services.Helpers;
    using ZALRIVO.PG5.Fupla.Services.ReportHandling;
    using ZALRIVO.PG5.Fupla.Services.Serialization;


    using FuplaServices = ZALRIVO.PG5.Fupla.Services;

    using FuplaImporter = ElveRo.PG5.Importer.FuplaImporter;
    using Symbols = ElveRo.PG5.SymbolDB.Symbols;

    /// <summary>
    /// parser visitor for FXP files
    /// </summary>
    internal class FxpFileVisitor : BaseFuplaIniFileVisitor
    {
        #region Support Classes
        /// <summary>
        /// Column positions in one tab-separated resource line; a line is used only when it has
        /// exactly NB_FIELDS columns.
        /// </summary>
        private enum ResourceFields
        {
            /// <summary>
            /// ID for the resource
            /// </summary>
            ResourceId = 0,

            /// <summary>
            /// Symbol/label scope
            /// </summary>
            Scope = 1,

            /// <summary>
            /// Symbol/label name
            /// </summary>
            Name = 2,

            /// <summary>
            /// Symbol/label media type
            /// </summary>
            MediaType = 3,

            /// <summary>
            /// Symbol address
            /// </summary>
            Address = 4,

            /// <summary>
            /// Array size:
            /// If the symbol is of media type BYTE/WORD/LWORD/REAL and the arraySize is different from -1 then it is an array.
            /// Zero means variable array.
            /// </summary>
            ArraySize = 5,

            /// <summary>
            /// Label text
            /// </summary>
            Text = 6,

            /// <summary>
            /// Symbol comment
            /// </summary>
            Comment = 7,

            /// <summary>
            /// Number of resource fields
            /// </summary>
            NB_FIELDS = 8
        }

        /// <summary>
        /// Which block of buffered lines a non-comment line belongs to; Undefined means the line is
        /// dropped.
        /// </summary>
        private enum Section
        {
            Undefined,
            SymbolsAndLabelsResources,
            TextDbResources,
            SymbolTags
        }

        /// <summary>
        /// Serves the FILEHEADER ini section by handing back the template's existing FileHeader as
        /// the target object, so no new header object is created.
        /// </summary>
        private class HeaderHandler : IniFileSectionHandler, IIniFormatter
        {
            public HeaderHandler(IFuplaModel model, ISymbolsManager symbolsMgr, INetworkLabelManager labelMgr, IReportSender reportSender) : base(model, symbolsMgr, labelMgr, reportSender)
            {
            }

            /// <summary>
            /// Returns the header already owned by the model, so values read from the section land
            /// in it directly.
            /// </summary>
            public override object GetOrCreateModel(IniContext context)
            {
                return (_model as TemplateFile).FileHeader;
            }

            public override IIniFormatter GetFormatter()
            {
                return new FuplaFileHeader.FuplaFileHeaderFormatter();
            }

            /// <summary>
            /// Writing is not supported by this handler; any call fails with NotSupportedException.
            /// </summary>
            public void Serialize(object source, out string sectionName, Dictionary<string, string> keyValues, object context)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Does nothing, so a call that reaches this handler as a formatter leaves the header
            /// as it is.
            /// </summary>
            public void Deserialize(string sectionName, Dictionary<string, string> keyValues, object target, object context)
            {
            }
        }
        #endregion

        #region Private fields
        /// <summary>
        /// Set by a begin marker and reset to Undefined by any other comment line; it decides which
        /// buffer receives the next non-comment line.
        /// </summary>
        private Section _parsedSection;
        /// <summary>
        /// Maps symbol names to resource IDs, filled during resource conversion; the first ID seen
        /// for a name is kept.
        /// </summary>
        private Dictionary<string, int> _symbolIds = new();
        /// <summary>
        /// Buffers stay alive for the visitor's lifetime and are handed whole to the matching set
        /// method when their section closes.
        /// </summary>
        private List<string> resourcesList = new();
        private List<string> textsList = new();
        private List<string> tagsList = new();
        #endregion

        #region Constructor
        public FxpFileVisitor(IReportSender reportSender)
            : base(reportSender)
        {
            _reportSender = reportSender;
        }
        #endregion

        #region IIniFileVisitor Members

        protected override IFuplaModel CreateModel(string fileName)
        {
            return new TemplateFile(fileName);
        }

        protected override ISymbolsManager GetModelSymbolsManager(IFuplaModel model)
        {
            return (model as TemplateFile).SymbolMgr;
        }

        protected override INetworkLabelManager GetModelNetworkLabelsManager(IFuplaModel model)
        {
            return (model as TemplateFile).NetworkLabelMgr;
        }

        /// <summary>
        /// Registers the FILEHEADER handler with the same model and managers the base visitor holds
        /// after its own setup. Blocks read later are placed in the template root, because
        /// PageContainerId is set to the template's own ID.
        /// </summary>
        public override void VisitBegin(string fileName)
        {
            base.VisitBegin(fileName);

            // Blocks are stored directly in the template's root container.
            _context.PageContainerId = (_model as TemplateFile).Id;

            _sectionHandlers.Add("FILEHEADER", new HeaderHandler(_model, _symbolsManager, networkLabelManager, _reportSender));
        }

        /// <summary>
        /// Begin markers are tested before the generic close, so a marker line opens its section
        /// instead of closing the current one.
        /// </summary>
        public override void VisitTextLine(string line)
        {
            // Comment identifier.
            if (line.StartsWith("//"))
            {
                // A header line is parsed straight into model.FileHeader and leaves the section
                // state unchanged.
                if (line.StartsWith("//IF:"))
                {
                    TemplateFile model = _model as TemplateFile;

                    TemplateFileHeader.TemplateFileHeaderFormatter.Deserialize(line, model.FileHeader);

                    return;
                }
                else if (line.StartsWith(TemplateFileDefs.TEMPLATE_GENERAL_RESOURCES_BEGIN))
                {
                    _parsedSection = Section.SymbolsAndLabelsResources;
                    return;
                }
                else if (line.StartsWith(TemplateFileDefs.TEMPLATE_TEXTDB_RESOURCES_BEGIN))
                {
                    _parsedSection = Section.TextDbResources;
                    return;
                }
                else if (line.StartsWith(TemplateFileDefs.TEMPLATE_TAGS_BEGIN))
                {
                    _parsedSection = Section.SymbolTags;
                    return;
                }

                // Any other comment line closes the current section.
                switch (_parsedSection)
                {
                    case Section.SymbolsAndLabelsResources:
                        setGeneralResources(resourcesList);
                        break;

                    case Section.TextDbResources:
                        setDataBaseTexts(textsList);
                        break;

                    case Section.SymbolTags:
                        setSymbolTags(tagsList);
                        break;
                }

                // After the flush, later non-comment lines are ignored until the next begin
                // marker.
                _parsedSection = Section.Undefined;
            }
            else
            {
                // Lines that arrive while no section is open match no case and are dropped.
                switch (_parsedSection)
                {
                    case Section.SymbolsAndLabelsResources:
                        resourcesList.Add(line);
                        break;

                    case Section.TextDbResources:
                        textsList.Add(line);
                        break;

                    case Section.SymbolTags:
                        tagsList.Add(line);
                        break;
                }
            }
        }

        /// <summary>
        /// Reference updates run only after the base visitor has finished, so every symbol, label
        /// and macro read from the file is in the model when they resolve.
        /// </summary>
        public override void VisitEnd()
        {
            base.VisitEnd();

            ((ISymbolsContainer)_model).UpdateSymbolsReferences(true, null);

            _model.UpdateNetworkLabelsReferences(true);

            _model.UpdateMacroIdReferences(true);
        }

        /// <summary>
        /// Returning true makes the base visitor pass each raw line to VisitTextLine.
        /// </summary>
        public override bool VisitTextLines
        {
            get { return true; }
        }
        #endregion

        #region FXP specific

        /// <summary>
        /// Lines are split into two lists before anything is imported. Network labels go to the
        /// label manager first, then the remaining symbols go to the symbols database. Malformed
        /// lines, where the split does not give exactly eight columns, are skipped.
        /// </summary>
        private void setGeneralResources(IEnumerable<string> resourcesList)
        {
            // Build the lists first due to some dependencies:
            // for example, lines with both a different resource ID and symbol type might have the same resource symbol name.
            List<string[]> symbolsDescriptions = new List<string[]>();
            List<string[]> networkLabelsDescriptions = new List<string[]>(); // make the list of pouplated network labels manually(some resources don't contain complete informations).

            foreach (string resource in resourcesList)
            {
                var labelFields = extractResourceFieldsFromFxpFormat(resource);

                if (labelFields != null)
                {
                    // The match is exact and case-sensitive, so "label" in lowercase is treated as
                    // a symbol.
                    if (labelFields[(int)ResourceFields.MediaType].Equals("LABEL"))
                        // if the media type field is 'LABEL', then it is a network label description
                    {
                        networkLabelsDescriptions.Add(labelFields);
                    }
                    else
                    {
                        symbolsDescriptions.Add(labelFields);
                    }
                }
            }

            setModelNetworkLabels(networkLabelsDescriptions);
            setDataBaseSymbols(symbolsDescriptions);
        }

        /// <summary>
        /// Returns the columns, or null when the tab split gives a count other than eight. For
        /// example, a line with a trailing tab has nine columns and is rejected.
        /// </summary>
        private string[] extractResourceFieldsFromFxpFormat(string symbolDescription)
        {
            // Parse resource to get fields.
            string[] symbolFields = symbolDescription.Split(new char[] { '\t' }); // TABS are used as separators

            if (symbolFields.Length != (int)ResourceFields.NB_FIELDS)
            {
                return null;
            }

            return symbolFields;
        }

        private void setModelNetworkLabels(IEnumerable<string[]> networkLabelsDescriptions)
        {
            var templateFile = _model as TemplateFile;

            foreach (var networklabelFields in networkLabelsDescriptions)
            {
                int id;
                // Labels whose ID column is not an integer are skipped without a report.
                if (int.TryParse(networklabelFields[(int)ResourceFields.ResourceId], out id))
                {
                    var networkLabelInfo = new NetworkLabelInfo(networklabelFields[(int)ResourceFields.Name], (LabelId)id); // set up the network label data structure

                    templateFile.NetworkLabelMgr.ImportNetworkLabel(networkLabelInfo); // add the network label into the model
                }
            }
        }

        /// <summary>
        /// Builds the dictionary the importer reads. A "Format" entry describes nine tab-separated
        /// columns, followed by one HSYM entry per symbol, and all of it is loaded into
        /// model.SymbolsDb in a single LoadResources call.
        /// </summary>
        private void setDataBaseSymbols(IEnumerable<string[]> symbolsDescriptions)
        {
            Dictionary<string, string> symbolsResources = new Dictionary<string, string>();

            symbolsResources.Add("Format", "{ID}\t{FullName}\t{Type}\t{Expression}\t{ScopeID}\t{Size}\t{Comment}\t{BlockID}\t{Hidden}\r");

            int id = 0;
            foreach (var symbolFields in symbolsDescriptions)
            {
                var symbolResource = convertSymbolFieldsToDBFormat(symbolFields);

                // Keys are numbered by position, so three symbols give HSYM0, HSYM1 and HSYM2,
                // whatever their resource IDs are.
                symbolsResources.Add(string.Format("HSYM{0}", id++), symbolResource);
            }

            {
                TemplateFile model = _model as TemplateFile;

                {
                    FuplaImporter fupImporter = new FuplaImporter();

                    fupImporter.LoadResources(symbolsResources, model.SymbolsDb);
                }
            }
        }

        /// <summary>
        /// Rewrites one eight-column resource as a nine-column importer row. As a side effect it
        /// records the name-to-ID pair that setDataBaseTexts and setSymbolTags later depend on.
        /// </summary>
        private string convertSymbolFieldsToDBFormat(string[] fields)
        {
            string result = string.Empty;

            int symbolId;
            // A non-numeric ID gives an empty row; the caller still adds it under its HSYM key.
            if (!int.TryParse(fields[(int)ResourceFields.ResourceId], out symbolId))
            {
                return result;
            }

            string symbolName = fields[(int)ResourceFields.Name];
            var dbSymbolName = symbolName; // On export we should use the db name for 'UsedSymbols'
            // For a nameless symbol, the key in _symbolIds is an absolute name built from media
            // type and address, while the row written below keeps the empty name.
            if (string.IsNullOrEmpty(dbSymbolName))
            {
                dbSymbolName = TemplateFileHelper.GetAbsoluteSymbolName(fields[(int)ResourceFields.MediaType], fields[(int)ResourceFields.Address]);
            }

            if (!_symbolIds.ContainsKey(dbSymbolName))
                _symbolIds.Add(dbSymbolName, symbolId);

            // Scope values not listed below, including an empty one, keep this Network default.
            SymbolScope scope = SymbolScope.Network;

            // Translate scope.
            string fieldVal = fields[(int)ResourceFields.Scope];
            switch (fieldVal)
            {
                case "Public":
                case "Global":
                    scope = SymbolScope.Public;
                    break;

                // Note that the text "Network" maps to the System scope, not to the Network
                // default.
                case "Extern":
                case "System":
                case "Network":
                    scope = SymbolScope.System;
                    break;
            }

            // Translate expression. if the symbol has an arraySize different from -1 and 1 then it is an array
            string address = fields[(int)ResourceFields.Address];

            string arraySizeValue = fields[(int)ResourceFields.ArraySize];
            // Example: "10" gives 10 and takes the array branch. "0" goes to the else branch and
            // stays "0". "-1", "1", "" and "abc" all become "-1".
            int arraySize = 1;
            // Only sizes above 1 are rewritten; a size of zero is kept as a variable array, and
            // -1, 1, empty or non-numeric values all end up as "-1".
            if (!string.IsNullOrEmpty(arraySizeValue) && int.TryParse(arraySizeValue, out arraySize) && arraySize > 1)
            {
                // Convert the expression to use the simple address.
                int simpleAddress;
                string name, type, offset;
                // The array rewrite happens only when this call returns no name part for the
                // address.
                var absolute = Symbols.GetAddressSizeValue(address, out simpleAddress, out name, out type, out offset);
                if (string.IsNullOrEmpty(name))
                {
                    // Format the expression as an array.
                    address = $"{(absolute ? simpleAddress.ToString() : type)} [{arraySize}] {offset}";
                    arraySizeValue = string.Empty; // nothing to set into the array size
                }
            }
            else
            {
                arraySizeValue = int.TryParse(arraySizeValue, out arraySize) && arraySize == 0 ? "0" : "-1"; // zero keeps the variable array, otherwise default value, the symbol is not an array
            }

            // Format the symbol using the DB importer format.
            string output = string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\r",
                symbolId,
                symbolName,
                fields[(int)ResourceFields.MediaType],
                address,
                FuplaServices.Helpers.SymbolTypesConverter.GetScope(scope),
                arraySizeValue,
                fields[(int)ResourceFields.Comment],
                -1,
                0);

            // Columns in order: ID, name, media type, expression, scope, size, comment, block ID
            // fixed at -1, and hidden fixed at 0.
            return output;
        }

        /// <summary>
        /// Groups consecutive lines that share a dotted symbol prefix into one SymbolContents and
        /// writes each group to the database when the prefix changes and once more at the end. A
        /// symbol missing from _symbolIds gets ID 0.
        /// </summary>
        private void setDataBaseTexts(IEnumerable<string> textsList)
        {
            string parentSymbol = string.Empty;
            SymbolContents symbolContents = null;

            foreach (string textDescription in textsList)
            {
                // Get tab-separated and '.' fields.
                string[] fields = textDescription.Split(new char[] { '\t' });
                // Example: "Sym.Sub.[size]\t12" gives labels Sym, Sub and [size]. The symbol is
                // "Sym.Sub", and the last label selects SetSize(12). A first column with only one
                // label gives nbFields 0, and the line is skipped.
                string[] labels = fields[0].Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

                // The last field is the item attribute or value.
                int nbFields = labels.Length - 1;

                // Wrong format, filter the line if no valid label was found.
                if (nbFields >= 1)
                {
                    StringBuilder newLabel = new StringBuilder();
                    // Make the symbol name.
                    for (int i = 0; i < nbFields; i++)
                    {
                        if (newLabel.Length > 0)
                        {
                            newLabel.AppendFormat(".{0}", labels[i]);
                        }
                        else
                        {
                            newLabel.AppendFormat("{0}", labels[i]);
                        }
                    }

                    // Wrap all the contents of the same symbol.
                    if (parentSymbol != newLabel.ToString())
                    {
                        // Save previous symbol.
                        if (symbolContents != null)
                        {
                            // The finished group of the previous symbol is stored before a new
                            // group starts.
                            SymbolHelper.SetSymbolContents(_model.SymbolsDb, symbolContents);
                        }

                        parentSymbol = newLabel.ToString();
                        int symbolId = getSymbolId(parentSymbol);
                        // The media type is looked up in the database by ID, so resources must
                        // already be loaded for it to be found.
                        symbolContents = new SymbolContents(symbolId, parentSymbol, SymbolHelper.GetSymbolMediaType(_model.SymbolsDb, symbolId));
                    }

                    // Format/Size field.
                    if (labels[nbFields].Contains("[size]"))
                    {
                        // The second tab column carries the numeric size; "[format]" lines use the
                        // same column for the format value.
                        symbolContents.SetSize(IniFileDataHelper.GetValue<int>(fields[1]));
                    }
                    else if (labels[nbFields].Contains("[format]"))
                    {
                        symbolContents.SetFormat(IniFileDataHelper.GetValue<int>(fields[1]));
                    }
                    else
                    {
                        // Text contents.
                        string formats = string.Empty;
                        string text = string.Empty;
                        // Missing columns default to empty strings, so a line without tabs still
                        // adds an empty item.
                        if (fields.Length > 1)
                        {
                            formats = fields[1];
                            if (fields.Length > 2)
                            {
                                text = fields[2];
                            }
                        }

                        // Save in the symbol's contents.
                        symbolContents.AddItem(formats, text);
                    }
                }
            }
            // Stores the final group, which no name change would otherwise flush.
            if (symbolContents != null)
            {
                SymbolHelper.SetSymbolContents(_model.SymbolsDb, symbolContents);
            }
        }

        /// <summary>
        /// Returns 0 for names not recorded during resource conversion; callers treat 0 as "not
        /// found".
        /// </summary>
        private int getSymbolId(string symbolName)
        {
            int id;
            if (!_symbolIds.TryGetValue(symbolName, out id))
            {
                //Symbol not found.
                return 0;
            }
            return id;
        }

        /// <summary>
        /// Each line is "name&lt;TAB&gt;tags". Tags are written to the symbol's "Tags" field only
        /// when the name resolves to a non-zero ID, so tags for unknown symbols are skipped.
        /// </summary>
        private void setSymbolTags(IEnumerable<string> tagsList)
        {
            foreach (string tagLine in tagsList)
            {
                string[] fields = tagLine.Split(new char[] { '\t' });
                int symbolId = getSymbolId(fields[0]);
                if (symbolId != 0)
                {
                    SymbolHelper.SetSymbolField(_model.SymbolsDb, symbolId, "Tags", fields[1], false);
                }
            }
        }
        #endregion
    }
}
