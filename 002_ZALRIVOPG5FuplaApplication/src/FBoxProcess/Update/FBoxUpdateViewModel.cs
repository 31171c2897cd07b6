/*
 * Gathers the results of an FBox update run into a two-level tree, library then family, for
 * display and selection. AddFBoxUpdate turns an FBox and its statuses into an FBoxUpdateItem and
 * files it under a LibraryItem keyed by library display name and version. The LibraryItem then
 * files it under a FamilyItem keyed by family name. EnumerateSelectedFBoxItems walks only the
 * libraries whose IsSelected is set, and Clear empties the tree so it can be filled again.
 */
using ZALRIVO.PG5.Fupla.Libraries;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.CoreGraphic;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZALRIVO.PG5.Fupla.Application.FBoxProcess.Update
{
    public class FBoxUpdateViewModel
    {
        private IFuplaModel model;
        private LibraryManager fboxLibrary;

        /// <summary>
        /// Keyed by the text built in AddFBoxUpdate from display name and version, so two versions
        /// of one library form separate groups.
        /// </summary>
        private readonly Dictionary<string, LibraryItem> libraries = new Dictionary<string, LibraryItem>();

        public FBoxUpdateViewModel(IFuplaModel model, LibraryManager fboxLibrary)
        {
            this.model = model;
            this.fboxLibrary = fboxLibrary;
        }

        public void Clear()
        {
            this.libraries.Clear();
        }

        public string GetModelFileName()
        {
            return model.FullFileName;
        }

        public void AddFBoxUpdate(ItemUpdateStatus updateStatus, FBoxTypeComparisonStatus typeStatus, FBoxLibrary fboxLib, FBoxFamily fboxFamily, FBox fbox, string newMacroName, string newMacroVersion)
        {
            var fboxType = fbox.GetFBoxType();

            // The location text stays empty unless both the block and the page of the instance can
            // be resolved.
            var blockHierarchy = string.Empty;
            var context = new InstanciationContext(model, fbox.Id);
            if (context.Block != null && context.Page != null)
            {
                blockHierarchy = $"{Helpers.BlockHelper.GetBlockDescription(context.Block)} : {Helpers.FuplaAppTranslationHelper.GetTranslation("Page")} {context.PageNumber} : {fboxType.DefaultName}";
            }
            var fboxLibName = $"{fboxLib.DisplayName} - {fboxLib.Version}";
            // Looks up the instance's current macro name in the library. If the library no longer
            // has that macro, the new-version text is empty.
            var fboxLibNewVersion = fboxLib.GetFBoxFromMacro(fboxType.MacroName);
            var fboxNewVersion = fboxLibNewVersion != null ? fboxLibNewVersion.DisplayName.ToString() : string.Empty;

            var item = new FBoxUpdateItem(updateStatus, typeStatus, fboxLibName, Path.GetDirectoryName(fboxLib.FileName), fboxFamily.DisplayName.ToString(), fboxType.Family, fboxNewVersion, blockHierarchy, fbox.Id, fbox.MacroId, fboxType.MacroName, fboxType.Version.ToString(), newMacroName, newMacroVersion);

            // The first item for a library name creates its group, and later items join it.
            if (!this.libraries.TryGetValue(item.LibraryName, out var lib))
            {
                lib = new LibraryItem(item.LibraryName);
                this.libraries.Add(lib.Name, lib);
            }

            lib.Add(item);
        }

        public IEnumerable<LibraryItem> EnumerateLibraryItems()
        {
            return this.libraries.Values;
        }

        /// <summary>
        /// Runs lazily, so each library's selection is read while the caller iterates, not when
        /// this method is called.
        /// </summary>
        public IEnumerable<FBoxUpdateItem> EnumerateSelectedFBoxItems()
        {
            foreach (var lib in this.libraries.Values)
            {
                if (!lib.IsSelected)
                {
                    continue;
                }

                foreach (var fboxItem in lib.EnumerateFBoxUpdateItems())
                {
                    yield return fboxItem;
                }
            }
        }
    }

    public class LibraryItem : Item
    {
        private readonly Dictionary<string, FamilyItem> families = new Dictionary<string, FamilyItem>();

        public LibraryItem(string libraryName)
        {
            this.Name = libraryName;
        }

        public override void Add(FBoxUpdateItem fboxItem)
        {
            FamilyItem family;
            // Families are created on first use and keyed by the item's FamilyName.
            if (!this.families.TryGetValue(fboxItem.FamilyName, out family))
            {
                family = new FamilyItem(fboxItem.FamilyName);
                this.families.Add(family.Name, family);
            }

            family.Add(fboxItem);
        }

        public IEnumerable<FamilyItem> EnumerateFamilies()
        {
            return this.families.Values;
        }

        public override IEnumerable<FBoxUpdateItem> EnumerateFBoxUpdateItems()
        {
            // Flattens the items of every family in this library into one sequence.
            return this.families.Values.SelectMany(item => item.EnumerateFBoxUpdateItems());
        }
    }
}
