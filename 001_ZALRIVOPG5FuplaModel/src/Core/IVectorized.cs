using System.Collections.Generic;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
	/// <summary>
	/// Definisce come un oggetto del modello Fupla possa contenere informazioni vettoriali 
	/// basate anche su punti interni alla superficie dell'oggetto.
	/// 
	/// Tipico di questi oggetti sono le connessioni proposte da FuplaNetworkModel dove il path ha la funzione 
	/// di delimitazione della connessione in termini di segmenti normali al piano che la contiene.
	/// </summary>
	public interface IVectorized
	{
		/// <summary>
		/// Carries only the element id; subscribers read the new points through EnumeratePath.
		/// </summary>
		event UpdatedPathEventHandler UpdatedPath;
		IEnumerable<Point> EnumeratePath();
		/// <summary>
		/// The bool result tells whether the given points were taken as the new path. The path is
		/// made of segments normal to the plane, so each point is expected to follow that rule.
		/// </summary>
		bool UpdatePath(IEnumerable<Point> points);
	}

	/// <summary>
	/// Notifica un cambiamento di path di un elemento vettoriale.
	/// </summary>
	/// <param name="elementId"></param>
	public delegate void UpdatedPathEventHandler(FuplaId elementId);
}
