/*
 * Fills a BlackList from the sections of a configuration file, read through the IIniFileVisitor
 * callbacks. Only the section named by BLACKLIST_SECTION is used. Each of its values is parsed
 * into an old macro name and version range and a new macro name and version range, then passed to
 * the target list through AddEntry. The begin, text-line and end callbacks do nothing.
 */
using System;
using System.Collections.Generic;

using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.Serialization;

namespace ZALRIVO.PG5.Fupla.Application.FBoxProcess.Update
{
    public class BlackListFileVisitor : IIniFileVisitor
    {
        private const string BLACKLIST_SECTION = "FBOXUPDBLACKLIST";

        private readonly BlackList targetList;

        public BlackListFileVisitor(BlackList targetList)
        {
            this.targetList = targetList;
        }

        public void VisitBegin(string fileName)
        {
            
        }

        public void VisitSection(string section, Dictionary<string, string> keyValues)
        {
            // Section names are compared with ordinal, case-sensitive equality, so a header with
            // different casing is skipped.
            if (section == BLACKLIST_SECTION)
            {
                // Key names are ignored and each value is read on its own.
                foreach (string value in keyValues.Values)
                {
                    string[] list = value.Split(';');
                    // A value must have exactly two ';'-separated parts, such as "X:r1;Y:r2",
                    // which gives old name X with range text r1 and new name Y with range text r2;
                    // any other part count skips the value.
                    if (list.Length == 2)
                    {
                        string oldMacroName = string.Empty;
                        string newMacroName = string.Empty;

                        Range oldMacroRange = null;
                        Range newMacroRange = null;

                        foreach (string pairs in list)
                        {
                            string[] pair = pairs.Split(':');
                            if (pair.Length != 2)
                            {
                                // error in blacklist format
                                break;
                            }
                            else
                            {
                                // The first well-formed pair fills the old macro and the second
                                // fills the new one.
                                if (oldMacroRange == null)
                                {
                                    // read the name and the version of the old macro
                                    oldMacroName = pair[0];
                                    oldMacroRange = Range.CreateRange(pair[1]);
                                }
                                else
                                {
                                    // read the name and the version of the new macro
                                    newMacroName = pair[0];
                                    newMacroRange = Range.CreateRange(pair[1]);
                                }
                            }
                        }

                        // A malformed pair ends the loop early and leaves a range unset, so
                        // nothing is added for that value.
                        if (oldMacroRange != null && newMacroRange != null)
                        {
                            this.targetList.AddEntry(oldMacroName, oldMacroRange, newMacroName, newMacroRange);
                        }
                    }
                }
            }
        }

        public void VisitTextLine(string line)
        {
            
        }

        public void VisitEnd()
        {
            
        }

        public bool VisitTextLines
        {
            get { return false; }
        }
    }
}
