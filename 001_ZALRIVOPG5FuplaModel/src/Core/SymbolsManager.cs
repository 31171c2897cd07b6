/*
 * Tracks which model elements reference which database symbols, and reads, creates, updates,
 * compares and soft-deletes symbols in a SymbolDataBase. Queries are built as filter strings over
 * FullName, Type, Expression and Deleted. Results are read by first setting the database's output
 * or parser format and then splitting the returned text on tabs or newlines, so the field order in
 * each format string must match the indices read right after it. An in-memory dictionary of
 * ReferenceInfos entries, keyed by symbol id and linked to parent symbols, counts the containers
 * that reference each symbol. UpdateReference adds or removes such references and, for symbols in
 * a managed scope, flips the database Deleted flag. The first createFuplaLevelSymbol overload also
 * registers a cache entry, so reference and enumeration calls can see a new symbol at once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ElveRo.PG5.SymbolDB;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Model.Helpers;
using ZALRIVO.PG5.Fupla.Model.Core.SymbolHandling;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.Helpers;



namespace ZALRIVO.PG5.Fupla.Model.Core
{
    /// <summary>
    /// Implements a <see cref="SymbolsManager"/> class.
    /// The class is responsabile of all operations relatives to symbol handing, with a database or similar, and with the symbols that gets requested from CoreSubModel objects.
    /// At the moment the main implementation for this class comes from a <see cref="SymbolDataBase"/> instance.
    /// </summary>
    public class SymbolsManager : ISymbolsManager
    {
        #region Fields (2)

        /// <summary>
        /// Backing database for every query, insert and update. Many methods here change its output
        /// and parser formats, so the text layout of a result depends on the format set just before
        /// the call. Calls that rely on a format must set it themselves.
        /// </summary>
        private readonly SymbolDataBase _symbolDb;

        /// <summary>
        /// Dictionary containing general information about a symbol.
        /// The dictionary maps <see cref="int"/> symbol ids to <see cref="ReferenceInfos"/> values
        /// </summary>
        private readonly Dictionary<int, ReferenceInfos> _symbolReferences = new Dictionary<int, ReferenceInfos>();
        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the <see cref="SymbolsManager"/> class.
        /// </summary>
        /// <param name="symbolDb">The database that has to be used.</param>
        public SymbolsManager(SymbolDataBase symbolDb)
        {
            // Later methods dereference _symbolDb without a null check, so a non-null database is
            // required.
            _symbolDb = symbolDb;
        }

        #endregion Constructors

        #region Methods (2)

        /// <summary>
        /// Used to update the references(in the <see cref="SymbolDataBase"/>) to a symbol
        /// </summary>
        /// <param name="symbolId">The symbol interested by the update</param>
        /// <param name="containerId">The id of the <see cref="Element"/> that has the reference</param>
        /// <param name="itemId">The id of the <see cref="SubPartBase"/> that has the reference</param>
        /// <param name="tag">The CorePropertyTag<see cref="CorePropertyTag"/> that has the reference</param>
        /// <param name="managedScopes">The scopeBlocks of the <see cref="Element"/> that has the reference</param>
        /// <param name="addRef">A <see cref="bool"/> value indicating the operation to be done if it's an additive operation or not</param>
        public void UpdateReference(int symbolId, FuplaId containerId, ItemId itemId, CorePropertyTag tag, IEnumerable<SymbolScope> managedScopes, bool addRef)
        {
            // Id 0 stands for no symbol here; the id lookups in this class return 0 when nothing
            // matches, so such results can be passed in without effect.
            if (symbolId == 0)
            {
                return;
            }

            // For a removal of an untracked symbol this returns null, so removals never create
            // cache entries. For an addition it creates the entry together with its whole parent
            // chain.
            var referenceInfos = getOrCreateReferenceInfos(symbolId, addRef);
            if (referenceInfos == null)
            {
                return;
            }

            // Both branches forward the same (container, item, tag) triple to every ancestor
            // entry, so a reference to a child symbol also counts for its parents.
            if (addRef)
            {
                referenceInfos.AddReference(containerId, itemId, tag);
            }
            else if (referenceInfos.ReferenceCount > 0)
            {
                // Reached only while at least one container still references the symbol. It drops
                // the exact triple, and drops the container only when no other triple for that
                // container remains.
                referenceInfos.RemoveReference(containerId, itemId, tag);
            }

            // Delete-state handling is limited to symbols whose cached scope appears in
            // managedScopes. A null list manages no scope, so the Deleted flag is then left
            // untouched.
            if (managedScopes == null || managedScopes.All(scope => scope != referenceInfos.SymbolScope))
            {
                return;
            }

            // An addition passes false, which clears the Deleted flag on the symbol and every
            // ancestor. A removal passes true, which marks a level deleted only when its
            // ReferenceCount is zero. Example: two elements reference symbol 7 and one removes its
            // reference; the count stays 1 and nothing is marked.
            referenceInfos.ManageDatabaseSymbolDeleteState(!addRef);
        }

        /// <summary>
        /// Retrieve (or create if it not already exist), from the <see cref="SymbolDataBase"/>, the information of a symbol 
        /// </summary>
        /// <param name="symbolId">The id of the symbol</param>
        /// <param name="addRef">A <see cref="bool"/> value indicating if the operations adds a reference to the symbol or not</param>
        /// <returns>A <see cref="ReferenceInfos"/> containing the information about the symbol</returns>
        private ReferenceInfos getOrCreateReferenceInfos(int symbolId, bool addRef)
        {
            ReferenceInfos symbolReferences;
            // Entries are created at most once per id. Later calls return the cached entry
            // whatever addRef is.
            if (!_symbolReferences.TryGetValue(symbolId, out symbolReferences))
            {
                if (!addRef)
                {
                    // Lookups made for a removal stop here, so a symbol never registered by an
                    // addition or creation has nothing to remove from.
                    return null;
                }

                ReferenceInfos parent = null;
                // Parents are resolved first and recursively, so the whole ancestor chain is
                // cached before the child, and the child holds the parent's shared entry. A parent
                // id of 0 ends the chain.
                int parentSymbolId = _symbolDb.GetParentSymbol(symbolId);
                if (parentSymbolId != 0)
                {
                    parent = getOrCreateReferenceInfos(parentSymbolId, addRef);
                }

                // Scope and media type are read from the database once, here, and kept for the
                // entry's lifetime. Later edits to the database row do not refresh them.
                symbolReferences = new ReferenceInfos(_symbolDb, symbolId, SymbolHelper.GetSymbolScope(_symbolDb, symbolId), SymbolHelper.GetSymbolMediaType(_symbolDb, symbolId), parent);
                _symbolReferences.Add(symbolId, symbolReferences);
            }

            return symbolReferences;
        }

        #endregion Methods 

        #region Implementation

        /// <summary>
        /// Implements a part of the interface <see cref="ISymbolsManager"/>
        /// </summary>
        /// <param name="containerId">The element id that is being cloned</param>
        /// <param name="targetHandler">The target <see cref="ISymbolsHandler"/> that will have the clones</param>
        /// <param name="exceptSymbolIds">The ids of the symbols that must not be cloned</param>
        public void CopyUsedSymbols(FuplaId containerId, ISymbolsHandler targetHandler, ICollection<int> exceptSymbolIds = null)
        {
            // Only cached symbols that this container references are cloned, minus any id in
            // exceptSymbolIds. A null exception list excludes nothing.
            foreach (var symbolInfo in _symbolReferences.Values.Where(symbolInfo => symbolInfo.IsReferencedBy(containerId) && (exceptSymbolIds == null || !exceptSymbolIds.Contains(symbolInfo.SymbolId))))
            {
                // Full symbol data is reread from the database. Ids whose fields come back empty
                // are skipped rather than cloned.
                var info = GetSymbolInfo(symbolInfo.SymbolId);
                if (info != null)
                {
                    targetHandler.CreateSymbolClone(info);
                }
            }
        }

        /// <summary>
        /// Implements a part of the interface <see cref="ISymbolsManager"/>
        /// </summary>
        public int CreateBlockSymbol(BlockType blockType, int blockValue, string comment)
        {
            string prefix;
            var offset = string.Empty;
            // Chooses the name prefix and, for interrupt blocks only, the expression stored with
            // the symbol. Every other block type keeps an empty expression.
            switch (blockType)
            {
                case BlockType.Interrupt:
                    prefix = SymbolTypesConverter.GetBlockType(blockType);
                    // Values 20 and 25 map to fixed expressions. Any other interrupt value is
                    // stored as decimal text, using the invariant culture so the digits do not
                    // depend on the machine's locale.
                    if (blockValue == 20)
                    {
                        offset = "S.CPU.Interrupt0XOB";
                    }
                    else if (blockValue == 25)
                    {
                        offset = "S.CPU.Interrupt1XOB";
                    }
                    else
                    {
                        offset = blockValue.ToString(CultureInfo.InvariantCulture);
                    }
                    break;
                case BlockType.Normal:
                case BlockType.Page:
                case BlockType.Subroutine3X:
                    prefix = SymbolTypesConverter.GetBlockType(blockType);
                    break;
                default:
                    // Block types not listed get the fixed name prefix BL. The type stored at
                    // insert time still comes from the converter.
                    prefix = "BL";
                    break;
            }

            int counter = 0;
            string symbolName;
            do
            {
                // Tries the suffixes 0, 1, 2 and so on until no live Fupla-level symbol has the
                // name. Example: with prefix P and P_0 and P_1 present, the loop stops at P_2.
                // Device-level names are not checked here.
                symbolName = $"{prefix}_{counter++}";
            }
            while (existFuplaLevelSymbol(symbolName));

            // The new block symbol always gets Fupla scope and is not hidden. This overload also
            // registers an empty cache entry for it.
            var id = createFuplaLevelSymbol(symbolName, SymbolScope.Fupla, SymbolTypesConverter.GetBlockType(blockType), offset, comment, string.Empty, false);

            return id;
        }

        /// <summary>
        /// Implements a part of the interface <see cref="ISymbolsManager"/>
        /// </summary>
        public bool ExistSymbol(string symbolName)
        {
            // Checks live Fupla-level symbols first, then device-level symbols. A '*' in the name
            // turns both checks into LIKE pattern matches.
            if (existFuplaLevelSymbol(symbolName))
            {
                return true;
            }

            if (existDeviceLevelSymbol(symbolName))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Implements a part of the interface <see cref="ISymbolsManager"/>
        /// </summary>
        public bool ExistSymbol(SymbolInfo info)
        {
            // Named symbols are found by name alone. Unnamed ones are matched by type and address
            // expression among Fupla-level rows with an empty name.
            if (!String.IsNullOrEmpty(info.Name))
            {
                return ExistSymbol(info.Name);
            }

            return existUnnamedFuplaLevelSymbol(info.Type, info.AddressExpression);
        }

        /// <summary>
        /// Implements a part of the interface <see cref="ISymbolsManager"/>
        /// </summary>
        public int GetOrCreateSymbolId(string symbolName, out bool created)
        {
            created = false;
            // An existing live Fupla-level symbol with this name wins, and created stays false.
            var id = getFuplaLevelSymbolId(symbolName);
            if (id != 0)
            {
                return id;
            }

            // Otherwise a device-level symbol of the same name is copied to the Fupla level with
            // Device scope and its type, expression and comment, but with empty tags. created is
            // set only on this path. When neither level has the name, 0 is returned.
            SymbolInfo info = getDeviceLevelSymbol(symbolName);
            if (info != null)
            {
                id = createFuplaLevelSymbol(
                    symbolName,
                    SymbolScope.Device,
                    info.Type,
                    info.AddressExpression,
                    info.Comment,
                    string.Empty,
                    false);
                created = true;
            }

            return id;
        }

        /// <summary>
        /// Implements a part of the interface <see cref="ISymbolsManager"/>
        /// </summary>
        public int GetOrCreateSymbolId(SymbolInfo info, out bool created)
        {
            created = false;

            if (!string.IsNullOrEmpty(info.Name))
            {
                return GetOrCreateSymbolId(info.Name, out created);
            }

            // Unnamed symbols are identified by their type and address expression, and an existing
            // match with an empty name is reused.
            var id = getFuplaLevelSymbolId(string.Empty, info.Type, info.AddressExpression);
            if (id != 0)
            {
                return id;
            }

            // Without a match, a new unnamed symbol is inserted with the caller's scope, tags and
            // hidden flag.
            id = createFuplaLevelSymbol(
                string.Empty,
                info.Scope,
                info.Type,
                info.AddressExpression,
                info.Comment,
                info.Tags,
                info.IsHidden);

            if (id != 0)
            {
                // Contents are written only when the insert returned a nonzero id. They are taken
                // from a SymbolInfo built from the old info and the new id, so they are written
                // for the inserted row.
                info = new SymbolInfo(info, id);
                SymbolHelper.SetSymbolContents(_symbolDb, info.TextDbContent);
            }

            return id;
        }

        /// <summary>
        /// Implements a part of the interface <see cref="ISymbolsManager"/>
        /// </summary>
        public int CreateSymbolClone(SymbolInfo info)
        {
            // Any live symbol with the same name, type and expression is reused, so cloning the
            // same symbol twice yields a single database row.
            var id = getFuplaLevelSymbolId(info.Name, info.Type, info.AddressExpression);
            if (id != 0)
            {
                return id;
            }

            // This overload writes the caller's id into the ID column and marks the symbol not
            // hidden. Unlike the other overload, it adds no cache entry; that entry appears on the
            // first reference or on a GetSymbolInfo call that needs the media-type fallback.
            id = createFuplaLevelSymbol(
                info.Id,
                info.Name,
                info.Scope,
                info.Type,
                info.AddressExpression,
                info.Comment,
                info.Tags);

            if (id != 0)
            {
                info = new SymbolInfo(info, id);
                SymbolHelper.SetSymbolContents(_symbolDb, info.TextDbContent);
            }

            return id;
        }

        /// <summary>
        /// Implements a part of the interface <see cref="ISymbolsManager"/>
        /// </summary>
        public int CreateSymbol(SymbolInfo info)
        {
            // Same reuse rule as cloning. A live match on name, type and expression returns its id
            // without touching comment, tags, scope or contents.
            var id = getFuplaLevelSymbolId(info.Name, info.Type, info.AddressExpression);
            if (id != 0)
            {
                return id;
            }

            // Unlike the clone path, the database chooses the id and the symbol is registered in
            // the reference cache right away.
            id = createFuplaLevelSymbol(info.Name, info.Scope, info.Type, info.AddressExpression, info.Comment, info.Tags, info.IsHidden);
            if (id != 0)
            {
                info = new SymbolInfo(info, id);
                SymbolHelper.SetSymbolContents(_symbolDb, info.TextDbContent);
            }

            return id;
        }

        /// <summary>
        /// Implements a part of the interface <see cref="ISymbolsManager"/>
        /// </summary>
        public bool DeleteSymbol(int symbolId, bool delete = true)
        {
            ReferenceInfos references;

            // Only ids in the reference cache with no referencing container can be flagged.
            // Unknown ids and symbols still in use return false without any database change.
            if (!_symbolReferences.TryGetValue(symbolId, out references) || references.ReferenceCount != 0)
            {
                return false;
            }

            // With delete true this marks the symbol and each ancestor whose own count is zero.
            // With false it clears the flag on the symbol and all ancestors. The result is false
            // if any of those updates failed.
            return references.ManageDatabaseSymbolDeleteState(delete);
        }

        /// <summary>
        /// Implements a part of the interface <see cref="ISymbolsManager"/>
        /// </summary>
        public bool UpdateSymbol(int symbolId, string name, string type, string expression, string comment, SymbolScope scope, string tags, SymbolContents textDbContent, bool controlFields, bool enableNotification)
        {
            // All fields go through one Update keyed by ID. On failure the text contents are not
            // written.
            if (!updateFuplaLevelSymbol(symbolId, name, scope, type, expression, comment, tags, controlFields, enableNotification))
            {
                return false;
            }

            // A null contents argument leaves the stored contents as they are.
            if (textDbContent != null)
            {
                SymbolHelper.SetSymbolContents(_symbolDb, textDbContent);
            }

            return true;
        }

        /// <summary>
        /// Implements a part of the interface <see cref="ISymbolsManager"/>
        /// </summary>
        public SymbolInfo GetSymbolInfo(int symbolId)
        {
            int itemsCount;
            // Requests six tab-separated fields, and the indices 0 to 5 used below depend on this
            // order. An empty result means the id has no row, and null is returned.
            var result = SymbolHelper.GetSymbolFields(_symbolDb, symbolId, false, "{FullName}\t{ScopeID}\t{Type}\t{Expression}\t{Comment}\t{Tags}", out itemsCount);
            if (string.IsNullOrEmpty(result))
            {
                return null;
            }

            var fields = result.Split('\t');
            // Each field is trimmed before use, so padding from the database does not reach the
            // returned info.
            var cleanedFields =
                Enumerable.Select(
                        fields, field => field.Trim())
                    .ToArray();

            var scope = SymbolTypesConverter.GetScope(cleanedFields[1]);

            var symbolTypeString = cleanedFields[2];
            var symbolType = SymbolTypesConverter.GetSymbolMediaType(symbolTypeString);
            // When the stored type string maps to no media type, the media type comes from the
            // reference cache, which falls back to the nearest ancestor with a known type. The
            // default type string for it then replaces the stored one. This call creates cache
            // entries for the symbol and its parents if none existed.
            if (symbolType == SymbolMediaType.Unknown)
            {
                var references = getOrCreateReferenceInfos(symbolId, true);
                symbolType = references.MediaType;
                symbolTypeString = SymbolTypesConverter.GetDefaultSymbolMediaString(symbolType);
            }

            int defaultValue;
            int size;
            string initValue;
            ICollection<SymbolContentItem> dbContentItems;
            // Default value, size and content items are attached only when the helper reports it
            // found them. Otherwise the info carries the text fields only.
            if (SymbolHelper.GetSymbolContents(_symbolDb, symbolId, false, symbolType, out initValue, out defaultValue, out size, out dbContentItems))
            {
                return new SymbolInfo(symbolId, cleanedFields[0], scope, symbolTypeString, cleanedFields[3], cleanedFields[4], cleanedFields[5], defaultValue, size, dbContentItems);
            }

            return new SymbolInfo(symbolId, cleanedFields[0], scope, symbolTypeString, cleanedFields[3], cleanedFields[4], cleanedFields[5]);
        }

        /// <summary>
        /// Implements a part of the interface <see cref="ISymbolsManager"/>
        /// </summary>
        public SymbolInfo GetSymbolInfo(string symbolName)
        {
            // Exact-name lookup with no pattern. As a side effect it can copy a module-level
            // symbol into the Fupla level.
            var info = getFuplaLevelSymbol(symbolName);

            return info;
        }

        /// <summary>
        /// Implements a part of the interface <see cref="ISymbolsManager"/>
        /// </summary>
        public string GetSymbolField(int symbolId, string symField)
        {
            // Single-field reads and writes go straight to SymbolHelper and neither read nor
            // change the reference cache.
            return SymbolHelper.GetSymbolField(_symbolDb, symbolId, symField);
        }

        /// <summary>
        /// Implements a part of the interface <see cref="ISymbolsManager"/>
        /// </summary>
        public SymbolMediaType GetSymbolMediaType(int symbolId)
        {
            return SymbolHelper.GetSymbolMediaType(_symbolDb, symbolId);
        }

        /// <summary>
        /// Implements a part of the interface <see cref="ISymbolsManager"/>
        /// </summary>
        public bool SetSymbolField(int symbolId, string symField, string symValue, bool enableNotification)
        {
            return SymbolHelper.SetSymbolField(_symbolDb, symbolId, symField, symValue, enableNotification);
        }

        /// <summary>
        /// Implements a part of the interface <see cref="ISymbolsManager"/>
        /// </summary>
        public IEnumerable<SymbolInfo> EnumerateUsedSymbols()
        {
            // Walks the reference cache, not the database, so only registered symbols appear.
            // Entries with no referencing container left are skipped.
            foreach (var symbol in _symbolReferences.Values)
            {
                if (symbol.ReferenceCount <= 0)
                {
                    continue;
                }

                var info = GetSymbolInfo(symbol.SymbolId);
                if (info != null)
                {
                    yield return info;
                }
            }
        }

        /// <summary>
        /// Implements a part of the interface <see cref="ISymbolsManager"/>
        /// </summary>
        public IEnumerable<SymbolInfo> EnumerateUsedSymbols(IEnumerable<SymbolScope> scopesFilter)
        {
            // The filter is materialized once so it is not re-enumerated for each cached symbol. A
            // null filter accepts every scope, while an empty one rejects them all.
            IList<SymbolScope> scopes = null;
            if (scopesFilter != null)
            {
                scopes = scopesFilter.ToList();
            }

            foreach (var reference in _symbolReferences)
            {
                // Scope is taken from the cache entry, as read when that entry was created.
                if (scopes != null && scopes.All(scope => scope != reference.Value.SymbolScope))
                {
                    continue;
                }

                if (reference.Value.ReferenceCount <= 0)
                {
                    continue;
                }
                
                var info = GetSymbolInfo(reference.Key);
                if (info == null)
                {
                    continue;
                }

                yield return info;
            }
        }

        /// <summary>
        /// Implements a part of the interface <see cref="ISymbolsManager"/>
        /// </summary>
        public IEnumerable<SymbolInfo> EnumerateUsedSymbols(FuplaId elementId)
        {
            // No count check is needed here: being referenced by elementId already implies a count
            // of at least one.
            foreach (var symbol in _symbolReferences.Values.Where(symbol => symbol.IsReferencedBy(elementId)))
            {
                var info = GetSymbolInfo(symbol.SymbolId);
                if (info != null)
                {
                    yield return info;
                }
            }
        }

        /// <summary>
        /// Implements a part of the interface <see cref="ISymbolsManager"/>
        /// </summary>
        public IEnumerable<SymbolInfo> EnumerateUsedSymbolsIntersection(FuplaId elementId)
        {
            foreach (var symbol in _symbolReferences.Values)
            {
                // Keeps the symbols this element uses that at least one other container also uses,
                // because the count is of distinct containers. Example: a symbol used by elements
                // 3 and 5 has count 2, so for elementId 3 it is yielded.
                if(!symbol.IsReferencedBy(elementId) || symbol.ReferenceCount <= 1 )
                    continue;

                var info = GetSymbolInfo(symbol.SymbolId);
                if(info == null)
                    continue;

               yield return info;
            }
        }

        /// <summary>
        /// Implements a part of the interface <see cref="ISymbolsManager"/>
        /// </summary>
        public IEnumerable<SymbolComparisonInfo> CompareSymbols(ISymbolsHandler targetHandler)
        {
            // Classifies each symbol used by the target handler against this database. No match
            // gives NewSymbol; a match or an ignored case gives ExistingSymbol; differing key
            // fields give ModifiedSymbol; a differing non-empty incoming comment alone gives
            // ModifiedSymbolComment.
            foreach (var searchedSymbol in targetHandler.EnumerateUsedSymbols())
            {
                SymbolInfo existingSymbol;
                // Named symbols are matched by name, which may copy a module-level symbol into the
                // Fupla level. Unnamed ones are matched by empty name, type and expression, and
                // CONST also matches an empty stored type.
                if (!String.IsNullOrEmpty(searchedSymbol.Name))
                {
                    existingSymbol = getFuplaLevelSymbol(searchedSymbol.Name);
                }
                else
                {
                    existingSymbol = Enumerable.FirstOrDefault(enumerateFuplaLevelSymbols(string.Empty, searchedSymbol.Type, searchedSymbol.AddressExpression));
                }

                // Fallback for unmatched symbols that are not Device scope, have an address
                // expression and are not DynamicMemory. It takes the first symbol already using
                // the same resource type and address.
                if (existingSymbol == null && searchedSymbol.Scope != SymbolScope.Device && !String.IsNullOrEmpty(searchedSymbol.AddressExpression) && searchedSymbol.MediaType !=  SymbolMediaType.DynamicMemory)
                {
                    existingSymbol = Enumerable.FirstOrDefault(enumerateFuplaLevelSymbols(searchedSymbol.Type, searchedSymbol.Address));
                }
                
                if (existingSymbol == null)
                {
                    yield return new SymbolComparisonInfo(searchedSymbol, SymbolComparisonStatus.NewSymbol);
                    continue;
                }

                // When the matched symbol's media type converts to the Address network media type,
                // the match is reported as existing without comparing fields.
                var symbolMediaType = SymbolTypesConverter.GetSymbolMediaType(existingSymbol.Type);
                var networkMediaType = SymbolTypesConverter.ConvertToNetworkMediaType(symbolMediaType);
                if (networkMediaType == NetworkMediaType.Address)
                {
                    yield return new SymbolComparisonInfo(searchedSymbol, existingSymbol, SymbolComparisonStatus.ExistingSymbol);
                    continue;
                }

                // Incoming Device-scope symbols always count as existing. So do Function-scope
                // ones that match a Device-scope symbol of the same media type.
                var ignore = searchedSymbol.Scope == SymbolScope.Device ||
                                    (
                                    searchedSymbol.MediaType == existingSymbol.MediaType &&
                                    searchedSymbol.Scope == SymbolScope.Function &&
                                    existingSymbol.Scope == SymbolScope.Device
                                    );
                if (ignore)
                {
                    yield return new SymbolComparisonInfo(searchedSymbol, existingSymbol, SymbolComparisonStatus.ExistingSymbol);
                    continue;
                }

                // Names are compared case-sensitively. Scopes count as equal when either side is
                // Global or both are the same. Example: incoming Function against existing Global
                // passes the scope test; Function against Fupla fails it.
                var equal = string.Equals(searchedSymbol.Name, existingSymbol.Name) &&
                            searchedSymbol.MediaType == existingSymbol.MediaType &&
                            searchedSymbol.AddressExpression == existingSymbol.AddressExpression &&
                            searchedSymbol.Size == existingSymbol.Size &&
                            searchedSymbol.InitValue == existingSymbol.InitValue &&
                            (searchedSymbol.Scope == SymbolScope.Global ||
                                existingSymbol.Scope == SymbolScope.Global ||
                                searchedSymbol.Scope == existingSymbol.Scope) &&
                            searchedSymbol.TextDbContent.Equals(existingSymbol.TextDbContent);
                if (!equal)
                {
                    yield return new SymbolComparisonInfo(searchedSymbol, existingSymbol, SymbolComparisonStatus.ModifiedSymbol);
                    continue;
                }

                // Reached only when all key fields match. An empty incoming comment is never
                // reported as a change.
                var equalWithoutComment = !String.IsNullOrEmpty(searchedSymbol.Comment) &&
                                          !string.Equals(searchedSymbol.Comment, existingSymbol.Comment);
                if (equalWithoutComment)
                {
                    yield return new SymbolComparisonInfo(searchedSymbol, existingSymbol, SymbolComparisonStatus.ModifiedSymbolComment);
                    continue;
                }

                yield return new SymbolComparisonInfo(searchedSymbol, existingSymbol, SymbolComparisonStatus.ExistingSymbol);
            }
        }

        /// <summary>
        /// Implements a part of the interface <see cref="ISymbolsManager"/>
        /// </summary>
        public string GenerateSymbolGroupName(string groupNameTemplate)
        {
            // Without '?', the template is returned as is when no symbol has that exact name. An
            // empty string signals that the name is taken.
            if (!groupNameTemplate.Contains("?"))
            {
                if (!ExistSymbol(groupNameTemplate))
                {
                    return groupNameTemplate;
                }

                return String.Empty;
            }

            int groupCounter = 0;
            string symbolGroup;

            do
            {
                // Each '?' is replaced by 0, 1, 2 and so on. The trailing '.*' makes the existence
                // check a LIKE match on every member of the group. Example: template Grp? tries
                // Grp0.*, then Grp1.*, and returns Grp1 when only Grp0 members exist.
                symbolGroup = groupNameTemplate.Replace("?", groupCounter.ToString());
                groupCounter++;
                var symbolFilter = $"{symbolGroup}.*";

                if (!ExistSymbol(symbolFilter))
                {
                    break;
                }
            }
            while (true);

            return symbolGroup;
        }


        /// <summary>
        /// Implements a part of the interface <see cref="ISymbolsManager"/>
        /// </summary>
        public IEnumerable<string> EnumerateSymbolGroups()
        {
            var groups = _symbolDb.GetGroupList();
            // The database returns group names as one space-separated string. Splitting on single
            // spaces gives one entry per gap, so repeated spaces produce empty entries.
            return groups.Split(' ');
        }

        public IEnumerable<SymbolInfo> EnumerateFilteredSymbolInfo(SymbolDatabaseFilter symbolfilter)
        {
            // Saves the current output format so it can be put back after both passes.
            var oldFormat = _symbolDb.GetSymbolToStringFormat();
            // First pass: Fupla-level matches come back as one id per line, and each is expanded
            // through GetSymbolInfo. Lines that do not parse as integers, or ids without fields,
            // are skipped.
            _symbolDb.SetSymbolToStringFormat("{ID}\n");

            string result = _symbolDb.Select(symbolfilter.GetFilterString());
            var results = result.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string id in results)
            {
                int idd;
                if (!int.TryParse(id, out idd))
                {
                    continue;
                }

                var sym = GetSymbolInfo(idd);
                if (sym == null)
                {
                    continue;
                }

                yield return sym;
            }

            // Second pass: global matches are read in this six-field layout. Those with Fupla
            // scope are dropped, leaving them to the first pass, and the rest get id 0.
            _symbolDb.SetSymbolToStringFormat("{FullName}\t{Type}\t{Expression}\t{Comment}\t{Tags}\t{ScopeID}\n");

            result = _symbolDb.GlobalSelect(symbolfilter.GetFilterString());
            results = result.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string symb in results)
            {
                var splits = symb.Split('\t');

                var scope = SymbolTypesConverter.GetScope(splits[5]);
                if (scope == SymbolScope.Fupla)
                {
                    continue;
                }

                var sym = new SymbolInfo(0, splits[0], scope, splits[1], splits[2], splits[3], splits[4]);
                yield return sym;
            }

            // Because the method is a lazily run iterator, this line runs only when enumeration
            // reaches the end.
            _symbolDb.SetSymbolToStringFormat(oldFormat);
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted filter literal. A null value
        /// passes through unchanged.
        /// </summary>
        private static string escapeFilterValue(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        private bool existFuplaLevelSymbol(string symbolName)
        {
            // A '*' anywhere in the name switches to LIKE, which lets GenerateSymbolGroupName test
            // a whole group prefix.
            var filterEvaluator = (Enumerable.Contains(symbolName, '*')) ? "LIKE" : "=";

            // Deleted = 0 excludes soft-deleted symbols, so a name that DeleteSymbol has flagged
            // counts as free.
            var symbolFilter = $"FullName {filterEvaluator} '{escapeFilterValue(symbolName)}' AND Deleted = 0";
            var result = _symbolDb.Select(symbolFilter, String.Empty, "{FullName}");

            return !string.IsNullOrEmpty(result);
        }

        private bool existUnnamedFuplaLevelSymbol(string type, string expression)
        {
            // Unnamed symbols are stored with an empty FullName, and the match is on that, the
            // type and the expression.
            var symbolFilter = $"FullName = '' AND Type = '{escapeFilterValue(type)}' AND Expression = '{expression.Replace("'", "''")}' AND Deleted = 0";

            var result = _symbolDb.Select(symbolFilter, String.Empty, "{ID}");
            return !String.IsNullOrEmpty(result);
        }

        private int getFuplaLevelSymbolId(string symbolName)
        {
            var symbolFilter = $"FullName = '{escapeFilterValue(symbolName)}' AND Deleted = 0";
            var result = _symbolDb.Select(symbolFilter, String.Empty, "{ID}");
            if (String.IsNullOrEmpty(result))
            {
                return 0;
            }

            // The {ID} output is read as a single integer.
            return Convert.ToInt32(result);
        }

        private int getFuplaLevelSymbolId(string symbolName, string type, string expression)
        {
            var symbolFilter = $"FullName = '{escapeFilterValue(symbolName)}' AND Type = '{escapeFilterValue(type)}' AND Expression = '{expression.Replace("'", "''")}' AND Deleted = 0";
            var result = _symbolDb.Select(symbolFilter, String.Empty, "{ID}");
            if (String.IsNullOrEmpty(result))
            {
                return 0;
            }

            return Convert.ToInt32(result);
        }

        private SymbolInfo getFuplaLevelSymbol(string symbolName)
        {
            // Fields are read by position below: 0 type, 1 expression, 2 scope id, 3 comment, 4
            // id, 5 tags. The module-level result is read with the same indices.
            _symbolDb.SetSymbolToStringFormat("{Type}\t{Expression}\t{ScopeID}\t{Comment}\t{ID}\t{Tags}\t");

            var symbolFilter = $"FullName = '{escapeFilterValue(symbolName)}' AND Deleted = 0";
            var result = _symbolDb.Select(symbolFilter);

            var foundFuplaLevelSymbol = !string.IsNullOrEmpty(result);

            string[] resultSplit;
            int symbolId;
            int moduleSymbolId;
            var needsCreation = false;
            // Found at the Fupla level: if the symbol is tied to a module symbol that still
            // returns a row, that row replaces the local one as the data source, and contents come
            // from the module symbol.
            if (foundFuplaLevelSymbol)
            {
                resultSplit = result.Split('\t');
                symbolId = int.Parse(resultSplit[4]);
                moduleSymbolId = _symbolDb.GetModuleSymbolId(symbolId);
                if (moduleSymbolId != 0)
                {
                    symbolFilter = $"ID = {moduleSymbolId}";
                    var moduleSymbolResult = _symbolDb.ModuleSelect(symbolFilter);
                    if (!string.IsNullOrEmpty(moduleSymbolResult))
                    {
                        needsCreation = true;
                        result = moduleSymbolResult;
                        resultSplit = result.Split('\t');
                    }
                }
            }
            else
            {
                // Not found locally: the module level is searched with the same name filter. A hit
                // is copied into the Fupla level with its scope, type, expression, comment and
                // tags, and the new id is used.
                result = _symbolDb.ModuleSelect(symbolFilter);
                needsCreation = !String.IsNullOrEmpty(result);
                if (!needsCreation)
                {
                    return null;
                }

                resultSplit = result.Split('\t');
                moduleSymbolId = int.Parse(resultSplit[4]);
                var scope = SymbolTypesConverter.GetScope(int.Parse(resultSplit[2]));
                symbolId = createFuplaLevelSymbol(symbolName, scope, resultSplit[0], resultSplit[1], resultSplit[3], resultSplit[5], false);
            }

            // Scope, type and contents come from whichever row won. The returned id is always the
            // Fupla-level one, and the name is the one requested.
            var fuplaScope = SymbolTypesConverter.GetScope(int.Parse(resultSplit[2]));
            var symbolMediaType = SymbolTypesConverter.GetSymbolMediaType(resultSplit[0]);
            var contents = needsCreation
                ? SymbolHelper.GetModuleSymbolContents(_symbolDb, moduleSymbolId, symbolMediaType)
                : SymbolHelper.GetSymbolContents(_symbolDb, symbolId, symbolMediaType);
            return new SymbolInfo(symbolId, symbolName, fuplaScope, resultSplit[0], resultSplit[1], resultSplit[3], resultSplit[5], contents);
        }

        private IEnumerable<SymbolInfo> enumerateFuplaLevelSymbols(string type, string address)
        {
            // CheckUsedResource lists every symbol that occupies this type and address, one per
            // line in this seven-field layout. values[6] holds each symbol's own type for the
            // contents lookup, while the info records the requested type.
            _symbolDb.SetSymbolToStringFormat("{FullName}\t{Expression}\t{ScopeID}\t{Comment}\t{ID}\t{Tags}\t{Type}\n");

            var result = _symbolDb.CheckUsedResource(type, address);
            if (!string.IsNullOrEmpty(result))
            {
                var split = result.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var foundSymbol in split)
                {
                    var values = foundSymbol.Split('\t');

                    var symbolid = int.Parse(values[4]);
                    var scope = SymbolTypesConverter.GetScope(int.Parse(values[2]));
                    var otherMediaType = SymbolTypesConverter.GetSymbolMediaType(values[6]);
                    var contents = SymbolHelper.GetSymbolContents(_symbolDb, symbolid, otherMediaType);
                    var symbolInfo = new SymbolInfo(symbolid, values[0], scope, type, values[1], values[3], values[5], contents);

                    yield return symbolInfo;
                }
            }
        }

        private IEnumerable<SymbolInfo> enumerateFuplaLevelSymbols(string name, string type, string expression)
        {
            // getTypeFilter widens CONST so that it also matches an empty stored type.
            var symbolFilter = $"FullName = '{escapeFilterValue(name)}' AND {getTypeFilter(type)} AND Expression = '{expression.Replace("'", "''")}' AND Deleted = 0";

            // Ids come back tab-terminated, so splitting on tabs with empty entries removed gives
            // one id per match.
            var result = _symbolDb.Select(symbolFilter, string.Empty, "{ID}\t");
            if (!string.IsNullOrEmpty(result))
            {
                var split = result.Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var foundSymbol in split)
                {
                    // An id whose fields are empty yields null here, so callers taking the first
                    // element can receive null.
                    yield return GetSymbolInfo(Convert.ToInt32(foundSymbol));
                }
            }
        }

        private string getTypeFilter(string type)
        {
            if (type == "CONST")
            {
                // CONST type symbols are written with no type into PG5 SymbolDatabase
                return $"(Type = '{escapeFilterValue(type)}' OR Type = '')";
            }

            return $"Type = '{escapeFilterValue(type)}'";
        }

        private bool existDeviceLevelSymbol(string symbolName)
        {
            // The device-level search uses GlobalSelect and has no Deleted condition.
            var filterEvaluator = (Enumerable.Contains(symbolName, '*')) ? "LIKE" : "=";

            _symbolDb.SetSymbolToStringFormat("{FullName}");
            var result = _symbolDb.GlobalSelect($"FullName {filterEvaluator} '{escapeFilterValue(symbolName)}'");

            return !String.IsNullOrEmpty(result);
        }

        private SymbolInfo getDeviceLevelSymbol(string symbolName)
        {
            // Four tab-separated fields are read by index. The returned info has id 0 and Function
            // scope, whatever the stored scope.
            _symbolDb.SetSymbolToStringFormat("{Type}\t{Expression}\t{Comment}\t{Tags}");

            var result = _symbolDb.GlobalSelect($"FullName = '{escapeFilterValue(symbolName)}'");
            if (string.IsNullOrEmpty(result))
            {
                return null;
            }

            var splits = result.Split('\t');
            var sym = new SymbolInfo(0, symbolName, SymbolScope.Function, splits[0], splits[1], splits[2], splits[3]);

            return sym;
        }

        private int createFuplaLevelSymbol(string symbolName, SymbolScope scope, string type, string expression, string comment, string tags, bool hidden)
        {
            // Insert reads the value through this parser layout, so the field order in symbolValue
            // must match it exactly. BlockID is always -1.
            var symbolFormat = "{FullName}\t{Type}\t{Expression}\t{Comment}\t{ScopeID}\t{BlockID}\t{Hidden}\t{Tags}\n"; 
            _symbolDb.SetSymbolParser(symbolFormat);

            var symbolValue = $"{symbolName}\t{type}\t{expression}\t{comment}\t{SymbolTypesConverter.GetScope(scope)}\t-1\t{(hidden ? "1" : "0")}\t{tags}\n";

            int newSymbolID = _symbolDb.Insert(symbolValue);
            // After the insert, the parser is reset to a fixed six-field layout, not to whatever
            // was set before.
            _symbolDb.SetSymbolParser("{FullName}\t{Type}\t{ScopeID}\t{Expression}\t{Comment}\t{ID}\r\n");

            // Registers the cache entry and its parents at once, so the symbol is known before any
            // element references it. Enumerations still skip it until its count rises above zero.
            getOrCreateReferenceInfos(newSymbolID, true);

            return newSymbolID;
        }

        private int createFuplaLevelSymbol(int id, string name, SymbolScope scope, string type, string expression, string comment, string tags)
        {
            var symbolFormat = 
                "{ID}\t{FullName}\t{Type}\t{Expression}\t{Comment}\t{ScopeID}\t{BlockID}\t{Hidden}\t{Tags}\n"; 
            _symbolDb.SetSymbolParser(symbolFormat);

            // The caller's id goes into the ID column, and the hidden flag is always 0 on this
            // path.
            var symbolValue = $"{id}\t{name}\t{type}\t{expression}\t{comment}\t{SymbolTypesConverter.GetScope(scope)}\t-1\t0\t{tags}\n";

            int newSymbolID = _symbolDb.Insert(symbolValue);
            _symbolDb.SetSymbolParser("{FullName}\t{Type}\t{ScopeID}\t{Expression}\t{Comment}\t{ID}\r\n");

            return newSymbolID;
        }

        private bool updateFuplaLevelSymbol(int symbolId, string name, SymbolScope scope, string type, string expression, string comment, string tags, bool controlFields, bool enableNotification)
        {
            // All six fields are written in one call. controlFields and enableNotification are
            // passed through unchanged.
            var symbolValue = $"Type = {type} ; FullName = {name} ; Expression = {expression} ; Comment = {comment} ; ScopeID = {SymbolTypesConverter.GetScope(scope)} ; Tags = {tags}";
            var result = _symbolDb.Update($"ID = {symbolId}", symbolValue, controlFields, enableNotification);

            // A return code of 0 means success; any other value is reported as failure.
            return result == 0;
        }

        #endregion

        #region Nested class ReferenceInfos

        /// <summary>
        /// Represents a class that contains all the informations about a reference of a specific symbol.
        /// </summary>
        private class ReferenceInfos
        {
            #region Fields (4)

            /// <summary>
            /// Media type as read when the entry was created. An Unknown value defers to the parent
            /// through MediaType.
            /// </summary>
            private readonly SymbolMediaType mediaType;
            private readonly SymbolDataBase symbolDb;
            /// <summary>
            /// Parent entry of this symbol. Each add, remove and delete-state change is forwarded
            /// up this chain.
            /// </summary>
            private readonly ReferenceInfos parentSymbolRefInfo;
            /// <summary>
            /// Distinct containers holding at least one reference; its size is ReferenceCount.
            /// </summary>
            private readonly HashSet<FuplaId> containerIds = new HashSet<FuplaId>();
            /// <summary>
            /// Each exact (container, item, tag) triple. A repeated add of the same triple is
            /// absorbed by the set.
            /// </summary>
            private readonly HashSet<Tuple<FuplaId, ItemId, CorePropertyTag>> itemReferences = new HashSet<Tuple<FuplaId, ItemId, CorePropertyTag>>();

            #endregion Fields

            #region Constructors (1)

            /// <summary>
            /// Initializes a new instance of the <see cref="ReferenceInfos"/> class.
            /// </summary>
            /// <param name="symbolDb">The database where all the symbol informations are stored.</param>
            /// <param name="id">The id of the interested symbol.</param>
            /// <param name="scope">The scope of the symbol.</param>
            /// <param name="mediaType">The type of the symbol.</param>
            /// <param name="parentSymbolRefInfo">The parent symbol if present.</param>
            public ReferenceInfos(SymbolDataBase symbolDb, int id, SymbolScope scope, SymbolMediaType mediaType, ReferenceInfos parentSymbolRefInfo)
            {
                this.symbolDb = symbolDb;
                SymbolId = id;
                SymbolScope = scope;
                this.mediaType = mediaType;
                this.parentSymbolRefInfo = parentSymbolRefInfo;
            }

            #endregion Constructors

            #region Properties (4)

            /// <summary>
            /// Gets the number of reference present.
            /// </summary>
            public int ReferenceCount
            {
                get
                {
                    // Counts containers, not item references: three items in one element give a
                    // count of 1.
                    return containerIds.Count;
                }
            }

            /// <summary>
            /// Gets SymbolId value.
            /// </summary>
            public int SymbolId { get; private set; }

            /// <summary>
            /// Gets SymbolScope value.
            /// </summary>
            public SymbolScope SymbolScope { get; private set; }

            /// <summary>
            /// Gets MediaType value.
            /// </summary>
            public SymbolMediaType MediaType
            {
                get
                {
                    // Walks up the parent chain until a known type or the root entry is reached.
                    if (mediaType == SymbolMediaType.Unknown && parentSymbolRefInfo != null)
                    {
                        return parentSymbolRefInfo.MediaType;
                    }

                    return mediaType;
                }
            }

            #endregion Properties

            #region Methods (5)

            /// <summary>
            /// Adds the reference to the hash where all the reference infos are netsted.
            /// </summary>
            /// <param name="containerId">The id of the <see cref="Element"/> that has the reference</param>
            /// <param name="itemId">The id of the <see cref="SubPartBase"/> that has the reference</param>
            /// <param name="tag">The CorePropertyTag<see cref="CorePropertyTag"/> that has the reference</param>
            public void AddReference(FuplaId containerId, ItemId itemId, CorePropertyTag tag)
            {
                // Both sets ignore duplicates, but the database call below runs on every add, even
                // for a triple already recorded.
                containerIds.Add(containerId);
                itemReferences.Add(Tuple.Create(containerId, itemId, tag));
                symbolDb.AddSymbolReference(SymbolId, (int)containerId, (int)itemId, tag);

                if (parentSymbolRefInfo != null)
                {
                    // The same triple is added to the parent, so a parent's count includes
                    // containers that use only its children.
                    parentSymbolRefInfo.AddReference(containerId, itemId, tag);
                }
            }

            /// <summary>
            /// Removes the reference to the hash where all the reference infos are netsted.
            /// </summary>
            /// <param name="containerId">The id of the <see cref="Element"/> that has the reference</param>
            /// <param name="itemId">The id of the <see cref="SubPartBase"/> that has the reference</param>
            /// <param name="tag">The CorePropertyTag<see cref="CorePropertyTag"/> that has the reference</param>
            public void RemoveReference(FuplaId containerId, ItemId itemId, CorePropertyTag tag)
            {
                itemReferences.Remove(Tuple.Create(containerId, itemId, tag));
                // The container stays counted while any other item or tag inside it still
                // references the symbol.
                if (!itemReferences.Any(reference => reference.Item1.Equals(containerId)))
                {
                    containerIds.Remove(containerId);
                }
                // The database reference is deleted even when the triple was not in the local set.
                symbolDb.DeleteSymbolReference(SymbolId, (int)containerId, (int)itemId, tag);

                if (parentSymbolRefInfo != null)
                {
                    parentSymbolRefInfo.RemoveReference(containerId, itemId, tag);
                }
            }

            public bool ManageDatabaseSymbolDeleteState(bool delete)
            {
                var result = true;

                // Clearing the flag always proceeds. Setting it happens only when no container
                // references this level.
                if (!delete || ReferenceCount == 0)
                {
                    result = deleteFuplaLevelSymbol(SymbolId, delete);

                    if (parentSymbolRefInfo != null)
                    {
                        // &= keeps the result false once any level has failed.
                        result &= parentSymbolRefInfo.ManageDatabaseSymbolDeleteState(delete);
                    }
                }

                return result;
            }

            /// <summary>
            /// Determines, by searching into the hash where all the reference infos are netsted, if a specific symbol is used anywhere into the current model.
            /// </summary>
            /// <param name="containerId">The id of the <see cref="Element"/></param>
            /// <returns></returns>
            public bool IsReferencedBy(FuplaId containerId)
            {
                return containerIds.Contains(containerId);
            }

            /// <summary>
            /// Marks a specified symbol as deleted on a SymbolDataBase
            /// </summary>
            /// <param name="symbolId">The symbol of the id that has to be deleted</param>
            /// <param name="delete"><see langword="true"/> to mark the symbol as deleted on the <see cref="SymbolDataBase"/>, <see langword="false"/> if you want to undo everything.</param>
            /// <returns></returns>
            private bool deleteFuplaLevelSymbol(int symbolId, bool delete)
            {
                // Soft delete: only the Deleted column changes, with field control and
                // notification off, and a return code of 0 counts as success.
                var result = symbolDb.Update($"ID = {symbolId}", $"Deleted = {(delete ? 1 : 0)}", false, false);

                return result == 0;
            }

            #endregion Methods
        }
        #endregion Nested class ReferenceInfos
    }
}
