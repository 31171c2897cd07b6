using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ZALRIVO.PG5.Fupla.Libraries
{
    /// <summary>
    /// The definition of an FBox macro. A library holds one per macro, each box of a diagram its
    /// own deep clone. A new type is empty; Serialization.FBoxTypeFormatter.Deserialize fills it.
    /// </summary>
    public class FBoxType
    {
        public FBoxType()
        {
            MacroName = DisplayName = DefaultName = DefaultReference = Family = string.Empty;
            FaceText = new FBoxText(string.Empty);
            StretchInfos = new Stretch(0, 0, 0, 1);
            Inputs = new List<FBoxInput>();
            Outputs = new List<FBoxOutput>();
            Constants = new List<FBoxConst>();
            Statics = new List<FBoxStatic>();
            Adjusts = new List<FBoxAdjust>();
        }

        public string MacroName { get; internal set; }
        public FBoxVersion Version { get; internal set; }
        public string DisplayName { get; internal set; }
        public string DefaultName { get; internal set; }
        public string DefaultReference { get; internal set; }

        /// <summary>
        /// The file name of the macro's family.
        /// </summary>
        public string Family { get; set; }

        public uint Width { get; internal set; }
        public FBoxText FaceText { get; internal set; }
        public FacePosition FacePosition { get; internal set; }
        public AcceptValues AcceptName { get; internal set; }
        public AcceptValues AcceptReference { get; internal set; }
        public bool HasLed { get; internal set; }
        public bool Kopla { get; internal set; }
        public bool DownloadInRunCompatible { get; internal set; }

        /// <summary>
        /// Never null.
        /// </summary>
        public Stretch StretchInfos { get; internal set; }

        public bool Stretchable { get { return StretchInfos.Maximum > StretchInfos.Minimum; } }
        public IList<FBoxInput> Inputs { get; internal set; }
        public IList<FBoxOutput> Outputs { get; internal set; }
        public IList<FBoxConst> Constants { get; internal set; }
        public IList<FBoxStatic> Statics { get; internal set; }
        public IList<FBoxAdjust> Adjusts { get; internal set; }
        public int AdjustCount { get { return Adjusts.Count; } }

        /// <summary>
        /// A deep copy: its pins, statics, adjusts and stretch are copies.
        /// </summary>
        public object Clone()
        {
            var copy = (FBoxType)MemberwiseClone();
            copy.StretchInfos = new Stretch(StretchInfos);
            copy.Inputs = Inputs.Select(io => (FBoxInput)io.Copy()).ToList();
            copy.Outputs = Outputs.Select(io => (FBoxOutput)io.Copy()).ToList();
            copy.Constants = Constants.Select(io => (FBoxConst)io.Copy()).ToList();
            copy.Statics = Statics.Select(sta => (FBoxStatic)sta.Clone()).ToList();
            copy.Adjusts = Adjusts.Select(adj => new FBoxAdjust(adj)).ToList();
            return copy;
        }

        /// <param name="stretchPlusOne">A box's stretch value plus one: the pin count of a stretched I/O</param>
        public uint GetHeight(uint stretchPlusOne)
        {
            return GetLabelPos(stretchPlusOne, (uint)Constants.Count);
        }

        /// <summary>
        /// The Y offset from the box's top of the label of constant index, in rows under the pins.
        /// Rows are 2 apart when a pin has a label, else 1; pins start at 3 on a Kopla box (one
        /// row) or under a LED or face text with labelled pins, else at 1.
        /// </summary>
        public uint GetLabelPos(uint stretchPlusOne, uint index)
        {
            uint step = Inputs.Cast<FBoxIo>().Concat(Outputs).Any(io => io.Label.Length != 0) ? 2u : 1u;
            uint first = Kopla || (step == 2u && (HasLed || FaceText.HasText)) ? 3u : 1u;
            Func<IEnumerable<FBoxIo>, uint> pins = ios => (uint)ios.Sum(io => io.Stretched ? stretchPlusOne : 1u);
            return first + ((Kopla ? 1u : Math.Max(pins(Inputs), pins(Outputs))) + index) * step;
        }

        /// <summary>
        /// Types hold no picture: gives an empty name and leaves x, y, w and h unchanged.
        /// </summary>
        public string GetBitmapFileName(ref int x, ref int y, ref int w, ref int h)
        {
            return string.Empty;
        }

        /// <summary>
        /// True for a static of this label (case ignored) with no predefined symbol, in the static or an adjust.
        /// </summary>
        public bool IsUserDefinableStaticVariable(string label)
        {
            Func<string, bool> same = other => String.Equals(other, label, StringComparison.OrdinalIgnoreCase);
            return Statics.Any(sta => same(sta.Label) && !sta.PredefinedIndexedSymbols.Any()) &&
                !Adjusts.Any(adj => same(adj.Label) && adj.HasPredefinedSymbol());
        }

        /// <summary>
        /// Takes the translated texts of the library's type: display, default and face texts, the
        /// labels of I/Os at the same place with the same media (set in place, so connection points
        /// see them) and the texts of adjusts with the same label and static index.
        /// </summary>
        public void UpdateTextsFrom(FBoxType libraryType)
        {
            DisplayName = libraryType.DisplayName;
            DefaultName = libraryType.DefaultName;
            DefaultReference = libraryType.DefaultReference;
            FaceText = libraryType.FaceText;
            updateLabels(Inputs, libraryType.Inputs);
            updateLabels(Outputs, libraryType.Outputs);
            updateLabels(Constants, libraryType.Constants);
            foreach (FBoxAdjust adjust in Adjusts)
            {
                FBoxAdjust source = libraryType.Adjusts.FirstOrDefault(adj => adj.Label == adjust.Label && adj.StaticIndex == adjust.StaticIndex);
                if (source != null)
                    adjust.Text = source.Text;
            }
        }

        private static void updateLabels<T>(IList<T> ios, IList<T> sources) where T : FBoxIo
        {
            for (int i = 0; i < ios.Count && i < sources.Count; i++)
            {
                if (ios[i].Type == sources[i].Type)
                    ios[i].Label = sources[i].Label;
            }
        }

        /// <summary>
        /// The name of pin stretchIndex of an I/O: a stretched I/O's label with the index in place
        /// of its '$' or after it, as many digits as maxStretch ("X$": "X0" to "X7", or "X00" to "X15").
        /// A pin without a label keeps an empty name.
        /// </summary>
        public static string GetIoLabelName(FBoxIo io, int maxStretch, int stretchIndex)
        {
            if (!io.Stretched || io.Label.Length == 0)
                return io.Label;
            string number = stretchIndex.ToString(CultureInfo.InvariantCulture).PadLeft(Math.Max(maxStretch, 0).ToString().Length, '0');
            int dollar = io.Label.IndexOf('$');
            return dollar < 0 ? io.Label + number : io.Label.Remove(dollar, 1).Insert(dollar, number);
        }
    }

    /// <summary>
    /// A text shown on a box.
    /// </summary>
    public sealed class FBoxText
    {
        private readonly string _text;

        internal FBoxText(string text)
        {
            _text = text;
        }

        public bool HasText { get { return _text.Length != 0; } }

        public override string ToString()
        {
            return _text;
        }
    }

    /// <summary>
    /// The version number of a macro.
    /// </summary>
    public struct FBoxVersion
    {
        private readonly int _value;

        internal FBoxVersion(int value)
        {
            _value = value;
        }

        public int ToInt()
        {
            return _value;
        }

        public static explicit operator int(FBoxVersion version)
        {
            return version._value;
        }

        public override string ToString()
        {
            return _value.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// The stretch values of a type, Minimum to Maximum by Increment; equal stretches have these
    /// three equal (a diagram keeps each box's own stretch value in DefaultValue).
    /// </summary>
    public class Stretch
    {
        internal Stretch(byte minimum, byte maximum, byte defaultValue, byte increment)
        {
            Minimum = minimum;
            Maximum = maximum;
            DefaultValue = defaultValue;
            Increment = increment;
        }

        public Stretch(Stretch source)
            : this(source.Minimum, source.Maximum, source.DefaultValue, source.Increment)
        {
        }

        public byte Minimum { get; }
        public byte Maximum { get; }
        public byte Increment { get; }
        public byte DefaultValue { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as Stretch;
            return other != null && other.Minimum == Minimum && other.Maximum == Maximum && other.Increment == Increment;
        }

        public override int GetHashCode()
        {
            return Maximum;
        }
    }

    /// <summary>
    /// Whether a box takes a user defined name or reference.
    /// </summary>
    public enum AcceptValues
    {
        None,
        Optional,
        Required
    }

    /// <summary>
    /// Where a box's face text is drawn.
    /// </summary>
    public enum FacePosition
    {
        Top,
        Middle,
        Bottom
    }
}
