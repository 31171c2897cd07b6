using System;
using System.Globalization;

using ZALRIVO.PG5.Fupla.Services.ProbeFileValues;

namespace ZALRIVO.PG5.Fupla.Libraries
{
    /// <summary>
    /// An adjust: a value of a box that the user sets.
    /// </summary>
    public interface IFBoxAdjust
    {
        AdjustType Type { get; }
        bool HasPredefinedSymbol();
    }

    /// <summary>
    /// The definition of an adjust: the value of element StaticIndex of the static Label. Its
    /// DisplayFormat gives the kind of value and its text (invariant culture): BINARY a bool ("0",
    /// "1"); Signed an int, LongInteger a long (decimal, or with the Hex modifier "0x" and 8 or 16
    /// hexadecimal digits; both are read); FloatingPoint a float (shortest text giving it back);
    /// S8 a string (the text itself).
    /// </summary>
    public class FBoxAdjust : IFBoxAdjust
    {
        private static readonly CultureInfo _invariant = CultureInfo.InvariantCulture;

        internal FBoxAdjust(string label, int staticIndex, AdjustType type, string text, DisplayFormat displayFormat,
            FormatModifier formatModifier, Tuple<double, double> range, AdjustView alternateView, PredefinedSymbol defaultSymbol)
        {
            Label = label;
            StaticIndex = staticIndex;
            Type = type;
            Text = text;
            DisplayFormat = displayFormat;
            FormatModifier = formatModifier;
            Range = range;
            AlternateView = alternateView;
            DefaultSymbol = defaultSymbol;
        }

        internal FBoxAdjust(FBoxAdjust source)
            : this(source.Label, source.StaticIndex, source.Type, source.Text, source.DisplayFormat, source.FormatModifier, source.Range,
                source.AlternateView != null ? new AdjustView(source.AlternateView.DisplayFormat) : null, source.DefaultSymbol)
        {
            InitValue = source.InitValue;
        }

        public string Label { get; }
        public int StaticIndex { get; }
        public AdjustType Type { get; }

        /// <summary>
        /// The adjust's title.
        /// </summary>
        public string Text { get; internal set; }

        public DisplayFormat DisplayFormat { get; set; }
        public FormatModifier FormatModifier { get; }

        /// <summary>
        /// The allowed numbers (minimum, maximum), bounds included; an infinite bound is no limit.
        /// </summary>
        public Tuple<double, double> Range { get; }

        /// <summary>
        /// A second view of the value, or null.
        /// </summary>
        public AdjustView AlternateView { get; }

        /// <summary>
        /// The symbol proposed for the static element, or null.
        /// </summary>
        public PredefinedSymbol DefaultSymbol { get; }

        public object InitValue { get; set; }

        public bool HasPredefinedSymbol()
        {
            return DefaultSymbol != null && DefaultSymbol.SymbolName.Length != 0;
        }

        /// <summary>
        /// The text of a value; a value that is not a string is read from its invariant text.
        /// Empty, with InvalidText (string) or InvalidValue, when it is no value of the kind.
        /// </summary>
        public string FromValue(object rawValue, ref ConversionError error)
        {
            object value = ToValue(rawValue as string ?? Convert.ToString(rawValue, _invariant), ref error);
            if (value == null && !(rawValue is string))
                error = ConversionError.InvalidValue;
            if (value is bool)
                return (bool)value ? "1" : "0";
            if (value is float)
                return ((float)value).ToString("R", _invariant);
            if (FormatModifier == FormatModifier.Hex && (value is int || value is long))
                return "0x" + (value is int ? ((int)value).ToString("X8") : ((long)value).ToString("X16"));
            return Convert.ToString(value, _invariant);
        }

        /// <summary>
        /// The value of a text; null, with InvalidText, when it is no value of the kind. A number
        /// out of Range is given with OutOfRange.
        /// </summary>
        public object ToValue(string text, ref ConversionError error)
        {
            object value = parse(text);
            if (value == null)
                error = ConversionError.InvalidText;
            else if (!(value is bool || value is string) && !(Convert.ToDouble(value) >= Range.Item1 && Convert.ToDouble(value) <= Range.Item2))
                error = ConversionError.OutOfRange;
            return value;
        }

        private object parse(string text)
        {
            if (text == null || DisplayFormat == DisplayFormat.S8)
                return text;
            text = text.Trim();
            bool flag;
            float real;
            long whole;
            bool hex = text.StartsWith("0x", StringComparison.OrdinalIgnoreCase);
            switch (DisplayFormat)
            {
                case DisplayFormat.BINARY:
                    return text == "1" || text == "0" ? text == "1" : bool.TryParse(text, out flag) ? (object)flag : null;
                case DisplayFormat.FloatingPoint:
                    return float.TryParse(text, NumberStyles.Float, _invariant, out real) ? (object)real : null;
                default:
                    if (!long.TryParse(hex ? text.Substring(2) : text, hex ? NumberStyles.AllowHexSpecifier : NumberStyles.AllowLeadingSign, _invariant, out whole))
                        return null;
                    if (DisplayFormat != DisplayFormat.Signed)
                        return whole;
                    if (hex && (whole & ~0xFFFFFFFFL) == 0)
                        return unchecked((int)whole);
                    return whole >= int.MinValue && whole <= int.MaxValue ? (object)(int)whole : null;
            }
        }
    }

    /// <summary>
    /// The kind of an adjust: X an adjustable value, Sp a set point, Text a line without value.
    /// </summary>
    public enum AdjustType
    {
        X,
        Sp,
        Text
    }

    /// <summary>
    /// Why FBoxAdjust.FromValue or ToValue failed.
    /// </summary>
    public enum ConversionError
    {
        NoError,
        InvalidText,
        InvalidValue,
        OutOfRange
    }

    /// <summary>
    /// How a whole number adjust is written.
    /// </summary>
    public enum FormatModifier
    {
        None,
        Hex
    }

    /// <summary>
    /// A second view of an adjust's value.
    /// </summary>
    public class AdjustView
    {
        internal AdjustView(DisplayFormat displayFormat)
        {
            DisplayFormat = displayFormat;
        }

        public DisplayFormat DisplayFormat { get; set; }
    }
}
