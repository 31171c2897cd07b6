using ElveRo.PG5.SymbolDB;

namespace ZALRIVO.PG5.Fupla.Model.Core.Serialization
{
	/// <summary>
	/// Definisce il concetto di visitatore di elementi del modello Fupla.
	/// Si tratta di un concetto mutuato dal pattern di visitazione che consente di 
	/// definire un algoritmo di manipolazione degli elementi del modello usando la definizione
	/// dell'algoritmo di visita e la doppia chiamata.
	/// </summary>
	public interface IFuplaModelVisitor
	{
		/// <summary>
		/// There is one overload for each header kind, so the concrete header type picks the
		/// overload at compile time.
		/// </summary>
		void VisitHeader(FuplaFileHeader header);
		void VisitHeader(TemplateFileHeader header);
		/// <summary>
		/// Each Begin and End pair brackets the calls for one kind of element, so a visitor can
		/// open and close a section around them.
		/// </summary>
		void VisitBlocksBegin();
		void VisitBlock(FuplaBlock block);
		void VisitBlocksEnd();
		void VisitPagesBegin();
		void VisitPage(FuplaPage page);
		void VisitPagesEnd();
		void VisitCommentsBegin();
		void VisitComment(Comment comment);
		void VisitCommentsEnd();
		void VisitConnectorsBegin();
		void VisitConnector(Connector connector);
		void VisitConnectorsEnd();
		void VisitFBoxesBegin();
		void VisitFBox(FBox fBox);
		void VisitFBoxesEnd();
		void VisitLinesBegin();
		void VisitLine(Line line);
		void VisitLinesEnd();
		void VisitNetworksBegin();
		void VisitNetwork(Network network);
		void VisitNetworksEnd();
		void VisitResourcesBegin();
		/// <summary>
		/// Symbols come through the symbol database as a whole, while network labels come one
		/// reference at a time.
		/// </summary>
		void VisitSymbolResources(SymbolDataBase symbolDataBase);
		void VisitNetworkLabelResource( ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling.NetworkLabelReference labelRef );
		void VisitResourcesEnd();
		/// <summary>
		/// DB, text and tag content each take the whole symbol database and sit outside the
		/// resource brackets.
		/// </summary>
		void VisitDbContent(SymbolDataBase symbolDataBase);
		void VisitTextContent(SymbolDataBase symbolDataBase);
		void VisitTagContent(SymbolDataBase symbolDataBase);
		void VisitProbesBegin();
		void VisitProbe(Probe probe);
		void VisitProbesEnd();
	} 
}
