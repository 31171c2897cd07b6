using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
	/// <summary>
	/// Definisce come le classi del modello Core esprimano il concetto di avere una superficie.
	/// 
	/// Sono elementi dotati di superficie quegli elementi che occupano un porzione del piano, il loro rettangolo
	/// di ingombro deve essere fornito attraverso questa interfaccia.
	/// </summary>
	public interface ISurfaceModelElement : IPositionableModelElement
	{
		/// <summary>
		/// Width and Height are unsigned, so a surface can never report a negative size.
		/// </summary>
		uint Width { get; }
		uint Height { get; }

		/// <summary>
		/// Gives the area the element occupies on the plane, which is the footprint it must supply
		/// through this interface.
		/// </summary>
		Rect BoundingRect { get; }
	}
}
