namespace ZALRIVO.PG5.Fupla.Model.Core.Serialization
{
	/// <summary>
	/// Definisce le caratteristiche di una potenziale sorgente di dati atta a supportare la visita attraverso un visitatore
	/// del modello Fupla.
	/// </summary>
	public interface IVisitableFuplaModel
	{
		void Accept(IFuplaModelVisitor visitor);
		/// <summary>
		/// Tells visitors whether this source is internal to the model.
		/// </summary>
		bool IsModelInternal { get; }
	}
}
