// Stand-in for the symbol database component (ElveRo.PG5.SymbolDB): the symbols of a diagram,
// template or controller held in a System.Data DataSet, queried with DataColumn filter expressions
// ("ID = 5 AND Deleted = 0", "FullName LIKE 'A.*'"; names compare without case) and rendered
// through text templates in which "{Column}" stands for a column value ("{ID}\t{FullName}\n"); a
// template without braces names the columns directly ("SymbolID\tIndex\tInitValue\tComment\n").
// Selecting renders every matching row and concatenates the results; Insert splits its input line
// with the same kind of template. Update and AddDBItem take "Column = value ; Column = value"
// (values unquoted, spaces around them dropped).
// Address definitions read "<address or expression> [<count>] := <init>", every part optional; a
// "[" opens the count only at the start or after white space ("Arr[3]" is an expression); an
// integer or "?" is an absolute address, anything else a symbol expression.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ElveRo.PG5.SymbolDB
{
    /// <summary>Handler of <see cref="SymbolDataBase.SymbolChangedEvent"/>.</summary>
    public delegate void SymbolChangedEventHandler(int symId, string change);

    /// <summary>Fields of an address definition; the upper-case names are aliases of the others.</summary>
    public enum SymbolAddressField
    {
        Address = 0,
        SymbolExpression = 1,
        ArrayCount = 2,
        InitValue = 3,
        ADR = Address,
        AS = SymbolExpression,
        SIZE = ArrayCount,
        INIT = InitValue
    }

    /// <summary>Typed data set of a symbol database: symbols, table items and symbol references.</summary>
    public class Symbols : DataSet
    {
        /// <summary>Media kinds a symbol can be checked against.</summary>
        public enum Medias
        {
            NoType, I, M, Q, KF, Comment, SC, X, Inst, NbreIm, if_, IBWR, RE, RM, RA, KW, SB, Instx, IF, BZ, All
        }

        /// <summary>Scopes written in a symbol definition line.</summary>
        public enum Scopes
        {
            None, Local, Global, Const
        }

        /// <summary>Parts of a symbol definition line.</summary>
        public enum SymbolFields
        {
            Symbol, Type, Value, Scope, Address, Comment
        }

        public Symbols() : base("Symbols")
        {
            var symbols = Tables.Add("Symbol");
            var id = symbols.Columns.Add("ID", typeof(int));
            id.AutoIncrement = true;
            id.AutoIncrementSeed = 1;
            symbols.PrimaryKey = new[] { id };
            AddColumns(symbols, typeof(string), "FullName", "Type", "Expression", "Comment", "Tags", "InitValue");
            AddColumns(symbols, typeof(int), "ScopeID", "Size", "TextFormat", "Deleted", "BlockID", "Hidden", "SORTINDEX", "ModuleID");
            AddColumns(Tables.Add("DBItem"), typeof(int), "SymbolID", "Index");
            AddColumns(Tables["DBItem"], typeof(string), "InitValue", "Comment");
            AddColumns(Tables.Add("Reference"), typeof(int), "SymbolID", "ContainerID", "ItemID");
            AddColumns(Tables["Reference"], typeof(string), "Tag");
        }

        /// <summary>One row per symbol (ID, FullName, Type, Expression, Comment, Tags, ScopeID, Deleted, ...).</summary>
        public DataTable SymbolTable => Tables["Symbol"];

        /// <summary>Items of table and text symbols (SymbolID, Index, InitValue, Comment).</summary>
        internal DataTable DBItemTable => Tables["DBItem"];

        /// <summary>Uses of symbols by diagram elements (SymbolID, ContainerID, ItemID, Tag).</summary>
        internal DataTable ReferenceTable => Tables["Reference"];

        /// <summary>
        /// Splits an expression into base (<paramref name="bitString"/>, in <paramref name="address"/>
        /// too when it is an integer, which is what the result tells), the count between brackets
        /// (<paramref name="cells"/>, empty when none) and what follows.
        /// </summary>
        public static bool GetAddressSizeValue(string expression, out int address, out string cells, out string bitString, out string extraInfo)
        {
            string text = (expression ?? string.Empty).Trim();
            int open = AddressParser.FindCountBracket(text);
            int close = open < 0 ? -1 : text.IndexOf(']', open);
            int init = text.IndexOf(":=", StringComparison.Ordinal);
            bitString = close > open ? text.Substring(0, open).Trim() : init < 0 ? text : text.Substring(0, init).Trim();
            cells = close > open ? text.Substring(open + 1, close - open - 1).Trim() : string.Empty;
            extraInfo = close > open ? text.Substring(close + 1).Trim() : init < 0 ? string.Empty : text.Substring(init);
            return int.TryParse(bitString, NumberStyles.Integer, CultureInfo.InvariantCulture, out address);
        }

        /// <summary>Builds "address [count] := init" from address fields.</summary>
        public static string CreateAddressDefinitionString(Dictionary<SymbolAddressField, string> fields)
        {
            string adr, count, init;
            if (!fields.TryGetValue(SymbolAddressField.Address, out adr))
            {
                fields.TryGetValue(SymbolAddressField.SymbolExpression, out adr);
            }
            var parts = new[]
            {
                adr,
                fields.TryGetValue(SymbolAddressField.ArrayCount, out count) ? "[" + count + "]" : null,
                fields.TryGetValue(SymbolAddressField.InitValue, out init) ? ":= " + init : null
            };
            return string.Join(" ", parts.Where(p => !string.IsNullOrWhiteSpace(p)));
        }

        /// <summary>Scope of a scope word: Local/EQU, Global/Public/PEQU/Extern/EXTN, Const/DEF; None otherwise.</summary>
        public static Scopes StringToScope(string scope)
        {
            string word = " " + (scope ?? string.Empty).Trim().ToUpperInvariant() + " ";
            return word.Length == 2 ? Scopes.None : " LOCAL EQU ".Contains(word) ? Scopes.Local
                : " GLOBAL PUBLIC PEQU EXTERN EXTN ".Contains(word) ? Scopes.Global : " CONST DEF ".Contains(word) ? Scopes.Const : Scopes.None;
        }

        private static void AddColumns(DataTable table, Type type, params string[] names)
        {
            foreach (string name in names)
            {
                table.Columns.Add(name, type).DefaultValue = type == typeof(int) ? 0 : string.Empty;
            }
        }
    }

    /// <summary>Checks and splits symbol definition texts.</summary>
    public static class SymbolChecker
    {
        /// <summary>Result of <see cref="ValidateSymbolDefinition"/>.</summary>
        public enum SymbolCheckResult
        {
            OK = 0,
            SymbolAddressNotFound,
            InvalidSymbolName,
            InvalidAddress,
            MediaMismatch
        }

        private static readonly Regex _namePattern = new Regex(@"^[A-Za-z_][\w.\[\]+]*$");
        private static readonly string[] _errors =
        {
            null, "Symbol or address not found", "Invalid symbol name", "Invalid address expression", "Symbol type does not match the expected media"
        };
        // The type letters a diagram writes, with the media each names; other type texts name none.
        private static readonly Dictionary<string, Symbols.Medias> _typeLetters = new Dictionary<string, Symbols.Medias>(StringComparer.OrdinalIgnoreCase)
        {
            { "I", Symbols.Medias.I }, { "O", Symbols.Medias.Q }, { "F", Symbols.Medias.M }, { "R", Symbols.Medias.IBWR }
        };
        private static readonly Regex _literalPattern = new Regex(@"^([+-]?\d+(\.\d+)?([eE][+-]?\d+)?|16#[0-9A-Fa-f]+|0x[0-9A-Fa-f]+|2#[01]+)$");

        /// <summary>Splits an address definition into its fields; null when a "[" is not closed.</summary>
        public static Dictionary<SymbolAddressField, string> SplitAddressDefinitionString(string definition) => AddressParser.Split(definition);

        /// <summary>
        /// Splits "[Name] [Scope] [Type Address...] [;Comment]". A lone numeric literal gives Value (and
        /// Address); when the second word starts with a digit or "?", the first one is the type.
        /// Null for an empty line or a name that is not one.
        /// </summary>
        public static Dictionary<Symbols.SymbolFields, string> SplitSymbolDefinitionLine(string line)
        {
            var result = new Dictionary<Symbols.SymbolFields, string>();
            string text = line ?? string.Empty;
            int semicolon = text.IndexOf(';');
            if (semicolon >= 0)
            {
                result[Symbols.SymbolFields.Comment] = text.Substring(semicolon + 1).Trim();
                text = text.Substring(0, semicolon);
            }
            var words = new Queue<string>(text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
            if (words.Count == 1 && _literalPattern.IsMatch(words.Peek()))
            {
                result[Symbols.SymbolFields.Value] = result[Symbols.SymbolFields.Address] = words.Dequeue();
            }
            bool typeFirst = words.Count >= 2 && (char.IsDigit(words.ElementAt(1)[0]) || words.ElementAt(1)[0] == '?');
            if (words.Count > 0 && !typeFirst && Symbols.StringToScope(words.Peek()) == Symbols.Scopes.None)
            {
                if (!_namePattern.IsMatch(words.Peek()))
                {
                    return null;
                }
                result[Symbols.SymbolFields.Symbol] = words.Dequeue();
            }
            if (words.Count > 0 && Symbols.StringToScope(words.Peek()) != Symbols.Scopes.None)
            {
                result[Symbols.SymbolFields.Scope] = words.Dequeue();
            }
            if (words.Count > 0)
            {
                result[Symbols.SymbolFields.Type] = words.Dequeue();
            }
            if (words.Count > 0)
            {
                result[Symbols.SymbolFields.Address] = string.Join(" ", words);
            }
            return result.Count == 0 ? null : result;
        }

        /// <summary>
        /// A bare name must exist in the database (local or global), a type needs an address or a
        /// name, an address must be well formed, and a type letter naming a media must name
        /// <paramref name="media"/> (unless that is <see cref="Symbols.Medias.All"/>).
        /// </summary>
        public static SymbolCheckResult ValidateSymbolDefinition(Dictionary<Symbols.SymbolFields, string> parts, SymbolDataBase symbolDb, Symbols.Medias media)
        {
            string name, type, address;
            parts.TryGetValue(Symbols.SymbolFields.Symbol, out name);
            parts.TryGetValue(Symbols.SymbolFields.Type, out type);
            parts.TryGetValue(Symbols.SymbolFields.Address, out address);
            if (!string.IsNullOrEmpty(name) && !_namePattern.IsMatch(name))
            {
                return SymbolCheckResult.InvalidSymbolName;
            }
            if (string.IsNullOrEmpty(address) && (string.IsNullOrEmpty(name) ? !string.IsNullOrEmpty(type)
                : string.IsNullOrEmpty(type) && (type = symbolDb?.FindTypeByName(name)) == null))
            {
                return SymbolCheckResult.SymbolAddressNotFound;
            }
            if (address != null && AddressParser.Split(address) == null)
            {
                return SymbolCheckResult.InvalidAddress;
            }
            Symbols.Medias typeMedia;
            bool mismatch = media != Symbols.Medias.All && type != null && _typeLetters.TryGetValue(type.Trim(), out typeMedia) && typeMedia != media;
            return mismatch ? SymbolCheckResult.MediaMismatch : SymbolCheckResult.OK;
        }

        /// <summary>English text of a check result; null for OK or an unknown value.</summary>
        public static string GetErrorString(int checkResult) => checkResult > 0 && checkResult < _errors.Length ? _errors[checkResult] : null;
    }

    /// <summary>
    /// Find and replace with wildcards: "*" any run of characters, "?" one character (word
    /// characters only in whole-word mode). The replace text is taken literally.
    /// </summary>
    public class SearchClass
    {
        private readonly string _search;
        private readonly string _replace;
        private readonly bool _ignoreCase;
        private readonly bool _wholeWord;
        private Regex _regex;

        public SearchClass(string search, string replace, bool ignoreCase, bool wholeWord)
        {
            _search = search;
            _replace = replace ?? string.Empty;
            _ignoreCase = ignoreCase;
            _wholeWord = wholeWord;
        }

        /// <summary>Builds the matcher; false for an empty search text.</summary>
        public bool Init()
        {
            if (string.IsNullOrEmpty(_search))
            {
                return false;
            }
            var pattern = new StringBuilder(_wholeWord ? @"(?<!\w)" : string.Empty);
            foreach (char c in _search)
            {
                pattern.Append(c == '*' ? (_wholeWord ? @"\w*?" : ".*?") : c == '?' ? (_wholeWord ? @"\w" : ".") : Regex.Escape(c.ToString()));
            }
            pattern.Append(_wholeWord ? @"(?!\w)" : string.Empty);
            _regex = new Regex(pattern.ToString(), RegexOptions.Singleline | (_ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None));
            return true;
        }

        public bool CheckStr(string text) => _regex != null && text != null && _regex.IsMatch(text);

        public string ReplaceString(string text) => _regex == null || text == null ? text : _regex.Replace(text, m => _replace);
    }

    /// <summary>
    /// Symbol database of one diagram, template or controller. The controller's symbols, attached
    /// with SetGlobalDataSet, are searched by GlobalSelect and ModuleSelect.
    /// </summary>
    public class SymbolDataBase
    {
        private Symbols _data = new Symbols();
        private Symbols _global;
        private string _toStringFormat = "{FullName}\t{Type}\t{Expression}\t{Comment}\n";
        private string _parserFormat = "{FullName}\t{Type}\t{ScopeID}\t{Expression}\t{Comment}\t{ID}\r\n";

        /// <summary>Raised by Update with notification: symbol id and the changed column names joined by ';'.</summary>
        public event SymbolChangedEventHandler SymbolChangedEvent;

        public bool TemplateDB { get; set; }

        /// <summary>Empties the database (whether it is a diagram's or a controller's has no use in this stand-in).</summary>
        public void Init(bool isLocal)
        {
            _data = new Symbols();
        }

        /// <summary>Names the owner file; this stand-in keeps nothing of it.</summary>
        public void SetOwner(string fileName, bool flag)
        {
        }

        /// <summary>Marks the database filled; this stand-in keeps nothing of it.</summary>
        public void SetInitialized()
        {
        }

        public DataSet GetDataSet() => _data;

        public void SetGlobalDataSet(DataSet dataSet)
        {
            _global = dataSet as Symbols;
            if (_global == null && dataSet != null)
            {
                _global = new Symbols();
                _global.Merge(dataSet);
            }
        }

        public string GetSymbolToStringFormat() => _toStringFormat;

        public void SetSymbolToStringFormat(string format) => _toStringFormat = format ?? string.Empty;

        /// <summary>Sets the template Insert splits its input with.</summary>
        public void SetSymbolParser(string format) => _parserFormat = format ?? string.Empty;

        public string Select(string filter) => Select(filter, null, null);

        /// <summary>Matching symbols rendered with <paramref name="format"/> (the to-string format when empty).</summary>
        public string Select(string filter, string sort, string format) =>
            Render(_data.SymbolTable, filter, sort, string.IsNullOrEmpty(format) ? _toStringFormat : format);

        public string GlobalSelect(string filter) => _global == null ? string.Empty : Render(_global.SymbolTable, filter, null, _toStringFormat);

        public string ModuleSelect(string filter) => GlobalSelect(filter);

        public string SymbolFromID(int id) => Select("ID = " + id);

        public string ModuleSymbolFromID(int id) => GlobalSelect("ID = " + id);

        public string SymbolTypeFromID(int id) => _data.SymbolTable.Rows.Find(id)?["Type"] as string ?? string.Empty;

        /// <summary>Id of the controller symbol the symbol stands for (its ModuleID column), 0 when none.</summary>
        public int GetModuleSymbolId(int symbolId) => _data.SymbolTable.Rows.Find(symbolId)?["ModuleID"] as int? ?? 0;

        /// <summary>
        /// Id of the symbol named at the start of the symbol's expression ("Base+2" gives Base), 0 when
        /// there is none or the chain of parents loops.
        /// </summary>
        public int GetParentSymbol(int symbolId)
        {
            int parent = FindParent(symbolId);
            for (int id = parent, steps = 0; id != 0; id = FindParent(id), steps++)
            {
                if (id == symbolId || steps > _data.SymbolTable.Rows.Count)
                {
                    return 0;
                }
            }
            return parent;
        }

        /// <summary>Every dotted prefix of the symbol names ("A.B.C" gives "A A.B"), separated by spaces.</summary>
        public string GetGroupList()
        {
            var groups = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (DataRow row in _data.SymbolTable.Select("Deleted = 0"))
            {
                string name = (string)row["FullName"];
                for (int dot = name.IndexOf('.'); dot > 0; dot = name.IndexOf('.', dot + 1))
                {
                    groups.Add(name.Substring(0, dot));
                }
            }
            return string.Join(" ", groups);
        }

        /// <summary>
        /// Symbols of the type whose absolute address, or address range for an array, covers
        /// <paramref name="address"/> (or whose expression is it), rendered with the to-string format.
        /// </summary>
        public string CheckUsedResource(string type, string address)
        {
            int wanted, start, count;
            string cells, text, extra;
            bool numeric = int.TryParse(address, NumberStyles.Integer, CultureInfo.InvariantCulture, out wanted);
            var tpl = RowTemplate.Parse(_toStringFormat, _data.SymbolTable);
            var result = new StringBuilder();
            foreach (DataRow row in _data.SymbolTable.Select("Deleted = 0", "SORTINDEX"))
            {
                bool absolute = Symbols.GetAddressSizeValue((string)row["Expression"], out start, out cells, out text, out extra);
                count = int.TryParse(cells, out count) && count > 0 ? count : 1;
                bool used = numeric ? absolute && wanted >= start && wanted < start + count
                    : string.Equals(text, (address ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase);
                if (used && string.Equals((string)row["Type"], type, StringComparison.OrdinalIgnoreCase))
                {
                    result.Append(tpl.Render(c => Value(row, c)));
                }
            }
            return result.ToString();
        }

        /// <summary>Adds a symbol from a line split by the parser format; its id, 0 on failure (e.g. name in use).</summary>
        public int Insert(string line) => InsertValues(RowTemplate.Parse(_parserFormat, _data.SymbolTable).Split(line), true);

        /// <summary>
        /// Applies "Column = value ; ..." to the symbols matching <paramref name="where"/>; with
        /// <paramref name="controlFields"/> a new name must be free and a new expression well formed.
        /// 0 on success, 1 bad filter, 2 no symbol, 3 bad column or value, 4 check failed.
        /// </summary>
        public int Update(string where, string assignments, bool controlFields, bool enableNotification)
        {
            DataRow[] rows;
            try
            {
                rows = _data.SymbolTable.Select(where);
            }
            catch (Exception)
            {
                return 1;
            }
            var values = ParseAssignments(assignments);
            string name, expression;
            if (rows.Length == 0)
            {
                return 2;
            }
            if (values.Keys.Any(k => !_data.SymbolTable.Columns.Contains(k) || k.Equals("ID", StringComparison.OrdinalIgnoreCase)))
            {
                return 3;
            }
            if (controlFields && ((values.TryGetValue("FullName", out name) && name.Length > 0
                    && (rows.Length > 1 || FindIdByName(name) is int other && other != (int)rows[0]["ID"]))
                || (values.TryGetValue("Expression", out expression) && AddressParser.Split(expression) == null)))
            {
                return 4;
            }
            if (!rows.All(row => SetValues(row, values)))
            {
                return 3;
            }
            foreach (DataRow row in enableNotification ? rows : new DataRow[0])
            {
                SymbolChangedEvent?.Invoke((int)row["ID"], string.Join(";", values.Keys));
            }
            return 0;
        }

        /// <summary>Records that item <paramref name="itemId"/> of element <paramref name="containerId"/> uses the symbol.</summary>
        public void AddSymbolReference(int symbolId, int containerId, int itemId, object tag)
        {
            _data.ReferenceTable.Rows.Add(symbolId, containerId, itemId, Convert.ToString(tag) ?? string.Empty);
        }

        /// <summary>Removes one reference recorded by <see cref="AddSymbolReference"/>.</summary>
        public void DeleteSymbolReference(int symbolId, int containerId, int itemId, object tag)
        {
            string filter = $"SymbolID = {symbolId} AND ContainerID = {containerId} AND ItemID = {itemId} AND Tag = '{Convert.ToString(tag)?.Replace("'", "''")}'";
            _data.ReferenceTable.Select(filter).FirstOrDefault()?.Delete();
            _data.ReferenceTable.AcceptChanges();
        }

        /// <summary>Table items matching the filter, of the controller symbols when <paramref name="moduleSymbol"/>.</summary>
        public string GetFormattedDBItems(string filter, string sort, string format, bool moduleSymbol)
        {
            var set = moduleSymbol ? _global : _data;
            return set == null ? string.Empty : Render(set.DBItemTable, filter, string.IsNullOrEmpty(sort) ? "SymbolID, [Index]" : sort, format);
        }

        /// <summary>Turns tab-separated values laid out as <paramref name="format"/> into "Column = value ; ..." for AddDBItem.</summary>
        public string CreateFormattedString(string format, string raw) =>
            string.Join(" ; ", RowTemplate.Parse(format, _data.DBItemTable).Split(raw).Select(kv => kv.Key + " = " + kv.Value));

        /// <summary>Adds a table item from "Column = value ; ..."; 0 on success, -1 on error.</summary>
        public int AddDBItem(string item) => AddItemValues(ParseAssignments(item));

        /// <summary>Removes the table items matching the filter; their count, -1 on error.</summary>
        public int DeleteDBItem(string filter)
        {
            try
            {
                var rows = _data.DBItemTable.Select(filter);
                foreach (var row in rows)
                {
                    row.Delete();
                }
                _data.DBItemTable.AcceptChanges();
                return rows.Length;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        internal int InsertValues(Dictionary<string, string> values, bool uniqueName)
        {
            var table = _data.SymbolTable;
            string name, idText;
            int id;
            if (uniqueName && values.TryGetValue("FullName", out name) && name.Length > 0 && FindIdByName(name) != null)
            {
                return 0;
            }
            var row = table.NewRow();
            if (values.Remove("ID", out idText) && int.TryParse(idText, out id) && id > 0 && table.Rows.Find(id) == null)
            {
                row["ID"] = id;
            }
            if (!SetValues(row, values))
            {
                return 0;
            }
            row["SORTINDEX"] = table.Rows.Count == 0 ? 1 : (int)table.Compute("MAX(SORTINDEX)", null) + 1;
            table.Rows.Add(row);
            return (int)row["ID"];
        }

        internal int AddItemValues(Dictionary<string, string> values)
        {
            var row = _data.DBItemTable.NewRow();
            if (values.Keys.Any(k => !_data.DBItemTable.Columns.Contains(k)) || !SetValues(row, values))
            {
                return -1;
            }
            _data.DBItemTable.Rows.Add(row);
            return 0;
        }

        internal bool SetSymbolValues(int id, Dictionary<string, string> values)
        {
            var row = _data.SymbolTable.Rows.Find(id);
            return row != null && SetValues(row, values);
        }

        internal string FindTypeByName(string name)
        {
            string filter = "FullName = '" + name.Replace("'", "''") + "' AND Deleted = 0";
            var row = _data.SymbolTable.Select(filter).FirstOrDefault() ?? _global?.SymbolTable.Select(filter).FirstOrDefault();
            return row?["Type"] as string;
        }

        internal static string Value(DataRow row, DataColumn column) => Convert.ToString(row[column], CultureInfo.InvariantCulture);

        // A ';' separates two assignments only where a column name of the symbol or item table and
        // '=' follow it, so values may hold ';' and '='.
        private static readonly Regex _assignmentSeparator = new Regex(@"\s*;\s*(?=(?:" + string.Join("|",
            new Symbols().Tables.Cast<DataTable>().Where(table => table.TableName != "Reference")
                .SelectMany(table => table.Columns.Cast<DataColumn>()).Select(column => column.ColumnName).Distinct()) + @")\s*=)");

        private static Dictionary<string, string> ParseAssignments(string text)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string part in _assignmentSeparator.Split(text ?? string.Empty))
            {
                int equal = part.IndexOf('=');
                if (equal > 0)
                {
                    values[part.Substring(0, equal).Trim()] = part.Substring(equal + 1).Trim(' ');
                }
            }
            return values;
        }

        private static bool SetValues(DataRow row, Dictionary<string, string> values)
        {
            try
            {
                foreach (var kv in values.Where(kv => row.Table.Columns.Contains(kv.Key)))
                {
                    var column = row.Table.Columns[kv.Key];
                    string text = kv.Value ?? string.Empty;
                    row[column] = column.DataType != typeof(int) ? text
                        : text.Trim().Length == 0 ? column.DefaultValue : int.Parse(text.Trim(), CultureInfo.InvariantCulture);
                }
                return true;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                return false;
            }
        }

        private static string Render(DataTable table, string filter, string sort, string format)
        {
            DataRow[] rows;
            try
            {
                rows = table.Select(filter ?? string.Empty, string.IsNullOrEmpty(sort) && table.Columns.Contains("SORTINDEX") ? "SORTINDEX" : sort);
            }
            catch (Exception)
            {
                return string.Empty;
            }
            var tpl = RowTemplate.Parse(format, table);
            return string.Concat(rows.Select(row => tpl.Render(c => Value(row, c))));
        }

        private int? FindIdByName(string name) =>
            _data.SymbolTable.Select("FullName = '" + name.Replace("'", "''") + "' AND Deleted = 0").FirstOrDefault()?["ID"] as int?;

        private int FindParent(int symbolId)
        {
            var fields = AddressParser.Split(_data.SymbolTable.Rows.Find(symbolId)?["Expression"] as string);
            string expression;
            if (fields == null || !fields.TryGetValue(SymbolAddressField.SymbolExpression, out expression))
            {
                return 0;
            }
            string name = Regex.Match(expression, @"^[A-Za-z_][\w.]*").Value.TrimEnd('.');
            int? id = name.Length == 0 ? null : FindIdByName(name);
            return id == null || id == symbolId ? 0 : id.Value;
        }
    }

    /// <summary>Address definition parsing shared by <see cref="Symbols"/> and <see cref="SymbolChecker"/>.</summary>
    internal static class AddressParser
    {
        internal static int FindCountBracket(string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '[' && (i == 0 || char.IsWhiteSpace(text[i - 1])))
                {
                    return i;
                }
            }
            return -1;
        }

        internal static Dictionary<SymbolAddressField, string> Split(string definition)
        {
            var fields = new Dictionary<SymbolAddressField, string>();
            string text = definition?.Trim() ?? string.Empty;
            int init = text.IndexOf(":=", StringComparison.Ordinal);
            if (init >= 0)
            {
                fields[SymbolAddressField.InitValue] = text.Substring(init + 2).Trim();
                text = text.Substring(0, init);
            }
            int open = FindCountBracket(text);
            int close = open < 0 ? -1 : text.IndexOf(']', open);
            if (definition == null || (open >= 0 && close < 0))
            {
                return null;
            }
            if (open >= 0)
            {
                fields[SymbolAddressField.ArrayCount] = text.Substring(open + 1, close - open - 1).Trim();
                text = text.Substring(0, open) + " " + text.Substring(close + 1);
            }
            text = text.Trim();
            bool absolute = text == "?" || int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out _);
            if (text.Length > 0)
            {
                fields[absolute ? SymbolAddressField.Address : SymbolAddressField.SymbolExpression] = text;
            }
            return fields;
        }
    }

    /// <summary>
    /// A row template: literal texts between column fields. Renders rows and splits lines back into
    /// column values (a missing trailing separator is tolerated).
    /// </summary>
    internal sealed class RowTemplate
    {
        private readonly List<string> _literals = new List<string>();
        private readonly List<DataColumn> _fields = new List<DataColumn>();

        internal static RowTemplate Parse(string template, DataTable table)
        {
            var tpl = new RowTemplate();
            template = template ?? string.Empty;
            bool braces = template.Contains('{');
            int pos = 0;
            foreach (Match m in Regex.Matches(template, braces ? @"\{(\w+)\}" : @"\w+"))
            {
                string name = m.Groups[braces ? 1 : 0].Value;
                if (braces || table.Columns.Contains(name))
                {
                    tpl._literals.Add(template.Substring(pos, m.Index - pos));
                    tpl._fields.Add(table.Columns[name]);
                    pos = m.Index + m.Length;
                }
            }
            tpl._literals.Add(template.Substring(pos));
            return tpl;
        }

        /// <summary>The template with each field replaced by <paramref name="valueOf"/> (empty for an unknown column).</summary>
        internal string Render(Func<DataColumn, string> valueOf)
        {
            var text = new StringBuilder(_literals[0]);
            for (int i = 0; i < _fields.Count; i++)
            {
                text.Append(_fields[i] == null ? string.Empty : valueOf(_fields[i])).Append(_literals[i + 1]);
            }
            return text.ToString();
        }

        internal Dictionary<string, string> Split(string line)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            line = line ?? string.Empty;
            int pos = line.StartsWith(_literals[0], StringComparison.Ordinal) ? _literals[0].Length : 0;
            for (int i = 0; i < _fields.Count; i++)
            {
                string separator = _literals[i + 1];
                int end = separator.Length > 0 ? line.IndexOf(separator, pos, StringComparison.Ordinal)
                    : i == _fields.Count - 1 ? line.Length : pos;
                string value = end < 0 ? line.Substring(pos).TrimEnd('\r', '\n') : line.Substring(pos, end - pos);
                pos = end < 0 ? line.Length : Math.Min(line.Length, end + separator.Length);
                if (_fields[i] != null)
                {
                    values[_fields[i].ColumnName] = value;
                }
            }
            return values;
        }
    }
}
