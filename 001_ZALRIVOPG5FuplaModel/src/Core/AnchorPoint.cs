using System;
using System.Collections.Generic;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling;
using ZALRIVO.PG5.Fupla.Model.Core.Serialization;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
	/// <summary>
	/// Model element representing an anchor point
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("AnchorPoint {(int)Id}: ({Position.X}, {Position.Y})")]
	public class AnchorPoint : IConnectableModelElement, INetworkModelElement
	{
		#region Private members

		/// <summary>
		/// Four connections allowed on the single connection point, twice the limit of a
		/// construction point.
		/// </summary>
		private const int MaxConnectedElements = 4;

		/// <summary>
		/// Created lazily by Id; DeepCopy assigns a new one so the clone and the source never share
		/// an id.
		/// </summary>
		private FuplaId _id;

		/// <summary>
		/// Created lazily by ConnectionPoints; DeepCopy replaces it so connection points belong to
		/// the clone alone.
		/// </summary>
		private DeletableElementList<ConnectionPoint> _connectionPoints;

		#endregion

		#region Constructors, Finalizer

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="position">Position of the element</param>
		public AnchorPoint(Point position)
		{
			Position = position;
			// Zero size, so the bounding rectangle is a point at Position, where the connection
			// point also sits.
			Width = Height = 0;

			// One and only one connection point on the element
			ConnectionPoints.Add(new ConnectionPoint(this, MaxConnectedElements,
			                                         NetworkMediaType.None, NetworkIoType.None, false, false, false));
		}

		// Prevents IDE from generating a dispose pattern
		public void Dispose()
		{
		}

		#endregion


		#region Public methods

		/// <summary>
		/// The element and all its connection points, including ones already marked deleted, get
		/// the same flag.
		/// </summary>
		public void Delete(bool delete, IEnumerable<SymbolScope> deletedScopes)
		{
			IsDeleted = delete;

			foreach (var connPt in ConnectionPoints.EnumerateAllElements())
			{
				connPt.Delete(delete, deletedScopes);
			}
		}

		/// <summary>
		/// shiftChildElements is ignored: the connection point position is always derived from
		/// Position.
		/// </summary>
		public void ShiftPosition(Point offset, bool shiftChildElements)
		{
			Position = Position + (Size)offset;

			if (MovedPosition != null)
			{
				MovedPosition(Id);
			}
		}

		public void SetPosition(Point position)
		{
			Position = position;

			if (MovedPosition != null)
			{
				MovedPosition(Id);
			}
		}

		/// <summary>
		/// The context is not used; the clone gets a new id, its own Position and connection points
		/// owned by it.
		/// </summary>
		public IModelElement DeepCopy(DeepCopyContext context)
		{
			// MemberwiseClone copies the MovedPosition delegate too, so the clone shares the
			// source's subscribers.
			var clone = (AnchorPoint)MemberwiseClone();
			clone._id = new FuplaId();
			clone.Position = new Point(Position);
			clone._connectionPoints = ConnectionPoints.DeepCopy(connPt => connPt.DeepCopy(clone));
			return clone;
		}

		#endregion

		#region IConnectableModelElement members

		/// <summary>
		/// The members below only fulfill the interface: an anchor point has no symbols, macro ids
		/// or network labels.
		/// </summary>
		public void SetMacroIdAllocator(IMacroIdAllocator macroIdAllocator)
		{
			// not applicable
		}

		public void UpdateMacroIdReferences(bool add)
		{
			// not applicable
		}

		public void SetSymbolManager(ISymbolsManager symbolMgr)
		{
			// No symbols
		}

		public void SetNetworkLabelManager(INetworkLabelManager networkLabelMgr)
		{
			// not applicable
		}

		public void UpdateNetworkLabelsReferences(bool add)
		{
			// not applicable
		}

		public void UpdateNetworkLabelIds(IDictionary<LabelId, LabelId> labelIdConversionDictionary)
		{
			// not applicable
		}

		public void UpdateSymbolsReferences(bool add, IEnumerable<SymbolScope> managedScopes)
		{
			// No symbols
		}

		public void ResetPredefinedSymbolsReferences()
		{
			// No symbols
		}

		public void UpdateSymbolId(IDictionary<int, int> symbolIdConversionDictionary)
		{
			// No symbols
		}

		public IEnumerable<FuplaId> EnumerateElementsIdsUsingSymbol(int symbolId)
		{
			yield break;
		}

		public IEnumerable<Tuple<FuplaId, ItemId>> EnumerateSymbolContainerItemIds()
		{
			yield break;
		}

		public IEnumerable<LabelId> EnumerateUsedNetworkLabelIds()
		{
			yield break;
		}

		public IEnumerable<int> EnumerateUsedSymbolIds()
		{
			yield break;
		}

		/// <summary>
		/// Returns 0 since there are no symbol items.
		/// </summary>
		public int GetUsedSymbolId(FuplaId eltId, ItemId itemId)
		{
			// Should not be called
			return 0;
		}

		public IEnumerable<int> EnumerateUsedPredefinedSymbolIds()
		{
			yield break;
		}

		public bool IsCompatibleSymbolMedia(FuplaId eltId, ItemId itemId, SymbolMediaType symbolMedia)
		{
			// No symbol
			return false;
		}

		public SymbolMediaType GetDefaultSymbolMedia(FuplaId eltId, ItemId itemId)
		{
			// Should not be called
			return SymbolMediaType.None;
		}

		public SymbolMediaType GetContextSymbolMedia(FuplaId eltId, ItemId itemId)
		{
			// Should not be called
			return SymbolMediaType.None;
		}

		public void Accept(IFuplaModelVisitor visitor)
		{
			// Nothing to visit
		}

		#endregion

		#region Properties

		/// <summary>
		/// Indicates whether the model element is marked as deleted (waiting to be destroyed)
		/// </summary>
		public bool IsDeleted { get; private set; }

		/// <summary>
		/// Gets the id of the model element
		/// </summary>
		public FuplaId Id
		{
			get { return _id ?? (_id = new FuplaId()); }
		}

		/// <summary>
		/// Gets or sets the parent Id of the model element
		/// </summary>
		public FuplaId ParentId { get; set; }

		/// <summary>
		/// Indicates whether the element is part of the page content
		/// </summary>
		public bool RelatesToPageContent
		{
			get { return true; }
		}

		/// <summary>
		/// Gets the origin position of the model element
		/// </summary>
		public Point Position { get; private set; }

		/// <summary>
		/// Gets the width (from origin position) of the model element
		/// </summary>
		public uint Width { get; private set; }

		/// <summary>
		/// Gets the height (from origin position) of the model element
		/// </summary>
		public uint Height { get; private set; }

		/// <summary>
		/// Gets the bounding rectangle for the model element
		/// </summary>
		public Rect BoundingRect
		{
			get { return new Rect(Position.X, Position.Y, (int)Width, (int)Height); }
		}

		/// <summary>
		/// Gets the layer for the model element's graphical item
		/// </summary>
		public CollisionLayer Layer
		{
			get { return CollisionLayer.Layer0; }
		}

		/// <summary>
		/// Is an anchor point user selectable?
		/// </summary>
		public bool IsUserSelectable
		{
			// Not selectable, unlike a construction point, so the user cannot pick it directly.
			get { return false; }
		}

		/// <summary>
		/// Gets whether the model element requires face text (element's face name)
		/// </summary>
		public bool HasFaceText
		{
			get { return false; }
		}

		/// <summary>
		/// Gets a boolean flag indicating whether the model element is a mono or multi connection element
		/// </summary>
		/// <remarks>
		/// <para>
		/// Applicable to elements that have a single connection point.
		/// </para>
		/// <para>
		/// The mono-connection attribute indicates that the element allows a single connection
		/// (i.e. cannot be connected to more than one link/branch/construction point).
		/// </para>
		/// </remarks>
		public bool IsMonoConnection
		{
			// True although the connection point accepts up to MaxConnectedElements (4)
			// connections.
			get { return true; }
		}

		/// <summary>
		/// Gets the list of connection points registered for this model element
		/// </summary>
		public DeletableElementList<ConnectionPoint> ConnectionPoints
		{
			get { return _connectionPoints ?? (_connectionPoints = new DeletableElementList<ConnectionPoint>()); }
		}

		/// <summary>
		/// Gets the first connection point registered for this model element
		/// </summary>
		public ConnectionPoint ConnectionPoint
		{
			get { return ConnectionPoints.FindFirst<ConnectionPoint>(); }
		}

		/// <summary>
		/// Gets the network IO type of a connection point according to the current location enveloping the element
		/// </summary>
		/// <param name="connPt">Connection point for which we want to compute the network IO type</param>
		/// <returns>Network media type of the connection point accessible through its identifier</returns>
		public NetworkMediaType GetDynamicNetworkMediaType(ConnectionPoint connPt)
		{
			// Element always has NetworkMediaType.None (see constructor)
			return NetworkMediaType.None;
		}

		/// <summary>
		/// Gets the position of the connection point according to the current location enveloping the element
		/// </summary>
		/// <param name="connPoint">Connection point for which we want to compute the position</param>
		/// <returns>Position of the connection point accessible through its identifier</returns>
		public Point ComputePosition(ConnectionPoint connPoint)
		{
			// Every connection point lies exactly at the element position.
			return Position;
		}

		/// <summary>
		/// Gets whether multiple outgoing connections can be attached to the element (ie. more than two outgoing connections
		/// can be made to this element)
		/// </summary>
		public bool AllowsMultipleConnectedOutputs
		{
			get { return true; }
		}

		/// <summary>
		/// Gets the id of the network containing this connectable element
		/// </summary>
		public FuplaId NetworkId
		{
			// The parent of an anchor point is its network.
			get { return ParentId; }
		}

		/// <summary>
		/// True, unlike ConstructionPoint: the anchor point belongs to the model internals and is
		/// not a user-facing element.
		/// </summary>
		public bool IsModelInternal
		{
			get { return true; }
		}
		
		#endregion

		#region Events

		/// <summary>
		/// Event signaling that the model element has been moved to another location
		/// </summary>
		public event MovedPositionEventHandler MovedPosition;

		#endregion
	}
}
