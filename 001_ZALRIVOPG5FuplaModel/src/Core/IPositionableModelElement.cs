using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
	/// <summary>
	/// Definisce come le classi del modello Core esprimano il concetto di essere posizionabili a partire dal concetto
	/// di elemento posizionabile.
	/// </summary>
	public interface IPositionableModelElement : IPositionable, IMoveable, IDisplayableModelElement
	{
		/// <summary>
		/// Sets an absolute position, unlike ShiftPosition, which takes a relative offset.
		/// </summary>
		void SetPosition( Point position );

		/// <summary>
		/// Carries only the element id, so a handler that needs the new coordinates must read
		/// Position itself.
		/// </summary>
		event MovedPositionEventHandler MovedPosition;
	}

	/// <summary>
	/// Notifica che un elemento ha modificato la sua posizione su un piano.
	/// </summary>
	/// <param name="elementId"></param>
	public delegate void MovedPositionEventHandler( FuplaId elementId );
}
