using System.Collections.Generic;
using System.Linq;

using ZALRIVO.PG5.Fupla.Services;

namespace ZALRIVO.PG5.Fupla.Libraries
{
    /// <summary>
    /// A pin or constant of an FBox type.
    /// </summary>
    public abstract class FBoxIo
    {
        protected FBoxIo(string label, NetworkMediaType type, bool stretched)
        {
            Label = label;
            Type = type;
            Stretched = stretched;
        }

        public string Label { get; internal set; }
        public NetworkMediaType Type { get; }

        /// <summary>
        /// A stretched I/O has a pin per stretch step (see FBoxType.GetIoLabelName).
        /// </summary>
        public bool Stretched { get; }

        internal FBoxIo Copy()
        {
            return (FBoxIo)MemberwiseClone();
        }
    }

    /// <summary>
    /// An input pin.
    /// </summary>
    public class FBoxInput : FBoxIo
    {
        internal FBoxInput(string label, NetworkMediaType type, bool stretched, bool edgeTriggered)
            : base(label, type, stretched)
        {
            EdgeTriggered = edgeTriggered;
        }

        public bool EdgeTriggered { get; }
    }

    /// <summary>
    /// An output pin.
    /// </summary>
    public class FBoxOutput : FBoxIo
    {
        internal FBoxOutput(string label, NetworkMediaType type, bool stretched, bool markedStatic)
            : base(label, type, stretched)
        {
            MarkedStatic = markedStatic;
        }

        public bool MarkedStatic { get; }
    }

    /// <summary>
    /// A constant of a box, given by a symbol of an accepted media. Constants with equal label,
    /// type and media are equal.
    /// </summary>
    public class FBoxConst : FBoxIo
    {
        internal FBoxConst(string label, NetworkMediaType type, IEnumerable<SymbolMediaType> acceptedMedia)
            : base(label, type, false)
        {
            AcceptedMedia = acceptedMedia.ToList().AsReadOnly();
        }

        public ICollection<SymbolMediaType> AcceptedMedia { get; }

        public override bool Equals(object obj)
        {
            var other = obj as FBoxConst;
            return other != null && other.Label == Label && other.Type == Type && other.AcceptedMedia.SequenceEqual(AcceptedMedia);
        }

        public override int GetHashCode()
        {
            return Label.GetHashCode();
        }
    }
}
