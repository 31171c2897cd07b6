/*
 * Holds the macro conversions that are forbidden during an FBox update, loaded once when the list
 * is constructed. The constructor builds the configuration file path from an application directory
 * and lets a BlackListFileVisitor read the file. The visitor calls AddEntry for each valid entry,
 * and IsConversionAllowed then checks requested conversions against those entries.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.Serialization;

namespace ZALRIVO.PG5.Fupla.Application.FBoxProcess.Update
{
    public class BlackList
    {
        private List<BlackListItem> items = new List<BlackListItem>();

        public BlackList()
        {
            StringBuilder appsPath = new StringBuilder(260);

            ElveRo.PG5.LanverexLib.SPGGetAppsDir(appsPath);
            string blackListFilePath = Path.Combine(appsPath.ToString(), "fupdfbl.cfg");

            BlackListFileVisitor visitor = new BlackListFileVisitor(this);

            // file not found or not any section found are ignored and will just produce an empty blacklist
            IniFile iniFile = new IniFile(ReaderType.File, blackListFilePath);
            iniFile.Accept(visitor);
        }

        public void AddEntry(string oldMacroName, Range oldMacroVersions, string newMacroName, Range newMacroVersions)
        {
            this.items.Add(new BlackListItem(oldMacroName, oldMacroVersions, newMacroName, newMacroVersions));
        }

        /// <summary>
        /// A conversion is refused when any entry matches both macro names, compared ordinally and
        /// ignoring case, and both versions fall within that entry's ranges. For example, an entry
        /// Foo with a range that holds 2 and Bar with a range that holds 5 refuses (foo, 2, BAR,
        /// 5), but allows (foo, 3, BAR, 5) if 3 is outside the old range. With no entries, every
        /// conversion is allowed.
        /// </summary>
        public bool IsConversionAllowed(string oldMacroName, int oldMacroVersion, 
            string newMacroName, int newMacroVersion)
        {
            foreach (BlackListItem item in this.items)
            {
                if (string.Equals(item.OldMacroName, oldMacroName, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(item.NewMacroName, newMacroName, StringComparison.OrdinalIgnoreCase) && 
                    item.OldMacroRange.IsInRange(oldMacroVersion) && item.NewMacroRange.IsInRange(newMacroVersion))
                {
                    // conversion not allowed
                    return false;
                }
            }

            return true;
        }


        private class BlackListItem
        {
            public BlackListItem(string oldMacroName, Range oldMacroVersions, string newMacroName, Range newMacroVersions)
            {
                this.OldMacroName = oldMacroName;
                this.OldMacroRange = oldMacroVersions;

                this.NewMacroName = newMacroName;
                this.NewMacroRange = newMacroVersions;
            }

            public string OldMacroName { get; private set; }
            public Range OldMacroRange { get; private set; }
            public string NewMacroName { get; private set; }
            public Range NewMacroRange { get; private set; }
        }        
    }
}
