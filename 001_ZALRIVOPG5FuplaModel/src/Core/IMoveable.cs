using ZALRIVO.PG5.Fupla.Services.BasicTypes;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
	/// <summary>
	/// Definisce come le classi del modello Core esprimano il concetto di muoversi.
	/// 
	/// Tipicamente una posizione relativa è rappresentata solamente da un cambio dei valori delle coordinate del punto
	/// del piano associato come posizione. La classe che implementa il cambiamento può anche esprimere che questo 
	/// cambiamento può provocare l'effetto di aggiornare la posizione di elementi figlio dell'oggetto modello.
	/// </summary>
	public interface IMoveable
	{
		/// <summary>
		/// The offset is added to the current position rather than replacing it. With
		/// shiftChildElements false, only this element moves and its children keep their
		/// coordinates.
		/// </summary>
		void ShiftPosition(Point offset, bool shiftChildElements);
	} 
}
