/*
 * A block element of the Fupla model that keeps its name, expression, type, comment and address as
 * fields of a block symbol in an injected symbols manager, reached through SymbolId, while the
 * colors, COB timeout and a Condition are stored on the object itself. Property tags are bound to
 * lambdas over this instance by registerProperties, so both construction and DeepCopy call it.
 * Delete toggles a flag that hides the block's children from enumeration and visiting, and adds or
 * removes its symbol, network label and macro references. The nested formatter writes and reads
 * the block as a "BLOCK" INI section.
 */
using System;
using System.Collections.Generic;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.Helpers;
using ZALRIVO.PG5.Fupla.Services.Serialization;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Model.Core.Serialization;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
  /// <summary>
  /// Block element
  /// </summary>
  public class FuplaBlock : FuplaContainer, IDeletable
  {
    /// <summary>
    /// Only binds the property tags; SymbolId stays 0 until the other constructor or the formatter
    /// sets it, and 0 is treated below as "no symbol".
    /// </summary>
    public FuplaBlock(ISymbolsManager symbolMgr)
    {
      _symbolMgr = symbolMgr;
      registerProperties();
    }

    /// <summary>
    /// Creates a new block symbol in the manager and also keeps the block value locally, because
    /// DeepCopy needs it to create the copy's own symbol.
    /// </summary>
    public FuplaBlock(ISymbolsManager symbolMgr, BlockType blockType, int blockValue, string comment)
      : this(symbolMgr)
    {
      _xobBlockValue = blockValue;
      SymbolId = symbolMgr.CreateBlockSymbol(blockType, blockValue, comment);
    }

    #region Public API

    #region Properties

    /// <summary>
    /// Gets a value indicating whether this instance is deleted.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is deleted; otherwise, <c>false</c>.
    /// </value>
    public bool IsDeleted { get; private set; }

    /// <summary>
    /// Gets the name.
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    public string Name { get { return GetSymbolField("FullName"); } private set { SetSymbolField("FullName", value); } }

    /// <summary>
    /// Gets the expression.
    /// </summary>
    /// <value>
    /// The expression.
    /// </value>
    public string Expression { get { return GetSymbolField("Expression"); } private set { SetSymbolField("Expression", value); } }

    /// <summary>
    /// Gets the FOR/TO address.
    /// </summary>
    /// <value>
    /// The address.
    /// </value>
    public int Address { get { int addr; if (int.TryParse(GetSymbolField("Value"), out addr)) return addr; return -1; } }

    /// <summary>
    /// Gets the type of the block.
    /// </summary>
    /// <value>
    /// The type of the block.
    /// </value>
    public BlockType Type { get { return SymbolTypesConverter.GetBlockType(GetSymbolField("Type")); } private set { SetSymbolField("Type", SymbolTypesConverter.GetBlockType(value)); } }

    /// <summary>
    /// Gets the comment.
    /// </summary>
    /// <value>
    /// The comment.
    /// </value>
    public string Comment { get { return GetSymbolField("Comment"); } private set { SetSymbolField("Comment", value); } }

    /// <summary>
    /// Gets the color of the text.
    /// </summary>
    /// <value>
    /// The color of the text.
    /// </value>
    public uint TextColor { get; private set; }

    /// <summary>
    /// Gets the color of the background.
    /// </summary>
    /// <value>
    /// The color of the background.
    /// </value>
    public uint BackgroundColor { get { return _backgroundColor; } private set { _backgroundColor = value; } }

    /// <summary>
    /// Gets the symbol id.
    /// </summary>
    /// <value>
    /// The symbol id.
    /// </value>
    public int SymbolId { get; private set; }

    /// <summary>
    /// Gets the time out.
    /// </summary>
    /// <value>
    /// The time out.
    /// </value>
    public int CobTimeout { get; private set; }

    /// <summary>
    /// Gets the code.
    /// </summary>
    /// <value>
    /// The code.
    /// </value>
    public ConditionCode ConditionCode { get { return _condition.Code; } }

    /// <summary>
    /// Gets the function.
    /// </summary>
    /// <value>
    /// The function.
    /// </value>
    public int ConditionalFunction { get { return _condition.Function; } }

    /// <summary>
    /// Gets the symbol.
    /// </summary>
    /// <value>
    /// The symbol.
    /// </value>
    public string ConditionalSymbol { get { return _condition.Symbol; } }

    /// <summary>
    /// Gets the content.
    /// </summary>
    /// <value>
    /// The content.
    /// </value>
    public int ConditionalValue { get { return _condition.Value; } }

    #endregion // Properties

    /// <summary>
    /// Passing true marks the block deleted and removes its references; passing false restores it
    /// and adds them back. The flag is set first, and the three reference updates get the inverse
    /// of it.
    /// </summary>
    public void Delete(bool delete, IEnumerable<SymbolScope> deletedScopes)
    {
      IsDeleted = delete;
      UpdateSymbolsReferences(!delete, deletedScopes);
      UpdateNetworkLabelsReferences(!delete);
      UpdateMacroIdReferences(!delete);
    }

    #endregion // Public API

    #region Overrides

    public override IModelElement DeepCopy(DeepCopyContext context)
    {
      return DeepCopy(null, context);
    }

    internal override IModelElement DeepCopy(ICollection<FuplaId> elementIdsSubSet, DeepCopyContext context)
    {
      var copy = (FuplaBlock)base.DeepCopy(elementIdsSubSet, context);

      copy._symbolMgr = _symbolMgr; // shares the source manager until SetSymbolManager assigns another one
      // The copy gets a newly created symbol instead of sharing SymbolId, built from this block's
      // Type, stored block value and Comment.
      copy.SymbolId = copy._symbolMgr.CreateBlockSymbol(Type, _xobBlockValue, Comment);
      // Gives the copy its own Condition instance built from this one, so condition edits on one
      // block do not go through the other's object.
      copy._condition = new Condition(_condition);

      copy.registerProperties();   // properties getters and svetters are lamda based so we need to update them
      return copy;
    }

    public override IEnumerable<T> EnumerateElements<T>()
    {
      if (IsDeleted)
        yield break;

      foreach (var item in base.EnumerateElements<T>())
        yield return item;
    }

    /// <summary>
    /// Unlike the other enumerations, this still yields children when the block is deleted, but
    /// flags each status as removed so callers can tell what was dropped.
    /// </summary>
    public override IEnumerable<ModelElementStatus> EnumerateElementsStatus<T>()
    {
      foreach (var item in base.EnumerateElementsStatus<T>())
      {
        if (IsDeleted) item.SetAsRemoved();
        yield return item;
      }
    }

    public override IEnumerable<T> EnumerateChildElements<T>()
    {
      if (IsDeleted)
        yield break;

      foreach (var item in base.EnumerateChildElements<T>())
        yield return item;
    }

    /// <summary>
    /// Only the manager is replaced; SymbolId is kept as is, and remapping ids between managers
    /// goes through UpdateSymbolId.
    /// </summary>
    public override void SetSymbolManager(ISymbolsManager symbolMgr)
    {
      _symbolMgr = symbolMgr;
    }

    public override void UpdateSymbolsReferences(bool add, IEnumerable<SymbolScope> managedScopes)
    {
      // A SymbolId of 0 means the block has no symbol, so no reference is registered, but children
      // are still updated through the base call.
      if (SymbolId != 0)
        _symbolMgr.UpdateReference(SymbolId, Id, ItemId.Invalid, CorePropertyTag.Symbol, managedScopes, add);

      base.UpdateSymbolsReferences(add, managedScopes);
    }

    public override void UpdateSymbolId(IDictionary<int, int> symbolIdConversionDictionary)
    {
      int newSymbolId;
      // Only a nonzero id that the dictionary maps is changed. The old reference is removed before
      // SymbolId changes because references are keyed by symbol id; for a map {5→12}, the
      // reference on 5 is removed, SymbolId becomes 12, and a reference on 12 is added. Unmapped
      // ids stay unchanged.
      if (SymbolId != 0
        && symbolIdConversionDictionary.TryGetValue(SymbolId, out newSymbolId))
      {
        _symbolMgr.UpdateReference(SymbolId, Id, ItemId.Invalid, CorePropertyTag.Symbol, null, false); // remove previous reference
        SymbolId = newSymbolId;
        _symbolMgr.UpdateReference(newSymbolId, Id, ItemId.Invalid, CorePropertyTag.Symbol, null, true); // add new reference
      }

      base.UpdateSymbolId(symbolIdConversionDictionary);
    }

    public override IEnumerable<FuplaId> EnumerateElementsIdsUsingSymbol(int symbolId)
    {
      if (SymbolId != 0 && SymbolId == symbolId)
        yield return Id;

      foreach (var eltId in base.EnumerateElementsIdsUsingSymbol(symbolId))
        yield return eltId;
    }

    public override IEnumerable<Tuple<FuplaId, ItemId>> EnumerateSymbolContainerItemIds()
    {
      // The block itself is reported as a symbol container with ItemId.Invalid even when SymbolId
      // is 0, before any child containers.
      yield return new Tuple<FuplaId, ItemId>(Id, ItemId.Invalid);

      foreach (var tuple in base.EnumerateSymbolContainerItemIds())
        yield return tuple;
    }

    public override IEnumerable<int> EnumerateUsedSymbolIds()
    {
      if (SymbolId != 0)
        yield return SymbolId;

      foreach (var symbolId in base.EnumerateUsedSymbolIds())
        yield return symbolId;
    }

    public override int GetUsedSymbolId(FuplaId eltId, ItemId itemId)
    {
      // A request for this block's id returns its symbol; if the ids differ or the block has no
      // symbol, the search goes on into the children.
      if (Id == eltId
        && SymbolId != 0)
        return SymbolId;

      return base.GetUsedSymbolId(eltId, itemId);
    }

    #endregion // Overrides

    #region Fupla Visitor

    public override void Accept(IFuplaModelVisitor visitor)
    {
      // A deleted block produces no visitor calls at all, not even the
      // VisitPagesBegin/VisitPagesEnd pair.
      if (IsDeleted)
        return;

      visitor.VisitBlock(this);

      visitor.VisitPagesBegin();

      foreach (var page in EnumerateElements<FuplaPage>())
      {
        page.Accept(visitor);
      }

      visitor.VisitPagesEnd();
    }

    #endregion // Fupla Visitor

    #region Private Helpers

    private void registerProperties()
    {
      // Each tag gets a setter and a getter lambda that capture this instance. The BlockValue tag
      // maps to Expression, not Address. Int, uint and enum setters cast directly and throw on a
      // wrong type, while string setters use "as" and store null.
      RegisterProperty(CorePropertyTag.Name, (id, obj) => Name = obj as string, id => Name);
      RegisterProperty(CorePropertyTag.BlockType, (id, obj) => Type = (BlockType)obj, id => Type);
      RegisterProperty(CorePropertyTag.BlockValue, (id, obj) => Expression = obj as string, id => Expression);
      RegisterProperty(CorePropertyTag.Comment, (id, obj) => Comment = obj as string, id => Comment);
      RegisterProperty(CorePropertyTag.CobTimeout, (id, obj) => CobTimeout = (int)obj, id => CobTimeout);
      RegisterProperty(CorePropertyTag.FontColor, (id, obj) => TextColor = (uint)obj, id => TextColor);
      RegisterProperty(CorePropertyTag.BackgroundColor, (id, obj) => BackgroundColor = (uint)obj, id => BackgroundColor);
      RegisterProperty(CorePropertyTag.ConditionCode, (id, obj) => _condition.Code = (ConditionCode)obj, id => _condition.Code);
      RegisterProperty(CorePropertyTag.ConditionFunction, (id, obj) => _condition.Function = (int)obj, id => _condition.Function);
      RegisterProperty(CorePropertyTag.ConditionSymbol, (id, obj) => _condition.Symbol = obj as string, id => _condition.Symbol);
      RegisterProperty(CorePropertyTag.ConditionValue, (id, obj) => _condition.Value = (int)obj, id => _condition.Value);
    }

    /// <summary>
    /// Symbol-backed properties read and write through the manager on every access, so their values
    /// follow whatever symbol SymbolId currently names.
    /// </summary>
    private string GetSymbolField(string symField)
    {
      return _symbolMgr.GetSymbolField(SymbolId, symField);
    }

    private void SetSymbolField(string symField, string symValue)
    {
      _symbolMgr.SetSymbolField(SymbolId, symField, symValue, true);
    }

    /// <summary>
    /// Only the value-taking constructor sets this; DeepCopy reads it to create the copy's symbol.
    /// </summary>
    private int _xobBlockValue;
    private Condition _condition = new Condition();
    /// <summary>
    /// 0x00ffffff is the default background, and it is also the value the formatter omits on write
    /// and falls back to on read.
    /// </summary>
    private uint _backgroundColor = 0x00ffffff;
    private ISymbolsManager _symbolMgr;

    #endregion // Private Helpers

    #region Serialization

    public class FuplaBlockFormatter : IIniFormatter
    {
      public void Serialize(object source, out string sectionName, Dictionary<string, string> keyValues, object context)
      {
        // The section name is set before the null check, so the out parameter is assigned on every
        // path.
        sectionName = "BLOCK";

        var fuplaBlock = source as FuplaBlock;
        if (fuplaBlock == null)
          return;

        keyValues.Add("BlockSym",     fuplaBlock.SymbolId.GetString());
        keyValues.Add("COBSupTime",   fuplaBlock.CobTimeout.GetString());
        // The condition's keys go into the same dictionary, so they must not clash with the
        // block's own keys.
        Condition.ConditionFormatter.Serialize(fuplaBlock._condition, keyValues);
        if(!fuplaBlock.TextColor.IsDefaultValue())
          keyValues.Add("PageBackColor",fuplaBlock.TextColor.GetString());  // foreground color (deserialized in the same way)
        // The background is written only when it differs from the 0x00ffffff default, mirroring
        // the fallback in Deserialize.
        if (fuplaBlock.BackgroundColor != 0x00ffffff)
          keyValues.Add("PageColor",    fuplaBlock.BackgroundColor.GetString());  // background
      }

      public void Deserialize(string sectionName, Dictionary<string, string> keyValues, object target, object context)
      {
        var fuplaBlock = target as FuplaBlock;
        if (fuplaBlock == null)
          return;

        // Missing keys fall back to 0, which leaves the block without a symbol. SymbolId is
        // assigned directly, without registering a reference with the manager.
        fuplaBlock.SymbolId   = keyValues.GetValue("BlockSym", 0);
        fuplaBlock.CobTimeout = keyValues.GetValue("COBSupTime", 0);
        Condition.ConditionFormatter.Deserialize(keyValues, fuplaBlock._condition);
        // TextColor is read back from the "PageBackColor" key, the same key Serialize writes it
        // under, and defaults to 0 when absent.
        fuplaBlock.TextColor = keyValues.GetForegroundColor("PageBackColor", 0);
        fuplaBlock.BackgroundColor = keyValues.GetBackgroundColor("PageColor", 0x00ffffff);
      }
    } // class FuplaBlockFormatter

    #endregion // Serialization
  }
}
