using System.Collections;

namespace ZALRIVO.PG5.Fupla.Services
{
    /// <summary>
    /// A list of connectable elements that can be enumerated without knowing their type.
    /// </summary>
    public interface IConnectableList
    {
        IEnumerable EnumerateElements();
    }
}
