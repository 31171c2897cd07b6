using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using ZALRIVO.PG5.Fupla.Services.Helpers;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;
using ZALRIVO.PG5.Fupla.Services.Serialization;

namespace ZALRIVO.PG5.Fupla.Libraries.Serialization
{
    /// <summary>
    /// Writes an FBox type into the keys of a box section and reads it back; the section name is
    /// the macro name. Keys (texts of FBoxTypeParser): Fam (family, as is), Ver, Width, Title
    /// (display name), DefName, DefRef, Face (face text), FacePos, AccName, AccRef, Led, Kopla,
    /// DlRun (download in run compatible), Stretch, In, Out, C and S (constants and statics,
    /// symbol ids 0), Adj, Variables0, Variables1, ... (a predefined symbol each). A key holding
    /// the value of a new FBoxType is not written, a missing key reads as that value. Existing keys
    /// are overwritten; unreadable items are skipped and reported.
    /// </summary>
    public class FBoxTypeFormatter : IIniFormatter
    {
        private readonly IReportSender _reportSender;

        /// <param name="reportSender">Receives the reports of unreadable items; may be null</param>
        public FBoxTypeFormatter(IReportSender reportSender)
        {
            _reportSender = reportSender;
        }

        public void Serialize(object source, out string sectionName, Dictionary<string, string> keyValues, object context)
        {
            var type = source as FBoxType;
            sectionName = type != null ? type.MacroName : null;
            if (type == null)
                return;

            var empty = new FBoxType();
            Action<string, object, object> put = (key, value, defaultValue) =>
            {
                if (!value.Equals(defaultValue))
                    keyValues[key] = value is bool ? ((bool)value).GetString() : value.ToString();
            };
            put("Fam", type.Family, empty.Family);
            put("Ver", type.Version.ToString(), empty.Version.ToString());
            put("Width", type.Width.GetString(), empty.Width.GetString());
            put("Title", FBoxTypeParser.Escape(type.DisplayName), string.Empty);
            put("DefName", FBoxTypeParser.Escape(type.DefaultName), string.Empty);
            put("DefRef", FBoxTypeParser.Escape(type.DefaultReference), string.Empty);
            put("Face", FBoxTypeParser.Escape(type.FaceText.ToString()), string.Empty);
            put("FacePos", type.FacePosition, empty.FacePosition);
            put("AccName", type.AcceptName, empty.AcceptName);
            put("AccRef", type.AcceptReference, empty.AcceptReference);
            put("Led", type.HasLed, false);
            put("Kopla", type.Kopla, false);
            put("DlRun", type.DownloadInRunCompatible, false);
            put("Stretch", FBoxTypeParser.FormatStretch(type.StretchInfos), FBoxTypeParser.FormatStretch(empty.StretchInfos));
            put("In", FBoxTypeParser.FormatIos(type.Inputs), string.Empty);
            put("Out", FBoxTypeParser.FormatIos(type.Outputs), string.Empty);
            put("C", FBoxTypeParser.FormatConsts(type.Constants.Select(c => Tuple.Create(c, 0))), string.Empty);
            put("S", FBoxTypeParser.FormatResources(type.Statics.Select(s => Tuple.Create((FBoxVariable)s, 0))), string.Empty);
            put("Adj", FBoxTypeParser.FormatAdjusts(type.Adjusts), string.Empty);
            int number = 0;
            foreach (PredefinedSymbol symbol in type.Statics.SelectMany(s => s.PredefinedIndexedSymbols))
                keyValues["Variables" + (number++).GetString()] = FBoxTypeParser.FormatPredefinedVariable(symbol);
        }

        public void Deserialize(string sectionName, Dictionary<string, string> keyValues, object target, object context)
        {
            var type = target as FBoxType;
            if (type == null)
                return;

            var empty = new FBoxType();
            Func<string, Action<string>> bad = key => item =>
            {
                if (_reportSender != null)
                    _reportSender.ThrowReport(new FBoxTypeReport(sectionName, key, item));
            };
            type.MacroName = sectionName ?? string.Empty;
            type.Family = keyValues.GetString("Fam");
            type.Version = new FBoxVersion(keyValues.GetValue<int>("Ver"));
            type.Width = keyValues.GetValue<uint>("Width");
            type.DisplayName = FBoxTypeParser.Unescape(keyValues.GetString("Title"));
            type.DefaultName = FBoxTypeParser.Unescape(keyValues.GetString("DefName"));
            type.DefaultReference = FBoxTypeParser.Unescape(keyValues.GetString("DefRef"));
            type.FaceText = new FBoxText(FBoxTypeParser.Unescape(keyValues.GetString("Face")));
            type.FacePosition = keyValues.GetValue("FacePos", empty.FacePosition);
            type.AcceptName = keyValues.GetValue("AccName", empty.AcceptName);
            type.AcceptReference = keyValues.GetValue("AccRef", empty.AcceptReference);
            type.HasLed = keyValues.GetValue<bool>("Led");
            type.Kopla = keyValues.GetValue<bool>("Kopla");
            type.DownloadInRunCompatible = keyValues.GetValue<bool>("DlRun");
            type.StretchInfos = FBoxTypeParser.ParseStretch(keyValues.GetString("Stretch"), bad("Stretch")) ?? empty.StretchInfos;
            type.Inputs = FBoxTypeParser.ParseIos(keyValues.GetString("In"), (l, t, s, f) => new FBoxInput(l, t, s, f), bad("In"));
            type.Outputs = FBoxTypeParser.ParseIos(keyValues.GetString("Out"), (l, t, s, f) => new FBoxOutput(l, t, s, f), bad("Out"));
            type.Constants = new List<FBoxConst>();
            FBoxTypeParser.ParseConsts(keyValues.GetString("C"), (constant, symbolId, index) => type.Constants.Add(constant), bad("C"));
            type.Statics = new List<FBoxStatic>();
            FBoxTypeParser.ParseResources(keyValues.GetString("S"), (variable, symbolId) => type.Statics.Add((FBoxStatic)variable), bad("S"));
            type.Adjusts = FBoxTypeParser.ParseAdjusts(keyValues.GetString("Adj"), bad("Adj"));
            foreach (KeyValuePair<string, string> pair in keyValues.Where(p => Regex.IsMatch(p.Key, "^Variables[0-9]+$")))
                FBoxTypeParser.ParsePredefinedVariable(pair.Value, ref type, bad(pair.Key));
        }

        /// <summary>
        /// An item of a box section key that could not be read; its number is past those of the
        /// model's own reports (FuplaModelReportNumber).
        /// </summary>
        private sealed class FBoxTypeReport : Report
        {
            public FBoxTypeReport(string sectionName, string key, string item)
                : base(ReportSource.Model, 100, ReportLevel.Warning, sectionName, key, item)
            {
                LocalizedMessage = String.Format("[{0}] {1}: cannot read \"{2}\"", sectionName, key, item);
            }
        }
    }
}
