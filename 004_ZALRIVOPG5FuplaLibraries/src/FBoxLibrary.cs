using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALRIVO.PG5.Fupla.Libraries
{
    /// <summary>
    /// The FBox libraries known to the editor, filled with AddLibrary. A macro (name case
    /// ignored) is answered for by the first library added that holds it.
    /// </summary>
    public class LibraryManager
    {
        private readonly List<FBoxLibrary> _libraries = new List<FBoxLibrary>();

        /// <summary>
        /// Set by whoever fills the manager while it does so.
        /// </summary>
        public bool LoadingLibraries { get; set; }

        public void AddLibrary(FBoxLibrary library)
        {
            _libraries.Add(library);
        }

        /// <summary>
        /// The library that holds the macro, or null.
        /// </summary>
        public FBoxLibrary GetLibOfMacro(string macroName)
        {
            return _libraries.FirstOrDefault(lib => lib.GetFBoxFromMacro(macroName) != null);
        }

        /// <summary>
        /// The library's type of the macro, or null.
        /// </summary>
        public FBoxType GetFBoxType(string macroName)
        {
            FBoxLibrary library = GetLibOfMacro(macroName);
            return library != null ? library.GetFBoxFromMacro(macroName) : null;
        }

        /// <summary>
        /// The type to use for a diagram box's type: the library's type of the macro when it has
        /// the same version, otherwise a new clone of the box's type; null for a null type.
        /// </summary>
        public FBoxType CreateOrGetFBoxType(FBoxType fboxType)
        {
            if (fboxType == null)
                return null;
            FBoxType libraryType = GetFBoxType(fboxType.MacroName);
            return libraryType != null && libraryType.Version.Equals(fboxType.Version) ? libraryType : (FBoxType)fboxType.Clone();
        }
    }

    /// <summary>
    /// A library of FBox types, one per macro name (case ignored), each with its release status.
    /// </summary>
    public class FBoxLibrary
    {
        private readonly Dictionary<string, Tuple<FBoxType, FBoxStatus>> _macros =
            new Dictionary<string, Tuple<FBoxType, FBoxStatus>>(StringComparer.OrdinalIgnoreCase);

        /// <param name="fileName">The full path of the library's file</param>
        public FBoxLibrary(string libId, string displayName, string version, string fileName)
        {
            LibId = libId;
            DisplayName = displayName;
            Version = version;
            FileName = fileName;
        }

        public string LibId { get; }
        public string DisplayName { get; }
        public string Version { get; }
        public string FileName { get; }

        /// <summary>
        /// Adds a type under its macro name, in place of any type of that name.
        /// </summary>
        public void AddFBoxType(FBoxType fboxType, FBoxStatus status)
        {
            _macros[fboxType.MacroName] = Tuple.Create(fboxType, status);
        }

        /// <summary>
        /// The type of the macro, or null.
        /// </summary>
        public FBoxType GetFBoxFromMacro(string macroName)
        {
            FBoxType fboxType;
            GetMacroStatus(macroName, out fboxType);
            return fboxType;
        }

        /// <summary>
        /// The status of the macro and its type; Unavailable and null when the library does not hold it.
        /// </summary>
        public FBoxStatus GetMacroStatus(string macroName, out FBoxType fboxType)
        {
            Tuple<FBoxType, FBoxStatus> macro = null;
            bool found = macroName != null && _macros.TryGetValue(macroName, out macro);
            fboxType = found ? macro.Item1 : null;
            return found ? macro.Item2 : FBoxStatus.Unavailable;
        }
    }

    /// <summary>
    /// The release status of a macro in its library; None when the library gives none.
    /// </summary>
    public enum FBoxStatus
    {
        None,
        Released,
        Beta,
        Unavailable
    }

    /// <summary>
    /// A family of FBox types.
    /// </summary>
    public class FBoxFamily
    {
        public FBoxFamily(string displayName)
        {
            DisplayName = displayName;
        }

        public string DisplayName { get; }
    }

    /// <summary>
    /// A program version "major.minor.build", such as "2.2.140"; a missing or unreadable part is 0.
    /// </summary>
    public class ObjVersion
    {
        public ObjVersion(string pg5Version)
        {
            uint[] parts = (pg5Version ?? string.Empty).Split('.')
                .Select(part => { uint value; return uint.TryParse(part.Trim(), out value) ? value : 0u; })
                .Concat(new uint[3]).ToArray();
            Major = parts[0];
            Minor = parts[1];
            Build = parts[2];
        }

        public uint Major { get; }
        public uint Minor { get; }
        public uint Build { get; }
    }
}
