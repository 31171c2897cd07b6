/*
 * Checks whether any function box in a container already has a given name by reading each box's
 * name property through the property-container interface.
 */
using System;

using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;

namespace ZALRIVO.PG5.Fupla.Model.Helpers
{
    public class RulesCheckHelper
    {
        public static bool IsExistingFBoxName(IFuplaContainer container, string fboxName)
        {
            return findValue<FBox>(container, CorePropertyTag.Name, 0, fboxName);
        }

        private static bool findValue<T>(IFuplaContainer container, CorePropertyTag searchedProperty, int searchedItemId, object value)
        {
            foreach (T element in container.EnumerateElements<T>())
            {
                IPropertyContainer pc = element as IPropertyContainer;
                if (pc != null)
                {
                    // Elements that are not property containers are skipped. A null property value
                    // never matches, and string values compare case-sensitively through Equals.
                    object result = pc.GetPropertyValue(searchedProperty, (ItemId)searchedItemId);
                    if (result != null && result.Equals(value))
                        return true;
                }
            }
            return false;
        }
    }
}
