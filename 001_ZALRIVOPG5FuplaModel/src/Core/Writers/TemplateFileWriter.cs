/*
 * Writes the template variant of the INI output: on top of the base sections it adds a template
 * header, a marker line before each page and delimited blocks for symbol definitions, network
 * label references, text/table contents and tags. Symbol rows are picked once when the writer is
 * built, and the symbol, text and tag visits all walk that same ordered array. Each block is
 * opened and closed with a TemplateFileDefs marker line, and rows are tab-separated text lines
 * rather than key=value pairs.
 */
using System;
using System.Linq;
using System.Data;

using ElveRo.PG5.SymbolDB;

using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling;
using ZALRIVO.PG5.Fupla.Model.Core.Serialization;

using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.DataStructures;
using ZALRIVO.PG5.Fupla.Services.Helpers;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;
using ZALRIVO.PG5.Fupla.Services.Serialization;

using ZALRIVO.PG5.Fupla.Model.Helpers;

namespace ZALRIVO.PG5.Fupla.Model.Core.Writers
{
    /// <summary>
    /// Fuba template file writer (this writer could be implemented as independent, self-containted class
    /// without any base class).
    /// </summary>
    internal class TemplateFileWriter : BaseFuplaIniFileWriter
    {
        DataRow[] _symbolRows;

        public TemplateFileWriter(IFuplaModel model,
                                      SymbolDataBase symbolDb, 
                                      INetworkLabelManager networkLabelMgr,
                                      IReportSender reportSender)
            :base(model, symbolDb, networkLabelMgr, reportSender)
        {
            // The symbol database dataset is cast to Symbols to reach its symbol table.
            var rows = ((Symbols)_symbolDb.GetDataSet()).SymbolTable;
            // "Deleted" should always become 0 when refreshing symboldb
            _symbolRows = rows.Select(String.Format("{0} = 0", "Deleted"), "SORTINDEX ASC"); 
        }

        #region Visitor implementation w/ overloads
        public override void VisitHeader(TemplateFileHeader header)
        {
            // The base call clears earlier output, so the serialized template header becomes the
            // first line.
            base.VisitHeader(header);
            _fileLines.Add(TemplateFileHeader.TemplateFileHeaderFormatter.Serialize(header));
        }

        public override void VisitPage(FuplaPage page)
        {            
            // the page header has to be pre-set here
            _fileLines.Add("\n\n" + TemplateFileDefs.TEMPLATE_PAGE_BEGIN);
            base.VisitPage(page);
        }

        public override void VisitResourcesBegin()
        {
            _fileLines.Add(TemplateFileDefs.TEMPLATE_GENERAL_RESOURCES_BEGIN);
        }

        public override void VisitSymbolResources(SymbolDataBase symbolDataBase)
        {
            foreach (DataRow dr in _symbolRows)
            {
                // Scope ids map to the words Public or Extern; any other scope is written as
                // Local.
                int symbolId = (int)dr["ID"];
                
                int scopeId = (int)dr["ScopeID"];
                var scope = SymbolTypesConverter.GetScope(scopeId);
                String symbolScope;
                switch (scope)
                {
                    case SymbolScope.Public:
                        symbolScope = "Public";
                        break;
                    case SymbolScope.External:
                        symbolScope = "Extern";
                        break;
                    default:
                        symbolScope = "Local";
                        break;
                }

                String symbolType = (String)dr["Type"];

                String expression = (String)dr["Expression"];
                int addr;

                Boolean isAddress;
                // number of symbol cells
                String symbolCells;
                String bitString;
                String xInfo;
                // Splits the expression into an address or bit string, a cell count and extra
                // info; the flag picks which of addr or bitString is written below.
                isAddress = Symbols.GetAddressSizeValue(expression, out addr, out symbolCells, out bitString, out xInfo);

                // Scalar symbols keep their expression unchanged and report a cell count of 1.
                if (String.IsNullOrEmpty(symbolCells)) // no dimension
                {
                    symbolCells = "1";
                }
                else
                {
                    // array
                    expression = String.Format("{0} {1}", isAddress ? addr.ToString() : bitString, xInfo);
                }


                SymbolMediaType symbolMediaType = SymbolTypesConverter.GetSymbolMediaType(symbolType);
                if(symbolMediaType == SymbolMediaType.Constant)
                {
                    // Every constant symbol, whatever its stored type text, is written with the
                    // type CONST.
                    symbolType = "CONST";
                }
                
                // One tab-separated line per symbol: id, scope, full name, type, expression, cell
                // count, an empty column, then comment.
                string serialized = string.Format( "{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t\t{6}", 
                    symbolId,
                    symbolScope,
                    dr["FullName"],
                    symbolType,
                    expression,
                    symbolCells,
                    dr["Comment"]
                    );

                _fileLines.Add(serialized);
            }
        }

        public override void VisitNetworkLabelResource(NetworkLabelReference labelRef)
        {
            // Each label reference becomes one line inside the general resources block, written
            // after the symbol lines when the model visits in that order.
            _fileLines.Add(LabelParser.FormatTemplateLabel(labelRef));
        }

        public override void VisitResourcesEnd()
        {
            _fileLines.Add(TemplateFileDefs.TEMPLATE_GENERAL_RESOURCES_END);
        }

        public override void VisitTextContent(SymbolDataBase symbolDataBase)
        {
            _fileLines.Add(TemplateFileDefs.TEMPLATE_TEXTDB_RESOURCES_BEGIN);
            
            // iterate over all symbols, but only fetch contents of text-ish symbols
            var bufferTypes = new SymbolMediaType[]
                                  {
                                      SymbolMediaType.TextDb, SymbolMediaType.BitTableDb, SymbolMediaType.IntTableDb,
                                      SymbolMediaType.FloatTableDb
                                  };
            foreach (DataRow dr in _symbolRows)
            {
                int symbolId = (int) dr["ID"];

                SymbolMediaType symuType = SymbolTypesConverter.GetSymbolMediaType((String) dr["Type"]);

                // Only text and bit/int/float table symbols write contents; other symbols add
                // nothing to this block.
                if(bufferTypes.Contains(symuType)) // only for symbols of type text/table!
                {
                    String fullName = (String)dr["FullName"];

                    // Text symbols might have no full name, we build one then
                    if(String.IsNullOrEmpty(fullName))
                    {
                        // A missing full name is built from the symbol type and expression so the
                        // content lines still have a name prefix.
                        fullName = TemplateFileHelper.GetAbsoluteSymbolName(
                            (String)dr["Type"],
                            (String)dr["Expression"]);
                    }

                    SymbolContents symbolContents =
                        SymbolHelper.GetSymbolContents(symbolDataBase, symbolId, symuType);

                    // Symbols with no content object add no lines, not even a size line.
                    if(symbolContents != null)
                    {
                        _fileLines.Add(String.Format( "{0}.[size]\t{1}", fullName, symbolContents.Size));
                        if(symuType == SymbolMediaType.TextDb || symuType == SymbolMediaType.BitTableDb)
                        {
                            // Only text and bit table symbols get a format line; int and float
                            // tables write the size line only.
                            _fileLines.Add(String.Format( "{0}.[format]\t{1}", fullName, symbolContents.Format));
                        }
                        
                        int rowCnt = 0;
                        foreach (SymbolContentItem itm in symbolContents.Items)
                        {

                            switch (symuType)
                            {
                                case SymbolMediaType.IntTableDb:
                                case SymbolMediaType.FloatTableDb:
                                    // Numeric table rows carry the value and a comment; text and
                                    // bit rows carry the value only, and rows are numbered from 0,
                                    // e.g. "Name.[0]".
                                    _fileLines.Add(String.Format("{0}.[{1}]\t{2}\t{3}", fullName, rowCnt, itm.Value,
                                        itm.Comment));
                                    break;
                                case SymbolMediaType.TextDb:
                                case SymbolMediaType.BitTableDb:
                                    _fileLines.Add(String.Format("{0}.[{1}]\t{2}", fullName, rowCnt, itm.Value));
                                    break;
                                default:
                                    continue;
                            }

                            rowCnt++;
                        }
                    }
                }
            }
            _fileLines.Add(TemplateFileDefs.TEMPLATE_TEXTDB_RESOURCES_END);
        }

        public override void VisitTagContent(SymbolDataBase symbolDataBase)
        {
            _fileLines.Add(TemplateFileDefs.TEMPLATE_TAGS_BEGIN);
            foreach (DataRow dr in _symbolRows)
            {
                String tagString = (String) dr["Tags"];

                // Symbols whose tag text is empty get no line, so the tags block may hold only its
                // two markers.
                if(!String.IsNullOrEmpty(tagString))
                {
                    _fileLines.Add(String.Format( "{0}\t{1}", dr["FullName"], tagString));
                }
            }
            _fileLines.Add(TemplateFileDefs.TEMPLATE_TAGS_END);
        }

        #endregion
    }
}
