/*
 * Models a connector element that owns one connection point and links, by id, either to a symbol
 * or to a network label, depending on that point's io type. Whenever the link changes, is deleted
 * or restored, or is renumbered through a conversion dictionary, it removes the old reference from
 * the matching manager before adding the new one. Outside code reads and writes its attributes
 * through property delegates registered on construction and again on deep copy. Position changes
 * raise MovedPosition with the connector's Id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling;
using ZALRIVO.PG5.Fupla.Model.Core.Serialization;
using ZALRIVO.PG5.Fupla.Model.Helpers;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.Helpers;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
    [DebuggerDisplay("Connector {(int)Id}: at ({Position.X}, {Position.Y})")]
    public class Connector : FuplaContainer, IConnectableModelElement, IDeletable
    {
        /// <summary>
        /// Passed as the connection limit to the single ConnectionPoint built in the constructor.
        /// </summary>
        private const int MaxConnectedElements = 1;


        /// <summary>
        /// Cleared on deep copies, so a clone needs SetSymbolManager before any symbol lookup or
        /// reference update.
        /// </summary>
        private ISymbolsManager _symbolMgr;
        private INetworkLabelManager networkLabelMgr;
        /// <summary>
        /// Created lazily by ConnectionPoints; the constructor fills it, so the query methods that
        /// read the field directly find it populated.
        /// </summary>
        private DeletableElementList<ConnectionPoint> _connectionPoints;

        #region Model element attributes

        public Point Position { get; private set;}
        public uint Width { get; private set; }
        public uint Height { get; private set; }

        #endregion

        #region Body block attributes 

        /// <summary>
        /// The linked element Id is either one of:
        /// * a symbol id (in case of symbol connector Type = 1 or 2)
        /// * a network label Id (in case of label connector Type = 3 or 4)
        /// * else 0.
        /// </summary>
        /// <value>The linked element (Symbol or NetworkLabel) Id.</value>
        public int LinkedElementId { get; private set; }

        #endregion

        #region IDisplayableModelElement implementation

        public override bool RelatesToPageContent
        {
            get { return true; }
        }

        #endregion

        #region IDeletable implementation

        public bool IsDeleted { get; private set; }

        /// <summary>
        /// Passing true marks the connector deleted and removes its symbol, label and macro
        /// references (add is !delete); passing false restores them. The same flag then cascades to
        /// every connection point, deleted ones included.
        /// </summary>
        public void Delete(bool delete, IEnumerable<SymbolScope> deletedScopes)
        {
            IsDeleted = delete;
            UpdateSymbolsReferences(!delete, deletedScopes);
            UpdateNetworkLabelsReferences(!delete);
            UpdateMacroIdReferences(!delete);
            foreach (ConnectionPoint connPt in ConnectionPoints.EnumerateAllElements())
                connPt.Delete(delete, deletedScopes);
        }

        #endregion

        #region IPositionableModelElement implementation
        /// <summary>
        /// Output connectors extend to the left of Position: for Position (100, 20), Width 30 and
        /// an output point, the rect is (70, 20, 30, 0); any other io type starts at x = 100.
        /// </summary>
        public Rect BoundingRect
        {
            get
            {
                var xpos = ConnectionPoint.IsOutput ? (int)(Position.X - Width) : Position.X;
                return new Rect(xpos, Position.Y, (int)Width, (int)Height);
            }
        }

        public CollisionLayer Layer
        {
            get { return CollisionLayer.Layer0; }
        }
        
        #endregion

        #region IConnectableModelElement implementation


        public bool IsUserSelectable { get { return true; } }
        public bool HasFaceText { get { return false; } }
        public bool IsMonoConnection { get { return true; } }

        public DeletableElementList<ConnectionPoint> ConnectionPoints
        {
            // Allocates the list on first access so the constructor can add to it.
            get { return _connectionPoints ?? (_connectionPoints = new DeletableElementList<ConnectionPoint>()); }
        }

        /// <summary>
        /// The constructor adds exactly one point, so this is that point.
        /// </summary>
        public ConnectionPoint ConnectionPoint { get { return ConnectionPoints.FindFirst<ConnectionPoint>(); } }
        
        /// <summary>
        /// Returns None when connPt is not this connector's point, when the io type is not a symbol
        /// one, or when no symbol is linked. Otherwise it converts the linked symbol's media type
        /// from the symbol manager.
        /// </summary>
        public NetworkMediaType GetDynamicNetworkMediaType(ConnectionPoint connPt)
        {
            NetworkMediaType defaultType = NetworkMediaType.None;
            if (!_connectionPoints.Contains(connPt))
                return defaultType;

            // In any case, if the Io type is not a symbol connector io type -> OR the connector is not linked to a symbol at this time, 
            // then the connector has no dynamic nw media type
            if (!IsSymbolConnector() || LinkedElementId == 0)
                return defaultType;

            SymbolMediaType smt = _symbolMgr.GetSymbolMediaType(LinkedElementId);
            return smt.ConvertToNetworkMediaType();
        }
        
        /// <summary>
        /// The connection point sits at the connector's own Position.
        /// </summary>
        public Point ComputePosition(ConnectionPoint connPoint)
        {
            return Position;
        }

        public bool AllowsMultipleConnectedOutputs
        {
            get { return false; }
        }
  
        #endregion

        #region properties manageable from the outside world

        /// <summary>
        /// get symbolId, same as LinkedElementId but with typesafety
        /// </summary>
        public int SymbolId
        {
            // LinkedElementId filtered by kind: a label connector linked to id 5 reports 0 here
            // and 5 from LabelId.
            get { return IsLinkedToSymbol() ? LinkedElementId : 0; }
        }

        public int LabelId
        {
            get { return IsLinkedToLabel() ? LinkedElementId : 0; }
        }
        
        #endregion

        #region IMoveable implementation

        public event MovedPositionEventHandler MovedPosition;

        /// <summary>
        /// Child elements move only when shiftChildElements is true, but the connector's own
        /// Position always moves. For example, offset (10, -5) takes (100, 20) to (110, 15), and
        /// listeners are notified afterwards.
        /// </summary>
        public override void ShiftPosition(Point offset, bool shiftChildElements)
        {
            if (shiftChildElements)
                base.ShiftPosition(offset, true);
            Position += (Size) offset;
            var handler = MovedPosition;
            if (handler != null)
                handler(Id);
        }

        /// <summary>
        /// Unlike ShiftPosition, this sets the absolute position and never moves child elements.
        /// </summary>
        public void SetPosition(Point position)
        {
            Position = position;
            var handler = MovedPosition;
            if (handler != null)
                handler(Id);
        }

        #endregion

        #region constructors

        /// <summary>
        /// The connection point must be added before RegisterProperties, whose delegates read
        /// ConnectionPoint. Height always starts at 0, so the bounding rect has zero height.
        /// </summary>
        public Connector(ISymbolsManager symbolMgr, INetworkLabelManager networkLabelMgr, Point position, int linkedElementId, uint width, NetworkIoType ioType) : base()
        {
            _symbolMgr = symbolMgr;
            this.networkLabelMgr = networkLabelMgr;
            ConnectionPoints.Add(new ConnectionPoint(this, MaxConnectedElements, NetworkMediaType.None, ioType,
                true, false, true));
            Position = position;
            // the linked element (symbol or network label) to display
            LinkedElementId = linkedElementId;
            Width = width;
            Height = 0;
            RegisterProperties();
        }

        #endregion

        #region IModelElement implementation

        public override IModelElement DeepCopy(DeepCopyContext context)
        {
            return DeepCopy(null, context);
        }

        /// <summary>
        /// The symbol manager is cleared so the clone cannot update reference counts in a model it
        /// does not belong to. The connection points are copied with the clone as their owner.
        /// RegisterProperties runs again so the property delegates capture the clone rather than
        /// this instance.
        /// </summary>
        internal override IModelElement DeepCopy(ICollection<FuplaId> elementIdsSubSet, DeepCopyContext context)
        {
            var clone = (Connector)base.DeepCopy(elementIdsSubSet, context);
            
            // be carefull weather to deepcopy or not secondary managers (inside model objects)
            // we should not deepcopy them, because they should never point to an object which is not in the linked model
            clone._symbolMgr = null;
            
            clone.Position = new Point(Position);
            clone._connectionPoints = ConnectionPoints.DeepCopy(connPt=>connPt.DeepCopy(clone));

            clone.RegisterProperties();
            return clone;
        }

        #endregion

        #region ISymbolsContainer implementation

        public override void SetSymbolManager(ISymbolsManager symbolMgr)
        {
            base.SetSymbolManager(symbolMgr);
            _symbolMgr = symbolMgr;
        }

        public override void SetNetworkLabelManager(INetworkLabelManager networkLabelMgr)
        {
            base.SetNetworkLabelManager(networkLabelMgr);
            this.networkLabelMgr = networkLabelMgr;
        }

        /// <summary>
        /// Adds or removes this connector's reference to its label, after the base class has
        /// handled its own elements; unlinked and symbol connectors contribute nothing.
        /// </summary>
        public override void UpdateNetworkLabelsReferences(bool add)
        {
            base.UpdateNetworkLabelsReferences(add);
            if (!IsLinkedToLabel())
                return;
            networkLabelMgr.UpdateReference((LabelId) LinkedElementId, Id, add);
        }

        /// <summary>
        /// Ids missing from the dictionary are left alone. For a match, e.g. 4 mapped to 9, the
        /// reference to 4 is removed, LinkedElementId becomes 9, and a reference to 9 is added,
        /// keeping the manager's reference set consistent.
        /// </summary>
        public override void UpdateNetworkLabelIds(IDictionary<LabelId, LabelId> labelIdConversionDictionary)
        {
            base.UpdateNetworkLabelIds(labelIdConversionDictionary);
            if (!IsLinkedToLabel())
                return;
            LabelId labelId;
            if (!labelIdConversionDictionary.TryGetValue((LabelId) LinkedElementId, out labelId))
                return;
            networkLabelMgr.UpdateReference((LabelId) LinkedElementId, Id, false);
            LinkedElementId = (int) labelId;
            networkLabelMgr.UpdateReference((LabelId) LinkedElementId, Id, true);
        }

        /// <summary>
        /// The connector's symbol reference is recorded with item id 0 under the Symbol property
        /// tag.
        /// </summary>
        public override void UpdateSymbolsReferences(bool add, IEnumerable<SymbolScope> managedScopes)
        {
            base.UpdateSymbolsReferences(add, managedScopes);
            if (!IsLinkedToSymbol())
                return;
            _symbolMgr.UpdateReference(LinkedElementId, Id, (ItemId) 0, CorePropertyTag.Symbol, managedScopes, add);
        }

        /// <summary>
        /// Same remove, reassign, add sequence as for labels, but with null scopes. Unknown symbol
        /// ids keep their current link.
        /// </summary>
        public override void UpdateSymbolId(IDictionary<int, int> symbolIdConversionDictionary)
        {
            base.UpdateSymbolId(symbolIdConversionDictionary);
            if (!IsLinkedToSymbol())
                return;
            int newSymbolId;
            if (!symbolIdConversionDictionary.TryGetValue(LinkedElementId, out newSymbolId))
                return;
            _symbolMgr.UpdateReference(LinkedElementId, Id, (ItemId) 0, CorePropertyTag.Symbol, null, false);
            LinkedElementId = newSymbolId;
            _symbolMgr.UpdateReference(newSymbolId, Id, (ItemId) 0, CorePropertyTag.Symbol, null, true);
        }

        public override IEnumerable<FuplaId> EnumerateElementsIdsUsingSymbol(int symbolId)
        {
            foreach (FuplaId fuplaId in base.EnumerateElementsIdsUsingSymbol(symbolId))
                yield return fuplaId;
            if (IsLinkedToSymbol() && LinkedElementId == symbolId)
                yield return Id;
        }

        /// <summary>
        /// Symbol connectors report their connection point's item even while unlinked, since it can
        /// still receive a symbol.
        /// </summary>
        public override IEnumerable<Tuple<FuplaId, ItemId>> EnumerateSymbolContainerItemIds()
        {
            foreach (var tuple in base.EnumerateSymbolContainerItemIds())
                yield return tuple;
            if (IsSymbolConnector())
                yield return new Tuple<FuplaId, ItemId>(Id, ConnectionPoint.ItemId);
        }

        public override IEnumerable<LabelId> EnumerateUsedNetworkLabelIds()
        {
            foreach (LabelId labelId in base.EnumerateUsedNetworkLabelIds())
                yield return labelId;
            if (IsLinkedToLabel())
                yield return (LabelId) LinkedElementId;
        }

        public override IEnumerable<int> EnumerateUsedSymbolIds()
        {
            foreach (int symbolId in base.EnumerateUsedSymbolIds())
                yield return symbolId;
            if (IsLinkedToSymbol())
                yield return LinkedElementId;
        }

        /// <summary>
        /// itemId is ignored; only the element id and the symbol link decide the result.
        /// </summary>
        public override int GetUsedSymbolId(FuplaId eltId, ItemId itemId)
        {
            return Id == eltId && IsLinkedToSymbol() ? LinkedElementId : 0;
        }

        /// <summary>
        /// Checks run in order: connector kind, then symbol media against the io type. If either
        /// the network's media (found excluding this point) or the symbol's converted media is
        /// None, the check passes; only when both are set are they compared.
        /// </summary>
        public override bool IsCompatibleSymbolMedia(FuplaId eltId, ItemId itemId, SymbolMediaType symbolMedia)
        {
            if (!IsSymbolConnector())
                return false;
            if (!SymbolHelper.AreCompatible(symbolMedia, ConnectionPoint.IoType))
                return false;
            
            var networkMediaType = NetworkHelper.FindNetworkMediaTypeExcluding(ConnectionPoint);
            if (networkMediaType == NetworkMediaType.None)
                return true;
            var symbolNwMediaType = symbolMedia.ConvertToNetworkMediaType();
            if (symbolNwMediaType == NetworkMediaType.None)
                return true;
            return ConnectionPointHelper.AreCompatible(networkMediaType, symbolNwMediaType);
        }

        /// <summary>
        /// Falls back to Var when the connected network suggests no media.
        /// </summary>
        public override SymbolMediaType GetDefaultSymbolMedia(FuplaId eltId, ItemId itemId)
        {
            var symbolMedia = GetContextSymbolMedia(eltId, itemId);
            return symbolMedia == SymbolMediaType.None ? SymbolMediaType.Var : symbolMedia;
        }

        /// <summary>
        /// Derives the media from the network this point is attached to, ignoring the arguments.
        /// </summary>
        public override SymbolMediaType GetContextSymbolMedia(FuplaId eltId, ItemId itemId)
        {
            NetworkMediaType networkMediaType = NetworkHelper.FindNetworkMediaTypeExcluding(ConnectionPoint);
            var symbolMedia = networkMediaType.GetDefaultSymbolMediaType();
            return symbolMedia;
        }

        #endregion

        #region Private methods and properties

        #region Querying methods

        /// <summary>
        /// Only Input and Output io types count as symbol connectors. The two network label io
        /// types are label connectors, and any other io type is neither.
        /// </summary>
        public bool IsSymbolConnector()
        {
            var co = _connectionPoints.GetAny(0);
            return co.IoType == NetworkIoType.Input || co.IoType == NetworkIoType.Output;
        }

        /// <summary>
        /// LinkedElementId 0 means unlinked for either kind.
        /// </summary>
        public bool IsLinkedToSymbol()
        {
            return LinkedElementId != 0 && IsSymbolConnector();
        }

        public bool IsNetworkLabelConnector()
        {
            var co = _connectionPoints.GetAny(0);
            return co.IoType == NetworkIoType.InputNetworkLabel || co.IoType == NetworkIoType.OutputNetworkLabel;
        }

        public bool IsLinkedToLabel()
        {
            return LinkedElementId != 0 && IsNetworkLabelConnector();
        }

        #endregion

        #region Visitable

        /// <summary>
        /// Deleted connectors are invisible to visitors.
        /// </summary>
        public override void Accept(IFuplaModelVisitor visitor)
        {
            if (IsDeleted)
                return;
            visitor.VisitConnector(this);
        }

        #endregion

        #region property handling

        /// <summary>
        /// Each tag is bound to a setter and getter. The Symbol tag also gets a predicate that
        /// limits it to the connection point's item id.
        /// </summary>
        private void RegisterProperties()
        {
            RegisterProperty(CorePropertyTag.Width,
                (id, obj) => Width = Convert.ToUInt32(obj),
                id => Width);
            RegisterProperty(CorePropertyTag.Inverted, connPoint_setInverted, connPoint_getInverted);
            RegisterProperty(CorePropertyTag.IoType, connPoint_setIoType, connector_getIoType);
            RegisterProperty(CorePropertyTag.Symbol, connector_setSymbol, connector_getSymbol, connector_hasProperty);
            RegisterProperty(CorePropertyTag.NetworkLabel, connector_setNetworkLabel, connector_getNetworkLabel);
        }

        private object connPoint_getInverted(ItemId itemId)
        {
            // Other item ids read as not inverted, and the matching setter ignores them.
            return ConnectionPoint.ItemId != itemId ? (object) false : ConnectionPoint.Inverted;
        }

        private void connPoint_setInverted(ItemId itemId, object value)
        {
            if (ConnectionPoint.ItemId != itemId)
                return;
            var boolVal = Convert.ToBoolean(value);
            ConnectionPoint.SetInverted(boolVal);
        }

        /// <summary>
        /// The itemId is ignored, unlike the Inverted accessors.
        /// </summary>
        private object connector_getIoType(ItemId itemId)
        {
            return ConnectionPoint.IoType;
        }

        /// <summary>
        /// The value's string form is parsed as an enum name or number, e.g. "Output"; unparsable
        /// values are silently ignored.
        /// </summary>
        private void connPoint_setIoType(ItemId itemId, object value)
        {
            NetworkIoType ioType;
            if (!Enum.TryParse(value.ToString(), out ioType))
                return;
            ConnectionPoint.SetIoType(ioType);
        }

        private object connector_getSymbol(ItemId itemId)
        {
            return SymbolId;
        }

        /// <summary>
        /// Ignored on label connectors. Otherwise the old reference is removed before
        /// LinkedElementId changes, so the manager still sees the old id, and the new one is then
        /// added.
        /// </summary>
        private void connector_setSymbol(ItemId itemId, object value)
        {
            if (!IsSymbolConnector())
                return;
            var symbolId = Convert.ToInt32(value);
            _symbolMgr.UpdateReference(LinkedElementId, Id, (ItemId) 0, CorePropertyTag.Symbol, null, false);
            LinkedElementId = symbolId;
            _symbolMgr.UpdateReference(LinkedElementId, Id, (ItemId) 0, CorePropertyTag.Symbol, null, true);
        }

        private bool connector_hasProperty(ItemId itemId)
        {
            return ConnectionPoint.ItemId == itemId;
        }

        private object connector_getNetworkLabel(ItemId itemId)
        {
            // Returns the stored id for any label connector, so an unlinked one reads 0.
            return IsNetworkLabelConnector() ? LinkedElementId : 0;
        }

        /// <summary>
        /// Mirrors connector_setSymbol for label connectors, using the network label manager.
        /// </summary>
        private void connector_setNetworkLabel(ItemId itemId, object value)
        {
            if (!IsNetworkLabelConnector())
                return;
            var labelId = Convert.ToInt32(value);
            networkLabelMgr.UpdateReference((LabelId) LinkedElementId, Id, false);
            LinkedElementId = labelId;
            networkLabelMgr.UpdateReference((LabelId) LinkedElementId, Id, true);
        }

        #endregion

        #endregion
    }
}
