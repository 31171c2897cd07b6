using System.Collections.Generic;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Services;

namespace ZALRIVO.PG5.Fupla.Router.Model
{
    /// <summary>
    /// The routing result for one network: new lines and new anchor points, not yet added to the
    /// model. The lines are attached to their connection points (existing ones or those of the new
    /// anchor points); the caller adds them to the network <see cref="Id"/>.
    /// </summary>
    public class RoutedNetwork
    {
        internal RoutedNetwork(FuplaId id, IEnumerable<Line> lines, IEnumerable<AnchorPoint> anchorPoints)
        {
            Id = id;
            Lines = lines;
            AnchorPoints = anchorPoints;
        }

        /// <summary>
        /// Gets the id of the network the lines and anchor points belong to.
        /// </summary>
        public FuplaId Id { get; private set; }

        /// <summary>
        /// Gets the routed lines.
        /// </summary>
        public IEnumerable<Line> Lines { get; private set; }

        /// <summary>
        /// Gets the anchor points created where the network branches.
        /// </summary>
        public IEnumerable<AnchorPoint> AnchorPoints { get; private set; }
    }
}
