/*
 * Builds a read-only display snapshot of a core construction point in the same shape as the anchor
 * point graphic: id, position and selectability are copied, the network media type is resolved
 * through the network helper using the context's model, and the parent id is exposed as the
 * network id.
 */
using ZALRIVO.PG5.Fupla.Model.Helpers;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;

namespace ZALRIVO.PG5.Fupla.Model.CoreGraphic
{
    [RelatedModel("ZALRIVO.PG5.Fupla.Model.Core.ConstructionPoint")]
    public class ConstructionPointGraphic : IGraphicElement
    {
        public FuplaId Id { get; private set; }
        public Point Position { get; private set; }
        public NetworkMediaType MediaType { get; private set; }
        public FuplaId NetworkId { get; private set; }
        public bool IsUserSelectable { get; private set; }

        public ConstructionPointGraphic(Core.ConstructionPoint constructionPoint, InstanciationContext context)
        {
            this.Id = constructionPoint.Id;
            this.Position = constructionPoint.Position;
            this.MediaType =
                NetworkHelper.FindNetworkMediaType(context.Model, constructionPoint);
            this.NetworkId = constructionPoint.ParentId;
            this.IsUserSelectable = constructionPoint.IsUserSelectable;
        }
    }
}
