/*
 * Builds a read-only display snapshot of a Probe: its geometry, display format, decimals and
 * selectability. It also asks ProbeHelper to locate what the probe is attached to in the model.
 */
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.Helpers;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.ProbeFileValues;

namespace ZALRIVO.PG5.Fupla.Model.CoreGraphic
{
    [RelatedModel("ZALRIVO.PG5.Fupla.Model.Core.Probe")]
    public class ProbeGraphic : IGraphicElement
    {
        public FuplaId Id { get; private set; }
        public FuplaId NetworkId { get; private set; }
        public Point Position { get; private set; }
        public uint Width { get; private set; }
        public uint Height { get; private set; }
        public FuplaId TestedElementId { get; private set; }
        public Point TestedPoint { get; private set; }
        public Point AttachPoint { get; private set; }
        public DisplayFormat DisplayFormat { get; private set; }
        public int Decimals { get; private set; }
        public bool IsUserSelectable { get; private set; }

        public ProbeGraphic( Probe probe, InstanciationContext context )
        {
            this.Id = probe.Id;
            // A probe's parent is its network, so the parent id is recorded as the network id.
            this.NetworkId = probe.ParentId;
            this.Position = probe.Position;
            this.Width = probe.Width;
            this.Height = probe.Height;
            this.DisplayFormat = probe.DisplayFormat;
            this.Decimals = probe.Decimals;

            FuplaId testId;
            Point testPoint;
            Point attachPoint;
            // When no attachment is found, TestedElementId, TestedPoint and AttachPoint keep their
            // default values, so consumers cannot tell a missing attachment from one at the
            // defaults.
            if ( ProbeHelper.FindAttachment( context.Model, probe, out testId, out testPoint, out attachPoint ) ) {
                this.TestedElementId = testId;
                this.TestedPoint = testPoint;
                this.AttachPoint = attachPoint;
            }
            this.IsUserSelectable = probe.IsUserSelectable;
        }
    }
}
