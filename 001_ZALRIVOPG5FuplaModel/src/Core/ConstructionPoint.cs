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
	/// Model element representing a construction point
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("ConstructionPoint {(int)Id}: ({Position.X}, {Position.Y})")]
	public class ConstructionPoint : IConnectableModelElement, INetworkModelElement
	{
		#region Private members

		/// <summary>
		/// Passed as the connection limit of the single connection point created in the
		/// constructor; the anchor point passes 4 instead.
		/// </summary>
		private const int MaxConnectedElements = 2;

		/// <summary>
		/// Created lazily by Id, so an element only gets an id when one is first asked for;
		/// DeepCopy replaces it so the copy never shares it.
		/// </summary>
		private FuplaId _id;

		/// <summary>
		/// Created lazily by ConnectionPoints; DeepCopy replaces it so the clone never shares
		/// connection points with its source.
		/// </summary>
		private DeletableElementList<ConnectionPoint> _connectionPoints;

		#endregion


		#region Constructors, Finalizer

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="position">Position of the element</param>
		public ConstructionPoint(Point position)
		{
			Position = position;
			// Zero size: the bounding rectangle collapses to the position itself, which is also
			// where the connection point sits.
			Width = Height = 0;

			// One and only one connection point on the element
			ConnectionPoints.Add(new ConnectionPoint(this, MaxConnectedElements,
			                                         NetworkMediaType.None, NetworkIoType.None, false, true, false));
		}

		// Prevents IDE from generating a dispose pattern
		public void Dispose()
		{
		}

		#endregion


		#region Public methods

		/// <summary>
		/// Marks the point and its connection points together, so the deleted flag of the element
		/// and of its connection points never diverge.
		/// </summary>
		public void Delete(bool delete, IEnumerable<SymbolScope> deletedScopes)
		{
			IsDeleted = delete;

			// EnumerateAllElements is used so that connection points already marked as deleted are
			// also reached when undeleting.
			foreach (var connPt in ConnectionPoints.EnumerateAllElements())
			{
				connPt.Delete(delete, deletedScopes);
			}
		}

		public void ShiftPosition(Point offset, bool shiftChildElements)
		{
			// The parameter shiftChildElements is ignored, since the only child is the connection
			// point, whose position is computed from Position.
			Position = Position + (Size)offset;

			// Listeners are notified after the position is stored, so handlers reading Position
			// see the new value.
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
		/// The context is not used; the clone gets a new id, its own Position instance and
		/// connection points rebuilt with the clone as owner.
		/// </summary>
		public IModelElement DeepCopy(DeepCopyContext context)
		{
			// MemberwiseClone also copies the MovedPosition delegate, so the clone starts with the
			// same subscribers as the source.
			var clone = (ConstructionPoint)MemberwiseClone();
			clone._id = new FuplaId();
			clone.Position = new Point(Position);
			// Connection points are rebuilt against the clone; copying the list alone would leave
			// them pointing at the source element.
			clone._connectionPoints = ConnectionPoints.DeepCopy(connPt => connPt.DeepCopy(clone));
			return clone;
		}

		#endregion


		#region IConnectableModelElement members

		/// <summary>
		/// The members below exist only to satisfy the interface; this element has no symbols,
		/// macro ids or network labels, so they do nothing or yield empty sequences.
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
		/// Returns 0 because the element exposes no symbol items to look up.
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

		/// <summary>
		/// Always false, so no symbol can be assigned to this element.
		/// </summary>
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
			// The id is only generated on first access; until then the element has no identity.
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
			// Width and Height are always 0 here, so this is a zero-sized rectangle at Position.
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
		/// Is a construction point user selectable?
		/// </summary>
		public bool IsUserSelectable
		{
			get { return true; }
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
			// True even though the connection point accepts up to MaxConnectedElements (2)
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
			// With the single connection point added by the constructor this is that point, unless
			// it has been removed from the list.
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
			// Every connection point lies exactly at the element position, whatever point is
			// passed.
			return Position;
		}

		/// <summary>
		/// Gets whether multiple outgoing connections can be attached to the element
		/// </summary>
		// (ie. more than two outgoing connections can be made to this element)
		public bool AllowsMultipleConnectedOutputs
		{
			get { return true; }
		}

		/// <summary>
		/// Gets the id of the network containing this connectable element
		/// </summary>
		public FuplaId NetworkId
		{
			// The parent of this element is the network that contains it.
			get { return ParentId; }
		}

		/// <summary>
		/// False: unlike AnchorPoint, a construction point is an element the user works with
		/// directly.
		/// </summary>
		public bool IsModelInternal
		{
			get { return false; }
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
