using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.ProbeFileValues;

namespace ZALRIVO.PG5.Fupla.Libraries.Serialization
{
    /// <summary>
    /// Writes and reads the texts of an FBox type's parts: items separated by ';', of fields
    /// separated by ','. Numbers are invariant decimal, flags "1" or "0", enum values their names;
    /// in free texts '%', ',', ';', CR and LF are written '%' and two hex digits ("A,B": "A%2CB").
    /// <list type="bullet">
    /// <item>stretch: Minimum,Maximum,DefaultValue,Increment ("0,7,0,1")</item>
    /// <item>input: Label,Type,Stretched,EdgeTriggered ("X$,Binary,1,0"); output: Label,Type,Stretched,MarkedStatic</item>
    /// <item>constant: Label,Type,AcceptedMedia joined by '+',SymbolId ("K,Analog,Register+Constant,12")</item>
    /// <item>static: Label,UsedSymbolMediaType,SymbolId ("R,Register,0")</item>
    /// <item>adjust: Label,StaticIndex,Type,Text,DisplayFormat,FormatModifier,Range ("min:max", a side empty
    /// for no limit),InitValue (FBoxAdjust.FromValue text, empty for null),AlternateView (its display format,
    /// empty for none),SymbolName,SymbolComment (both empty for no default symbol);
    /// "R,2,X,Delay,Signed,None,0:100,5,,Dly,Delay time"</item>
    /// <item>predefined symbol: StaticLabel,Index,SymbolName,Comment ("R,1,Max,Upper limit")</item>
    /// </list>
    /// Each Format and Parse of a part are exact inverses. Unreadable items are skipped and given to badItem.
    /// </summary>
    public static class FBoxTypeParser
    {
        private static readonly CultureInfo _invariant = CultureInfo.InvariantCulture;

        public static string FormatStretch(Stretch stretch)
        {
            return join(new[] { stretch }, s => new object[] { s.Minimum, s.Maximum, s.DefaultValue, s.Increment });
        }

        internal static Stretch ParseStretch(string text, Action<string> badItem)
        {
            Stretch stretch = null;
            Func<string, byte> read = field => byte.Parse(field, NumberStyles.None, _invariant);
            split(text, 4, f => new Stretch(read(f[0]), read(f[1]), read(f[2]), read(f[3])), (s, i) => stretch = s, badItem);
            return stretch;
        }

        /// <summary>
        /// Writes constants with their symbol ids (0 for none).
        /// </summary>
        public static string FormatConsts(IEnumerable<Tuple<FBoxConst, int>> constants)
        {
            return join(constants, c => new object[] { Escape(c.Item1.Label), c.Item1.Type, String.Join("+", c.Item1.AcceptedMedia), c.Item2 });
        }

        /// <summary>
        /// Gives found each constant, its symbol id and its position.
        /// </summary>
        public static void ParseConsts(string text, Action<FBoxConst, int, int> found, Action<string> badItem = null)
        {
            split(text, 4, f => Tuple.Create(new FBoxConst(Unescape(f[0]), name<NetworkMediaType>(f[1]),
                    f[2].Split(new[] { '+' }, StringSplitOptions.RemoveEmptyEntries).Select(name<SymbolMediaType>).ToList()), number(f[3])),
                (c, index) => found(c.Item1, c.Item2, index), badItem);
        }

        /// <summary>
        /// Writes static variables with their symbol ids (0 for none).
        /// </summary>
        public static string FormatResources(IEnumerable<Tuple<FBoxVariable, int>> variables)
        {
            return join(variables, v => new object[] { Escape(v.Item1.Label), v.Item1.UsedSymbolMediaType, v.Item2 });
        }

        /// <summary>
        /// Gives found each static (an FBoxStatic without predefined symbols) and its symbol id.
        /// </summary>
        public static void ParseResources(string text, Action<FBoxVariable, int> found, Action<string> badItem = null)
        {
            split(text, 3, f => Tuple.Create(new FBoxStatic(Unescape(f[0]), name<SymbolMediaType>(f[1])), number(f[2])),
                (v, index) => found(v.Item1, v.Item2), badItem);
        }

        internal static string FormatPredefinedVariable(PredefinedSymbol symbol)
        {
            return join(new[] { symbol }, s => new object[] { Escape(s.ReferencedSymbolLabel), s.Index, Escape(s.SymbolName), Escape(s.Comment) });
        }

        /// <summary>
        /// Gives the type's static of the label the symbol, in place of the one of the same index;
        /// symbols of unknown statics are skipped.
        /// </summary>
        public static void ParsePredefinedVariable(string text, ref FBoxType fboxType, Action<string> badItem = null)
        {
            IList<FBoxStatic> statics = fboxType != null ? fboxType.Statics : new FBoxStatic[0];
            split(text, 4, f =>
                {
                    FBoxStatic resource = statics.FirstOrDefault(sta => sta.Label == Unescape(f[0]));
                    return Tuple.Create(resource, new PredefinedSymbol(resource, Unescape(f[2]), Unescape(f[3]), number(f[1])));
                },
                (symbol, index) => symbol.Item1?.SetPredefinedSymbol(symbol.Item2), badItem);
        }

        internal static string FormatIos(IEnumerable<FBoxIo> ios)
        {
            return join(ios, io => new object[]
            {
                Escape(io.Label), io.Type, flag(io.Stretched), flag(io is FBoxInput ? ((FBoxInput)io).EdgeTriggered : ((FBoxOutput)io).MarkedStatic)
            });
        }

        /// <param name="create">Makes an input or output of label, type, stretched and the last flag</param>
        internal static List<T> ParseIos<T>(string text, Func<string, NetworkMediaType, bool, bool, T> create, Action<string> badItem) where T : class
        {
            var ios = new List<T>();
            split(text, 4, f => create(Unescape(f[0]), name<NetworkMediaType>(f[1]), flag(f[2]), flag(f[3])), (io, i) => ios.Add(io), badItem);
            return ios;
        }

        internal static string FormatAdjusts(IEnumerable<FBoxAdjust> adjusts)
        {
            ConversionError error = ConversionError.NoError;
            Func<double, string> bound = value => double.IsInfinity(value) ? string.Empty : value.ToString("R", _invariant);
            return join(adjusts, a => new object[]
            {
                Escape(a.Label), a.StaticIndex, a.Type, Escape(a.Text), a.DisplayFormat, a.FormatModifier,
                bound(a.Range.Item1) + ":" + bound(a.Range.Item2),
                a.InitValue == null ? string.Empty : Escape(a.FromValue(a.InitValue, ref error)),
                a.AlternateView == null ? string.Empty : a.AlternateView.DisplayFormat.ToString(),
                a.DefaultSymbol == null ? string.Empty : Escape(a.DefaultSymbol.SymbolName),
                a.DefaultSymbol == null ? string.Empty : Escape(a.DefaultSymbol.Comment)
            });
        }

        internal static List<FBoxAdjust> ParseAdjusts(string text, Action<string> badItem)
        {
            var adjusts = new List<FBoxAdjust>();
            Func<string, double, double> bound = (field, none) => field.Length == 0 ? none : double.Parse(field, NumberStyles.Float, _invariant);
            split(text, 11, f =>
                {
                    string[] range = f[6].Split(':');
                    if (range.Length != 2)
                        return null;
                    var adjust = new FBoxAdjust(Unescape(f[0]), number(f[1]), name<AdjustType>(f[2]), Unescape(f[3]),
                        name<DisplayFormat>(f[4]), name<FormatModifier>(f[5]),
                        Tuple.Create(bound(range[0], double.NegativeInfinity), bound(range[1], double.PositiveInfinity)),
                        f[8].Length == 0 ? null : new AdjustView(name<DisplayFormat>(f[8])),
                        f[9].Length + f[10].Length == 0 ? null : new PredefinedSymbol(null, Unescape(f[9]), Unescape(f[10]), number(f[1])));
                    ConversionError error = ConversionError.NoError;
                    adjust.InitValue = f[7].Length == 0 ? null : adjust.ToValue(Unescape(f[7]), ref error);
                    return adjust;
                },
                (adjust, i) => adjusts.Add(adjust), badItem);
            return adjusts;
        }

        internal static string Escape(string text)
        {
            return text.Replace("%", "%25").Replace(",", "%2C").Replace(";", "%3B").Replace("\r", "%0D").Replace("\n", "%0A");
        }

        internal static string Unescape(string text)
        {
            return Uri.UnescapeDataString(text);
        }

        private static string join<T>(IEnumerable<T> items, Func<T, object[]> fields)
        {
            return String.Join(";", items.Select(item => String.Join(",", fields(item).Select(field => Convert.ToString(field, _invariant)))));
        }

        /// <summary>
        /// Gives found the value read from each item of fieldCount fields, and the item's
        /// position; items not read (null or a format error) go to badItem.
        /// </summary>
        private static void split<T>(string text, int fieldCount, Func<string[], T> read, Action<T, int> found, Action<string> badItem) where T : class
        {
            string[] items = String.IsNullOrEmpty(text) ? new string[0] : text.Split(';');
            for (int index = 0; index < items.Length; index++)
            {
                string[] fields = items[index].Split(',');
                T value = null;
                try
                {
                    value = fields.Length == fieldCount ? read(fields) : null;
                }
                catch (Exception e) when (e is FormatException || e is OverflowException)
                {
                }
                if (value != null)
                    found(value, index);
                else if (badItem != null)
                    badItem(items[index]);
            }
        }

        private static string flag(bool value)
        {
            return value ? "1" : "0";
        }

        private static bool flag(string text)
        {
            return text == "1" || (text == "0" ? false : throw new FormatException());
        }

        private static int number(string text)
        {
            return int.Parse(text, NumberStyles.AllowLeadingSign, _invariant);
        }

        private static T name<T>(string text) where T : struct
        {
            T value;
            return text.Length != 0 && char.IsLetter(text[0]) && Enum.TryParse(text, false, out value) ? value : throw new FormatException();
        }
    }
}
