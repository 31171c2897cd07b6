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
	/// Free text placed on the page; Text, Width, Height and Expanded are exposed as registered
	/// properties so they can be read and set by tag.
	/// </summary>
	public class Comment : PropertyContainer, ISurfaceModelElement, IDeletable
	{
		#region Constructors, Finalizer

		/// <summary>
		/// Constructs a comment model element given its text and position
		/// </summary>
		/// <param name="text">Text of the comment</param>
		/// <param name="position">Position of the comment</param>
		public Comment(string text, Point position, bool expanded)
		{
			Text = text;
			Position = position;
			Expanded = expanded;

			// Must run after the fields are set; the getters registered here read the current
			// values.
			registerProperties();
		}

		// Prevents IDE from generating a dispose pattern
		public void Dispose()
		{
		}

		#endregion


		#region Public methods

		/// <summary>
		/// Setter is public, unlike the point elements, so callers can change it without going
		/// through Delete.
		/// </summary>
		public bool IsDeleted { get; set; }

		/// <summary>
		/// A comment has no child elements, so only its own flag changes.
		/// </summary>
		public void Delete(bool delete, IEnumerable<SymbolScope> deletedScopes)
		{
			IsDeleted = delete;
		}

		public void ShiftPosition(Point offset, bool shiftChildElements)
		{
			// shiftChildElements is ignored because a comment has no child elements.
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
		/// Gets the text of the comment
		/// </summary>
		public string Text { get; private set; }

		/// <summary>
		/// Gets the origin position of the model element
		/// </summary>
		public Point Position { get; private set; }

		public bool Expanded { get; private set; }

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
		/// Is a comment user selectable?
		/// </summary>
		public bool IsUserSelectable
		{
			get { return true; }
		}

		public event MovedPositionEventHandler MovedPosition;

		#endregion

		#region IMacroIdContainer members

		public void SetMacroIdAllocator(IMacroIdAllocator macroIdAllocator)
		{
			// Nothing to do
		}

		public void UpdateMacroIdReferences(bool add)
		{
			// Nothing to do
		}

		#endregion


		#region ISymbolsContainer members

		public void SetSymbolManager(ISymbolsManager symbolMgr)
		{
			// Nothing to do
		}

		#endregion


		#region INetworkLabelsContainer members

		public void SetNetworkLabelManager(INetworkLabelManager networkLabelMgr)
		{
			// Not applicable
		}

		public void UpdateNetworkLabelsReferences(bool add)
		{
			// No Network label
		}

		public void UpdateNetworkLabelIds(IDictionary<LabelId, LabelId> labelIdConversionDictionary)
		{
			// No Network label
		}

		public void UpdateSymbolsReferences(bool add, IEnumerable<SymbolScope> managedScopes)
		{
			// Nothing to do
		}

		public void ResetPredefinedSymbolsReferences()
		{
			// Nothing to do
		}

		public void UpdateSymbolId(IDictionary<int, int> symbolIdConversionDictionary)
		{
			// No Symbol to be redefined
		}

		public IEnumerable<FuplaId> EnumerateElementsIdsUsingSymbol(int symbolId)
		{
			yield break;
		}

		public IEnumerable<Tuple<FuplaId, ItemId>> EnumerateSymbolContainerItemIds()
		{
			yield break;
		}

		#endregion


		#region Symbols

		public IEnumerable<LabelId> EnumerateUsedNetworkLabelIds()
		{
			yield break;
		}

		public IEnumerable<int> EnumerateUsedSymbolIds()
		{
			yield break;
		}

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

		#endregion

		/// <summary>
		/// Deleted comments are skipped, so visitors see only live comments.
		/// </summary>
		public void Accept(IFuplaModelVisitor visitor)
		{
			if (IsDeleted)
				return;

			visitor.VisitComment(this);
		}

		#region IDeepCopyable members

		/// <summary>
		/// The context is not used. The copy is made by the base DeepCopy of PropertyContainer.
		/// </summary>
		public IModelElement DeepCopy(DeepCopyContext context)
		{
			var element =
				(Comment)DeepCopy();
			// Gives the copy its own Position instance instead of the source's.
			element.Position = new Point(Position);
			// Registers the properties again so their setter and getter lambdas act on the copy;
			// the copied registrations would still act on the source.
			element.registerProperties();
			return element;
		}

		#endregion

		public bool IsModelInternal
		{
			get { return false; }
		}

		private void registerProperties()
		{
			RegisterProperty(CorePropertyTag.Text, 
				(id, obj) => { Text = (string)obj; }, 
				id => Text, null);
			RegisterProperty(CorePropertyTag.Width, 
				(id, obj) => { Width = Convert.ToUInt32(obj); }, 
				id => Width, null);
			RegisterProperty(CorePropertyTag.Height, 
				(id, obj) => { Height = Convert.ToUInt32(obj); }, 
				id => Height, null);
			RegisterProperty(CorePropertyTag.Expanded, 
				(id, obj) => { Expanded = Convert.ToBoolean(obj); }, 
				id => (object)Expanded, null);
		}
	}
}
