/*
 * Groups the FBoxUpdateItem instances that share one FBox type name and keeps them in insertion
 * order. EnumerateFBoxes returns the internal list itself, while EnumerateFBoxUpdateItems flattens
 * each child through its own enumeration.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZALRIVO.PG5.Fupla.Application.FBoxProcess.Update
{
    public class FBoxTypeItem : Item
    {
        private readonly List<FBoxUpdateItem> fboxes = new List<FBoxUpdateItem>();

        public FBoxTypeItem(string fboxTypeName)
        {
            this.Name = fboxTypeName;
        }

        public override void Add(FBoxUpdateItem fboxItem)
        {
            this.fboxes.Add(fboxItem);
        }

        public IEnumerable<FBoxUpdateItem> EnumerateFBoxes()
        {
            return this.fboxes;
        }

        public override IEnumerable<FBoxUpdateItem> EnumerateFBoxUpdateItems()
        {
            return this.fboxes.SelectMany(item => item.EnumerateFBoxUpdateItems());
        }
    }
}
