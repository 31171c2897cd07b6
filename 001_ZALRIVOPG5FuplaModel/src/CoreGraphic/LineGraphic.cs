/*
 * Builds a read-only display object for a Line. It resolves the network's media type through the
 * model and computes the point path from the line's geometry.
 */
using System.Collections.Generic;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.Helpers;
using ZALRIVO.PG5.Fupla.Services;

namespace ZALRIVO.PG5.Fupla.Model.CoreGraphic
{
    [RelatedModel("ZALRIVO.PG5.Fupla.Model.Core.Line")]
    [System.Diagnostics.DebuggerDisplay("LineGraphic {(int)Id}: {Path.Count} paths, MediaType {MediaType}")]
    public class LineGraphic : IGraphicElement
    {
        public FuplaId Id { get; private set; }
        public LinkedList<PointGraphic> Path { get; private set; }
        public NetworkMediaType MediaType { get; private set; }
        public bool IsBinaryMediaType { get; private set; }
        public FuplaId NetworkId { get; private set; }
        public bool IsUserSelectable { get; private set; }

        public LineGraphic( Line line, InstanciationContext context )
        {
            this.Id = line.Id;
            this.MediaType = NetworkHelper.FindNetworkMediaType( context.Model, line );
            // Stored separately so consumers can test for binary networks without comparing media
            // types.
            this.IsBinaryMediaType = this.MediaType == NetworkMediaType.Binary;
            this.Path = LineHelper.ComputeLinePointPath( line );
            // The line's parent is its network, so the parent id serves as the network id.
            this.NetworkId = line.ParentId;
            this.IsUserSelectable = line.IsUserSelectable;
        }
    }
}
