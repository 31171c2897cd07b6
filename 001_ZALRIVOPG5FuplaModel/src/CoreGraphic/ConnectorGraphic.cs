/*
 * Projects a core connector into a read-only display object. The constructor copies geometry and
 * connection-point flags, takes the media type from the connection point, and then, depending on
 * whether the connector links to a network label or to a symbol, fills the linked element name
 * (and for a symbol also its resource and description) from the context's model.
 */
namespace ZALRIVO.PG5.Fupla.Model.CoreGraphic
{
    using Core.IdAllocators;
    using Helpers;
    using Services;
    using Services.BasicTypes;
    using Services.Helpers;

    [RelatedModel("ZALRIVO.PG5.Fupla.Model.Core.Connector")]
    public class ConnectorGraphic : IGraphicElement
    {
        public FuplaId Id { get; private set; }
        public ItemId ConnectionPointItemId { get; private set; }
        public Point Position { get; private set; }
        public bool IsOutput { get; private set; }
        public bool IsNetworkLabel { get; private set; }
        public uint Width { get; private set; }
        public uint Height { get; private set; }
        public NetworkMediaType MediaType { get; private set; }
        public bool Inverted { get; private set; }
        public string LinkedElementName { get; private set; }
        public int LinkedElementId { get; private set; }
        public string Resource { get; private set; }
        public string SymbolDesc { get; private set; }
        public bool IsUserSelectable { get; private set; }

        public ConnectorGraphic(Core.Connector connector, InstanciationContext context)
        {
            this.Id = connector.Id;
            this.ConnectionPointItemId = connector.ConnectionPoint.ItemId;
            this.Position = connector.Position;
            this.IsOutput = connector.ConnectionPoint.IsOutput;
            // Both Internal and Shared IO types count as network labels; any other IO type leaves
            // the flag false.
            this.IsNetworkLabel = connector.ConnectionPoint.IoType == Services.NetworkIoType.Internal ||
                                  connector.ConnectionPoint.IoType == Services.NetworkIoType.Shared;
            this.Width = connector.Width;
            this.Height = connector.Height;
            // Unlike the anchor and construction point graphics, the media type here comes from
            // the connection point alone, without the model.
            this.MediaType = NetworkHelper.FindNetworkMediaType(connector.ConnectionPoint);
            this.Inverted = connector.ConnectionPoint.Inverted;
            this.LinkedElementId = connector.LinkedElementId;
            // Label and symbol links are checked in that order; if neither applies,
            // LinkedElementName stays null while LinkedElementId is still copied.
            if(connector.IsLinkedToLabel())
            {
                this.LinkedElementName = context.Model.GetNetworkLabelName(connector.LabelId);
            }
            else if(connector.IsLinkedToSymbol())
            {
                var info = context.Model.GetSymbolInfo(connector.SymbolId);
                // An unknown symbol id gives no info, so name, resource and description stay null
                // instead of failing.
                if(info != null)
                {
                    var gInfos = new SymbolGraphicInfo(info);
                    this.LinkedElementName = gInfos.SymbolName;
                    this.Resource = gInfos.Resource;
                    this.SymbolDesc = gInfos.Description;
                }
            }
            this.IsUserSelectable = connector.IsUserSelectable;
        }
    }
}
