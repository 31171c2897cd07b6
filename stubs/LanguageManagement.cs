// Stand-in for the language management component (ElveRo.PG5.LanguageManagement): reads a
// translation file made of INI-style "[Section]" headers and "key=value" lines (text before the
// first '=' is the key; lines starting with ';' or '#' are comments; keys are case-sensitive).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ElveRo.PG5.LanguageManagement
{
    /// <summary>
    /// Translated texts of one translation file, by section and key.
    /// </summary>
    public class LanguageManager
    {
        private readonly Dictionary<string, Dictionary<string, string>> _sections = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Reads <paramref name="languageFile"/> (relative names are taken from the folder the
        /// assembly runs from); a missing file gives an empty manager.
        /// </summary>
        public LanguageManager(string languageFile)
        {
            if (string.IsNullOrEmpty(languageFile))
            {
                return;
            }
            string path = Path.IsPathRooted(languageFile) ? languageFile : Path.Combine(AppContext.BaseDirectory, languageFile);
            if (!File.Exists(path))
            {
                return;
            }
            Dictionary<string, string> section = null;
            foreach (string raw in File.ReadLines(path, Encoding.UTF8))
            {
                string line = raw.Trim();
                int equal = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    string name = line.Substring(1, line.Length - 2).Trim();
                    if (!_sections.TryGetValue(name, out section))
                    {
                        section = new Dictionary<string, string>();
                        _sections.Add(name, section);
                    }
                }
                else if (section != null && equal > 0 && !line.StartsWith(";") && !line.StartsWith("#"))
                {
                    section[line.Substring(0, equal).Trim()] = line.Substring(equal + 1).Trim();
                }
            }
        }

        /// <summary>The text of <paramref name="key"/> in <paramref name="section"/>, or the key itself when missing.</summary>
        public string GetText(string section, string key)
        {
            Dictionary<string, string> texts;
            string text;
            if (section != null && key != null && _sections.TryGetValue(section, out texts) && texts.TryGetValue(key, out text))
            {
                return text;
            }
            return key;
        }
    }
}
