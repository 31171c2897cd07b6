using System.Collections.Generic;
using System.IO;
using System.Text;

using ZALRIVO.PG5.Fupla.Services.ReportHandling;

namespace ZALRIVO.PG5.Fupla.Services.Serialization
{
    /// <summary>
    /// An INI-style text read from a file or a string: "[name]" lines open a section, "key=value"
    /// lines (split at the first '=') fill it. Lines starting with "//" and lines outside a section
    /// are text lines. A missing file has no content and is not visited.
    /// </summary>
    public class IniFile
    {
        private readonly ReaderType _type;
        private readonly string _source;
        private readonly int _codePage;

        static IniFile()
        {
            Encoding.RegisterProvider( CodePagesEncodingProvider.Instance );
        }

        public IniFile( ReaderType type, string source )
            : this( type, source, 0, null )
        {
        }

        /// <param name="type">Whether source is a file path or the text itself</param>
        /// <param name="source">The file path or the text</param>
        /// <param name="codePage">Code page of the file; 0 for the default (UTF-8)</param>
        /// <param name="reportSender">Receives the reports of the visitors (unused by the reader)</param>
        public IniFile( ReaderType type, string source, int codePage, IReportSender reportSender )
        {
            _type = type;
            _source = source;
            _codePage = codePage;
        }

        /// <summary>
        /// Reads the text and drives the visitor through it.
        /// </summary>
        public void Accept( IIniFileVisitor visitor )
        {
            string text;
            if ( _type == ReaderType.File ) {
                if ( !File.Exists( _source ) ) {
                    return;
                }
                text = _codePage == 0 ? File.ReadAllText( _source ) : File.ReadAllText( _source, Encoding.GetEncoding( _codePage ) );
            }
            else {
                text = _source ?? string.Empty;
            }

            visitor.VisitBegin( _type == ReaderType.File ? _source : string.Empty );
            string section = null;
            Dictionary<string, string> keyValues = null;
            using ( StringReader reader = new StringReader( text ) ) {
                string line;
                while ( ( line = reader.ReadLine() ) != null ) {
                    string trimmed = line.Trim();
                    int equal = line.IndexOf( '=' );
                    if ( trimmed.StartsWith( "[" ) && trimmed.EndsWith( "]" ) ) {
                        if ( section != null ) {
                            visitor.VisitSection( section, keyValues );
                        }
                        section = trimmed.Substring( 1, trimmed.Length - 2 );
                        keyValues = new Dictionary<string, string>();
                    }
                    else if ( section != null && equal > 0 && !trimmed.StartsWith( "//" ) ) {
                        keyValues[line.Substring( 0, equal ).Trim()] = line.Substring( equal + 1 );
                    }
                    else if ( trimmed.StartsWith( "//" ) || section == null ) {
                        if ( section != null ) {
                            visitor.VisitSection( section, keyValues );
                            section = null;
                        }
                        if ( visitor.VisitTextLines ) {
                            visitor.VisitTextLine( line );
                        }
                    }
                }
            }
            if ( section != null ) {
                visitor.VisitSection( section, keyValues );
            }
            visitor.VisitEnd();
        }
    }
}
