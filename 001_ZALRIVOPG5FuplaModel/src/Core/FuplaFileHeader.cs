/*
 * Maps the fields of a Fupla file header to and from the key/value pairs of an INI section named
 * FILEHEADER. A writer visiting the model reaches the header through Accept. The nested
 * formatter's Serialize turns the header into pairs, and its Deserialize fills a header back from
 * parsed pairs. The macro ID is not stored on the header: writing asks the model for its highest
 * allocated macro ID, and reading hands the stored number to the allocator in the reading context.
 */
using ZALRIVO.PG5.Fupla.Model.Core.Serialization;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.Helpers;
using ZALRIVO.PG5.Fupla.Services.Serialization;

namespace ZALRIVO.PG5.Fupla.Model.Core {
    public class FuplaFileHeader : IModelHeader, IVisitableFuplaModel {
        public int FileFormatVersion { get; set; }
        public int CompilerVersion { get; set; }
        public string PG5Version { get; set; }
        public bool LogOnlineChanges { get; set; }
        public int CodePage { get; set; }
        public string Author { get; set; }
        public string ModuleVersion { get; set; }
        public string Comment { get; set; }

        /// <summary>
        /// These flags have private setters, so outside code cannot change them; only the nested
        /// formatter can assign them while deserializing, since a nested class can reach private
        /// members of its enclosing class.
        /// </summary>
        public bool BuesConverted { get; private set; }
        public bool VisiPlusGenerated { get; private set; }
        public int ProjectCrc { get; private set; }
        
        public bool UpdateGlobalSymbols { get; private set; }
        public bool DownloadInRun { get; private set; }

        #region IVisitableFuplaModel Members

        /// <summary>
        /// Double dispatch: the visitor's VisitHeader receives this header, which is how the INI
        /// writer's header override gets called.
        /// </summary>
        public void Accept(IFuplaModelVisitor visitor) {
            visitor.VisitHeader(this);
        }

        #endregion

        #region IModelHeader Members

        public bool IsModelInternal {
            get { return false; }
        }

        #endregion

        public class FuplaFileHeaderFormatter : IIniFormatter {
            #region IIniFormatter Members

            public void Serialize(object source, out string sectionName, System.Collections.Generic.Dictionary<string, string> keyValues, object context) {
                // Assigned before the type checks because an out parameter must be set on every
                // return path; with a bad source or context the section name is still set but
                // keyValues stays untouched.
                sectionName = "FILEHEADER";

                FuplaFileHeader fileHeader = source as FuplaFileHeader;
                if(fileHeader == null) {
                    return;
                }

                // The context must be the model itself because the MacroID value comes from the
                // model rather than from the header.
                IFuplaModel model = context as IFuplaModel;
                if(model == null) {
                    return;
                }

                // Dictionary.Add throws on an existing key, so keyValues must arrive without any
                // of these keys.
                keyValues.Add("Version", IniFileDataHelper.GetString(fileHeader.FileFormatVersion));
                keyValues.Add("Compiler", IniFileDataHelper.GetString(fileHeader.CompilerVersion));
                keyValues.Add("Bues", IniFileDataHelper.GetString(fileHeader.BuesConverted));
                keyValues.Add("VisiPlus", IniFileDataHelper.GetString(fileHeader.VisiPlusGenerated));
                keyValues.Add("PrjID", IniFileDataHelper.GetString(fileHeader.ProjectCrc));
                keyValues.Add("UpdateGlobals", IniFileDataHelper.GetString(fileHeader.UpdateGlobalSymbols));
                keyValues.Add("DnldInRun", IniFileDataHelper.GetString(fileHeader.DownloadInRun));
                keyValues.Add("AdjustLog", IniFileDataHelper.GetString(fileHeader.LogOnlineChanges));
                keyValues.Add("FuplaVersion", IniFileDataHelper.GetString(fileHeader.PG5Version));
                // CodePage and ModuleVersion are written only when IsDefaultValue rejects their
                // value; every other key here is written whenever the checks above pass.
                if (!IniFileDataHelper.IsDefaultValue(fileHeader.CodePage)) {
                    keyValues.Add("CodePage", IniFileDataHelper.GetString(fileHeader.CodePage));
                }
                keyValues.Add("MacroID", IniFileDataHelper.GetString(model.GetHighestAllocatedMacroId()));
                if (!IniFileDataHelper.IsDefaultValue(fileHeader.ModuleVersion)) {
                    keyValues.Add("ModuleVersion", IniFileDataHelper.GetString(fileHeader.ModuleVersion));
                }
                keyValues.Add("Author", IniFileDataHelper.GetString(fileHeader.Author));
                keyValues.Add("Comment", IniFileDataHelper.GetString(fileHeader.Comment));
            }

            public void Deserialize(string sectionName, System.Collections.Generic.Dictionary<string, string> keyValues, object target, object context) {
                FuplaFileHeader fileHeader = target as FuplaFileHeader;
                if(fileHeader == null) {
                    return;
                }

                // Reading needs an IniContext instead of the model, since the macro ID must reach
                // its MacroIdAllocator; any other context leaves the header unchanged.
                Visitors.BaseFuplaIniFileVisitor.IniContext iniContext = context as Visitors.BaseFuplaIniFileVisitor.IniContext;
                if(iniContext == null) {
                    return;
                }

                fileHeader.FileFormatVersion = IniFileDataHelper.GetValue(keyValues, "Version", 0);
                fileHeader.CompilerVersion = IniFileDataHelper.GetValue(keyValues, "Compiler", 0);
                // The last argument is the fallback handed to GetValue; Bues and UpdateGlobals use
                // true as their fallback, while the other flags use false.
                fileHeader.BuesConverted = IniFileDataHelper.GetValue(keyValues, "Bues", true);
                fileHeader.VisiPlusGenerated = IniFileDataHelper.GetValue(keyValues, "VisiPlus", false);
                fileHeader.ProjectCrc = IniFileDataHelper.GetValue(keyValues, "PrjID", 0);
                fileHeader.UpdateGlobalSymbols = IniFileDataHelper.GetValue(keyValues, "UpdateGlobals", true);
                fileHeader.DownloadInRun = IniFileDataHelper.GetValue(keyValues, "DnldInRun", false);
                fileHeader.LogOnlineChanges = IniFileDataHelper.GetValue(keyValues, "AdjustLog", false);
                fileHeader.PG5Version = IniFileDataHelper.GetValue(keyValues, "FuplaVersion", string.Empty);
                fileHeader.CodePage = IniFileDataHelper.GetValue(keyValues, "CodePage", 0);
                // The call hands the stored MacroID to the allocator, and its return value is not
                // kept on the header.
                iniContext.MacroIdAllocator.GetMacroId(IniFileDataHelper.GetValue(keyValues, "MacroID", 0));
                fileHeader.ModuleVersion = IniFileDataHelper.GetValue(keyValues, "ModuleVersion", "");
                fileHeader.Author = IniFileDataHelper.GetValue(keyValues, "Author", string.Empty);
                fileHeader.Comment = IniFileDataHelper.GetValue(keyValues, "Comment", string.Empty);
            }
            #endregion
        }
    }
}
