using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;

namespace ZALRIVO.PG5.Fupla.Model.Core.SymbolHandling
{
	/// <summary>
	/// Class représentant l'information de comparaison d'un symbole 
	/// </summary>
	public class SymbolComparisonInfo
	{
		/// <summary>
		/// Symbole dont l'existence était recherchée
		/// </summary>
		public SymbolInfo SearchedSymbol { get; private set; }

		/// <summary>
		/// Symbole trouvé (null si le symbole recherché n'est pas trouvé)
		/// </summary>
		public SymbolInfo FoundSymbol { get; private set; }

		/// <summary>
		/// Etat de la comparaison
		/// </summary>
		public SymbolComparisonStatus Status { get; private set; }

		/// <summary>
		/// Constructeur
		/// </summary>
		public SymbolComparisonInfo( SymbolInfo searchedSymbol, SymbolComparisonStatus status )
		{
			// FoundSymbol stays null with this constructor, meaning no matching symbol was found.
			SearchedSymbol = searchedSymbol;
			Status = status;
		}

		/// <summary>
		/// Constructeur
		/// </summary>
		public SymbolComparisonInfo( SymbolInfo searchedSymbol, SymbolInfo foundSymbol, SymbolComparisonStatus status )
			: this( searchedSymbol, status )
		{
			FoundSymbol = foundSymbol;
		}
	}

	/// <summary>
	/// Class représentant l'information d'import d'un symbole
	/// </summary>
	public class SymbolImportInfo
	{
		/// <summary>
		/// Symbole localisé dans la librairie importée
		/// </summary>
		public SymbolInfo ImportedSymbol { get; private set; }

		/// <summary>
		/// Symbole (standard ou spécifique à une fonction)
		/// existant dans la fupla courante dont l'information était recherchée
		/// </summary>
		public SymbolInfo ExistingSymbol { get; private set; }

		/// <summary>
		/// Action dans la fupla courante
		/// </summary>
		public SymbolImportAction Action { get; private set; }

		/// <summary>
		/// ID du symbole créé, lors de l'import dans la page courante (0 si rien de créé)
		/// </summary>
		public int CreatedSymbolId { get; set; }

		/// <summary>
		/// Constructeur
		/// </summary>
		public SymbolImportInfo( SymbolInfo importedSymbol, SymbolInfo existingSymbol, SymbolImportAction action )
		{
			// The existing symbol may be either a standard one or one specific to a function in
			// the current fupla.
			ImportedSymbol = importedSymbol;
			ExistingSymbol = existingSymbol;
			Action = action;
			// Zero means no symbol was created; a caller sets the real id after the import.
			CreatedSymbolId = 0;
		}
	}
}
