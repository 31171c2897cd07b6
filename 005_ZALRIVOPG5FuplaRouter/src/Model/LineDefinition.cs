using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Services;

namespace ZALRIVO.PG5.Fupla.Router.Model
{
    /// <summary>
    /// A connection still to be drawn: the two connection points a new line must join and the
    /// network the line will belong to. The points are model objects and the routed line refers
    /// to these very objects.
    /// </summary>
    public class LineDefinition
    {
        /// <summary>
        /// Creates the definition of a line from <paramref name="start"/> to <paramref name="end"/>.
        /// </summary>
        /// <param name="networkId">Id of the network the line will be added to</param>
        /// <param name="start">Connection point where the line starts</param>
        /// <param name="end">Connection point where the line ends</param>
        public LineDefinition(FuplaId networkId, ConnectionPoint start, ConnectionPoint end)
        {
            NetworkId = networkId;
            ConnectionStart = start;
            ConnectionEnd = end;
        }

        /// <summary>
        /// Gets the id of the network the line will belong to.
        /// </summary>
        public FuplaId NetworkId { get; private set; }

        /// <summary>
        /// Gets the connection point where the line starts.
        /// </summary>
        public ConnectionPoint ConnectionStart { get; private set; }

        /// <summary>
        /// Gets the connection point where the line ends.
        /// </summary>
        public ConnectionPoint ConnectionEnd { get; private set; }
    }
}
