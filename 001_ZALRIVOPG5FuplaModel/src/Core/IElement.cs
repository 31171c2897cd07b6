using ZALRIVO.PG5.Fupla.Services;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
	/// <summary>
	/// This is the minimal interface of any modeling element
	/// </summary>
	public interface IElement
	{
		#region Properties

		/// <summary>
		/// Identifies the element across the model.
		/// </summary>
		FuplaId Id { get; }

		#endregion
	}
}
