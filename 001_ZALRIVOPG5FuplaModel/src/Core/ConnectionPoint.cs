/*
 * Models one connection pin of a connectable model element: its I/O role, media type, bus
 * membership, inversion and the elements attached to it. Position and, for media type any, the
 * effective media type are asked from the owner on each read, so the point stores only what the
 * owner cannot compute. Lines and other connected elements are attached through Add and Remove,
 * and the number of attached lines is compared with a per-point maximum to decide whether another
 * wire fits. DeepCopy gives each class a copy bound to a new owner, and the input and output
 * subclasses each add one flag.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;

using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Libraries;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
    [DebuggerDisplay("Connection point : ({Position.X}, {Position.Y}), owner {(int)Owner.Id}")]
    public class ConnectionPoint : IPositionable, IDeletable
    {
        /// <summary>
        /// Cached label, filled lazily by Name and cleared by UpdateName so that the next read
        /// rebuilds it.
        /// </summary>
        private string _name;
        /// <summary>
        /// Declared media type; the value any means the effective type is decided by the owner.
        /// </summary>
        private NetworkMediaType _mediaType;

        /// <summary>
        /// Library I/O description; it is null for points built with the short constructor, which
        /// makes Name return an empty string.
        /// </summary>
        private readonly FBoxIo ioDescriptor;
        private readonly int stretchIndex;
        private readonly int maxStretch;

        /// <summary>
        /// Upper limit checked by AcceptsNewConnections; only attached Line elements count toward
        /// it.
        /// </summary>
        private readonly int _maxConnectedElements;

        public ItemId ItemId { get; private set; }

        public IConnectableModelElement Owner { get; private set; }

        public DeletableElementList<IConnectedModelElement> ConnectedElements { get; private set; }

        public string Name
        {
            // The label is built from the library descriptor, the stretch index and the maximum
            // stretch, then cached until UpdateName clears it.
            get { return _name ?? (_name = ioDescriptor!=null ? FBoxType.GetIoLabelName(ioDescriptor, maxStretch, stretchIndex) : string.Empty); }
        }

		public NetworkMediaType MediaType
        {
            get
            {
                // A declared type other than any wins; otherwise the owner is asked for the type
                // on every read.
                if (_mediaType != NetworkMediaType.any)
                    return _mediaType;
                return Owner.GetDynamicNetworkMediaType(this);
            }
            private set { _mediaType = value; }
        }

		public NetworkIoType IoType { get; private set; }

		public bool Inverted { get; private set; }

        public bool IsInvertible { get; private set; }

		public int Index { get; private set; }

		public int BusNumber { get; private set; }

		/// <summary>
		/// Bus number 0 marks a point outside any bus.
		/// </summary>
		public bool IsBusMember { get { return BusNumber != 0; } }

		public bool IsDeleted { get; private set; }

		public bool IsNetworkEnd { get; private set; }
        
		public bool IsConstructionPoint { get; private set; }

        private Point position = Point.Empty;
		/// <summary>
		/// Recomputed from the owner on each read; once the point is deleted, the last computed
		/// value is returned, or Point.Empty if it was never read before deletion.
		/// </summary>
		public Point Position {
			get
			{
				if (!IsDeleted)
				    position = Owner.ComputePosition(this);
				return position;
			}
		}
        public bool IsConnected
        {
            // Only Line elements count as a connection here; other attached element kinds are
            // ignored.
            get { return ConnectedElements.EnumerateElements<Line>().Any(); }
        }
		public bool AcceptsNewConnections {
			get {
				// Example: with a maximum of 1 and one attached line, 1 < 1 is false, so the point
				// refuses a second wire.
				return ConnectedElements.EnumerateElements<Line>().Count() < _maxConnectedElements;
			}
		}

		public bool IsInput {
			get {
				// Labels count as inputs and nodes count as outputs, so IsLabel overlaps both
				// groups.
				return IoType == NetworkIoType.Input || IoType == NetworkIoType.Label;
			}
		}

		public bool IsOutput {
			get {
				return IoType == NetworkIoType.Output || IoType == NetworkIoType.Node;
			}
		}

		public bool IsLabel {
			get {
				return IoType == NetworkIoType.Label || IoType == NetworkIoType.Node;
			}
		}

		public bool IsExclusiveOutput {
			get {
				// An output is exclusive when its owner does not allow multiple connected outputs.
				return IsOutput && !Owner.AllowsMultipleConnectedOutputs;
			}
		}

		public FuplaId NetworkId {
			get {
				// The first attached network element decides the network; with none attached the
				// result is FuplaId.Undefined.
				var connectedNetworkElement = ConnectedElements.EnumerateElements<INetworkModelElement>().FirstOrDefault();
				if (connectedNetworkElement != null)
					return connectedNetworkElement.NetworkId;
				return FuplaId.Undefined;
			}
		}

        /// <summary>
        /// Used for points without a library descriptor: index, stretch values and bus number are
        /// all 0, so the point is never a bus member and its name is empty.
        /// </summary>
        public ConnectionPoint(IConnectableModelElement owner, int maxConnectedElements, NetworkMediaType mediaType,
                               NetworkIoType ioType, bool networkEnd, bool constructionPoint, bool invertible)
            : this(null, owner, 0, 0, 0, 0, maxConnectedElements, mediaType, ioType, networkEnd, constructionPoint, invertible)
        {
        }

        public ConnectionPoint(FBoxIo fboxLibIoDescriptor, IConnectableModelElement owner, int connIndex, int stretchIndex, int maxStretch, int busNumber, int maxConnectedElements, NetworkMediaType mediaType,
		                       NetworkIoType ioType, bool networkEnd, bool constructionPoint, bool invertible)
        {
            ItemId = new ItemId();
            this.ioDescriptor = fboxLibIoDescriptor;
            this.stretchIndex = stretchIndex;
            this.maxStretch = maxStretch;
            Owner = owner;
            Index = connIndex;
			BusNumber = busNumber;
            MediaType = mediaType;
            IoType = ioType;
            IsNetworkEnd = networkEnd;
            IsConstructionPoint = constructionPoint;
            IsInvertible = invertible;
			// Starts empty; connections are attached afterwards through Add.
			ConnectedElements = new DeletableElementList<IConnectedModelElement>();
			this._maxConnectedElements = maxConnectedElements;
        }

        /// <summary>
        /// Copies the declared media type, so a type of any keeps deferring to the new owner.
        /// Connected elements are not copied.
        /// </summary>
        protected ConnectionPoint(IConnectableModelElement owner, ConnectionPoint src): this(src.ioDescriptor, owner, src.Index, src.stretchIndex, src.maxStretch, src.BusNumber, src._maxConnectedElements, src._mediaType, src.IoType, src.IsNetworkEnd, src.IsConstructionPoint, src.IsInvertible)
        {
            // Deleted state and inversion are set after the chained constructor because it has no
            // parameters for them.
            IsDeleted = src.IsDeleted;
            Inverted = src.Inverted;
        }

        public void SetInverted(bool inverted = true)
        {
			Inverted = inverted;
        }

        public void SetIoType(NetworkIoType ioType)
        {
			IoType = ioType;
        }

        internal void SetIndex(int index)
        {
            Index = index;
        }

        internal void UpdateName()
        {
            // Forces the next Name read to rebuild the label from the descriptor.
            _name = null;
        }

		public virtual ConnectionPoint DeepCopy(IConnectableModelElement owner)
		{
			// Subclasses override this so the copy keeps its concrete type and its extra flag.
			var newConnectionPoint = new ConnectionPoint(owner, this);
			return newConnectionPoint;
		}

		public void Add(IConnectedModelElement connectedModelElement)
		{
			// Adding an element that is already in the list does nothing, so the same line is
			// never counted twice against the maximum.
			if (!ConnectedElements.Contains(connectedModelElement))
                ConnectedElements.Add(connectedModelElement);
		}

        public void Remove(IConnectedModelElement connectedModelElement)
		{
			ConnectedElements.Remove(connectedModelElement);
		}

        /// <summary>
        /// Only sets IsDeleted; passing false restores the point, and Position then follows the
        /// owner again.
        /// </summary>
        public void Delete(bool delete, IEnumerable<SymbolScope> deletedScopes)
        {
            IsDeleted = delete;
        }
    }

    public class InputConnectionPoint : ConnectionPoint
    {
        public bool EdgeTriggered { get; private set; }

		public InputConnectionPoint(FBoxIo ioDescriptor, IConnectableModelElement owner, int connIndex, int stretchIndex, int maxStretch, int busNumber, int maxConnectedElements, NetworkMediaType mediaType,
		                            NetworkIoType ioType, bool invertible, bool edgeTriggered)
			: base(ioDescriptor, owner, connIndex, stretchIndex, maxStretch, busNumber, maxConnectedElements, mediaType, ioType, true, false, invertible)
		{
			EdgeTriggered = edgeTriggered;
        }

        private InputConnectionPoint(IConnectableModelElement owner, InputConnectionPoint src)
            : base(owner, src)
        {
            EdgeTriggered = src.EdgeTriggered;
        }

        public override ConnectionPoint DeepCopy(IConnectableModelElement owner)
        {
            var newConnectionPoint = new InputConnectionPoint(owner, this);
            return newConnectionPoint;
        }
    }

    public class OutputConnectionPoint : ConnectionPoint
    {
        public bool MarkedStatic { get; private set; }

        /// <summary>
        /// maxStretch arrives as a byte and is widened to int for the base constructor; like
        /// inputs, outputs are always network ends and never construction points.
        /// </summary>
        public OutputConnectionPoint(FBoxIo ioDescriptor, IConnectableModelElement owner, int connIndex, int stretchIndex, byte maxStretch, int busNumber, int maxConnectedElements, NetworkMediaType mediaType,
							         NetworkIoType ioType, bool invertible, bool markedStatic)
			:base(ioDescriptor, owner, connIndex, stretchIndex, maxStretch, busNumber, maxConnectedElements, mediaType, ioType, true, false, invertible)
		{
            MarkedStatic = markedStatic;
        }

        private OutputConnectionPoint(IConnectableModelElement owner, OutputConnectionPoint src)
            : base(owner, src)
        {
            MarkedStatic = src.MarkedStatic;
        }

        public override ConnectionPoint DeepCopy(IConnectableModelElement owner)
        {
            var newConnectionPoint = new OutputConnectionPoint(owner, this);
            return newConnectionPoint;
        }
    }
}
