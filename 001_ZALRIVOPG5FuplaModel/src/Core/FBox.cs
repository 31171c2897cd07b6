namespace ZALRIVO.PG5.Fupla.Model.Core
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using System.Diagnostics;
	using System.Text.RegularExpressions;

	using ZALRIVO.PG5.Fupla.Libraries;
	using ZALRIVO.PG5.Fupla.Libraries.Serialization;
	using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
	using ZALRIVO.PG5.Fupla.Model.Core.Serialization;
	using ZALRIVO.PG5.Fupla.Model.Core.Visitors;	
	using ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling;
	using ZALRIVO.PG5.Fupla.Model.Helpers;
	using ZALRIVO.PG5.Fupla.Services;
	using ZALRIVO.PG5.Fupla.Services.BasicTypes;
	using ZALRIVO.PG5.Fupla.Services.Helpers;
	using ZALRIVO.PG5.Fupla.Services.ReportHandling;
	using ZALRIVO.PG5.Fupla.Services.Serialization;

	/// <summary>
	/// Represents a FBox instance in a FUPLA page diagram
	/// </summary>
	[DebuggerDisplay("FBox {(int)Id}: Position({Position.X}, {Position.Y}), Size({Width}, {Height})")]
	public class FBox : FuplaContainer,
		IConnectableModelElement,
		ISurfaceModelElement,
		IPositionableModelElement,
		IStretchableModelElement,
		IDisplayableModelElement,
		IVisitableFuplaModel,
		ISymbolsContainer,
		INetworkLabelsContainer,
		IMacroIdContainer,
		IDeletable
	{
		private const short UNDEF = -1;

		private readonly FBoxType _type;
		private ISymbolsReferencer _symbolRef;
		private IMacroIdAllocator macroIdAllocator;

		/// <summary>
		/// Gets the next available bus number.
		/// </summary>
		/// <remarks>The members of a bus are the connection points with the same positive Bus number.
		/// This number is calculated at runtime, when generating connection points.</remarks>
		private int _nextBusNumber;

		private string _userDefinedName;

		/// <summary>
		/// Gets the name of the FBox referenced by this FBox.
		/// </summary>
		private string _referencedFBoxName;

		/// <summary>
		/// Gets the macro identifier.
		/// </summary>
		/// <value>
		/// The macro identifier.
		/// </value>
		private MacroId macroId;

		/// <summary>
		/// Gets the list of connection points for this FBox.
		/// </summary>
		private DeletableElementList<ConnectionPoint> _connectionPoints;

		/// <summary>
		/// Gets the list of static parameters for this FBox.
		/// </summary>
		private Dictionary<ItemId, FBoxStaticParam> _staticParams;

		/// <summary>
		/// Gets the list of predefined symbols for this FBox's static parameters.
		/// </summary>
		private Dictionary<ItemId, PredefinedSymbolRef> _predefinedIndexedSymbolRefs;

		/// <summary>
		/// Gets the list of constant parameters for this FBox.
		/// </summary>
		private Dictionary<ItemId, FBoxConstParam> _constantParams;

		/// <summary>
		/// Gets or sets the used predefined symbols language.
		/// </summary>
		public string PredefinedSymbolsLanguage;

		/// <summary>
		/// Gets the list of adjusted parameters for this FBox.
		/// </summary>
		private Dictionary<ItemId, FBoxAdjustParam> _adjustParams;

		/// <summary>
		/// Occurs when position is moved.
		/// </summary>
		public event MovedPositionEventHandler MovedPosition;

		/// <summary>
		/// Occurs when the FBox is stretched or time stretched.
		/// </summary>
		public event StretchedEventHandler Stretched;


		private const string STR_KEY_UNAME = "uName";
		private const string STR_KEY_REF = "Ref";
		private const string STR_KEY_STATICS = "S";
		private const string STR_KEY_CONSTANTS = "C";

		/// <summary>
		/// UNDEF means the stretch follows the type's default value until one is assigned.
		/// </summary>
		short _stretchValue = UNDEF;
		
		#region Ctr
		public FBox(ISymbolsReferencer symbolRef, IMacroIdAllocator macroIdAllocator, FBoxType type = null, FBox source = null)
			: this(symbolRef, type, source)
		{
			this.macroIdAllocator = macroIdAllocator;
			// A copy reuses the source's macro id number through the allocator; otherwise a new
			// number is allocated.
			this.macroId = source != null ?
				macroIdAllocator.GetMacroId((int)source.MacroId) :
				macroIdAllocator.CreateMacroId();
		}

		internal FBox(ISymbolsReferencer symbolRef, IMacroIdAllocator macroIdAllocator, int macroId)
			: this(symbolRef, null, null)
		{
			this.macroIdAllocator = macroIdAllocator;
			this.macroId = macroIdAllocator.GetMacroId(macroId);
		}

		private FBox(ISymbolsReferencer symbolRef, FBoxType type, FBox source)
		{
			_symbolRef = symbolRef;

			// Copy the type if di not yet exists
			if (type != null)
				_type = (FBoxType)type.Clone();
			else
				_type = new FBoxType();

			// Copy element's properties
			if (source != null)
			{
				Position = new Point(source.Position);
				StretchValue = source.StretchValue;
				UserDefinedName = source.UserDefinedName;
				UserComment = source.UserComment;
				ReferencedFBoxName = source.ReferencedFBoxName;
			}

			registerProperties();
		}


		/// <summary>
		/// Registers the element's properties.
		/// </summary>
		private void registerProperties()
		{
			RegisterProperty(CorePropertyTag.Name,
				setValue: (id, obj) => UserDefinedName = obj as string,
				getValue: (id) => UserDefinedName);

			RegisterProperty(CorePropertyTag.ReferencedFBoxName,
				setValue: (id, obj) => ReferencedFBoxName = obj as string,
				getValue: (id) => ReferencedFBoxName);

			RegisterProperty(CorePropertyTag.UserComment,
				setValue: (id, obj) => UserComment = obj as string,
				getValue: (id) => UserComment);

			// Symbols

			RegisterProperty(CorePropertyTag.AdjustParams,
				setValue: adjustParams_setValue,
				getValue: adjustParams_getValue,
				hasProperty: adjustParam_hasProperty);

			RegisterProperty(CorePropertyTag.Symbol,
				setValue: itemSymbol_setId,
				getValue: itemSymbol_getId,
				hasProperty: itemSymbol_hasProperty);

			// Connection points

			RegisterProperty(CorePropertyTag.Inverted,
				setValue: connPoint_setInverted,
				getValue: connPoint_getInverted,
				hasProperty: connPoint_hasProperty);
		}

		private object adjustParams_getValue(ItemId itemId)
		{
			FBoxAdjustParam adjParam;
			if (AdjustParams.TryGetValue(itemId, out adjParam))
				return adjParam.Value;
			return null;
		}

		private void adjustParams_setValue(ItemId itemId, object value)
		{
			FBoxAdjustParam adjParam;
			if (AdjustParams.TryGetValue(itemId, out adjParam))
				adjParam.Value = value;
		}

		private bool adjustParam_hasProperty(ItemId itemId)
		{
			return AdjustParams.ContainsKey(itemId);
		}

		private object itemSymbol_getId(ItemId itemId)
		{
			FBoxStaticParam staticParam;
			if (StaticParams.TryGetValue(itemId, out staticParam))
				return staticParam.SymbolId;

			PredefinedSymbolRef symbolRef;
			if (PredefinedIndexedSymbolRefs.TryGetValue(itemId, out symbolRef))
				return symbolRef.SymbolId;

			FBoxConstParam constParam;
			if (ConstantParams.TryGetValue(itemId, out constParam))
				return constParam.SymbolId;

			// Zero is returned when no parameter matches; everywhere else zero also means that no
			// symbol is linked.
			return 0;
		}

		private void itemSymbol_setId(ItemId itemId, object value)
		{
			Int32 symbolId = Convert.ToInt32(value);

			// Check input parameters
			FBoxStaticParam staticParam;
			if (StaticParams.TryGetValue(itemId, out staticParam))
			{
				if (staticParam.SymbolId == symbolId)
					return;

				// The old reference is released before the id changes and the new one is added
				// after, so the symbol manager always counts each parameter once.
				_symbolRef.UpdateReference(staticParam.SymbolId, Id, staticParam.ItemId, CorePropertyTag.Symbol, null, false);
				staticParam.SetSymbolId(symbolId);
				_symbolRef.UpdateReference(symbolId, Id, staticParam.ItemId, CorePropertyTag.Symbol, null, true);
				return;
			}
			// Check const input parameters
			FBoxConstParam constParam;
			if (ConstantParams.TryGetValue(itemId, out constParam))
			{
				if (constParam.SymbolId == symbolId)
					return;

				_symbolRef.UpdateReference(constParam.SymbolId, Id, constParam.ItemId, CorePropertyTag.Symbol, null, false);
				constParam.SetSymbolId(symbolId);
				_symbolRef.UpdateReference(symbolId, Id, constParam.ItemId, CorePropertyTag.Symbol, null, true);
				return;
			}
			// Check predefined parameters
			PredefinedSymbolRef predefItem;
			if (PredefinedIndexedSymbolRefs.TryGetValue(itemId, out predefItem))
			{
				if (predefItem.SymbolId == symbolId)
					return;

				_symbolRef.UpdateReference(predefItem.SymbolId, Id, predefItem.ItemId, CorePropertyTag.Symbol, null, false);
				predefItem.SetSymbolId(symbolId);
				_symbolRef.UpdateReference(symbolId, Id, predefItem.ItemId, CorePropertyTag.Symbol, null, true);
				return;
			}
		}

		private bool itemSymbol_hasProperty(ItemId itemId)
		{
			if (StaticParams.ContainsKey(itemId))
				return true;
			if (PredefinedIndexedSymbolRefs.ContainsKey(itemId))
				return true;
			if (ConstantParams.ContainsKey(itemId))
				return true;

			return false;
		}

		private object connPoint_getInverted(ItemId itemId)
		{
			ConnectionPoint connPoint = ConnectionPoints.EnumerateElements().
				FirstOrDefault(cp => cp.ItemId == itemId);

			return connPoint != null && connPoint.Inverted;
		}

		private void connPoint_setInverted(ItemId itemId, object value)
		{
			ConnectionPoint connPoint = ConnectionPoints.EnumerateElements().
				FirstOrDefault(cp => cp.ItemId == itemId);

			if (connPoint == null)
				return;

			Boolean newValue = Convert.ToBoolean(value);

			connPoint.SetInverted(newValue);
		}

		private bool connPoint_hasProperty(ItemId itemId)
		{
			ConnectionPoint connPoint = ConnectionPoints.EnumerateElements().
				FirstOrDefault(cp => cp.ItemId == itemId);

			return connPoint != null;
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets a value indicating whether the model element is related to page content rather than structure and symbols definitions.
		/// </summary>
		/// <value>
		///   <c>true</c> if the element relates to page content; otherwise, <c>false</c>.
		/// </value>
		public override bool RelatesToPageContent
		{
			get { return true; }
		}

		/// <summary>
		/// Gets a value indicating whether the element is deleted.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is deleted; otherwise, <c>false</c>.
		/// </value>
		public bool IsDeleted { get; private set; }

		/// <summary>
		/// Gets the user defined name for this FBox, or its reference name
		/// if no user name has been entered.
		/// </summary>
		public string UserDefinedName
		{
			get
			{
				if (!String.IsNullOrEmpty(_userDefinedName))
					return _userDefinedName;

				return _type.DefaultName.ToString();
			}
			private set
			{
				_userDefinedName = value;
			}
		}

		/// <summary>
		/// Determines whether has user defined name.
		/// </summary>
		/// <returns>
		///   <c>true</c> if this instance has user defined name; otherwise, <c>false</c>.
		/// </returns>
		public bool HasUserDefinedName()
		{
			return !String.IsNullOrEmpty(_userDefinedName);
		}

		/// <summary>
		/// Gets the name of the FBox referenced by this FBox,
		/// or its macro name if no reference has been entered.
		/// </summary>
		public string ReferencedFBoxName
		{
			get
			{
				if (!String.IsNullOrEmpty(_referencedFBoxName))
					return _referencedFBoxName;

				return _type.DefaultReference.ToString();
			}
			private set
			{
				_referencedFBoxName = value;
			}
		}

		/// <summary>
		/// Gets the user defined comment for this FBox element.
		/// </summary>
		public string UserComment { get; private set; }

		/// <summary>
		/// Gets a value indicating whether this instance is a FuplaCopla FBox.
		/// </summary>
		public bool IsKopla { get { return _type.Kopla; } }

		/// <summary>
		/// Gets the unique name of this FBox
		/// such as: K01, PUMP001, PUMP_ON01, ...
		/// </summary>
		public string Name
		{
			get
			{
				// _type is set in every constructor, so the first branch is never taken.
				if (_type == null) return MacroId.ToString();
				return _type.MacroName + " " + MacroId;
			}
		}

		/// <summary>
		/// Gets the macro identifier.
		/// </summary>
		/// <value>
		/// The macro identifier.
		/// </value>
		public MacroId MacroId { get { return this.macroId; } }

		/// <summary>
		/// Gets the position.
		/// </summary>
		public Point Position { get; private set; }

		/// <summary>
		/// Gets the width of the FBox (minimum width without a face text).
		/// </summary>
		/// <value>
		/// The width.
		/// </value>
		public uint Width { get { return _type.Width; } }

		/// <summary>
		/// Gets the height of the FBox.
		/// </summary>
		/// <value>
		/// The height.
		/// </value>
		public uint Height { get { return _type.GetHeight(StretchValue + 1u); } }

		public Rect BoundingRect
		{
			get
			{
				var pos = Position;
				return new Rect(pos.X, Position.Y, (int)Width, (int)Height);
			}
		}

		public CollisionLayer Layer { get { return CollisionLayer.Layer0; } }

		public bool IsUserSelectable { get { return true; } }

		/// <summary>
		/// Gets a value indicating whether this FBox has a face text.
		/// </summary>
		public bool HasFaceText { get { return _type.FaceText.HasText; } }

		public bool IsMonoConnection { get { return false; } }
		#endregion

		#region IConnectableModelElement Members

		/// <summary>
		/// Gets the list of connection points of this FBox.
		/// </summary>
		/// <value>The list of connection points.</value>
		public DeletableElementList<ConnectionPoint> ConnectionPoints
		{
			get
			{
				if (_connectionPoints == null)
					rebuildConnectionPoints();

				return _connectionPoints;
			}
		}

		/// <summary>
		/// Used by Renderer as connection hotspot marker.
		/// </summary>
		public ConnectionPoint ConnectionPoint { get { return null; } }

		/// <summary>
		/// Returns the network media type.
		/// </summary>
		public NetworkMediaType GetDynamicNetworkMediaType(
			ConnectionPoint connPt)
		{
			return NetworkMediaType.None;
		}

		public Point ComputePosition(ConnectionPoint connPoint)
		{
			int nx = Position.X;
			if (connPoint.IsOutput)
			{
				nx += (int)Width;
			}

			int ny = Position.Y;
			// a copla fbox has a fixed height not depending on I/O
			if (_type.Kopla)
			{
				// The offset is the same for every pin, so all pins on one side share a single
				// row.
				ny += 3;
			}
			else
			{
				uint iHeight = 1;
				if (_type.HasLed || !String.IsNullOrEmpty(_type.FaceText.ToString()))
				{
					iHeight = 2;
				}

				// offset by face text and face IO text, half IO spacing
				bool hasLabel = true;
				// Only the first pin on the same side decides the spacing, so the label state of
				// that pin sets the spacing for the whole column.
				ConnectionPoint cp =
					ConnectionPoints.
					EnumerateElements().
					FirstOrDefault(
						delegate(ConnectionPoint c) { return c.IoType == connPoint.IoType; }
					);
				if (cp != null) hasLabel = !String.IsNullOrEmpty(cp.Name);
				uint iSpace = (uint)(hasLabel ? 2 : 1);

				// The first pin sits 3 rows down only when both a LED or face text and pin labels
				// are present, otherwise 1 row down. Example: a labelled input at Index 2 under a
				// face text sits at Position.Y + 3 + 2*2 = Position.Y + 7.
				ny += ((iHeight == 2) && iSpace == 2) ? 3 : 1;

				// a normal FBox is the union of a column of input and output points
				ny += (int)(connPoint.Index * iSpace);
			}
			return new Point(nx, ny);
		}

		#endregion

		#region Methods

		public bool AllowsMultipleConnectedOutputs { get { return IsKopla; } }

		/// <summary>
		/// Gets or sets the stretch value.
		/// </summary>
		/// <value>
		/// The value of the stretch.
		/// Avalaible values are 0, 1, 3, 7
		/// </value>
		public byte StretchValue
		{
			get
			{
				if (_stretchValue == UNDEF)
					return _type.StretchInfos.DefaultValue;

				return (byte)_stretchValue;
			}
			set
			{
				var stretchCapUint = value;
				// The value is clamped to the type's range. Without an assigned value, the change
				// check compares against UNDEF, so the first assignment always rebuilds the pins.
				if (stretchCapUint > _type.StretchInfos.Maximum)
					stretchCapUint = _type.StretchInfos.Maximum;
				else if (stretchCapUint < _type.StretchInfos.Minimum)
					stretchCapUint = _type.StretchInfos.Minimum;

				// if no change, do not update
				if (stretchCapUint == _stretchValue) return;

				_stretchValue = stretchCapUint;
				// throw away all previous connection points
				rebuildConnectionPoints();

				// notify element changed
				if (Stretched != null)
					Stretched(Id);
			}
		}

		/// <summary>
		/// Gets the list of static parameters for this FBox.
		/// </summary>
		public Dictionary<ItemId, FBoxStaticParam> StaticParams
		{
			get
			{
				if (_staticParams == null)
					buildStaticParams();

				return _staticParams;
			}
		}

		/// <summary>
		/// Gets the list of predefined symbols for this FBox's static parameters.
		/// </summary>
		public Dictionary<ItemId, PredefinedSymbolRef> PredefinedIndexedSymbolRefs
		{
			get
			{
				if (_predefinedIndexedSymbolRefs == null)
					buildPredefinedIndexedSymbolRefs();

				return _predefinedIndexedSymbolRefs;
			}
		}

		/// <summary>
		/// Gets the list of constant parameters for this FBox.
		/// </summary>
		public Dictionary<ItemId, FBoxConstParam> ConstantParams
		{
			get
			{
				if (_constantParams == null)
					buildConstantParams();

				return _constantParams;
			}
		}

		/// <summary>
		/// Gets the list of adjust parameters for this FBox.
		/// </summary>
		public Dictionary<ItemId, FBoxAdjustParam> AdjustParams
		{
			get
			{
				if (_adjustParams == null)
					buildAdjustParams();

				return _adjustParams;
			}
		}

		/// <summary>
		/// Creates or update the FBox connection points lists.
		/// </summary>
		private void rebuildConnectionPoints()
		{
			if (_connectionPoints == null)
				_connectionPoints = new DeletableElementList<ConnectionPoint>();

			List<InputConnectionPoint> inputs =
				_connectionPoints.EnumerateAllElements<InputConnectionPoint>().ToList();

			List<OutputConnectionPoint> outputs =
				_connectionPoints.EnumerateAllElements<OutputConnectionPoint>().ToList();
			
			// Bus numbers are assigned again from zero on every rebuild, and inputs and outputs
			// share one counter, so bus numbers are unique across both sides.
			_nextBusNumber = 0;

			// Create input connection points
			generateConnectionPoints(_type.Inputs,
				ref _nextBusNumber,
				delegate(FBoxIo io, int index, int stretchIndex, int busNumber)
				{
					string labelName = FBoxType.GetIoLabelName(io,
						(int)_type.StretchInfos.Maximum,
						stretchIndex);

					// A pin with a name is matched by its label, otherwise by index, and in both
					// cases the media type must match. This lets existing pins and their
					// connections survive a stretch change while their index is reassigned.
					InputConnectionPoint connPt = inputs.Find(cp =>
						(!String.IsNullOrEmpty(cp.Name) ?
							cp.Name.Equals(labelName) :
							cp.Index == index) &&
							cp.MediaType == io.Type);

					if (connPt != null)
					{
						connPt.SetIndex(index);
						return connPt;
					}

					connPt = new InputConnectionPoint(io, this,
						index, stretchIndex,
						(int)_type.StretchInfos.Maximum,
						busNumber, 1, io.Type, NetworkIoType.Input,
						!IsKopla,
						((FBoxInput)io).EdgeTriggered);

					_connectionPoints.Add(connPt);

					return connPt;
				});


			// Create output connection points
			generateConnectionPoints(_type.Outputs,
				ref _nextBusNumber,
				delegate(FBoxIo io, int index, int stretchIndex, int busNumber)
				{
					string labelName = FBoxType.GetIoLabelName(io, (int)_type.StretchInfos.Maximum, stretchIndex);

					OutputConnectionPoint connPt = outputs.Find(cp =>
						(!String.IsNullOrEmpty(cp.Name) ?
							cp.Name.Equals(labelName) :
							cp.Index == index) &&
							cp.MediaType == io.Type);

					if (connPt != null)
					{
						connPt.SetIndex(index);
						return connPt;
					}

					connPt = new OutputConnectionPoint(io, this,
						index, stretchIndex, _type.StretchInfos.Maximum,
						busNumber, 1, io.Type, NetworkIoType.Output, !IsKopla,
						((FBoxOutput)io).MarkedStatic);

					_connectionPoints.Add(connPt);

					return connPt;

				});
		}

		/// <summary>
		/// Generates the connection points from a list of FBox input/outputs.
		/// </summary>
		/// <param name="ios">The I/O list.</param>
		/// <param name="nextBusNumber">The next bus number.</param>
		/// <param name="getOrCreateConnectionPoint">The get or create connection point method.</param>
		private void generateConnectionPoints(
			IEnumerable<FBoxIo> ios,
			ref int nextBusNumber,
			Func<FBoxIo, int, int, int, ConnectionPoint> getOrCreateConnectionPoint)
		{
			int index = 0;
			string currentIoLabelRoot = String.Empty;
			foreach (FBoxIo io in ios)
			{
				// if this io is stretched, it has multiple instance, Connection point, 1 point per stretch
				// they are grouped in a bus
				if (io.Stretched)
				{
					nextBusNumber++;
					// first available points (not stretched instances, until current fbox stretch value
					int stretchIndex = 0;
					// Points from index 0 through StretchValue stay live and are restored; e.g.
					// StretchValue 3 gives four live pins for this io, stretch indices 0 to 3.
					for (; stretchIndex <= StretchValue; stretchIndex++)
					{
						var connPt = getOrCreateConnectionPoint(io, index++, stretchIndex, nextBusNumber);
						connPt.Delete(false, null);
					}

					// remaining available points
					var maxIndex = index;
					// if stretchValue is >0, next points i/o belongs to the existing bus
					// eg A0,A1,A2,A3,A4 i/O with 5 bus connection pts vs A0,A1,A2,A3 i/o with 4 bus connection pts
					// => A4 has to be still in deleted state
					for (; stretchIndex <= _type.StretchInfos.Maximum; stretchIndex++)
					{
						var connPt = getOrCreateConnectionPoint(io, maxIndex++, stretchIndex, nextBusNumber);
						connPt.Delete(true, null);
					}
				}
				else
				{
					// look if io belongs to a bus of numbered pin
					int busNumber = 0;
					string ioLabel = io.Label.ToString();
					// Stripping '$' and digits yields the label root; e.g. "A0" and "A1" both give
					// "A", so consecutive pins sharing a root get one bus number.
					string ioRoot = Regex.Replace(ioLabel, "[$0-9]+", "");
					// if io label is recogized as member of a numbered pin bus
					if (!ioRoot.Equals(ioLabel))
					{
						// check if it's the first element of the bus
						if (!currentIoLabelRoot.Equals(ioRoot))
						{
							nextBusNumber++;
							currentIoLabelRoot = ioRoot;
						}
						busNumber = nextBusNumber;
					}
					var connPt = getOrCreateConnectionPoint(io, index++, 0, busNumber);
					connPt.Delete(false, null);
				}
			}
		}

		/// <summary>
		/// Builds the adjust parameters collection.
		/// </summary>
		private void buildAdjustParams()
		{
			_adjustParams = new Dictionary<ItemId, FBoxAdjustParam>();

			foreach (var adjust in _type.Adjusts.Where(adj =>
				adj.Type == AdjustType.X || adj.Type == AdjustType.Sp))
			{
				FBoxAdjustParam adjParam = null;

				if (adjust.HasPredefinedSymbol())
				{
					// get associated static param
					var adjLabel = adjust.Label;
					var linkedStatRes = _type.Statics.FirstOrDefault(sta => sta.Label == adjLabel);
					if (linkedStatRes != null)
					{
						// create predefined symbol from adjust definition
						var predefinedSymbol = new PredefinedSymbol(
							linkedStatRes,
							adjust.DefaultSymbol.SymbolName.ToString(),
							adjust.DefaultSymbol.Comment.ToString(),
							(int)adjust.StaticIndex);
						// create the param
						adjParam = new FBoxAdjustParam(adjust, predefinedSymbol);
					}
				}

				if (adjParam == null)
					adjParam = new FBoxAdjustParam(adjust);

				// add to collection
				_adjustParams.Add(adjParam.ItemId, adjParam);
			}
		}

		/// <summary>
		/// Builds the static parameters collection.
		/// </summary>
		private void buildStaticParams()
		{
			_staticParams = new Dictionary<ItemId, FBoxStaticParam>();

			foreach (var resource in _type.Statics)
			{
				// create the new param with same label
				var staticParam = new FBoxStaticParam(resource, 0);
				// add to collection
				_staticParams.Add(staticParam.ItemId, staticParam);
			}
		}

		/// <summary>
		/// Builds the constant parameters collection.
		/// </summary>
		private void buildConstantParams()
		{
			_constantParams = new Dictionary<ItemId, FBoxConstParam>();

			foreach (var constant in _type.Constants)
			{
				// create the new param with same label
				var constParam = new FBoxConstParam(constant, 0);
				// add to collection
				_constantParams.Add(constParam.ItemId, constParam);
			}
		}

		/// <summary>
		/// Alocates and build the table of predefined symbols references.
		/// </summary>
		/// <remarks>
		/// Allocate one "item id" for each of the predefined symbols available for
		/// the static resources of this fbox.
		/// </remarks>
		private void buildPredefinedIndexedSymbolRefs()
		{
			_predefinedIndexedSymbolRefs = new Dictionary<ItemId, PredefinedSymbolRef>();

			PredefinedSymbolRef predefSymbolRef;
			foreach (var param in StaticParams.Values)
			{
				// Allocate one param item id for each of the predefined symbols
				foreach (var predefSymbol in param.PredefinedIndexedSymbols)
				{
					predefSymbolRef = new PredefinedSymbolRef(predefSymbol);
					_predefinedIndexedSymbolRefs.Add(predefSymbolRef.ItemId, predefSymbolRef);
				}
			}

			// Allocate one param item id for all of the predefined symbols
			// declared in FBox Types (such as X>> Sp1 Sp2 ...)
			foreach(FBoxAdjustParam param in AdjustParams.Values.Where(adj=>adj.HasPredefinedSymbol()))
			{
				// The label match ignores case here, while buildAdjustParams matches with ==.
				var linkedStaticParam = _staticParams.Values.FirstOrDefault(staPrm => String.Equals(staPrm.Label, param.GetAdjustDefinition().Label, StringComparison.OrdinalIgnoreCase));
				if(linkedStaticParam!=null)
				{
				// Allocate one param item id for each of the predefined symbols
					predefSymbolRef = new PredefinedSymbolRef(param.PredefinedSymbolRef);
					_predefinedIndexedSymbolRefs.Add(predefSymbolRef.ItemId, predefSymbolRef);
				}
			}
		}
		#endregion

		/// <summary>
		/// Gets the FBox type.
		/// </summary>
		public FBoxType GetFBoxType()
		{
			return _type;
		}

		#region IDeletable Members

		/// <summary>
		/// Deletes or restore the element.
		/// </summary>
		public void Delete(bool delete, IEnumerable<SymbolScope> deletedScopes)
		{
			// The flag is set before the references are updated. When restoring, the pins are
			// rebuilt from the current stretch so that pins above it stay deleted.
			IsDeleted = delete;

			UpdateSymbolsReferences(!delete, deletedScopes);
			UpdateNetworkLabelsReferences(!delete);
			UpdateMacroIdReferences(!delete);

			if (delete)
			{
				foreach (var connPt in ConnectionPoints.EnumerateAllElements())
					connPt.Delete(delete, deletedScopes);
			}
			else
				rebuildConnectionPoints();
		}

		#endregion

		#region IPositionableModelElement Members

		/// <summary>
		/// Moves by the specified offset.
		/// </summary>
		/// <param name="offset">The offset.</param>
		public override void ShiftPosition(Point offset, bool shiftChildElements)
		{
			if (shiftChildElements)
				base.ShiftPosition(offset, true);

			Position += (Size)offset;

			if (MovedPosition != null)
				MovedPosition(Id);
		}

		/// <summary>
		/// Sets the position.
		/// </summary>
		/// <param name="position">The new position.</param>
		public void SetPosition(Point position)
		{
			Position = position;

			if (MovedPosition != null)
				MovedPosition(Id);
		}

		#endregion

		#region IResizableModelElement Members
		
		/// <summary>
		/// Rises the stretch value.
		/// </summary>
		/// <returns></returns>
		public bool Stretch(bool increase)
		{
			// boundaries checks
			if (_type.StretchInfos == null)
				return false;

			if (increase)
			{
				// max value reached
				if (StretchValue == _type.StretchInfos.Maximum)
					return false;
				// If the result is above Maximum, the StretchValue setter clamps it down to
				// Maximum.
				StretchValue += _type.StretchInfos.Increment;
			}
			else
			{
				// min value reached
				if (StretchValue == _type.StretchInfos.Minimum ||
					StretchValue < _type.StretchInfos.Increment)
					return false;
				StretchValue -= _type.StretchInfos.Increment;
			}
			return true;
		}

		#endregion

		#region IFuplaModel Members

		/// <summary>
		/// Makes a deep copy of the element.
		/// </summary>
		public override IModelElement DeepCopy(DeepCopyContext context)
		{
			return DeepCopy(null, context);
		}

		/// <summary>
		/// Makes a deep copy including a subset of other model elements.
		/// </summary>
		/// <param name="elementIdsSubSet">The element ids sub set.</param>
		/// <returns></returns>
		internal override IModelElement DeepCopy(ICollection<FuplaId> elementIdsSubSet, DeepCopyContext context)
		{
			// The base copy first gives a clone that shares this box's dictionaries. Each of them
			// is replaced with its own clones below, so editing one copy does not change the
			// other.
			var clone = (FBox)base.DeepCopy(elementIdsSubSet, context);

			// The clone gets no symbol referencer until SetSymbolManager is called, so symbol
			// updates on it before that would fail.
			clone._symbolRef = null;

			switch (context.MacroIdAllocation)
			{
				case MacroIdAllocationStrategy.DefaultNew:
					clone.macroId = context.TargetMacroIdHandler.CreateMacroId();
					break;
				case MacroIdAllocationStrategy.Copy:
					clone.macroId = context.TargetMacroIdHandler.GetMacroId((int)this.macroId);
					break;
				case MacroIdAllocationStrategy.Reuse:
					clone.macroId = context.TargetMacroIdHandler.GetOrCreateMacroId((int)this.macroId, _type.MacroName);
					break;
			}
			
			clone.Position = new Point(Position);

			clone._staticParams = new Dictionary<ItemId, FBoxStaticParam>();
			foreach (var param in StaticParams.Values.Select(staticParam => ((FBoxStaticParam)staticParam.Clone())))
				clone._staticParams.Add(param.ItemId, param);

			clone._constantParams = new Dictionary<ItemId, FBoxConstParam>();
			foreach (var param in ConstantParams.Values.Select(constantParam => ((FBoxConstParam)constantParam.Clone())))
				clone._constantParams.Add(param.ItemId, param);

			clone._adjustParams = new Dictionary<ItemId, FBoxAdjustParam>();
			foreach (var param in AdjustParams.Values.Select(adjustParam => ((FBoxAdjustParam)adjustParam.Clone())))
				clone._adjustParams.Add(param.ItemId, param);

			// Reset internal predefined symbols table to avoid collecting predefined symbols
			// that are causing empty references warnings.
			// References for constants/statics are remapped by EnumerateSymbolContainerItemIds method

			clone._predefinedIndexedSymbolRefs = null;

			foreach (var predef in clone.PredefinedIndexedSymbolRefs.Values)
			{
				var symRef = PredefinedIndexedSymbolRefs.Values.FirstOrDefault(pd =>
					String.Equals(pd.ReferencedSymbolLabel, predef.ReferencedSymbolLabel) &&
					pd.SymbolIndex == predef.SymbolIndex);
				if (symRef != null)
					predef.SetSymbolId(symRef.SymbolId);
			}

			// Deep copy connection points
			clone._connectionPoints = ConnectionPoints.DeepCopy(connPt => connPt.DeepCopy(clone));

			// The registered property delegates capture this instance, so they must be registered
			// again on the clone.
			clone.registerProperties();

			return clone;
		}

		#endregion

		#region IMacroIdContainer Members

		/// <summary>
		/// Sets the macro id allocator.
		/// </summary>
		/// <param name="macroIdAllocator">The macro id allocator.</param>
		public override void SetMacroIdAllocator(IMacroIdAllocator macroIdAllocator)
		{
			base.SetMacroIdAllocator(macroIdAllocator);
			this.macroIdAllocator = macroIdAllocator;
		}

		/// <summary>
		/// Updates the macro id references in the macro id allocator.
		/// </summary>
		public override void UpdateMacroIdReferences(bool add)
		{
			base.UpdateMacroIdReferences(add);
			macroIdAllocator.UpdateReference(macroId, _type.MacroName, add);
		}

		#endregion

		#region ISymbolsContainer Members

		/// <summary>
		/// Sets the symbol manager.
		/// </summary>
		/// <param name="symbolMgr">The symbol manager.</param>
		/// <remarks>
		/// This method should be called before managing symbols references.
		/// </remarks>
		public override void SetSymbolManager(ISymbolsManager symbolMgr)
		{
			base.SetSymbolManager(symbolMgr);
			_symbolRef = symbolMgr;
		}

		/// <summary>
		/// Updates symbols references in the global symbol manager.
		/// </summary>
		public override void UpdateSymbolsReferences(bool add, IEnumerable<SymbolScope> managedScopes)
		{
			base.UpdateSymbolsReferences(add, managedScopes);

			// Update symbols references for constants
			foreach (var constParam in
				ConstantParams.Values.Where(param => param.SymbolId != 0))
			{
				_symbolRef.UpdateReference(constParam.SymbolId, Id, constParam.ItemId, CorePropertyTag.Symbol, managedScopes, add);
			}
			// Statics and predefined symbols are always resolved in block, global and local
			// scopes. Constants use the scopes given by the caller.
			var FBOX_SEARCH_SCOPES = new List<SymbolScope>() {
				SymbolScope.Block, SymbolScope.Global, SymbolScope.Local };
			// Update symbols references for statics

			foreach (var staticParam in
				StaticParams.Values.Where(param => param.SymbolId != 0))
			{
				_symbolRef.UpdateReference(staticParam.SymbolId, Id, staticParam.ItemId, CorePropertyTag.Symbol, FBOX_SEARCH_SCOPES, add);
			}

			foreach (var predefItem in
				PredefinedIndexedSymbolRefs.Values.Where(param => param.SymbolId != 0))
			{
				_symbolRef.UpdateReference(predefItem.SymbolId, Id, predefItem.ItemId, CorePropertyTag.Symbol, FBOX_SEARCH_SCOPES, add);
			}
		}

		public override void ResetPredefinedSymbolsReferences()
		{
			base.ResetPredefinedSymbolsReferences();

			foreach (var staticParam in
				StaticParams.Values.Where(param => param.SymbolId != 0))
			{
				_symbolRef.UpdateReference(staticParam.SymbolId, Id, staticParam.ItemId, CorePropertyTag.Symbol, null, false);
				staticParam.SetSymbolId(0);
			}

			foreach (var predefItem in
				PredefinedIndexedSymbolRefs.Values.Where(param => param.SymbolId != 0))
			{
				_symbolRef.UpdateReference(predefItem.SymbolId, Id, predefItem.ItemId, CorePropertyTag.Symbol, null, false);
				predefItem.SetSymbolId(0);
			}
		}

		/// <summary>
		/// Updates the references of symbols in the model, using a symbol ids conversion dictionary.
		/// </summary>
		/// <param name="symbolIdConversionDictionary">The symbol id conversion dictionary.</param>
		public override void UpdateSymbolId(IDictionary<int, int> symbolIdConversionDictionary)
		{
			base.UpdateSymbolId(symbolIdConversionDictionary);

			// Check and update const input params

			int newSymbolId;
			foreach (var constParam in
				ConstantParams.Values.Where(param => param.SymbolId != 0))
			{
				if (symbolIdConversionDictionary.TryGetValue(constParam.SymbolId, out newSymbolId))
				{
					_symbolRef.UpdateReference(constParam.SymbolId, Id, constParam.ItemId, CorePropertyTag.Symbol, null, false);
					constParam.SetSymbolId(newSymbolId);
					_symbolRef.UpdateReference(newSymbolId, Id, constParam.ItemId, CorePropertyTag.Symbol, null, true);
				}
			}

			// Check and update static input parameters
			foreach (var staticParam in
				StaticParams.Values.Where(param => param.SymbolId != 0))
			{
				if (symbolIdConversionDictionary.TryGetValue(staticParam.SymbolId, out newSymbolId))
				{
					_symbolRef.UpdateReference(staticParam.SymbolId, Id, staticParam.ItemId, CorePropertyTag.Symbol, null, false);
					staticParam.SetSymbolId(newSymbolId);
					_symbolRef.UpdateReference(newSymbolId, Id, staticParam.ItemId, CorePropertyTag.Symbol, null, true);
				}
			}

			// Check and update predefined symbols
			foreach (var predefItem in
				PredefinedIndexedSymbolRefs.Values.Where(param => param.SymbolId != 0))
			{
				if (symbolIdConversionDictionary.TryGetValue(predefItem.SymbolId, out newSymbolId))
				{
					_symbolRef.UpdateReference(predefItem.SymbolId, Id, predefItem.ItemId, CorePropertyTag.Symbol, null, false);
					predefItem.SetSymbolId(newSymbolId);
					_symbolRef.UpdateReference(newSymbolId, Id, predefItem.ItemId, CorePropertyTag.Symbol, null, true);
				}
			}
		}

		/// <summary>
		/// Gets the elements ids referencing a given symbol id.
		/// </summary>
		/// <param name="symbolId">The symbol id.</param>
		/// <returns></returns>
		public override IEnumerable<FuplaId> EnumerateElementsIdsUsingSymbol(int symbolId)
		{
			foreach (var id in base.EnumerateElementsIdsUsingSymbol(symbolId))
				yield return id;

			// Constant inputs using the symbol
			foreach (var constParam in ConstantParams.Values.Where(param => param.SymbolId != 0 && param.SymbolId == symbolId))
				yield return Id;

			// Static inputs using the symbol
			foreach (var staticParam in StaticParams.Values.Where(param => param.SymbolId != 0 && param.SymbolId == symbolId))
				yield return Id;

			// Predefined symbols using the symbol
			foreach (var predefItem in PredefinedIndexedSymbolRefs.Values.Where(param => param.SymbolId != 0 && param.SymbolId == symbolId))
				yield return Id;
		}

		/// <summary>
		/// Gets the symbol container item ids.
		/// </summary>
		public override IEnumerable<Tuple<FuplaId, ItemId>> EnumerateSymbolContainerItemIds()
		{
			foreach (var tuple in base.EnumerateSymbolContainerItemIds())
				yield return tuple;

			// Possible constants inputs symbols
			foreach (var param in ConstantParams.Values)
				yield return new Tuple<FuplaId, ItemId>(Id, param.ItemId);

			// Possible static inputs symbols
			foreach (var param in StaticParams.Values)
				yield return new Tuple<FuplaId, ItemId>(Id, param.ItemId);
		}

		/// <summary>
		/// Gets the used symbol ids.
		/// </summary>
		public override IEnumerable<int> EnumerateUsedSymbolIds()
		{
			foreach (var symId in base.EnumerateUsedSymbolIds())
				yield return symId;

			// Get predefined symbol inputs
			foreach (var param in ConstantParams.Values.Where(param => param.SymbolId != 0))
				yield return param.SymbolId;

			foreach (var symId in EnumerateUsedPredefinedSymbolIds())
				yield return symId;
		}

		/// <summary>
		/// Gets the used symbol id for a given symbol container item id.
		/// </summary>
		/// <param name="eltId">The element id.</param>
		/// <param name="itemId">The item id in the element.</param>
		/// <returns></returns>
		public override int GetUsedSymbolId(FuplaId eltId, ItemId itemId)
		{
			if (Id == eltId)
			{
				FBoxConstParam constParam;
				if (ConstantParams.TryGetValue(itemId, out constParam))
					return constParam.SymbolId;

				FBoxStaticParam staticParam;
				if (StaticParams.TryGetValue(itemId, out staticParam))
					return staticParam.SymbolId;

				return 0;
			}

			return base.GetUsedSymbolId(eltId, itemId);
		}

		/// <summary>
		/// Gets the used predefined symbols ids.
		/// </summary>
		public override IEnumerable<int> EnumerateUsedPredefinedSymbolIds()
		{
			foreach (var param in StaticParams.Values.Where(param => param.SymbolId != 0))
				yield return param.SymbolId;

			foreach (var symRef in PredefinedIndexedSymbolRefs.Values.Where(param => param.SymbolId != 0))
				yield return symRef.SymbolId;

			// Predefined symbol ids of the base class
			foreach (var symId in base.EnumerateUsedPredefinedSymbolIds())
				yield return symId;
		}

		/// <summary>
		/// Determines whether the argument symbol media type is compatible with the used symbol in container.
		/// </summary>
		public override bool IsCompatibleSymbolMedia(FuplaId eltId, ItemId itemId, SymbolMediaType symbolMedia)
		{
			FBoxConstParam constParam;
			if (ConstantParams.TryGetValue(itemId, out constParam))
				return SymbolHelper.AreCompatible(symbolMedia, constParam.AcceptedMediaTypes);

			FBoxStaticParam staticParam;
			if (StaticParams.TryGetValue(itemId, out staticParam))
				return SymbolHelper.AreCompatible(staticParam.UsedSymbolMediaType, symbolMedia);

			return base.IsCompatibleSymbolMedia(eltId, itemId, symbolMedia);
		}

		/// <summary>
		/// Gets the symbol media type that would be selected on user insertion.
		/// </summary>
		public override SymbolMediaType GetDefaultSymbolMedia(FuplaId eltId, ItemId itemId)
		{
			// Same as the context symbol media
			return GetContextSymbolMedia(eltId, itemId);
		}

		/// <summary>
		/// Gets the symbol media type that have to be displayed in symbol selecter
		/// setting the input value on container item.
		/// </summary>
		public override SymbolMediaType GetContextSymbolMedia(FuplaId eltId, ItemId itemId)
		{
			FBoxConstParam constParam;
			if (ConstantParams.TryGetValue(itemId, out constParam))
				return SymbolTypesConverter.GetDefaultSymbolMediaType(constParam.AcceptedMediaTypes);

			FBoxStaticParam staticParam;
			if (StaticParams.TryGetValue(itemId, out staticParam))
				return staticParam.UsedSymbolMediaType;

			return base.GetDefaultSymbolMedia(eltId, itemId);
		}

		/// <summary>
		/// Determines whether this FBox declares some predefined indexed symbols references.
		/// </summary>
		public bool ReferencesPredefinedSymbols()
		{
			return
				StaticParams.Values.Any(param => param.SymbolId != 0) ||
				PredefinedIndexedSymbolRefs.Values.Any(param => param.SymbolId != 0);
		}

		#endregion
		#region Translation
		
		/// <summary>
		/// Updates all translated labels.
		/// </summary>
		/// <param name="libraryFBoxType">FBox type read in library.</param>
		public void UpdateTranslatedLabels(FBoxType libraryFBoxType)
		{
			// FBox type labels
			GetFBoxType().UpdateTextsFrom(libraryFBoxType);

			// Input / Output connection labels
			foreach (var connPoint in ConnectionPoints)
				connPoint.UpdateName();
		}
		#endregion

		public override void Accept(IFuplaModelVisitor visitor)
		{
			// Deleted boxes are skipped, so visitors only see boxes that are present on the page.
			if (this.IsDeleted)
				return;
			visitor.VisitFBox(this);
		}

		public class FBoxFormatter : IIniFormatter
		{
			private FBoxTypeFormatter _fboxTypeFormatter;

			public FBoxFormatter(IReportSender reportSender)
			{
				_fboxTypeFormatter = new FBoxTypeFormatter(reportSender);
			}

			/// <summary>
			/// Serializes an object contents into a series of key/value pairs.
			/// </summary>
			/// <param name="source">The source object to serialize.</param>
			/// <param name='sectionName' type="out string">The section name.</param>
			/// <param name="keyValues" type="out Dictionary&lt;string, object&gt;">The key values read.</param>
			/// <param name="context">The context in which to serialize.</param>
			/// <returns></returns>
			public void Serialize(object source, out string sectionName, Dictionary<string, string> keyValues, object context)
			{
				var sourceFbox = source as FBox;
				if (sourceFbox == null)
				{
					sectionName = null;
					return;
				}

				sectionName = sourceFbox.Name;

				keyValues.Add("Fam", sourceFbox.GetFBoxType().Family.GetString());

				// Updates adjust parameters init values to allow user values persistence
				foreach (var param in sourceFbox.AdjustParams.Values.Where(p => p.HasUserValue()))
					param.GetAdjustDefinition().InitValue = param.Value;
				
				// Serialize FBox definition properties
				string fboxTypeContents;
				_fboxTypeFormatter.Serialize(sourceFbox.GetFBoxType(), out fboxTypeContents, keyValues, null);

				// Serialize instance properties
				if (sourceFbox.StretchValue != sourceFbox.GetFBoxType().StretchInfos.DefaultValue)
				{
					if (keyValues.ContainsKey("Stretch"))
						keyValues.Remove("Stretch");

					var stretchCapUint = new Stretch(sourceFbox.GetFBoxType().StretchInfos);
					stretchCapUint.DefaultValue = sourceFbox.StretchValue;

					keyValues.Add("Stretch", FBoxTypeParser.FormatStretch(stretchCapUint));
				}

				if (sourceFbox.ConstantParams.Count != 0)
				{
					if (keyValues.ContainsKey(STR_KEY_CONSTANTS))
						keyValues.Remove(STR_KEY_CONSTANTS);

					var constants = new List<Tuple<FBoxConst, int>>();

					foreach (var constParam in sourceFbox.ConstantParams.Values)
						constants.Add(new Tuple<FBoxConst, int>((FBoxConst)constParam.GetDefinition(),
							constParam.SymbolId));

					keyValues.Add(STR_KEY_CONSTANTS, FBoxTypeParser.FormatConsts(constants));
				}
					

				if (sourceFbox.StaticParams.Count != 0)
				{
					if (keyValues.ContainsKey(STR_KEY_STATICS))
						keyValues.Remove(STR_KEY_STATICS);

					var statics = new List<Tuple<FBoxVariable, int>>();
					
					foreach (var staticParam in sourceFbox.StaticParams.Values)
						statics.Add(new Tuple<FBoxVariable, int>((FBoxVariable)staticParam,
							staticParam.SymbolId));

					keyValues.Add(STR_KEY_STATICS, FBoxTypeParser.FormatResources(statics));
				}

				if (!String.IsNullOrEmpty(sourceFbox.PredefinedSymbolsLanguage))
					keyValues.Add("Language", sourceFbox.PredefinedSymbolsLanguage.GetString());

				keyValues.Add("Posi", sourceFbox.Position.GetString());

				if (!String.IsNullOrEmpty(sourceFbox.UserComment))
					keyValues.Add("uComment", sourceFbox.UserComment);

				// Only an entered name is written. The getter would otherwise return the type's
				// default name, and reloading that would turn it into a user name.
				if (sourceFbox.HasUserDefinedName())
				{
					if (keyValues.ContainsKey(STR_KEY_UNAME))
						keyValues[STR_KEY_UNAME] = sourceFbox.UserDefinedName;
					else
						keyValues.Add(STR_KEY_UNAME, sourceFbox.UserDefinedName);
				}

				if (!String.IsNullOrEmpty(sourceFbox.ReferencedFBoxName))
				{
					if (keyValues.ContainsKey(STR_KEY_REF))
						keyValues[STR_KEY_REF] = sourceFbox.ReferencedFBoxName;
					else
						keyValues.Add(STR_KEY_REF, sourceFbox.ReferencedFBoxName);
				}

				// The type formatter can already have added keys, so keys it may write are removed
				// or overwritten before they are added again, because Dictionary.Add throws on a
				// duplicate key.
				if(sourceFbox.PredefinedIndexedSymbolRefs.Any())
					keyValues.Add("PredefIndexedVars",
						FBoxParser.FormatPredefinedIndexedSymbolReferences(sourceFbox.PredefinedIndexedSymbolRefs.Values));
			}

			/// <summary>
			/// Deserializes a series of key/value pairs into an object.
			/// </summary>
			/// <param name="sectionName">The section name.</param>
			/// <param name="keyValues">The key values.</param>
			/// <param name="target">The target object contents to deserialize key/value pairs into.</param>
			/// <param name="context">The context in which to serialize.</param>
			public void Deserialize(String sectionName, Dictionary<string, string> keyValues, object target, object context)
			{
				var fbox = target as FBox;
				if (fbox == null)
					return;

				var iniContext = context as BaseFuplaIniFileVisitor.IniContext;
				if (iniContext == null)
					return;

				// Parse FBox type section
				string fboxTypeSectionName = sectionName;
				// The text before the first space names the type section; e.g. "PUMP 3" gives
				// "PUMP".
				string[] sectionsParts = sectionName.Split(' ');
				if (sectionsParts.Length > 0)
					fboxTypeSectionName = sectionsParts[0];

				// in macrodecal, macro id is in the fbox name
				int macroIdVal;
				// The macro id is read from the section name only when none is set yet; e.g. the
				// name "K 12" gives macro id 12.
				if ((int)fbox.macroId == 0 && sectionsParts.Length > 1 && Int32.TryParse(sectionsParts[1], out macroIdVal))
					fbox.macroId = iniContext.MacroIdAllocator.GetMacroId(macroIdVal);

				// Read instance properties
				fbox.Position = keyValues.GetValue<Point>("Posi");

				// User comment
				fbox.UserComment = keyValues.GetString("uComment");
				fbox.UserDefinedName = keyValues.GetString(STR_KEY_UNAME);
				fbox.ReferencedFBoxName = keyValues.GetString(STR_KEY_REF);

				FBoxType fboxType = fbox.GetFBoxType();
				_fboxTypeFormatter.Deserialize(fboxTypeSectionName, keyValues, fboxType, context);

				fboxType.Family = keyValues.GetString("Fam");

				// To re-assign symbols ids stored outside static and constant variables
				// (used in C=, S= keys)

				FBoxTypeParser.ParseConsts(keyValues.GetString(STR_KEY_CONSTANTS),
					(fboxConst, symbolId, fboxConstIndex) =>
					{
						// A zero symbol id means no symbol is linked, so the parameter keeps its
						// default.
						if (symbolId == 0)
							return;
						
						// Get the predefined constant model
						var constModel = fbox.ConstantParams.Values.Skip(fboxConstIndex).
							FirstOrDefault(fc => fc.GetDefinition().Equals(fboxConst));

						if(constModel!=null)
							constModel.SetSymbolId(symbolId);
					});

				// Predefined symbols
				keyValues.GetValues<string>("Variables[0-9]+",
					(key, val) => FBoxTypeParser.ParsePredefinedVariable(val, ref fboxType));

				// This runs after the type section has been deserialized, so adjust values take
				// the init values saved there, including user values written back by Serialize.
				foreach (var adjustParam in fbox.AdjustParams.Values)
					adjustParam.Value = adjustParam.GetAdjustDefinition().InitValue;

				FBoxTypeParser.ParseResources(keyValues.GetString(STR_KEY_STATICS),
					(fboxVar, symbolId) =>
					{
						if (symbolId == 0)
							return;
						
						var staticModel = fbox.StaticParams.Values.FirstOrDefault(fv=>fv.Equals(fboxVar));
						if (staticModel != null)
							staticModel.SetSymbolId(symbolId);
					});

				fbox.PredefinedSymbolsLanguage = keyValues.GetString("Language");

				FBoxParser.ParsePredefinedIndexedSymbolReferences(keyValues.GetString("PredefIndexedVars"),
					(staticParamLabel, staticParamIndex, symbolId)=>
					{
						var predefRef = fbox.PredefinedIndexedSymbolRefs.Values.FirstOrDefault(predef =>
							string.Equals(predef.ReferencedSymbolLabel, staticParamLabel) && predef.SymbolIndex == staticParamIndex);
						if(predefRef!=null)
							predefRef.SetSymbolId(symbolId);
					});
			}
		}
	}
}
