using System.Collections.Generic;

namespace ZALRIVO.PG5.Fupla.Services.Serialization
{
    /// <summary>
    /// Receives the content of an INI-style text from <see cref="IniFile.Accept"/>: VisitBegin,
    /// then each section in text order, then VisitEnd.
    /// </summary>
    public interface IIniFileVisitor
    {
        void VisitBegin( string fileName );
        void VisitSection( string section, Dictionary<string, string> keyValues );
        /// <summary>
        /// Receives the comment lines and the lines that belong to no section, when
        /// <see cref="VisitTextLines"/> is set.
        /// </summary>
        void VisitTextLine( string line );
        void VisitEnd();
        bool VisitTextLines { get; }
    }

    /// <summary>
    /// Turns an object into the keys of an INI section and back.
    /// </summary>
    public interface IIniFormatter
    {
        void Serialize( object source, out string sectionName, Dictionary<string, string> keyValues, object context );
        void Deserialize( string sectionName, Dictionary<string, string> keyValues, object target, object context );
    }

    /// <summary>
    /// Where an <see cref="IniFile"/> takes its text from.
    /// </summary>
    public enum ReaderType
    {
        File,
        String
    }
}
