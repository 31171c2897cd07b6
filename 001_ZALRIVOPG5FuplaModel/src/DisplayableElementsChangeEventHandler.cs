/*
 * Reports display changes as an id-to-ChangeType map; None equals Update (both zero).
 */
using System.Collections.Generic;
using ZALRIVO.PG5.Fupla.Services;

namespace ZALRIVO.PG5.Fupla.Model
{
	public enum ChangeType
	{
		Update = 0,
		None = Update,
		Add,
		Delete,
		GraphicUpdate
	}

	public delegate void DisplayableElementsChangeEventHandler(IDictionary<FuplaId, ChangeType> changes);
}
