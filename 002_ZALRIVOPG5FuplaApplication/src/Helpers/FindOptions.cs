using System;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Services;

namespace ZALRIVO.PG5.Fupla.Application.Helpers
{
    /// <summary>
    /// Represents a position inside the model/Losen.
    /// </summary>
    public class FieldPosition
    {
        /// <summary>
        /// Gets a value which indicates which field inside the model was meeting the find criteria.
        /// </summary>
        public FindOptions.FindIn     Pos
        {
            get;
            private set;
        }

        public Int32        FuplaId
        {
            get;
            private set;
        }

        public Int32        ItemId
        {
            get;
            private set;
        }

        public FieldPosition(Int32 id, Int32 itemid, FindOptions.FindIn findIn)
        {
            this.Pos     = findIn;
            this.FuplaId = id;
            this.ItemId  = itemid;
        }
    }

    /// <summary>
    /// A single find or replace match: where it was found, the matched field text, and the text
    /// that would replace it.
    /// </summary>
    public class HitPosition
    {
        /// <summary>
        /// Gets the field which was meeting the search criteria.
        /// </summary>
        public FieldPosition FieldPos
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the value of the field which was meeting the search criteria.
        /// </summary>
        public String Value
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the changed value, in case of replacing.
        /// </summary>
        public String ReplaceResult
        {
            get;
            private set;
        }

        /// <summary>
        /// Constructor to create a new search hit
        /// </summary>
        /// <param name="id">The id of the page/block which caused the hit</param>
        /// <param name="itemid">Interesting info such as block/fbox id</param>
        /// <param name="findIn">Information about what field caused the search hit</param>
        /// <param name="value">The value of the field where the search matched</param>
        /// <param name="result">The replacement string.</param>
        public HitPosition(Int32 id, Int32 itemid, FindOptions.FindIn findIn, String value, String result)
        {
            // The page or block id, the item id and the field kind are bundled so that a hit can
            // be traced back to one field of one element.
            this.FieldPos       = new FieldPosition(id, itemid, findIn);
            this.Value          = value;
            this.ReplaceResult  = result;
        }
    }

    /// <summary>
    /// Holds together the options for a losen/model find/replace search.
    /// </summary>
    public class FindOptions
    {
        /// <summary>
        /// These values represent the fields which should be found. they are the positions
        /// inside the fieldposition class. They are packed inside a ulong elem.
        /// </summary>
        private UInt64      _findin         = 0;

        /// <summary>
        /// These values represent bool flags which describe the search criteria.
        /// </summary>
        private Boolean     _matchcase      = false,
                            _wholeword      = false,
                            _wildcard       = false;

        /// <summary>
        /// These values are the search and replace string.
        /// </summary>
        private String      _searchstring,
                            _replacestring = String.Empty;

        /// <summary>
        /// This value is for information if the search is for replace.
        /// </summary>
        private Boolean     _replace        = false;

        /// <summary>
        /// Members follow on from 1000 in declaration order. Inserting or reordering members shifts
        /// the bit each one occupies in the packed field mask.
        /// </summary>
        public enum FindIn
        {
            //Page fields
            PageName = 1000,
            PageComment,
            PageSymbol,
            PageDesc,

            //Block fields
            BlockName,
            BlockComment,
            BlockSymbol,
            BlockValue,

            //FBox fields
            FBoxName,
            FBoxReference,
            FBoxComment,
            FBoxAdjustValue,
            FBoxAdjustTitle,
            FBoxStatic,
            FBoxCSym,
            FBoxTitle,
            FBoxID,

            //Comment fields
            Comment,

            //Connector fields
            Connector
        }

        /// <summary>
        /// This is only for intern information to know if the current find options
        /// were modified so that the next search was started immediately
        /// It is also only internal and not exported during serialization.
        /// </summary>
        public Boolean Modified
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the case sensitive state.
        /// </summary>
        public Boolean MatchCase
        {
            get { return this._matchcase; }
            // Each setter raises Modified only when the value actually changes. Assigning the same
            // value leaves a pending search state untouched.
            set
            {
                if (this._matchcase != value)
                {
                    this._matchcase = value;
                    this.Modified = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the whole word state.
        /// </summary>
        public Boolean WholeWord
        {
            get { return this._wholeword; }
            set
            {
                if (this._wholeword != value)
                {
                    this._wholeword = value;
                    this.Modified = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the setting if wildcards are used or not.
        /// </summary>
        public Boolean UseWildcards
        {
            get { return this._wildcard; }
            set
            {
                if (this._wildcard != value)
                {
                    this._wildcard = value;
                    this.Modified = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the search string.
        /// </summary>
        public String SearchString
        {
            get { return this._searchstring; }
            set
            {
                if (this._searchstring != value)
                {
                    this._searchstring = value;
                    this.Modified = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the replace string.
        /// </summary>
        public String ReplaceString
        {
            get { return this._replacestring; }
            set
            {
                if (this._replacestring != value)
                {
                    this._replacestring = value;
                    this.Modified = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the replace setting.
        /// </summary>
        public Boolean ReplaceTask
        {
            get { return this._replace; }
            set
            {
                if (this._replace != value)
                {
                    this._replace = value;
                    this.Modified = true;
                }
            }
        }

        /// <summary>
        /// Creates a new instance of find/replace options. With this object all options for
        /// a find/replace over the losen can be done.
        /// </summary>
        public FindOptions()
        {
        }

        /// <summary>
        /// Sets a certain field to a new state.
        /// </summary>
        /// <param name="field">The field which should be changed (FindIn)</param>
        /// <param name="value">The new value for the option</param>
        /// <returns>Returns true if the state was changed, otherwise false </returns>
        public Boolean SetFindInState(FindOptions.FindIn field, Boolean value)
        {
            // Returning false here leaves Modified untouched, so re-applying the current state
            // does not trigger a new search.
            if (this.GetFindInState(field) == value)
                return false;
            // C# masks an Int32 shift count to its low five bits, so each member uses bit (value
            // mod 32): PageName (1000) maps to bit 8 and Connector (1018) to bit 26, keeping all
            // nineteen members on distinct bits. The result is returned early when unchanged, so
            // Modified is raised only on a real change.
            UInt64 f = (UInt64) (1 << (int) field);
            this._findin = value ? this._findin | f : this._findin & ~f;
            this.Modified = true;
            return true;
        }

        /// <summary>
        /// Gets the state of a field option.
        /// </summary>
        /// <param name="field">The field which should be gotten.</param>
        /// <returns>Returns true if the option is set, otherwise false. </returns>
        public Boolean GetFindInState(FindOptions.FindIn field)
        {
            // Uses the same shift as SetFindInState, so both methods must stay in step or stored
            // states will be read from the wrong bit.
            UInt64 f = (UInt64)(1 << (int)field);
            return (this._findin & f) > 0;
        }

        /// <summary>
        /// Determines whether a model element should be checked against the search post.
        /// </summary>
        /// <param name="elem">The element to check</param>
        /// <returns>Returns true if the element has to be checked, otherwise false.</returns>
        public Boolean CheckElementRequired(IModelElement elem)
        {
            //We simply check whether the required field is required.
            //So to speak, we use this as a filter.
            if (elem is FBox)
                return this.GetFindInState(FindIn.FBoxName) || this.GetFindInState(FindIn.FBoxReference) ||
                    this.GetFindInState(FindIn.FBoxComment) || this.GetFindInState(FindIn.FBoxAdjustTitle) ||
                    this.GetFindInState(FindIn.FBoxCSym) || this.GetFindInState(FindIn.FBoxStatic) ||
                    this.GetFindInState(FindIn.FBoxAdjustValue) || this.GetFindInState(FindIn.FBoxID) ||
                    this.GetFindInState(FindIn.FBoxTitle);

            // FBox is tested first, so an element that also matched a later type would be filtered
            // by its fbox fields only. Elements of any other type are never searched.
            if (elem is FuplaPage)
                return this.GetFindInState(FindIn.PageName) || this.GetFindInState(FindIn.PageComment) ||
                     this.GetFindInState(FindIn.PageSymbol) || this.GetFindInState(FindIn.PageDesc);

            if (elem is FuplaBlock)
                return this.GetFindInState(FindIn.BlockName) || this.GetFindInState(FindIn.BlockComment) ||
                     this.GetFindInState(FindIn.BlockValue) || this.GetFindInState(FindIn.BlockSymbol);

            if (elem is Comment)
                return this.GetFindInState(FindIn.Comment);

            if (elem is Connector)
                return this.GetFindInState(FindIn.Connector);

            return false;
        }

        /// <summary>
        /// Checks whether the options are correct.
        /// </summary>
        /// <returns>Returns the type of error</returns>
        public SearchError CheckOptions()
        {
            // The order sets which error is reported when several apply: missing fields first,
            // then the search text, then the replace text.
            if (_findin == 0)
                return SearchError.NoFieldDefined;
            if (String.IsNullOrEmpty(this.SearchString))
                return SearchError.SearchStringEmpty;
            // An empty replace string is rejected only for a replace task, so replacing with
            // nothing cannot be requested here.
            if (this.ReplaceTask && String.IsNullOrEmpty(this.ReplaceString))
                return SearchError.ReplaceStringEmpty;
            return SearchError.Ok;
        }

        /// <summary>
        /// Clears the current state.
        /// </summary>
        public void Clear()
        {
            //Clear the old values inside the search/replace field
            this._searchstring = String.Empty;
            this._replacestring = String.Empty;

            // Each field is cleared through SetFindInState, so Modified is raised only if at least
            // one field was set.
            FindOptions.FindIn[] vals = (FindOptions.FindIn[])Enum.GetValues(typeof(FindOptions.FindIn));
            foreach (FindOptions.FindIn val in vals)
                this.SetFindInState(val, false);
        }
    }
}
