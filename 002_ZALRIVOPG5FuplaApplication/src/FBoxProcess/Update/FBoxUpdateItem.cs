/*
 * Describes one FBox instance found during an update scan: where its type comes from, which macro
 * and version it uses, what it would become, and how its type compared. It is the leaf of the Item
 * tree, so it yields itself when enumerated and refuses children. After an update, SetUpdatedState
 * records the replacement instance id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using ZALRIVO.PG5.Fupla.Application.Helpers;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Services;

namespace ZALRIVO.PG5.Fupla.Application.FBoxProcess.Update
{
    public class FBoxUpdateItem : Item
    {
        public FBoxUpdateItem(ItemUpdateStatus updateStatus, FBoxTypeComparisonStatus comparisonStatus, string libraryName, string libraryPath, string familyName, string familyFileName, string fboxTypeName, string contextInfo, FuplaId fboxInstanceId, MacroId fboxMacroId, string macroName, string macroVersion, string newMacroName, string newMacroVersion)
        {
            UpdateStatus = updateStatus;
            TypeComparisonStatus = comparisonStatus;
            LibraryName = libraryName;
            LibraryPath = libraryPath;
            FamilyName = familyName;
            FamilyFileName = familyFileName;
            FBoxTypeName = fboxTypeName;
            ContextInfo = contextInfo;
            FBoxInstanceId = fboxInstanceId;
            FBoxMacroId = fboxMacroId;
            MacroName = macroName;
            MacroVersion = macroVersion;
            NewMacroName = newMacroName;
            NewMacroVersion = newMacroVersion;
        }

        public ItemUpdateStatus UpdateStatus { get; private set; }
        public FBoxTypeComparisonStatus TypeComparisonStatus { get; private set; }
        public string LibraryName { get; private set; }
        public string LibraryPath { get; private set; }
        public string FamilyName { get; private set; }
        public string FamilyFileName { get; private set; }
        public string FBoxTypeName { get; private set; }
        public FuplaId FBoxInstanceId { get; private set; }
        public MacroId FBoxMacroId { get; private set; }
        public string MacroName { get; private set; }
        public string MacroVersion { get; private set; }
        public string NewMacroName { get; private set; }
        public string NewMacroVersion { get; private set; }
        public string ContextInfo { get; private set; }

        /// <summary>
        /// Only NoError counts as success, and every other status makes this true.
        /// </summary>
        public bool HasError
        {
            get
            {
                return this.UpdateStatus != ItemUpdateStatus.NoError;
            }
        }

        /// <summary>
        /// Stays false from construction until SetUpdatedState is called, and nothing resets it.
        /// </summary>
        public bool IsUpdated
        {
            get;
            private set;
        }

        /// <summary>
        /// Builds a readable, comma-separated list of the set comparison flags by testing every
        /// enum member against TypeComparisonStatus and translating each member name. Members come
        /// in ascending value order, so with two flags set the result is the first translation,
        /// then ", ", then the second. With no flag set, the result is an empty string.
        /// </summary>
        public string TypeComparisonList
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                foreach (FBoxTypeComparisonStatus status in System.Enum.GetValues(this.TypeComparisonStatus.GetType()))
                {
                    // HasFlag is true for a zero-valued member, so None is excluded explicitly.
                    if (status != FBoxTypeComparisonStatus.None && this.TypeComparisonStatus.HasFlag(status))
                    {
                        if (sb.Length == 0)
                        {
                            sb.Append(FuplaAppTranslationHelper.GetTranslation(status.ToString()));
                        }
                        else
                        {
                            sb.AppendFormat(", {0}", FuplaAppTranslationHelper.GetTranslation(status.ToString()));
                        }
                    }
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// A leaf holds no children, so adding one always throws NotSupportedException.
        /// </summary>
        public override void Add(FBoxUpdateItem fboxItem)
        {
            throw new System.NotSupportedException();
        }

        public override IEnumerable<FBoxUpdateItem> EnumerateFBoxUpdateItems()
        {
            yield return this;
        }

        /// <summary>
        /// Overwrites FBoxInstanceId with the given id, so the earlier instance id is no longer
        /// kept on this item, and marks the item as updated.
        /// </summary>
        public void SetUpdatedState(FuplaId newFBoxId)
        {
            this.FBoxInstanceId = newFBoxId;
            this.IsUpdated = true;
        }
    }
}
