// Stand-in for the importer component (ElveRo.PG5.Importer): moves symbols between a
// SymbolDataBase and the symbol sections of diagram/template files, and reads plain symbol lists.
//
// Section format (RESOURCES, DBCONTENTS, TEXTCONTENTS, handed over as key/value dictionaries):
// the key "Format" holds a row template such as "{ID}\t{FullName}\t{Type}\r" (see SymbolDB.cs);
// every other key ending in a number holds one row laid out that way, taken in number order
// (HSYM0, HSYM1, ...). Without a "Format" key the format written by this class is assumed.
//   RESOURCES    keys HSYM<n>:   one symbol
//   DBCONTENTS   keys DBITEM<n>: one item of a table/text symbol (SymbolID, Index, InitValue, Comment)
//   TEXTCONTENTS keys TEXT<n>:   TextFormat and InitValue of a symbol, for symbols having them
// In written values '%', tab, CR and LF inside a field appear as %25, %09, %0D and %0A.
//
// Plain symbol list (PcdImporter): one symbol a line, either tab-separated
// "Name<TAB>Type<TAB>Expression<TAB>Comment[<TAB>ScopeID]" or white-space separated
// "Name Type Expression [;]Comment" (the comment is the rest of the line). Empty lines and
// lines starting with ';', '#' or "//" are skipped.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ElveRo.PG5.SymbolDB;

namespace ElveRo.PG5.Importer
{
    /// <summary>
    /// Loads and saves the symbol sections of Fupla diagrams and templates.
    /// </summary>
    public class FuplaImporter
    {
        private const string ResourceFormat = "{ID}\t{FullName}\t{Type}\t{Expression}\t{ScopeID}\t{Size}\t{Comment}\t{BlockID}\t{Hidden}\t{Tags}\t{ModuleID}";
        private const string DbItemFormat = "{SymbolID}\t{Index}\t{InitValue}\t{Comment}";
        private const string TextFormat = "{ID}\t{TextFormat}\t{InitValue}";

        /// <summary>Adds the symbols of a RESOURCES section; returns how many were added.</summary>
        public int LoadResources(Dictionary<string, string> keyValues, SymbolDataBase symbolDb)
        {
            return Load(keyValues, ResourceFormat, ((Symbols)symbolDb.GetDataSet()).SymbolTable,
                values => symbolDb.InsertValues(values, false) != 0);
        }

        /// <summary>Adds the table items of a DBCONTENTS section; returns how many were added.</summary>
        public int LoadDbContents(Dictionary<string, string> keyValues, SymbolDataBase symbolDb)
        {
            var table = ((Symbols)symbolDb.GetDataSet()).DBItemTable;
            return Load(keyValues, DbItemFormat, table,
                values => symbolDb.AddItemValues(values) == 0);
        }

        /// <summary>Sets text format and initial values from a TEXTCONTENTS section; returns how many symbols were set.</summary>
        public int LoadTextContents(Dictionary<string, string> keyValues, SymbolDataBase symbolDb)
        {
            return Load(keyValues, TextFormat, ((Symbols)symbolDb.GetDataSet()).SymbolTable, values =>
            {
                string idText;
                int id;
                return values.Remove("ID", out idText) && int.TryParse(idText, out id) && symbolDb.SetSymbolValues(id, values);
            });
        }

        /// <summary>Writes the symbols not marked deleted (nothing when there are none).</summary>
        public void SaveResources(SymbolDataBase symbolDb, ref Dictionary<string, string> keyValues) =>
            Save(((Symbols)symbolDb.GetDataSet()).SymbolTable.Select("Deleted = 0", "SORTINDEX"), ResourceFormat, "HSYM", keyValues);

        /// <summary>Writes the table items of the symbols not marked deleted.</summary>
        public void SaveDbContent(SymbolDataBase symbolDb, ref Dictionary<string, string> keyValues)
        {
            var data = (Symbols)symbolDb.GetDataSet();
            var live = new HashSet<int>(data.SymbolTable.Select("Deleted = 0").Select(r => (int)r["ID"]));
            var rows = data.DBItemTable.Select(string.Empty, "SymbolID, [Index]").Where(r => live.Contains((int)r["SymbolID"]));
            Save(rows, DbItemFormat, "DBITEM", keyValues);
        }

        /// <summary>Writes text format and initial values of the symbols having them.</summary>
        public void SaveTextContent(SymbolDataBase symbolDb, ref Dictionary<string, string> keyValues)
        {
            var rows = ((Symbols)symbolDb.GetDataSet()).SymbolTable.Select("Deleted = 0 AND (TextFormat <> 0 OR InitValue <> '')", "SORTINDEX ASC");
            Save(rows, TextFormat, "TEXT", keyValues);
        }

        private static int Load(Dictionary<string, string> keyValues, string defaultFormat, DataTable table, Func<Dictionary<string, string>, bool> add)
        {
            if (keyValues == null)
            {
                return 0;
            }
            string format;
            var tpl = RowTemplate.Parse(keyValues.TryGetValue("Format", out format) ? format : defaultFormat, table);
            var rows = keyValues.Select(kv => new { kv.Value, Match = Regex.Match(kv.Key, @"^(\D*)(\d+)$") })
                .Where(x => x.Match.Success && !string.IsNullOrEmpty(x.Value))
                .OrderBy(x => x.Match.Groups[1].Value, StringComparer.Ordinal)
                .ThenBy(x => long.Parse(x.Match.Groups[2].Value, CultureInfo.InvariantCulture));
            int count = 0;
            foreach (var row in rows)
            {
                var values = tpl.Split(row.Value).ToDictionary(kv => kv.Key, kv => Unescape(kv.Value), StringComparer.OrdinalIgnoreCase);
                count += add(values) ? 1 : 0;
            }
            return count;
        }

        private static void Save(IEnumerable<DataRow> rows, string format, string keyPrefix, Dictionary<string, string> keyValues)
        {
            RowTemplate tpl = null;
            int n = 0;
            foreach (var row in rows)
            {
                if (tpl == null)
                {
                    tpl = RowTemplate.Parse(format, row.Table);
                    keyValues["Format"] = format;
                }
                keyValues[keyPrefix + n++] = tpl.Render(c => Escape(SymbolDataBase.Value(row, c)));
            }
        }

        private static string Escape(string value) => value.Replace("%", "%25").Replace("\t", "%09").Replace("\r", "%0D").Replace("\n", "%0A");

        private static string Unescape(string value) =>
            Regex.Replace(value, "%(25|09|0[AaDd])", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
    }

    /// <summary>
    /// Reads a plain symbol list file (format in the file header) into a symbol database.
    /// </summary>
    public class PcdImporter
    {
        /// <summary>Adds the symbols of the file (names already present are skipped); returns how many were added, -1 when the file is missing.</summary>
        public int OpenFile(string path, SymbolDataBase symbolDb)
        {
            if (!File.Exists(path))
            {
                return -1;
            }
            int count = 0;
            foreach (string raw in File.ReadLines(path, Encoding.UTF8))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#") || line.StartsWith("//"))
                {
                    continue;
                }
                string[] fields = line.Contains('\t') ? line.Split('\t') : line.Split((char[])null, 4, StringSplitOptions.RemoveEmptyEntries);
                var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    ["FullName"] = fields[0].Trim(),
                    ["Type"] = fields.Length > 1 ? fields[1].Trim() : string.Empty,
                    ["Expression"] = fields.Length > 2 ? fields[2].Trim() : string.Empty,
                    ["Comment"] = fields.Length > 3 ? fields[3].Trim().TrimStart(';').TrimStart() : string.Empty,
                    ["ScopeID"] = fields.Length > 4 && fields[4].Trim().Length > 0 ? fields[4].Trim() : "0"
                };
                count += symbolDb.InsertValues(values, true) != 0 ? 1 : 0;
            }
            return count;
        }
    }
}
