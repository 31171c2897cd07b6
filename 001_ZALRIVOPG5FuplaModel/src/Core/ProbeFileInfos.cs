/*
 * Carries the id of the current page, set once at construction.
 */
using ZALRIVO.PG5.Fupla.Services;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
	public class ProbeFileInfos
	{
		public FuplaId CurrentPageId { get; private set; }
		
		public ProbeFileInfos(FuplaId currentPageId)
		{
			CurrentPageId = currentPageId;
		}
	}
}
