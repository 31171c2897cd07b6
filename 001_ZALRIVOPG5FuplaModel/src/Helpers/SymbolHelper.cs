/*
 * Static helpers that read and write symbol fields and contents in a SymbolDataBase, and decide
 * whether symbol media types match. Every read goes through GetSymbolFields, which first sets the
 * database's symbol-to-string format and then formats either the module symbol or the symbol
 * itself, so the format call must come before the read. Callers build that format from braced
 * field names and split the text that comes back. GetSymbolContents and SetSymbolContents are
 * mirror images: B types keep one row per item in a separate items table laid out by
 * dbItemsFormat, while D types keep every value in the InitValue field, separated by newlines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ElveRo.PG5.SymbolDB;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.Helpers;

namespace ZALRIVO.PG5.Fupla.Model.Helpers
{
    /// <summary>
    /// <see cref="SymbolDataBase"/>'s helper class, allowing direct primitive simple queries
    /// on symbols.
    /// </summary>
    /// <remarks>
    /// The class is a wrapper for low-level calls to <see cref="SymbolDataBase"/>.<br/>
    /// Symbols represented by a module are handled through their module symbol.
    /// </remarks>
    public class SymbolHelper
    {
        #region Auxiliary constant data

        /// <summary>
        /// Each pair holds two media types that AreCompatible treats as matching each other, for
        /// example DSymbol with DConst or LSymbol with LImm; each type appears in only one pair,
        /// which keeps the pair lookup symmetric.
        /// </summary>
        private static readonly List<Tuple<SymbolMediaType, SymbolMediaType>> symbolMediaCompatibilities = new List<Tuple<SymbolMediaType, SymbolMediaType>>()
        {
            new Tuple<SymbolMediaType, SymbolMediaType>(SymbolMediaType.BSymbol, SymbolMediaType.BConst),
            new Tuple<SymbolMediaType, SymbolMediaType>(SymbolMediaType.DSymbol, SymbolMediaType.DConst),
            new Tuple<SymbolMediaType, SymbolMediaType>(SymbolMediaType.LSymbol, SymbolMediaType.LImm),
            new Tuple<SymbolMediaType, SymbolMediaType>(SymbolMediaType.FSymbol, SymbolMediaType.FConst)
        };
        /// <summary>
        /// Column layout of an item row. GetSymbolContents reads InitValue from column 2 and
        /// Comment from column 3, and SetSymbolContents writes rows in this same order, so both
        /// must change together.
        /// </summary>
        private const string dbItemsFormat = "SymbolID\tIndex\tInitValue\tComment\n";

        #endregion


        #region Static wrapper and helper methods

        /// <summary>
        /// Gets the symbol field from the symbol database.
        /// </summary>
        /// <param name="symbolDb">The symbol database.</param>
        /// <param name="symbolId">The symbol id.</param>
        public static string GetSymbolField(SymbolDataBase symbolDb, int symbolId, string symField)
        {
            // The module symbol id is not needed here and is discarded.
            int moduleSymbolId;
            // The doubled braces produce one literal brace pair around the name, so symField
            // "Type" becomes the format "{Type}".
            return GetSymbolFields(symbolDb, symbolId, false, string.Format("{{{0}}}", symField), out moduleSymbolId);
        }

        /// <summary>
        /// Gets the symbol field from the symbol database.
        /// </summary>
        /// <param name="symbolDb">The symbol database.</param>
        /// <param name="symbolId">The symbol id.</param>
        public static string GetSymbolFields(SymbolDataBase symbolDb, int symbolId, string[] symFields)
        {
            StringBuilder sbfmt = new StringBuilder();

            foreach (string f in symFields)
            {
                // Each field gets its own braces and a trailing space, so ["Size", "Type"] gives
                // "{Size} {Type} ", and the format therefore ends with a space.
                sbfmt.AppendFormat("{{{0}}} ", f);
            }

            int moduleSymbolId;
            return GetSymbolFields(symbolDb, symbolId, false, sbfmt.ToString(), out moduleSymbolId);
        }

        /// <summary>
        /// Sets the symbol field in the symbol database.
        /// </summary>
        /// <param name="symbolDb">The symbol database.</param>
        /// <param name="symbolId">The symbol id.</param>
        /// <param name="symField">The symbol field.</param>
        /// <param name="symValue">The symbol value.</param>
        /// <param name="enableNotification">Enable notification. If this is true the opened dialogs with symbols are updated if one symbol value is changed.</param>
        /// <returns>True if the operation succeeded, false otherwise.</returns>
        public static bool SetSymbolField(SymbolDataBase symbolDb, int symbolId, string symField, string symValue, bool enableNotification)
        {
            string query = string.Format("ID = {0}", symbolId);
            string symData = string.Format("{0} = {1}", symField, symValue);
            // The row is chosen by the "ID = n" query and the assignment "field = value" is
            // applied to it; symValue is inserted as given, with no quoting. A return code of 0
            // counts as success.
            int result = symbolDb.Update(query, symData, true, enableNotification);
            return result == 0;
        }

        public static SymbolScope GetSymbolScope(SymbolDataBase symbolDb, int symbolId)
        {
            string scope = GetSymbolField(symbolDb, symbolId, "ScopeID");
            // A null or empty ScopeID falls back to SymbolScope.System; any other text is
            // converted by IniFileDataHelper.
            var result = !string.IsNullOrEmpty(scope) ? IniFileDataHelper.GetValue<SymbolScope>(scope) : SymbolScope.System;

            return result;
        }

        public static SymbolMediaType GetSymbolMediaType(SymbolDataBase symbolDb, int symbolId)
        {
            string symbolType = GetSymbolField(symbolDb, symbolId, "Type");

            // The raw Type text is mapped to a media type by SymbolTypesConverter.
            return SymbolTypesConverter.GetSymbolMediaType(symbolType);
        }

        /// <summary>
        /// Gets the contents of symbol.
        /// If symbol has more than one item, first item only is returned.
        /// </summary>
        /// <param name="symbolDb">The symbol database.</param>
        /// <param name="symbolId">The symbol id.</param>
        /// <param name="mediaType">Type of the media.</param>
        /// <returns>The symbol contents.</returns>
        public static SymbolContents GetSymbolContents(SymbolDataBase symbolDb, int symbolId, SymbolMediaType mediaType)
        {
            string symbolName;
            int size, format;
            ICollection<SymbolContentItem> contentItems;

            // Passing false lets a member symbol be resolved to its module symbol. Null is
            // returned for unsupported media types or when no data comes back.
            if (GetSymbolContents(symbolDb, symbolId, false, mediaType, out symbolName, out size, out format,
                out contentItems) == false)
            {
                return null;
            }

            var result = new SymbolContents(symbolId, symbolName, mediaType, size, format, contentItems);

            return result;
        }

        /// <summary>
        /// Gets the contents of module symbol.
        /// </summary>
        /// <param name="symbolDb">The symbol database.</param>
        /// <param name="moduleSymbolId">Module symbol id.</param>
        /// <param name="mediaType">Type of the media.</param>
        /// <returns>The symbol contents.</returns>
        public static SymbolContents GetModuleSymbolContents(SymbolDataBase symbolDb, int moduleSymbolId, SymbolMediaType mediaType)
        {
            string symbolName;
            int size, format;
            ICollection<SymbolContentItem> contentItems;

            // Passing true makes the id be used directly as a module symbol id, with no module
            // lookup.
            if (GetSymbolContents(symbolDb, moduleSymbolId, true, mediaType, out symbolName, out size, out format,
                out contentItems) == false)
            {
                return null;
            }

            var result = new SymbolContents(moduleSymbolId, symbolName, mediaType, size, format, contentItems);

            return result;
        }

        #endregion

        #region Auxiliary direct symbol database queries and commands

        /// <summary>
        /// Gets a value indicating whether the symbol is a system symbol, which always exists, and should never be deleted.
        /// </summary>
        public static bool IsSystemSymbol(string symbolName)
        {
            // Both prefix checks ignore case, so "s.clock" matches as well as "S.Clock"; a null
            // name throws.
            return symbolName.StartsWith("S.", true, null) || symbolName.StartsWith("A.", true, null);
        }

        public static bool AreCompatible(SymbolMediaType typeA, SymbolMediaType typeB)
        {
            // Ukn matches any type, including another Ukn.
            if (typeA == SymbolMediaType.Ukn || typeB == SymbolMediaType.Ukn)
            {
                return true;
            }

            if (typeA == typeB)
            {
                return true;
            }

            // Find the pair that contains typeA, then require typeB to be in that same pair.
            // DSymbol with DConst gives true, DSymbol with BConst gives false, and two different
            // types that are in no pair give false.
            var rangeTypeItem =
                symbolMediaCompatibilities.Find(
                    (Tuple<SymbolMediaType, SymbolMediaType> compat) => (compat.Item1 == typeA || compat.Item2 == typeA)
                );

            return (rangeTypeItem != null) && (rangeTypeItem.Item1 == typeB || rangeTypeItem.Item2 == typeB);
        }

        public static bool AreCompatible(SymbolMediaType type, ICollection<SymbolMediaType> allowedTypes)
        {
            // An empty allowedTypes gives false; swapping the arguments is harmless because the
            // pair check is symmetric.
            return allowedTypes.Any(t => AreCompatible(t, type));
        }

        public static bool AreCompatible(SymbolMediaType symbolType, NetworkIoType ioType)
        {
            // The B types, SymbolPage and CommentBox are rejected for every io type. All other
            // types are rejected for Output and OutputOutput. For Input, Ukn, Symbol and Label are
            // rejected. Every other combination is accepted, so DSymbol with Input is true and
            // DSymbol with Output is false.
            switch (symbolType)
            {
                case SymbolMediaType.BSymbol:
                case SymbolMediaType.BConst:
                case SymbolMediaType.SymbolPage:
                case SymbolMediaType.CommentBox:
                case SymbolMediaType.BEndianness:
                case SymbolMediaType.BNumber:
                case SymbolMediaType.BBit:
                case SymbolMediaType.BNetwork:
                case SymbolMediaType.BError:
                    return false;
                default:
                    switch (ioType)
                    {
                        case NetworkIoType.Output:
                        case NetworkIoType.OutputOutput:
                            return false;
                        case NetworkIoType.Input:
                            switch (symbolType)
                            {
                                case SymbolMediaType.Ukn:
                                case SymbolMediaType.Symbol:
                                case SymbolMediaType.Label:
                                    return false;
                            }
                            break;
                    }
                    break;
            }

            return true;
        }

        #endregion

        #region Detailed methods to handle symbols

        /// <summary>
        /// Gets the symbol contents.
        /// </summary>
        /// <param name="isModuleSymbolId">When set to true, it indicates that the given symbol id is already a module symbol, and not necessarily a member or a symbol represented by a module.</param>
        internal static bool GetSymbolContents(SymbolDataBase symbolDb, int symbolId, bool isModuleSymbolId, SymbolMediaType mediaType, out string symbolName, out int size, out int format, out ICollection<SymbolContentItem> contentItems)
        {
            // The out values get defaults first, so every false return leaves an empty name, a
            // size and format of 0, and null items.
            symbolName = string.Empty;
            size = format = 0;
            contentItems = null;

            // Only the B and D symbol and constant types carry contents here; any other type
            // returns false.
            if(mediaType != SymbolMediaType.BConst && mediaType != SymbolMediaType.BSymbol && mediaType != SymbolMediaType.DConst && mediaType != SymbolMediaType.DSymbol)
            {
                return false;
            }

            int moduleSymbolId;
            // The four fields are requested as one tab-separated string, so fields[0..3] below are
            // Size, TextFormat, InitValue and FullName in that order.
            string sdataIndex = GetSymbolFields(symbolDb, symbolId, isModuleSymbolId, string.Format("{{{0}}}\t{{{1}}}\t{{{2}}}\t{{{3}}}",
                                                     "Size", "TextFormat", "InitValue", "FullName"), out moduleSymbolId);

            // A null or empty string means nothing was found, and the method returns false.
            if (string.IsNullOrEmpty(sdataIndex))
            {
                return false;
            }

            string[] fields = sdataIndex.Split('\t');
            // If the text cannot be parsed, TryParse leaves size or format at 0.
            int.TryParse(fields[0], out size);
            int.TryParse(fields[1], out format);

            // Starting from an empty list means a successful call returns an empty collection, not
            // null, when there are no items.
            contentItems = new List<SymbolContentItem>();

            bool handleMultipleContentItems = (mediaType == SymbolMediaType.BSymbol
                                               || mediaType == SymbolMediaType.BConst);
            if (handleMultipleContentItems)
            {
                // in this case, retrieve all items from database
                string dbItems = symbolDb.GetFormattedDBItems(
                                                              string.Format("SymbolID = {0}", moduleSymbolId != 0 ? moduleSymbolId : symbolId),
                                                              string.Empty,
                                                              dbItemsFormat,
                                                              moduleSymbolId != 0);
                // RemoveEmptyEntries drops the empty line left by a trailing newline. If no rows
                // remain, contentItems stays the empty list.
                string[] itemsLines = dbItems.Split(new char[] {'\n'}, StringSplitOptions.RemoveEmptyEntries);
                if (itemsLines.Length > 0)
                {
                    contentItems = new List<SymbolContentItem>();
                    foreach (var l in itemsLines)
                    {
                        var elems = l.Split(new char[]{'\t'});
                        // Only InitValue and Comment are kept; the Index column is ignored, so
                        // items keep the order in which the rows are returned.
                        contentItems.Add(new SymbolContentItem(elems[2], elems[3]));
                    }
                }
            }
            else
            {
                // this occurs for SymbolMediaType.DSymbol, .DConst
                if (!string.IsNullOrEmpty(fields[2]))
                {
                    // The values are split on newlines, so "1\n2\n3" gives three items, each with
                    // an empty comment.
                    var initValues = fields[2].Split(new char[] {'\n'});
                    foreach (var val in initValues)
                    {
                        contentItems.Add(new SymbolContentItem(val, string.Empty));
                    }
                }
            }

            // The symbol name comes from the FullName field.
            symbolName = fields[3];
            return true;
        }

        internal static string GetSymbolFields(SymbolDataBase symbolDb, int symbolId, bool isModuleSymbolId, string format, out int moduleSymbolId)
        {
            // The format is stored on the database object and applies to the ModuleSymbolFromID or
            // SymbolFromID call that follows, so it must be set first.
            symbolDb.SetSymbolToStringFormat(format);
            string result;
            if (!isModuleSymbolId)
            {
                // A module id of 0 is treated as meaning there is no module, and then the symbol
                // itself is formatted.
                moduleSymbolId = symbolDb.GetModuleSymbolId(symbolId);
                result = moduleSymbolId != 0 ?
                              symbolDb.ModuleSymbolFromID(moduleSymbolId) : symbolDb.SymbolFromID(symbolId);
            }
            else
            {
                // When the caller says the id is already a module symbol id, that same id is
                // returned as moduleSymbolId.
                moduleSymbolId = symbolId;
                result = symbolDb.ModuleSymbolFromID(moduleSymbolId);
            }

            return result;
        }

        /// <summary>
        /// Sets complete symbol contents to symbol database
        /// </summary>
        /// <returns>true, if operation succeeded; false otherwise.</returns>
        internal static bool SetSymbolContents(SymbolDataBase symbolDb, SymbolContents symbolContents)
        {
            if (symbolContents == null)
            {
                // Null contents means there is nothing to write, and this counts as success.
                return true;
            }

            // Steps are combined with &=, so one failed step makes the whole call return false
            // while the later steps still run.
            bool result = true;
            switch (symbolContents.MediaType)
            {
                case SymbolMediaType.BSymbol:
                case SymbolMediaType.BConst:
                    // process array of symbol contents
                    string symData = string.Format("{0} = {1}", "Size", symbolContents.Size);
                    // The new Size is written on the symbol row before the item rows are replaced.
                    result &= symbolDb.Update(string.Format("{0} = {1}", "ID", symbolContents.SymbolId), symData, false, false)
                        == 0;

                    int moduleSymbolId = symbolDb.GetModuleSymbolId(symbolContents.SymbolId);
                    // This key matches the one the read side uses: the module symbol id when it is
                    // above 0, otherwise the symbol id.
                    int dbPrimaryKey = moduleSymbolId > 0 ? moduleSymbolId : symbolContents.SymbolId;

                    string dbSymbolId = string.Format("SymbolId = {0}", dbPrimaryKey);
                    // All existing item rows are deleted before the current items are added, so a
                    // write replaces the whole item list; a return code of 0 or more counts as
                    // success.
                    result &= symbolDb.DeleteDBItem(dbSymbolId) >= 0;

                    int index = 0;
                    foreach (var item in symbolContents.Items)
                    {
                        // The row follows the dbItemsFormat column order, with indexes counted
                        // from 0 in Items order; the second item gets index 1.
                        string dbRawItem = string.Format("{0}\t{1}\t{2}\t{3}", dbPrimaryKey, index++, item.Value, item.Comment);
                        // dbSymbolId is reused here to hold the formatted row text for AddDBItem.
                        dbSymbolId = symbolDb.CreateFormattedString(dbItemsFormat, dbRawItem);
                        result &= symbolDb.AddDBItem(dbSymbolId) >= 0;
                    }
                    break;
                case SymbolMediaType.DSymbol:
                case SymbolMediaType.DConst:
                    // Size, TextFormat and InitValue are written in one update, separated by " ;
                    // ". The values are joined with newlines to match the split on the read side,
                    // and item comments are not stored.
                    string contentData = string.Format("{0} = {1} ; {2} = {3} ; {4} = {5}",
                        "Size", symbolContents.Size, "TextFormat", symbolContents.Format, "InitValue", string.Join("\n", symbolContents.Items.Select(item => item.Value)));
                    // Here result is assigned, not combined. Media types other than B and D fall
                    // through with result still true and nothing written.
                    result = symbolDb.Update(string.Format("{0} = {1}", "ID", symbolContents.SymbolId), contentData, false, false)
                        == 0;
                    break;
            }

            return result;
        }

        #endregion
    }
}
