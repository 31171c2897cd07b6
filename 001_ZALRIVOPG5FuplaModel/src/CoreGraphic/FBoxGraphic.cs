/*
 * Converts a core function box into a display object for drawing. The constructor copies instance
 * data from the box, reads type-wide data such as width, face, stretch limits and bitmap from the
 * box's type, then builds three lists: input pins, output pins, and labels for constant
 * parameters. Pin offsets are measured from the box's Y position, while parameter labels take
 * their position from the box type and their symbol name, resource and description from the model
 * when a symbol is linked. FBoxIoConnector and FBoxSymbolLabel are the plain records held in those
 * lists.
 */
namespace ZALRIVO.PG5.Fupla.Model.CoreGraphic
{
    using System.Collections.Generic;
    using System.Linq;
    using Core;
    using Core.IdAllocators;
    using Helpers;
    using Libraries;
    using Services;
    using Services.BasicTypes;
    using Services.Helpers;

    /// <summary>
    /// Describes one input or output pin of a function box. YOffset is relative to the box's Y
    /// position, so a pin at Y 130 on a box at Y 100 gets offset 30. When built by FBoxGraphic,
    /// input pins always have Marked false and output pins always have EdgeTriggered false.
    /// </summary>
    public class FBoxIoConnector
    {
        public FBoxIoConnector(ItemId itemId, NetworkMediaType conType, int yOffset, string label,
                               bool edgeTriggered, bool marked, bool inverted)
        {
            this.ItemId = itemId;
            this.ConType = conType;
            this.YOffset = yOffset;
            this.Label = label;
            this.EdgeTriggered = edgeTriggered;
            this.Marked = marked;
            this.Inverted = inverted;
        }

        public ItemId ItemId { get; private set; }
        public NetworkMediaType ConType { get; private set; }
        public int YOffset { get; private set; }
        public string Label { get; private set; }
        public bool EdgeTriggered { get; private set; }
        public bool Marked { get; private set; }
        public bool Inverted { get; private set; }
    }

    /// <summary>
    /// Describes one constant parameter shown beside the box, with its symbol data when it has one.
    /// The item id is stored cast to int; when built by FBoxGraphic, Symbol, Resource and Tooltip
    /// are empty strings rather than null if no symbol was resolved.
    /// </summary>
    public class FBoxSymbolLabel
    {
        public FBoxSymbolLabel(ItemId constParamId, NetworkMediaType conType, uint yOffset, string label,
                               string symbol, string resource, string tooltip, int symid)
        {
            this.ConstParamId = (int) constParamId;
            this.ConType = conType;
            this.YOffset = yOffset;
            this.Label = label;
            this.Symbol = symbol;
            this.Resource = resource;
            this.SymbolId = symid;
            this.Tooltip = tooltip;
        }

        public int ConstParamId { get; private set; }
        public NetworkMediaType ConType { get; private set; }
        public uint YOffset { get; private set; }
        public string Label { get; private set; }
        public string Symbol { get; private set; }
        public string Resource { get; private set; }
        public string Tooltip { get; private set; }
        public int SymbolId { get; private set; }
    }

    [RelatedModel("ZALRIVO.PG5.Fupla.Model.Core.FBox")]
    public class FBoxGraphic : IGraphicElement
    {
        public FuplaId Id { get; private set; }
        public Point Position { get; private set; }
        public uint Height { get; private set; }
        public int MacroID { get; private set; }
        /// <summary>
        /// The only property with a public setter; the constructor starts it at -1.
        /// </summary>
        public int Priority { get; set; }
        public string UserDefinedName { get; private set; }
        public string ReferencedFBoxName { get; private set; }
        public bool UpdateNeeded { get; private set; }

        /// <summary>
        /// The three label lists are created once in the constructor and exposed by getter-only
        /// properties, so callers cannot replace a list but can still change its contents.
        /// </summary>
        private List<FBoxIoConnector> _inputLabels;

        public List<FBoxIoConnector> InputLabels
        {
            get { return this._inputLabels; }
        }

        private List<FBoxIoConnector> _outputLabels;

        public List<FBoxIoConnector> OutputLabels
        {
            get { return this._outputLabels; }
        }

        private List<FBoxSymbolLabel> _symbolLabels;

        public List<FBoxSymbolLabel> SymbolLabels
        {
            get { return this._symbolLabels; }
        }

        public bool IsUserSelectable { get; private set; }
        public string FaceText { get; private set; }
        public FacePosition FaceDisplayPosition { get; private set; }
        public string MacroName { get; private set; }
        public int Version { get; private set; }
        public uint Width { get; private set; }
        public AcceptValues AcceptName { get; private set; }
        public AcceptValues AcceptReference { get; private set; }
        public bool IsInLibrary { get; private set; }
        public bool IsStretchable { get; private set; }
        public uint StretchMinValue { get; private set; }
        public uint StretchMaxValue { get; private set; }
        public uint StretchValue { get; private set; }
        public bool HasAdjustVar { get; private set; }
        public bool IsKopla { get; private set; }
        public bool HasLed { get; private set; }
        public bool DownloadInRunCompatible { get; private set; }
        public string Picture { get; private set; }
        
        public FBoxGraphic(Core.FBox fbox, InstanciationContext context)
        {
            // The lists must exist before the loops below, which add through the properties that
            // return these fields.
            this._inputLabels = new List<FBoxIoConnector>();
            this._outputLabels = new List<FBoxIoConnector>();
            this._symbolLabels = new List<FBoxSymbolLabel>();

            this.Id = fbox.Id;
            this.Position = fbox.Position;
            this.UserDefinedName = fbox.UserDefinedName;
            this.ReferencedFBoxName = fbox.ReferencedFBoxName;
            this.MacroID = (int) fbox.MacroId;
            this.Priority = -1;
            this.StretchValue = fbox.StretchValue;

            // The box type supplies width, face, stretch limits, label positions and bitmap;
            // position, names and stretch value come from the box instance itself.
            var macro = fbox.GetFBoxType();

            this.MacroName = macro.MacroName;
            this.Version = (int) macro.Version;
            this.Width = macro.Width;
            this.FaceText = macro.FaceText.ToString();

            this.AcceptName = macro.AcceptName;
            this.AcceptReference = macro.AcceptReference;
            this.IsStretchable = macro.Stretchable;
            // A box type without stretch information reports 0 for both limits.
            if(macro.StretchInfos == null)
            {
                this.StretchMinValue = this.StretchMaxValue = 0;
            }
            else
            {
                this.StretchMinValue = macro.StretchInfos.Minimum;
                this.StretchMaxValue = macro.StretchInfos.Maximum;
            }
            this.FaceDisplayPosition = macro.FacePosition;
            // True as soon as the type has at least one adjust entry.
            this.HasAdjustVar = macro.Adjusts.Any();
            this.IsKopla = fbox.IsKopla;
            this.HasLed = macro.HasLed;
            this.DownloadInRunCompatible = macro.DownloadInRunCompatible;

            // Connection points are enumerated twice, once per kind, so each list keeps the
            // enumeration order of its own pins.
            foreach(var cp in fbox.ConnectionPoints.EnumerateElements().Where(cp => cp is InputConnectionPoint).Cast<InputConnectionPoint>())
            {
                var label = new FBoxIoConnector(
                    cp.ItemId,
                    cp.MediaType,
                    cp.Position.Y - fbox.Position.Y,
                    cp.Name,
                    cp.EdgeTriggered,
                    false,
                    cp.Inverted);
                this.InputLabels.Add(label);
            }

            foreach(var cp in fbox.ConnectionPoints.EnumerateElements().Where(cp => cp is OutputConnectionPoint).Cast<OutputConnectionPoint>())
            {
                var label = new FBoxIoConnector(
                    cp.ItemId,
                    cp.MediaType,
                    cp.Position.Y - fbox.Position.Y,
                    cp.Name,
                    false,
                    cp.MarkedStatic,
                    cp.Inverted);
                this.OutputLabels.Add(label);
            }

            {
                uint i = 0;
                // The counter i is the parameter's index passed to the label position lookup; it
                // grows for every parameter, whether or not a symbol is found.
                foreach(var operand in fbox.ConstantParams.Values)
                {
                    string symbol = string.Empty;
                    string res = string.Empty;
                    string tooltip = string.Empty;
                    var mediaType = operand.GetDefinition().Type;
                    Core.SymbolInfo gdxInfo = null;
                    // A symbol id of 0 skips the lookup, so the parameter keeps empty strings and
                    // the media type from its definition.
                    if(operand.SymbolId != 0)
                    {
                        gdxInfo = context.Model.GetSymbolInfo(operand.SymbolId);
                    }
                    if(gdxInfo != null)
                    {
                        var gInfos = new SymbolGraphicInfo(gdxInfo);
                        symbol = gInfos.SymbolName;
                        res = gInfos.Resource;
                        tooltip = gInfos.Description;
                        // When a symbol is found, its media type replaces the one taken from the
                        // parameter definition.
                        mediaType = SymbolTypesConverter.ConvertToNetworkMediaType(gdxInfo.MediaType);

                    }

                    // The stretch value is passed incremented by one (0 becomes 1) together with
                    // the parameter index.
                    FBoxSymbolLabel label = new FBoxSymbolLabel(operand.ItemId, mediaType, macro.GetLabelPos(this.StretchValue + 1, i),
                                                                operand.Label, symbol, res, tooltip, operand.SymbolId);

                    this.SymbolLabels.Add(label);
                    i++;
                }
                this.IsUserSelectable = fbox.IsUserSelectable;
                this.Height = fbox.Height;
                // The bitmap lookup fills the picture position and size fields by reference; the
                // returned file name becomes the picture.
                this.Picture = macro.GetBitmapFileName(ref this.PicPosX, ref this.PicPosY, ref this.PicWidth, ref this.PicHeight);

            }
        }
        /// <summary>
        /// Filled by reference from the bitmap lookup in the constructor; they are fields because
        /// ref arguments cannot target properties.
        /// </summary>
        public int PicPosX;
        public int PicPosY;
        public int PicWidth;
        public int PicHeight;
    }
}
