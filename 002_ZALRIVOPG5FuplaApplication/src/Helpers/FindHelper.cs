/*
 * Searches a Fupla model for text in selected fields of pages, blocks, function boxes, connectors
 * and comments, and records each match as a HitPosition that holds the original text and its
 * replacement. FindInFile, FindInPages, FindInElements and FindInResult first call initSearch,
 * which validates Options and prepares either a wildcard matcher or an escaped regular expression.
 * They then pass elements to checkElement, which takes the enabled fields from getSubFieldsToCheck
 * and runs checkField on each. checkField reads the field text through getFieldValue and appends a
 * deduplicated hit to _hitList. Callers step through the hits with GetNextResult, whose cursor
 * initSearch resets. ValidateProperty and GetFormattedResult prepare a hit's replacement for
 * writing back, and SaveFindResult keeps hits so FindInResult can narrow a later search.
 */
using System;
using System.Collections.Generic;
using ElveRo.PG5.SymbolDB;
using System.Text.RegularExpressions;
using System.Linq;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Libraries;
using ItemId = ZALRIVO.PG5.Fupla.Model.Core.IdAllocators.ItemId;

namespace ZALRIVO.PG5.Fupla.Application.Helpers
{
    /// <summary>
    /// Holds the state of one search session: the hit list, the saved result, the searched id set
    /// and the cursor. Model and LibraryMan are fixed at construction. Options can be replaced
    /// between searches and is read again at every initSearch and every string check.
    /// </summary>
    public class FindHelper
    {
        /// <summary>
        /// Wildcard matcher, built by initSearch only when UseWildcards is set; checkString and
        /// replaceString use it only while UseWildcards is still set.
        /// </summary>
        private SearchClass _searchClass = null;

        /// <summary>
        /// Escaped pattern used when wildcards are off. It stays null until the first non-wildcard
        /// initSearch, and while it is null or empty checkString reports no hit and replaceString
        /// returns null.
        /// </summary>
        private string _regstr = null;

        public IFuplaModel Model { get; private set; }
        public LibraryManager LibraryMan { get; private set; }
        public FindOptions Options { get; set; }

        /// <summary>
        /// Page fields that getSubFieldsToCheck offers, each only if its FindIn state is enabled;
        /// all use item id 0 because they belong to the page itself.
        /// </summary>
        private List<FindOptions.FindIn> _pagefields = new List<FindOptions.FindIn>
        {
            FindOptions.FindIn.PageName,
            FindOptions.FindIn.PageComment,
            FindOptions.FindIn.PageDesc,
            FindOptions.FindIn.PageSymbol
        };
        
        /// <summary>
        /// Block fields handled the same way as the page fields, each with item id 0.
        /// </summary>
        private List<FindOptions.FindIn> _blockfields = new List<FindOptions.FindIn>
        {
            FindOptions.FindIn.BlockName,
            FindOptions.FindIn.BlockValue,
            FindOptions.FindIn.BlockComment,
            FindOptions.FindIn.BlockSymbol
        };

        /// <summary>
        /// Element-level FBox fields; static, constant and adjust fields are added separately, one
        /// entry per parameter.
        /// </summary>
        private List<FindOptions.FindIn> _fboxfields = new List<FindOptions.FindIn>
        {
            FindOptions.FindIn.FBoxName,
            FindOptions.FindIn.FBoxReference,
            FindOptions.FindIn.FBoxComment,
            FindOptions.FindIn.FBoxID,
            FindOptions.FindIn.FBoxTitle
        };

        /// <summary>
        /// Hits of the current search, in discovery order except that block hits are inserted at
        /// the front; _position indexes into this list.
        /// </summary>
        public List<HitPosition> _hitList = new List<HitPosition>();
        /// <summary>
        /// Snapshot made by SaveFindResult. Clear leaves it alone, so FindInResult can re-test
        /// these fields later.
        /// </summary>
        public List<HitPosition> _findResult = new List<HitPosition>();
        /// <summary>
        /// Ids passed to the last FindInPages or FindInElements call, compared by
        /// FIndInElementsChanged; FindInFile, FindInAdjust and Clear empty it.
        /// </summary>
        private List<int> _findInElements = new List<int>();
        /// <summary>
        /// Index of the hit last returned by GetNextResult; -1 means no hit has been returned yet.
        /// </summary>
        private int _position = -1;

        public FindHelper(IFuplaModel model, LibraryManager libman)
        {
            Model = model;
            LibraryMan = libman;
            Options = new FindOptions();
        }

        /// <summary>
        /// Search in all Elements of current file.
        /// </summary>
        public SearchError FindInFile()
        {
            // Emptied before initSearch, so it is emptied even when the options are rejected, and
            // a whole-file search is then recorded as an empty selection.
            _findInElements.Clear();

            SearchError retval = initSearch();
            if (retval != SearchError.Ok)
                return retval;

            // New hits are added to the existing _hitList, which is not cleared here; checkField's
            // duplicate check keeps fields that already matched from appearing twice.
            foreach (var elem in Model.EnumerateElements<IModelElement>())
            {
                checkElement(elem);
            }

            return SearchError.Ok;
        }

        /// <summary>
        /// Check if file structure was changed.
        /// </summary>
        public bool FIndInElementsChanged(List<int> elemList)
        {
            // Order is ignored: a new list [3,5] against a stored [5,3] passes both checks and
            // reports no change, while [3,5] against [3,6] reports a change because 5 is missing.
            if (elemList.Count != _findInElements.Count)
                return true;
            if (elemList.Any(id => !_findInElements.Contains(id)))
                return true;
            return false;
        }

        private void storeFindInElements(List<int> elemList)
        {
            // ToList copies the ids, so later edits to the caller's list do not change the stored
            // selection.
            _findInElements = elemList.ToList();
        }

        /// <summary>
        /// Search in given pages.
        /// </summary>
        public SearchError FindInPages(List<int> pages)
        {
            SearchError retval = initSearch();
            if (retval != SearchError.Ok)
                return retval;

            // Stored only after initSearch succeeds, so rejected options leave the previous
            // selection in place.
            storeFindInElements(pages);
            
            foreach (int fupid in pages)
            {
                // The as cast gives null both for an unknown id and for an element that is not a
                // page.
                FuplaPage page = Model.GetElement((FuplaId)fupid) as FuplaPage;
                if (page == null)
                {
                    // Stops at the first bad id; hits already found in earlier pages stay in
                    // _hitList.
                    return SearchError.InvalidElement;
                }
                
                // The page's own fields are checked before the elements it contains.
                checkElement(page);

                foreach (var elem in page.EnumerateElements<IModelElement>())
                {
                    checkElement(elem);
                }
            }
            return SearchError.Ok;
        }

        /// <summary>
        /// Search in given elements.
        /// </summary>
        public SearchError FindInElements(List<int> elements)
        {
            SearchError retval = initSearch();
            if (retval != SearchError.Ok)
                return retval;

            storeFindInElements(elements);

            foreach (int elemid in elements)
            {
                IModelElement elem = Model.GetElement((FuplaId)elemid);
                checkElement(elem);
            }

            return SearchError.Ok;
        }

        /// <summary>
        /// Search in find result.
        /// </summary>
        public SearchError FindInResult()
        {
            SearchError retval = initSearch();
            if (retval != SearchError.Ok)
                return retval;

            // Works on a copy of the saved result. Clear empties _hitList and _findInElements but
            // not _findResult, so each saved hit is re-tested with the new search string and only
            // fields that still match come back.
            var lst = _findResult.ToList();
            Clear();

            foreach (HitPosition hp in lst)
            {
                // Only the exact saved field (element, item, field kind) is re-tested, and
                // checkField still skips it if that field kind is now disabled in Options.
                IModelElement elem = Model.GetElement((FuplaId)hp.FieldPos.FuplaId);
                if (elem != null)
                    checkField(elem, hp.FieldPos.ItemId, hp.FieldPos.Pos);
            }

            return SearchError.Ok;
        }

        /// <summary>
        /// Searches for macro adjust fields.
        /// </summary>
        public SearchError FindInAdjust(int fuplaid, int itemid, int coretag)
        {
            // This search does not go through initSearch, so the search options are not checked;
            // the cursor is reset as initSearch does.
            _findInElements.Clear();
            // The cursor is reset before any early return, so even a failed call starts the next
            // GetNextResult at the first hit.
            _position = -1;
            
            // A null result for this id ends the search with InvalidElement before any hit is
            // added.
            FBox elem = Model.GetElement<FBox>((FuplaId)fuplaid);
            if (elem == null)
                return SearchError.InvalidElement;

            FBoxAdjustParam par;
            // The chosen adjust parameter's definition (label and static index) is the key used to
            // find the matching parameter on other boxes.
            if (!elem.AdjustParams.TryGetValue((ItemId)itemid, out par))
                return SearchError.InvalidElement;

            // Every FBox in the model is scanned, including the source box, and only boxes with
            // the source's macro name, compared case-insensitively, are used.
            foreach (FBox item in Model.EnumerateElements<FBox>())
            {
                if (string.Compare(elem.GetFBoxType().MacroName, item.GetFBoxType().MacroName, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    // A parameter matches when its label is equal ignoring case and its static
                    // index is equal; only the first match on each box is used.
                    var adj = from a in item.AdjustParams.Values
                              where string.Compare(a.GetAdjustDefinition().Label, par.GetAdjustDefinition().Label, StringComparison.InvariantCultureIgnoreCase) == 0
                                 && a.GetAdjustDefinition().StaticIndex == par.GetAdjustDefinition().StaticIndex
                              select a;
                    FBoxAdjustParam adjparam = adj.FirstOrDefault();
                    if (adjparam != null)
                    {
                        // No search string is applied here. Every matching box whose value can be
                        // read becomes a hit, and its replacement text is empty.
                        string val = getFieldValue(item, (int)adjparam.ItemId, FindOptions.FindIn.FBoxAdjustValue);

                        if (val != null)
                        {
                            // At most one hit per box, item and field, so repeating the call adds
                            // nothing for boxes already listed.
                            if (_hitList.FirstOrDefault(p => (FuplaId)p.FieldPos.FuplaId == item.Id && p.FieldPos.ItemId == (int)adjparam.ItemId && p.FieldPos.Pos == FindOptions.FindIn.FBoxAdjustValue) == null)
                                _hitList.Add(new HitPosition((int)item.Id, (int)adjparam.ItemId, FindOptions.FindIn.FBoxAdjustValue, val, ""));
                        }
                    }
                }
            }
            
            return SearchError.Ok;
        }

        /// <summary>
        /// Returns number of find hits.
        /// </summary>
        public int HitCount()
        {
            return _hitList.Count;
        }

        /// <summary>
        /// Gets current hit position.
        /// </summary>
        public int HitPosition()
        {
            return _position;
        }

        /// <summary>
        /// Clears find result list.
        /// </summary>
        public bool Clear()
        {
            // Also forgets the searched id set. _position is left unchanged, and the next
            // initSearch resets it.
            _findInElements.Clear();

            if (_hitList.Count == 0)
                return false;
            _hitList.Clear();
            return true;
        }

        /// <summary>
        /// Gets result hit by hit starting at first match.
        /// </summary>
        public HitPosition GetNextResult()
        {
            // An empty list returns null and leaves the cursor where it is.
            if (_hitList.Count == 0)
                return null;

            _position++;

            // After the last hit, the cursor wraps to -1 and the call returns null once. With two
            // hits, successive calls return hit 0, hit 1, null, then hit 0 again.
            if (_hitList.Count <= _position)
            {
                _position = -1;
                return null;
            }
            return _hitList[_position];
        }

        /// <summary>
        /// Replaces the saved result with the current hits; with no hits it returns false and the
        /// earlier saved result stays. Both lists then hold the same HitPosition objects.
        /// </summary>
        public bool SaveFindResult()
        {
            if (_hitList.Count == 0)
                return false;

            // The return value only reports whether anything was removed, so it is ignored here.
            ClearFindResult();
            foreach (var hitpos in _hitList)
            {
                _findResult.Add(hitpos);
            }

            return true;
        }

        public bool ClearFindResult()
        {
            if (_findResult.Count == 0)
                return false;
            _findResult.Clear();
            return true;
        }

        /// <param name="tag">-1 = what is next, else want</param>
        public HitPosition GetFindResult(int fupid, int itemid, int tag)
        {
            // With tag -1, fupid and itemid are ignored. The call returns the hit under the
            // cursor, or advances to the first hit if none has been returned yet, so asking twice
            // gives the same hit.
            if (tag == -1)
            {
                if (_hitList.Count == 0 || _position >= _hitList.Count)
                    return null;
                if (_position == -1)
                    return GetNextResult();
                return _hitList[_position];
            }

            // Otherwise an exact lookup by element, item and field kind, compared as its int
            // value; the cursor does not move.
            return _hitList.FirstOrDefault(p => p.FieldPos.FuplaId == fupid && p.FieldPos.ItemId == itemid && (int)p.FieldPos.Pos == tag);
        }

        public bool RemoveResult(int fupid, int itemid, int tag)
        {
            HitPosition p = _hitList.FirstOrDefault(hp => hp.FieldPos.FuplaId == fupid && hp.FieldPos.ItemId == itemid && (int)hp.FieldPos.Pos == tag);
            if (p == null)
                return false;

            // Keeps the cursor on the same logical place. With hits [A,B,C] and _position 1 (B),
            // removing A moves it to 0, still on B. Removing B moves it to 0 (A), so the next
            // GetNextResult returns C.
            if (_hitList.IndexOf(p) <= _position)
                _position--;

            _hitList.Remove(p);
            return true;
        }

        /// <summary>
        /// Init search and check parameters.
        /// </summary>
        private SearchError initSearch()
        {
            // A missing Options object is reported as EmptyList, before CheckOptions runs.
            if (Options == null)
                return SearchError.EmptyList;
            SearchError se = Options.CheckOptions();
            if (se != SearchError.Ok)
                return se;

            // The cursor is reset only once the options have passed.
            _position = -1;

            // Example without wildcards: SearchString "a.b" with WholeWord gives the pattern
            // \ba\.b\b, which matches "x a.b y" but neither "a.bc" nor "aXb".
            if (Options.UseWildcards)
            {
                // The matcher's ignore-case flag is the inverse of MatchCase; if Init fails, the
                // search stops with InvalidSearchString.
                _searchClass = new SearchClass(Options.SearchString, Options.ReplaceString, !Options.MatchCase, Options.WholeWord);

                if (!_searchClass.Init())
                {
                    return SearchError.InvalidSearchString;
                }
            }
            else
            {
                // if we search a string and this string shall be found as standalone only,
                // string must be encapsulated in "\b". It is escaped first, so it is matched
                // as plain text.
                if (Options.WholeWord)
                    _regstr = string.Format(@"\b{0}\b", Regex.Escape(Options.SearchString));
                else
                    _regstr = string.Format(@"{0}", Regex.Escape(Options.SearchString));
            }
            return SearchError.Ok;
        }

        /// <summary>
        /// Checks if string indicates a hit.
        /// </summary>
        public bool checkString(string sCheck)
        {
            // The engine is chosen from the current Options at call time, not from the state at
            // initSearch.
            if (Options.UseWildcards)
            {
                return _searchClass.CheckStr(sCheck);
            }

            // Guards against a pattern that was never built, which Regex.IsMatch would reject with
            // an exception.
            if (string.IsNullOrEmpty(_regstr))
                return false;

            if (!Options.MatchCase)
                return Regex.IsMatch(sCheck, _regstr, RegexOptions.IgnoreCase);

            // IsMatch succeeds on any occurrence, not only when the whole field equals the
            // pattern.
            return Regex.IsMatch(sCheck, _regstr);
        }

        /// <summary>
        /// Replaces found string based on search pattern.
        /// </summary>
        public string replaceString(string sString)
        {
            if (Options.UseWildcards)
            {
                return _searchClass.ReplaceString(sString);
            }

            if (string.IsNullOrEmpty(_regstr))
                return null;

            // Regex.Replace replaces every occurrence, and ReplaceString is read as a .NET
            // replacement pattern, so "$0" in it inserts the match. Example: "a.b a.b" with search
            // "a.b" and replacement "x" gives "x x".
            if (!Options.MatchCase)
                return Regex.Replace(sString, _regstr, this.Options.ReplaceString, RegexOptions.IgnoreCase);

            return Regex.Replace(sString, _regstr, this.Options.ReplaceString);
        }

        /// <summary>
        /// Gets a list of sub-fields to check.
        /// Using Find ALL the user selects certain fields for search.
        /// This method returns the subset of fields for the selected element and selected checkbox state.
        /// </summary>
        private List<FieldPosition> getSubFieldsToCheck(IModelElement elem)
        {
            // Element-level fields use item id 0; per-parameter fields carry the parameter's
            // ItemId so getFieldValue can find that parameter.
            List<FieldPosition> lst = new List<FieldPosition>();

            // check common element properties
            if (elem is FuplaBlock)
            {
                foreach (var enffld in _blockfields)
                {
                    if (Options.GetFindInState(enffld))
                    {
                        lst.Add(new FieldPosition((int)elem.Id, 0, enffld));
                    }
                }
            }
            else if (elem is FuplaPage)
            {
                foreach (var enffld in _pagefields)
                {
                    if (Options.GetFindInState(enffld))
                    {
                        lst.Add(new FieldPosition((int)elem.Id, 0, enffld));
                    }
                }
            }
            else if (elem is FBox)
            {
                foreach (var enffld in _fboxfields)
                {
                    if (Options.GetFindInState(enffld))
                    {
                        lst.Add(new FieldPosition((int)elem.Id, 0, enffld));
                    }
                }

                if (Options.GetFindInState(FindOptions.FindIn.FBoxStatic))
                {
                    foreach (var sp in (elem as FBox).StaticParams)
                    {
                        // Only static parameters with a non-zero SymbolId are offered;
                        // getFieldValue would return null for 0 anyway.
                        if (sp.Value.SymbolId != 0)
                        {
                            lst.Add(new FieldPosition((int)elem.Id, (int)sp.Value.ItemId, FindOptions.FindIn.FBoxStatic));
                        }
                    }
                }
                if (Options.GetFindInState(FindOptions.FindIn.FBoxCSym))
                {
                    foreach (var cp in (elem as FBox).ConstantParams)
                    {
                        if (cp.Value.SymbolId != 0)
                        {
                            lst.Add(new FieldPosition((int)elem.Id, (int)cp.Value.ItemId, FindOptions.FindIn.FBoxCSym));
                        }
                    }
                }
                // Each adjust parameter can add a title entry and a value entry, both keyed by the
                // parameter's ItemId and each enabled separately.
                if ((elem as FBox).AdjustParams.Count > 0)
                {
                    foreach (var adjp in (elem as FBox).AdjustParams.Values)
                    {
                        if (Options.GetFindInState(FindOptions.FindIn.FBoxAdjustTitle))
                        {
                            lst.Add(new FieldPosition((int)elem.Id, (int)adjp.ItemId, FindOptions.FindIn.FBoxAdjustTitle));
                        }
                        if (Options.GetFindInState(FindOptions.FindIn.FBoxAdjustValue))
                        {
                            lst.Add(new FieldPosition((int)elem.Id, (int)adjp.ItemId, FindOptions.FindIn.FBoxAdjustValue));
                        }
                    }
                }
            }
            else if (elem is Connector)
            {
                if (Options.GetFindInState(FindOptions.FindIn.Connector))
                {
                    lst.Add(new FieldPosition((int)elem.Id, 0, FindOptions.FindIn.Connector));
                }
            }
            else if (elem is Comment)
            {
                if (Options.GetFindInState(FindOptions.FindIn.Comment))
                {
                    lst.Add(new FieldPosition((int)elem.Id, 0, FindOptions.FindIn.Comment));
                }
            }
            return lst;
        }

        /// <summary>
        /// These three fields come from the macro's id or library type, not from an element
        /// property. None of them is in CoreValues, so ValidateProperty would also refuse them.
        /// </summary>
        public bool CanModifyValue(FindOptions.FindIn findIn)
        {
            if (findIn == FindOptions.FindIn.FBoxID ||
                findIn == FindOptions.FindIn.FBoxTitle ||
                findIn == FindOptions.FindIn.FBoxAdjustTitle)
                return false;

            return true;
        }

        /// <summary>
        /// Gets field value for provided element and field.
        /// </summary>
        private string getFieldValue(IModelElement elem, int itemid, FindOptions.FindIn findIn)
        {
            // Works one of two ways. Fields listed in CoreValues are read from the model through
            // their property tag, and the other FBox fields are built from the box and its library
            // type. Null means the field has no searchable text.
            string elementString = null;

            if (CoreValues.ContainsKey(findIn))
            {
                var tag = CoreValues[findIn];

                object value;
                // If the property cannot be read, elementString stays null and null is returned.
                if (Model.GetPropertyValue(elem.Id, (ItemId)itemid, tag, out value))
                {
                    if (value == null)
                        return null;

                    // Symbol-tagged values are resolved from an int id to the symbol's name. Id 0,
                    // an unknown symbol, an empty name or a non-int value all give null.
                    if (tag == CorePropertyTag.Symbol)
                    {
                        if (value is int)
                        {
                            if ((int)value == 0)
                                return null;
                            SymbolInfo si = Model.GetSymbolInfo((int)value);
                            if (si == null || string.IsNullOrEmpty(si.Name))
                                return null;
                            elementString = si.Name;
                        }
                    }
                    else
                        elementString = value.ToString();

                    // convert macro adjust fields
                    if (findIn == FindOptions.FindIn.FBoxAdjustValue && elem is FBox)
                    {
                        // For adjust values, the raw property value is replaced by the
                        // definition's FromValue text, so the search sees the converted form. If
                        // any lookup step fails, the plain ToString text is kept.
                        FBox link = elem as FBox;

                        FBoxAdjustParam adjparam = null;
                        if (link.AdjustParams.TryGetValue((ItemId)itemid, out adjparam))
                        {
                            var lib = LibraryMan.GetLibOfMacro(link.GetFBoxType().MacroName);
                            if (lib != null)
                            {
                                // The library must know the macro before the type is fetched, and
                                // the box's own type is used when the library returns none.
                                var fboxType = LibraryMan.CreateOrGetFBoxType(link.GetFBoxType());
                                if (fboxType == null)
                                    fboxType = link.GetFBoxType();
                                if (fboxType != null)
                                {
                                    // Same label and static-index match as in FindInAdjust; err is
                                    // not inspected, and whatever FromValue returns is used.
                                    var adjlst = from adj in fboxType.Adjusts
                                                 where string.Compare(adj.Label, adjparam.GetAdjustDefinition().Label, StringComparison.InvariantCultureIgnoreCase) == 0
                                                    && adj.StaticIndex == adjparam.GetAdjustDefinition().StaticIndex
                                                 select adj;
                                    var adjust = adjlst.FirstOrDefault();
                                    if (adjust != null)
                                    {
                                        ConversionError err = ConversionError.NoError;
                                        elementString = adjust.FromValue(value, ref err);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (elem is FBox)
            {
                FBox link = elem as FBox;
                if (findIn == FindOptions.FindIn.FBoxID)
                {
                    // The macro id's text is searched, and CanModifyValue reports this field as
                    // read-only.
                    elementString = link.MacroId.ToString();
                }
                else if (findIn == FindOptions.FindIn.FBoxTitle)
                {
                    // get macro title
                    var lib = LibraryMan.GetLibOfMacro(link.GetFBoxType().MacroName);
                    if (lib != null)
                    {
                        var fboxType = LibraryMan.CreateOrGetFBoxType(link.GetFBoxType());
                        // The title comes only from the library type; unlike the adjust value
                        // path, the box's own type is not used when the library type is missing.
                        if (fboxType != null)
                            elementString = fboxType.DisplayName.ToString();
                    }
                }
                else if (findIn == FindOptions.FindIn.FBoxAdjustTitle)
                {
                    FBoxAdjustParam adjparam = null;
                    if (link.AdjustParams.TryGetValue((ItemId)itemid, out adjparam))
                    {
                        // get adjust title
                        var lib = LibraryMan.GetLibOfMacro(link.GetFBoxType().MacroName);
                        if (lib != null)
                        {
                            var fboxType = LibraryMan.CreateOrGetFBoxType(link.GetFBoxType());
                            if (fboxType != null)
                            {
                                var adjlst = from adj in fboxType.Adjusts
                                             where string.Compare(adj.Label, adjparam.GetAdjustDefinition().Label, StringComparison.InvariantCultureIgnoreCase) == 0
                                                && adj.StaticIndex == adjparam.GetAdjustDefinition().StaticIndex
                                             select adj;
                                var adjust = adjlst.FirstOrDefault();
                                if (adjust != null)
                                    elementString = adjust.Text.ToString();
                            }
                        }
                    }
                }
            }

            return elementString;
        }

        /// <summary>
        /// Maps search fields onto model property tags. Only mapped fields are read through
        /// GetPropertyValue and accepted by ValidateProperty. Several fields share a tag, such as
        /// Name for boxes, pages and blocks, or Symbol for static, constant and connector fields,
        /// and the element and item id tell them apart.
        /// </summary>
        public static Dictionary<FindOptions.FindIn, CorePropertyTag> CoreValues = new Dictionary<FindOptions.FindIn, CorePropertyTag>
        {
            { FindOptions.FindIn.FBoxName, CorePropertyTag.Name },
            { FindOptions.FindIn.FBoxReference, CorePropertyTag.ReferencedFBoxName },
            { FindOptions.FindIn.FBoxComment, CorePropertyTag.UserComment },
            { FindOptions.FindIn.FBoxStatic, CorePropertyTag.Symbol },
            { FindOptions.FindIn.FBoxCSym, CorePropertyTag.Symbol },
            { FindOptions.FindIn.FBoxAdjustValue, CorePropertyTag.AdjustParams },

            { FindOptions.FindIn.PageName, CorePropertyTag.Name },
            { FindOptions.FindIn.PageComment, CorePropertyTag.Comment },
            { FindOptions.FindIn.PageDesc, CorePropertyTag.Description },
            { FindOptions.FindIn.PageSymbol, CorePropertyTag.ConditionSymbol },

            { FindOptions.FindIn.BlockName, CorePropertyTag.Name },
            { FindOptions.FindIn.BlockValue, CorePropertyTag.BlockValue },
            { FindOptions.FindIn.BlockComment, CorePropertyTag.Comment },
            { FindOptions.FindIn.BlockSymbol, CorePropertyTag.ConditionSymbol },

            { FindOptions.FindIn.Connector, CorePropertyTag.Symbol },

            { FindOptions.FindIn.Comment, CorePropertyTag.Text },
        };

        /// <summary>
        /// Checks a field for a hit.
        /// </summary>
        private bool checkField(IModelElement elem, int itemid, FindOptions.FindIn findIn)
        {
            // The field kind must be enabled even when FindInResult calls this directly.
            if (!Options.GetFindInState(findIn))
                return false;

            string value = getFieldValue(elem, itemid, findIn);
            // A hit needs non-empty text that the current pattern or wildcard matcher accepts.
            if (value != null && !string.IsNullOrEmpty(value) && value != null && checkString(value))
            {
                // The replacement is computed now and stored with the original text, which
                // ValidateProperty later compares against the field's current text.
                string retval = replaceString(value);
                // Keeps at most one hit per element, item and field kind. A repeated match still
                // returns true but adds nothing.
                if (_hitList.FirstOrDefault(p => (FuplaId)p.FieldPos.FuplaId == elem.Id && p.FieldPos.ItemId == itemid && p.FieldPos.Pos == findIn) == null)
                {
                    HitPosition hp = new HitPosition((int)elem.Id, itemid, findIn, value, retval);
                    // Block hits go to the front, so GetNextResult visits them first, in reverse
                    // order of discovery: blocks found as B1 then B2 are listed B2, B1.
                    if (elem is FuplaBlock)
                        _hitList.Insert(0, hp);
                    else
                        _hitList.Add(hp);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks a complete element for any hits.
        /// </summary>
        private bool checkElement(IModelElement elem)
        {
            // Options decides whether this element is in scope; if not, none of its fields is
            // read.
            if (!Options.CheckElementRequired(elem))
                return false;

            List<FieldPosition> list = getSubFieldsToCheck(elem);
            foreach (FieldPosition fp in list)
            {
                checkField(elem, fp.ItemId, fp.Pos);
            }

            return true;
        }

        /// <summary>
        /// Format a string for output.
        /// </summary>
        public object GetFormattedResult(IFuplaModel model, HitPosition findpos)
        {
            // Turns a hit's replacement text into the value to write. Adjust values go through the
            // definition's ToValue and give null on a conversion error; every other field returns
            // the replacement string unchanged.
            if (model == null)
                return null;

            var elem = model.GetElement((FuplaId)findpos.FieldPos.FuplaId);
            if (elem == null)
                return null;

            if (findpos.FieldPos.Pos == FindOptions.FindIn.FBoxAdjustValue && elem is FBox)
            {
                FBox link = elem as FBox;

                FBoxAdjustParam adjparam = null;
                if (link.AdjustParams.TryGetValue((ItemId)findpos.FieldPos.ItemId, out adjparam))
                {
                    var lib = LibraryMan.GetLibOfMacro(link.GetFBoxType().MacroName);
                    if (lib != null)
                    {
                        var fboxType = LibraryMan.CreateOrGetFBoxType(link.GetFBoxType());
                        if (fboxType != null)
                        {
                            var adjlst = from adj in fboxType.Adjusts
                                         where string.Compare(adj.Label, adjparam.GetAdjustDefinition().Label, StringComparison.InvariantCultureIgnoreCase) == 0
                                            && adj.StaticIndex == adjparam.GetAdjustDefinition().StaticIndex
                                         select adj;
                            var adjust = adjlst.FirstOrDefault();
                            if (adjust != null)
                            {
                                ConversionError err = ConversionError.NoError;
                                var value = adjust.ToValue(findpos.ReplaceResult, ref err);
                                if (err == ConversionError.NoError)
                                    return value;
                                return null;
                            }
                        }
                    }
                }
            }
            
            return findpos.ReplaceResult;
        }

        /// <summary>
        /// Checks if requested element property value can be set.
        /// Also checks if the element property value is as expected.
        /// </summary>
        public ValidationError ValidateProperty(IFuplaModel model, HitPosition findpos)
        {
            // Checks run in this order: missing model, field kind not in CoreValues, missing
            // element, changed value, then failed adjust conversion. Example: a hit recorded as
            // "Motor1" whose field now reads "Motor2" gives FieldValueChanged.
            if (model == null)
                return ValidationError.InvalidParameter;

            if (!CoreValues.ContainsKey(findpos.FieldPos.Pos))
                return ValidationError.CannotSetProperty;

            var elem = model.GetElement((FuplaId)findpos.FieldPos.FuplaId);
            if (elem == null)
                return ValidationError.ElementNotFound;

            // The current text is read the same way the search read it, including symbol-name and
            // adjust conversion, and compared case-sensitively with the text stored at search
            // time.
            string value = getFieldValue(elem, findpos.FieldPos.ItemId, findpos.FieldPos.Pos);
            if (string.Compare(value, findpos.Value, StringComparison.InvariantCulture) != 0)
            {
                return ValidationError.FieldValueChanged;
            }

            if (findpos.FieldPos.Pos == FindOptions.FindIn.FBoxAdjustValue && elem is FBox)
            {
                FBox link = elem as FBox;

                FBoxAdjustParam adjparam = null;
                if (link.AdjustParams.TryGetValue((ItemId)findpos.FieldPos.ItemId, out adjparam))
                {
                    var lib = LibraryMan.GetLibOfMacro(link.GetFBoxType().MacroName);
                    if (lib != null)
                    {
                        var fboxType = LibraryMan.CreateOrGetFBoxType(link.GetFBoxType());
                        if (fboxType != null)
                        {
                            var adjlst = from adj in fboxType.Adjusts
                                         where string.Compare(adj.Label, adjparam.GetAdjustDefinition().Label, StringComparison.InvariantCultureIgnoreCase) == 0
                                            && adj.StaticIndex == adjparam.GetAdjustDefinition().StaticIndex
                                         select adj;
                            var adjust = adjlst.FirstOrDefault();
                            if (adjust != null)
                            {
                                ConversionError err = ConversionError.NoError;
                                // Only the conversion error matters here; the converted value is
                                // dropped, and GetFormattedResult converts again when the value is
                                // written.
                                adjust.ToValue(findpos.ReplaceResult, ref err);
                                if (err != ConversionError.NoError)
                                    return ValidationError.InvalidAdjustValue;
                            }
                        }
                    }
                }
            }

            // If the library type or adjust definition cannot be found, the conversion check is
            // skipped and the hit passes.
            return ValidationError.Ok;
        }
    }
}
