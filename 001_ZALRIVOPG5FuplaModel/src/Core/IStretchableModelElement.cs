using ZALRIVO.PG5.Fupla.Services;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
	/// <summary>
	/// Definisce come un oggetto di modello possa cambiare di dimensione attraverso un comportamento 
	/// di allungamento o ritiro, comportamento tipico dei box di FBoxModel.
	/// </summary>
	public interface IStretchableModelElement : IDisplayableModelElement
	{
		/// <summary>
		/// The bool result tells whether the size actually changed, so a caller can skip redrawing
		/// on a refused stretch.
		/// </summary>
		bool Stretch( bool increase );
		/// <summary>
		/// Carries only the element id; the new size must be read back from the element.
		/// </summary>
		event StretchedEventHandler Stretched;
	}

	/// <summary>
	/// Notifica che un elemento è stato allungato/contratto.
	/// </summary>
	/// <param name="elementId"></param>
	public delegate void StretchedEventHandler( FuplaId elementId );
}
