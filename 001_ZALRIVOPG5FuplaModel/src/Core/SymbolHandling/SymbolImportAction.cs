namespace ZALRIVO.PG5.Fupla.Model.Core.SymbolHandling
{
	/// <summary>
	/// Definisce l'azione di importazione associabile ad un simbolo referenziato in un container.
	/// </summary>
	public enum SymbolImportAction
	{
		/// <summary>
		/// Undefined comes first, so it is the default value until an action is assigned.
		/// </summary>
		Undefined, 
		AddSymbol, 
		KeepSymbol, 
		OverwriteSymbol,
		OverwriteSymbolComment
	}
}
