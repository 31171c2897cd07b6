using ZALRIVO.PG5.Fupla.Services.BasicTypes;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
	/// <summary>
	/// Definisce come le classi del modello possano essere posizionabili su un piano.
	/// </summary>
	public interface IPositionable
	{
		/// <summary>
		/// Read-only here; changes go through SetPosition or ShiftPosition on the derived
		/// interfaces.
		/// </summary>
		Point Position { get; }
	} 
}
