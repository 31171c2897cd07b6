/*
 * Builds a read-only display snapshot of a core anchor point: id, position and selectability are
 * copied from it, the network media type is looked up through the network helper against the
 * context's model, and the anchor point's parent id is exposed as the network id.
 */
using ZALRIVO.PG5.Fupla.Model.Helpers;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;

namespace ZALRIVO.PG5.Fupla.Model.CoreGraphic
{
    [RelatedModel("ZALRIVO.PG5.Fupla.Model.Core.AnchorPoint")]
    public class AnchorPointGraphic : IGraphicElement
    {
        public FuplaId Id { get; private set; }
        public Point Position { get; private set; }
        public NetworkMediaType MediaType { get; private set; }
        public FuplaId NetworkId { get; private set; }
        public bool IsUserSelectable { get; private set; }

        public AnchorPointGraphic(Core.AnchorPoint anchorPoint, InstanciationContext context)
        {
            this.Id = anchorPoint.Id;
            this.Position = anchorPoint.Position;
            this.MediaType =
                NetworkHelper.FindNetworkMediaType(context.Model, anchorPoint);

            this.NetworkId = anchorPoint.ParentId;
            this.IsUserSelectable = anchorPoint.IsUserSelectable;
        }
    }
}
