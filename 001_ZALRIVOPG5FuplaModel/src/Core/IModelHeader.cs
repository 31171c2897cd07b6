namespace ZALRIVO.PG5.Fupla.Model.Core
{
	/// <summary>
	/// Definisce le proprietà e le informazioni comuni a tutti gli header dei modelli FUPLA.
	/// 
	/// Le classi di modello che implementano questa interfaccia permettono la visita della corrispondente
	/// informazione di header da parte degli oggetti di tipo <see cref="ZALRIVO.PG5.Fupla.Model.Core.Serialization.IFuplaModelVisitor"/>
	/// attraverso i metodi <c>VisitHeader</c>.
	/// 
	/// Le interfacce derivate da <see cref="ZALRIVO.PG5.Fupla.Model.Core.IModelHeader"/> forniscono ulteriori proprietà 
	/// delle informazioni di header, che dovranno essere implementate dalle classi deputate a rappresentare i 
	/// relativi modelli per ogni ulteriore caratteristica disponibile.
	/// </summary>
	public interface IModelHeader {
		/// <summary>
		/// Every member is a read-write property, so one header object can be filled while loading
		/// and read back by a visitor while saving.
		/// </summary>
		int FileFormatVersion { get; set; }
		int CompilerVersion { get; set; }
		string PG5Version { get; set; }
		bool LogOnlineChanges { get; set; }
		/// <summary>
		/// Kept as an int so the header can hold whatever text encoding number the file carries; no
		/// range is checked at this level.
		/// </summary>
		int CodePage { get; set; }
		string Author { get; set; }
		string ModuleVersion { get; set; }
		string Comment { get; set; }
	} 
}
