/*
 * Maps a Fupla page to and from a "PAGE" INI section and holds its settings, deleted state and
 * display condition. Properties have private setters and change through the nested formatter,
 * registered property accessors or a few explicit setters. The constructors and DeepCopy both
 * register these accessors, so every page instance has its own. Deletion does not remove content:
 * enumeration, visiting and reference updates check the IsDeleted flag, so a deleted page can be
 * restored later.
 */
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Model.Core.Reports;
using ZALRIVO.PG5.Fupla.Model.Core.Serialization;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.Helpers;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;
using ZALRIVO.PG5.Fupla.Services.Serialization;
using System.Collections.Generic;
using System.Text;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
	public class FuplaPage : FuplaContainer, IDeletable
	{
		#region Inner classes

		public class FuplaPageFormatter : IIniFormatter
		{
			/// <summary>
			/// The out parameter sectionName is set before the type check, so it is always "PAGE"
			/// even when nothing is written for a non-page source.
			/// </summary>
			public void Serialize(object source, out string sectionName, Dictionary<string, string> keyValues, object context)
			{
				sectionName = "PAGE";
				FuplaPage page = source as FuplaPage;
				if (page == null)
					return;

				if (!string.IsNullOrEmpty(page.Name))
					keyValues.Add("Name", IniFileDataHelper.GetString(page.Name));
				if (!IniFileDataHelper.IsDefaultValue(page.Comment))
					keyValues.Add("Comment", IniFileDataHelper.GetString(page.Comment));
				// RemarkSize is always written, with 0 for an empty description, even when the
				// Remark key itself is left out.
				keyValues.Add("RemarkSize", IniFileDataHelper.GetString(page.Description.Length));
				if (!IniFileDataHelper.IsDefaultValue(page.Description))
					keyValues.Add("Remark", IniFileDataHelper.GetString(page.Description));
				// Height is stored as a label count of half the grid height, and Deserialize
				// doubles it again, so a height of 40 is written as 20 and read back as 40.
				keyValues.Add("CountOfLabels", IniFileDataHelper.GetString(page.GridHeight / 2));
				keyValues.Add("CountOfGrids", IniFileDataHelper.GetString(page.GridWidth));
				keyValues.Add("UpdatedLayout", IniFileDataHelper.GetString(page.UpdatedLayout, IniFileDataHelper.BooleanFormatStyle.MiniEditor));
				if (!IniFileDataHelper.IsDefaultValue(page.PageType))
					keyValues.Add("BeginGroup", IniFileDataHelper.GetString(page.PageType));
				if (!IniFileDataHelper.IsDefaultValue(page.GroupId))
					keyValues.Add("GroupTitle", IniFileDataHelper.GetString(page.GroupId));
				keyValues.Add("PageColor", IniFileDataHelper.GetString(page.TextColor));
				keyValues.Add("PageBackColor", IniFileDataHelper.GetString(page.BackgroundColor));
				Condition.ConditionFormatter.Serialize(page._condition, keyValues);
			}

			public void Deserialize(string sectionName, Dictionary<string, string> keyValues, object target, object context)
			{
				FuplaPage page = target as FuplaPage;
				if (page == null)
					return;

				page.Name = IniFileDataHelper.GetValue<string>(keyValues, "Name", string.Empty);
				page.Comment = IniFileDataHelper.GetValue<string>(keyValues, "Comment", string.Empty);
				page.Description = IniFileDataHelper.GetValue<string>(keyValues, "Remark", string.Empty);
				// Missing keys fall back to defaults, so a section with no keys gives an empty,
				// zero-sized General page.
				page.GridHeight = IniFileDataHelper.GetValue<int>(keyValues, "CountOfLabels", 0) * 2;
				page.GridWidth = IniFileDataHelper.GetValue<int>(keyValues, "CountOfGrids", 0);
				page.UpdatedLayout = IniFileDataHelper.GetValue<bool>(keyValues, "UpdatedLayout", false);
				page.PageType = IniFileDataHelper.GetValue<PageType>(keyValues, "BeginGroup", PageType.General);
				// Only the part before the first '-' after the number is the id, so "12-Pumps" gives
				// 12; a leading '-' is the sign.
				page.GroupId = ParseGroupId(IniFileDataHelper.GetValue<string>(keyValues, "GroupTitle", string.Empty));
				page.TextColor = IniFileDataHelper.GetForegroundColor(keyValues, "PageColor", 0u);
				// This default is the same value that initializes _backgroundColor, so a missing
				// key leaves the same color a new page starts with.
				page.BackgroundColor = IniFileDataHelper.GetBackgroundColor(keyValues, "PageBackColor", 16777215u);
				Condition.ConditionFormatter.Deserialize(keyValues, page._condition);
			}


			private static int ParseGroupId(string serializedGroupId)
			{
				// Searching from index 1 keeps a leading '-' in the number. An empty string
				// searches from 0 and finds nothing, and any text that does not parse as an int
				// yields 0.
				int separatorIndex = serializedGroupId.IndexOf('-', System.Math.Min(1, serializedGroupId.Length));
				string idStr = (separatorIndex != -1) ? serializedGroupId.Substring(0, separatorIndex) : serializedGroupId;
				int id;
				if (!int.TryParse(idStr, out id))
					return 0;

				return id;
			}
		}

		#endregion

		#region Fields

		private ISymbolsReferencer _symbolRef;
		/// <summary>
		/// Every page owns its own Condition, and DeepCopy replaces it with a new copy so that
		/// copies do not share it.
		/// </summary>
		private Condition _condition = new Condition();
		private string _name = string.Empty;
		private string _comment = string.Empty;
		private string _description = string.Empty;
		private uint _backgroundColor = 16777215u;
		#endregion

		#region Constructor

		public FuplaPage(ISymbolsReferencer symbolRef)
		{
			_symbolRef = symbolRef;
			this.registerProperties();
		}

		public FuplaPage(ISymbolsReferencer symbolRef, int width, int height) : this(symbolRef)
		{
			this.GridWidth = width;
			this.GridHeight = height;
		}

		/// <summary>
		/// This constructor builds a group page, and the group's name becomes the page's Name.
		/// </summary>
		public FuplaPage(ISymbolsReferencer symbolRef, PageType pageType, int groupId, string groupName) : this(symbolRef)
		{
			this.PageType = pageType;
			this.GroupId = groupId;
			this.Name = groupName;
		}

		#endregion

		#region Properties

		public bool IsDeleted { get; private set; }
		public string Name 
		{ 
			get { return _name; }
			private set { _name = value; }
		}
		public string Comment 
		{
			get
			{
				return _comment;
			}
			private set
			{
				_comment = value;
			}
		}
		public string Description 
		{ 
			get { return _description; }
			private set { _description = value; }
		}
		public int GridHeight { get; private set; }
		public int GridWidth { get; private set; }
		public bool UpdatedLayout { get; private set; }
		public PageType PageType { get; private set; }
		public int GroupId { get; private set; }
		public uint TextColor { get; private set; }
		public uint BackgroundColor 
		{
			get { return _backgroundColor; }
			private set { _backgroundColor = value; } 
		}

		public ConditionCode ConditionCode { get { return _condition.Code; } }
		public int ConditionalFunction { get { return _condition.Function; } }
		public string ConditionalSymbol { get { return _condition.Symbol; } }
		public int ConditionalValue { get { return _condition.Value; } }

		public string DisplayName
		{
			get
			{
				var displayName = Name;
				// Joins name and comment with "; ", so "P1" and "Pumps" give "P1; Pumps", while an
				// empty name gives just "Pumps".
				if (Comment.Length != 0)
				{
					if (displayName.Length != 0)
						displayName += "; ";
					displayName += Comment;
				}
				return displayName;
			}
		}

		public bool IsNavigable
		{
			get
			{
				// Only General and RingAlarm pages count as navigable, so every other page type
				// returns false.
				return this.PageType == PageType.General || this.PageType == PageType.RingAlarm;
			}
		}

		#endregion

		#region Override
		public override IModelElement DeepCopy(DeepCopyContext context)
		{
			return DeepCopy(null, context);
		}

		internal override IModelElement DeepCopy(ICollection<FuplaId> elementIdsSubSet, DeepCopyContext context)
		{
			FuplaPage deepCopiedPage = (FuplaPage)base.DeepCopy(elementIdsSubSet, context);
			// The copy is not linked to any symbol referencer until SetSymbolManager is called on
			// it.
			deepCopiedPage._symbolRef = null;
			deepCopiedPage._condition = new Condition(this._condition);

			// The registered accessors capture the instance they were created on, so registering
			// again makes them read and write the copy's own fields and its new condition.
			deepCopiedPage.registerProperties();

			return deepCopiedPage;
		}

		public override IEnumerable<T> EnumerateElements<T>()
		{
			// A deleted page yields no elements here, but EnumerateElementsStatus still yields
			// them and marks each one removed, so status readers can still see what went away.
			if (IsDeleted)
				yield break;

			foreach (T element in base.EnumerateElements<T>())
				yield return element;
		}

		public override IEnumerable<ModelElementStatus> EnumerateElementsStatus<T>()
		{
			foreach (ModelElementStatus element in base.EnumerateElementsStatus<T>())
			{
				if (IsDeleted)
					element.SetAsRemoved();

				yield return element;
			}
		}

		public override IEnumerable<T> EnumerateChildElements<T>()
		{
			if (IsDeleted)
				yield break;

			foreach (T element in base.EnumerateChildElements<T>())
				yield return element;
		}

		public override void SetSymbolManager(ISymbolsManager symbolMgr)
		{
			_symbolRef = symbolMgr;
			base.SetSymbolManager(symbolMgr);
		}

		public override void Accept(IFuplaModelVisitor visitor)
		{
			// Deleted pages are skipped entirely. Group pages report only themselves and have no
			// child elements visited.
			if (IsDeleted)
				return;

			visitor.VisitPage(this);
			if (this.PageType == PageType.Group)
				return;

			// Child kinds are visited in a fixed order (boxes, lines, networks, comments,
			// connectors, probes), and each kind is wrapped in its own Begin and End calls.
			visitor.VisitFBoxesBegin();
			foreach (FBox fbox in this.EnumerateElements<FBox>())
				fbox.Accept(visitor);
			visitor.VisitFBoxesEnd();

			visitor.VisitLinesBegin();
			foreach (Line line in this.EnumerateElements<Line>())
				line.Accept(visitor);
			visitor.VisitLinesEnd();

			visitor.VisitNetworksBegin();
			foreach (Network network in this.EnumerateElements<Network>())
				network.Accept(visitor);
			visitor.VisitNetworksEnd();

			visitor.VisitCommentsBegin();
			foreach (Comment comment in this.EnumerateElements<Comment>())
				comment.Accept(visitor);
			visitor.VisitCommentsEnd();

			visitor.VisitConnectorsBegin();
			foreach (Connector connector in this.EnumerateElements<Connector>())
				connector.Accept(visitor);
			visitor.VisitConnectorsEnd();

			visitor.VisitProbesBegin();
			foreach (Probe probe in this.EnumerateElements<Probe>())
				probe.Accept(visitor);
			visitor.VisitProbesEnd();
		}
		#endregion

		#region Methods

		/// <summary>
		/// The same call both deletes and restores. The flag is set first, then symbol, network
		/// label and macro id references are updated with the inverse flag.
		/// </summary>
		public void Delete(bool delete, IEnumerable<SymbolScope> deletedScopes)
		{
			this.IsDeleted = delete;
			this.UpdateSymbolsReferences(!delete, deletedScopes);
			this.UpdateNetworkLabelsReferences(!delete);
			this.UpdateMacroIdReferences(!delete);
		}

		public void SetPageType(PageType type)
		{
			this.PageType = type;
		}

		public void SetGroupId(int groupId)
		{
			this.GroupId = groupId;
		}

		private void registerProperties()
		{
			// General
			RegisterProperty(CorePropertyTag.Name, (id, obj) => { this.Name = obj as string; }, (id) => Name);
			RegisterProperty(CorePropertyTag.Comment, (id, obj) => { this.Comment = obj as string; }, (id) => Comment);
			RegisterProperty(CorePropertyTag.Description, (id, obj) => { this.Description = obj as string; }, (id) => this.Description);
			// The numeric setters unbox directly, so the value passed in must be boxed as exactly
			// uint or int. The string setters use "as", so a value that is not a string sets null.
			RegisterProperty(CorePropertyTag.FontColor, (id, obj) => { this.TextColor = (uint)obj; }, (id) => this.TextColor);
			RegisterProperty(CorePropertyTag.BackgroundColor, (id, obj) => { this.BackgroundColor = (uint)obj; }, (id) => this.BackgroundColor);
			// Page
			RegisterProperty(CorePropertyTag.Width, (id, obj) => { this.GridWidth = (int)obj; }, (id) => this.GridWidth);
			RegisterProperty(CorePropertyTag.Height, (id, obj) => { this.GridHeight = (int)obj; }, (id) => this.GridHeight);
			// Condition
			RegisterProperty(CorePropertyTag.ConditionCode, (id, obj) => { this._condition.Code = (ConditionCode)obj; }, (id) => this._condition.Code);
			RegisterProperty(CorePropertyTag.ConditionFunction, (id, obj) => { this._condition.Function = (int)obj; }, (id) => this._condition.Function);
			RegisterProperty(CorePropertyTag.ConditionSymbol, (id, obj) => { this._condition.Symbol = obj as string; }, (id) => this._condition.Symbol);
			RegisterProperty(CorePropertyTag.ConditionValue, (id, obj) => { this._condition.Value = (int)obj; }, (id) => this._condition.Value);
		}

		#endregion
	}
}
