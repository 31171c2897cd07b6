/*
 * Groups one family's update items by FBox type name. It creates an FBoxTypeItem the first time a
 * type name appears and forwards each item to it. Type names use the dictionary's default
 * case-sensitive comparison, so names that differ only in case form separate groups.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZALRIVO.PG5.Fupla.Application.FBoxProcess.Update
{
    public class FamilyItem : Item
    {
        private readonly Dictionary<string, FBoxTypeItem> fboxTypes = new Dictionary<string, FBoxTypeItem>();

        public FamilyItem(string familyName)
        {
            this.Name = familyName;
        }

        public override void Add(FBoxUpdateItem fboxItem)
        {
            FBoxTypeItem fboxTypeItem;
            // A null FBoxTypeName makes this lookup throw.
            if (!this.fboxTypes.TryGetValue(fboxItem.FBoxTypeName, out fboxTypeItem))
            {
                fboxTypeItem = new FBoxTypeItem(fboxItem.FBoxTypeName);
                this.fboxTypes.Add(fboxTypeItem.Name, fboxTypeItem);
            }

            fboxTypeItem.Add(fboxItem);
        }

        public IEnumerable<FBoxTypeItem> EnumerateFBoxTypes()
        {
            return this.fboxTypes.Values;
        }

        public override IEnumerable<FBoxUpdateItem> EnumerateFBoxUpdateItems()
        {
            return this.fboxTypes.Values.SelectMany(item => item.EnumerateFBoxUpdateItems());
        }
    }
}
