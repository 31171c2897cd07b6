namespace ZALRIVO.PG5.Fupla.Model.Core
{
	/// <summary>
	/// Definisce le possibili strategie di allocazione degli ID di macro.
	/// </summary>
	public enum MacroIdAllocationStrategy
	{
		/// <summary>
		/// The explicit values 0, 1 and 2 make DefaultNew the default value of this enum.
		/// </summary>
		DefaultNew = 0,
		Copy = 1,
		Reuse = 2
	}
}
