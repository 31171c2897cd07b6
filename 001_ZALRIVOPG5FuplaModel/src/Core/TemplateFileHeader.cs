using System;
using System.Diagnostics.CodeAnalysis;
using ZALRIVO.PG5.Fupla.Model.Core.Serialization;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.ProbeFileValues;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
	/// <summary>
	/// Représente l'en-tête d'un fichier de template
	/// </summary>
	public class TemplateFileHeader : IModelHeader
	{
		/// <summary>
		/// version de format de fichier
		/// </summary>
		public int FileFormatVersion { get; set; }

		/// <summary>
		/// Version de compilateur
		/// </summary>
		public int CompilerVersion { get; set; }

		/// <summary>
		/// Version de PG5
		/// </summary>
		[SuppressMessage( "Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "5" )]
		public string PG5Version { get; set; }

		/// <summary>
		/// Indicateur de log des changements en ligne
		/// </summary>
		public bool LogOnlineChanges { get; set; }

		/// <summary>
		/// page de code ANSI
		/// </summary>
		public int CodePage { get; set; }

		/// <summary>
		/// Auteur de la fupla
		/// </summary>
		public string Author { get; set; }

		/// <summary>
		/// Version de la fupla
		/// </summary>
		public string ModuleVersion { get; set; }

		/// <summary>
		/// Commentaire sur le module
		/// </summary>
		public string Comment { get; set; }

		/// <summary>
		/// Identifiant de fichier
		/// </summary>
		public int FileId { get; private set; }

		/// <summary>
		/// Sérialisation/desérialisation de l'en-tête d'un fichier de templates
		/// </summary>
		public class TemplateFileHeaderFormatter
		{
			/// <summary>
			/// Séparateurs pour la première ligne
			/// </summary>
			static string[] _separators = new string[] { "//", " ", "-" };

			/// <summary>
			/// sérialiser un header de fichier de template B6OP
			/// </summary>
			/// <param name="source">le header source</param>
			/// <returns>la chaîne formatée</returns>
			public static string Serialize( object source )
			{
				TemplateFileHeader header = source as TemplateFileHeader;

				if( header == null )
				{
					return string.Empty;
				}

				// Fields are separated by " - " so that Deserialize can split them again on spaces
				// and dashes.
				string formattedHeader = string.Format( "//IF:{0} - CP:{1} - FV:{2}",
					header.FileFormatVersion, header.CodePage, header.PG5Version );

				// The ID field is written only when non-zero, so a header read without ID writes
				// back without it.
				if( header.FileId != 0 )
				{
					formattedHeader += string.Format( " - ID:{0}", header.FileId );
				}

				return formattedHeader;
			}

			/// <summary>
			/// déserialiser un header de fichier de template
			/// </summary>
			/// <param name="inputLine">le contenu à désérialiser</param>
			/// <param name="target">le header à remplir</param>	
			public static void Deserialize( string inputLine, object target )
			{
				TemplateFileHeader header = target as TemplateFileHeader;

				if( header == null )
				{
					return;
				}

				// Splitting on "//", space and "-" also splits any value that contains them, so
				// such a PG5 version reads back only up to the first separator.
				string[] values = inputLine.Split( _separators, StringSplitOptions.RemoveEmptyEntries );

				foreach( var val in values )
				{
					// Splitting at the first colon only keeps any colons in the value part.
					string[] keyPair = val.Split( new[] { ':' }, 2 );

					if( keyPair.Length == 2 )     // <Key>:<Value>
					{
						int val1;
						switch( keyPair[0] )
						{
						case "IF":
							// A value that does not parse leaves the previous field unchanged, and
							// the loop continues with the next pair.
							if( !int.TryParse( keyPair[1], out val1 ) )
							{
								continue;
							}
							header.FileFormatVersion = val1;
							break;
						case "CP":
							if( !int.TryParse( keyPair[1], out val1 ) )
							{
								continue;
							}
							header.CodePage = val1;
							break;

						case "FV":
							header.PG5Version = keyPair[1];
							break;
						case "ID":
							// A missing or unreadable ID keeps FileId at its current value, zero
							// on a new header.
							if( int.TryParse( keyPair[1], out val1 ) ) // Optional
							{
								header.FileId = val1;
							}

							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Accepter le visiteur pour la sérialisation d'un modèle
		/// </summary>
		public void Accept( IFuplaModelVisitor visitor )
		{
			visitor.VisitHeader( this );
		}

		/// <summary>
		/// Retourne vrai si l'élément est destiné à un usage interne du modèle
		/// </summary>
		public bool IsModelInternal
		{
			get
			{
				return false;
			}
		}
	}
}
