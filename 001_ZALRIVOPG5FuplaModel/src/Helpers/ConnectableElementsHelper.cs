using System.Collections.Generic;
using System.Linq;
using ZALRIVO.PG5.Fupla.Model.Core;

namespace ZALRIVO.PG5.Fupla.Model.Helpers
{
	public class ConnectableElementsHelper
	{
        

		#region Méthodes statiques

        /// <summary>
        /// Returns a list of all lines connected to a connectable element
        /// </summary>
        /// <param name="connectableElt">Element to get the lines from</param>
        public static List<Line> GetConnectedLines(IConnectableModelElement connectableElt)
        {
            var list = new List<Line>();

            // A line that touches two connection points of the same element is added twice, since
            // no duplicates are removed.
            foreach (var point in connectableElt.ConnectionPoints)
            {
                foreach (var elt in point.ConnectedElements)
                {
                    if (elt is Line)
                        list.Add((Line)elt);
                }
            }
            return list;
        }




		#endregion

    }
}
