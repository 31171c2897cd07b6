namespace ZALRIVO.PG5.Fupla.Model.Core.IdAllocators
{
	/// <summary>
	/// Fornisce la capacità di propagare un oggetto gestore di ID.
	/// </summary>
	public interface IMacroIdContainer
	{
		void SetMacroIdAllocator(IMacroIdAllocator macroIdAllocator);

		/// <summary>
		/// add true registers this container's macro id references and false releases them, which
		/// keeps the counts symmetric.
		/// </summary>
		void UpdateMacroIdReferences(bool add);
	} 
}
