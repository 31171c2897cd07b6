/*
 * Base for the update tree nodes: Add files an update item below a node, and
 * EnumerateFBoxUpdateItems returns every leaf beneath it.
 */
using System.Collections.Generic;

namespace ZALRIVO.PG5.Fupla.Application.FBoxProcess.Update
{
    public abstract class Item
    {
        public abstract void Add(FBoxUpdateItem fboxItem);
        public abstract IEnumerable<FBoxUpdateItem> EnumerateFBoxUpdateItems();

        public string Name { get; protected set; }
        public bool IsSelected { get; set; }
    }
}
