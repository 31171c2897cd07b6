/*
 * Unit tests that drive the model's loaders, INI reader, value helpers, rectangle math, adjust
 * conversions and FBox type formatter with small inputs, then check the results and any reports
 * raised. The fixture is itself the report sender handed to the loaders and the formatter, so
 * every report lands in _reports. ClearReports empties that list before each test, so a test's
 * assertions on the reports see only its own run. Tests that need files write temporary copies and
 * delete them again, one of them in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NUnit.Framework;
using ZALRIVO.PG5.Fupla.Libraries;
using ZALRIVO.PG5.Fupla.Libraries.Serialization;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.Core.Reports;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.Helpers;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;
using ZALRIVO.PG5.Fupla.Services.Serialization;

namespace ZALRIVO.PG5.Fupla.Model.UnitTests
{
	/// <summary>
	/// The rules and error paths the model jobs rest on: file checks, probe lines, section values, the INI reader,
	/// value texts, rectangles, adjust values and FBox type sections.
	/// </summary>
	[TestFixture]
	public class RulesTests : IReportSender
	{
		/// <summary>
		/// Collects every report passed to ThrowReport during one test; Single() and IsEmpty checks
		/// on it rely on ClearReports having run first.
		/// </summary>
		readonly List<Report> _reports = new List<Report>();

		public void ThrowReport(Report report)
		{
			_reports.Add(report);
		}

		/// <summary>
		/// NUnit runs this before each test, so a report left by one test cannot make another
		/// test's count of reports fail.
		/// </summary>
		[SetUp]
		public void ClearReports()
		{
			_reports.Clear();
		}

		/// <summary>
		/// Records what the INI reader hands to a visitor, one string per call.
		/// </summary>
		class RecordingVisitor : IIniFileVisitor
		{
			/// <summary>
			/// Entries are kept in call order, and the INI test compares the whole list, so order
			/// matters.
			/// </summary>
			public readonly List<string> Calls = new List<string>();
			public void VisitBegin(string fileName) { Calls.Add("begin"); }
			/// <summary>
			/// A section becomes one entry: its name in brackets, then key-&gt;value pairs joined
			/// by "|". For example, section K 12 with key K 1 and value " x " gives "...|K 1-&gt; x
			/// ", which keeps the value's spaces visible.
			/// </summary>
			public void VisitSection(string section, Dictionary<string, string> keyValues) { Calls.Add("[" + section + "]" + string.Join("|", keyValues.Select(kv => kv.Key + "->" + kv.Value))); }
			public void VisitTextLine(string line) { Calls.Add("text:" + line); }
			public void VisitEnd() { Calls.Add("end"); }
			/// <summary>
			/// True, so lines that the reader hands over as text also show up in Calls, as the
			/// expected list in the INI test requires.
			/// </summary>
			public bool VisitTextLines { get { return true; } }
		}

		/// <summary>
		/// Source of the copy that the load test gives a .txt extension.
		/// </summary>
		static readonly string BadValuesFile = Path.Combine(TestConstants.MainTestsDirectory, "JobsBadValues.fup");

		[Test]
		public void Load_UnknownExtensionOrMissingFile_GivesNull()
		{
			// Same content as a loadable file; only the extension differs.
			string text = Path.Combine(Path.GetTempPath(), "JobsBadValues.txt");
			File.Copy(BadValuesFile, text, true);
			try
			{
				// The service returns null for the wrong extension and for a missing file, and the
				// wrapper returns null for a missing file, without throwing.
				Assert.IsNull(FuplaModelService.LoadFuplaFile(text, this));
				Assert.IsNull(FuplaModelService.LoadFuplaFile(Path.Combine(TestConstants.MainTestsDirectory, "JobsMissing.fup"), this));
				Assert.IsNull(new FuplaModelServiceWrapper().Load(Path.Combine(TestConstants.MainTestsDirectory, "JobsMissing.fup")));
			}
			finally
			{
				// Runs even when an assertion fails, so the copy never stays behind.
				File.Delete(text);
			}
		}

		[Test]
		public void LoadProbeFile_BadProbeLine_ReportedAsProbeDefinition()
		{
			FuplaFile file = FuplaModelService.LoadFuplaFile(Path.Combine(TestConstants.MainTestsDirectory, "Probes/Probes1.fup"), this);
			string probes = Path.Combine(Path.GetTempPath(), "JobsBadProbe.prb");
			// A probe file whose only probe list is "1,2,3;", which the loader must reject and
			// report.
			File.WriteAllText(probes, "[JobsBadProbe]\nPOSITION=1_0\n[PROBE__BL_1_0]\nProbeList=1,2,3;\n");
			ProbeFileInfos infos;
			FuplaModelService.LoadProbeFile(probes, file, out infos, this);
			// Deleted before the assertion, so a failing check does not leave the file in the temp
			// folder.
			File.Delete(probes);

			// Exactly one report is expected, and its message carries the rejected list text.
			Assert.AreEqual("Invalid probe definition: 1,2,3", _reports.Single().LocalizedMessage);
		}

		[Test]
		public void IniFile_SectionsKeysAndTextLines()
		{
			var visitor = new RecordingVisitor();
			// The input holds text lines before any section, a text line (//END) between sections,
			// a value that contains "=", a key and value padded with spaces, and an empty value.
			new IniFile(ReaderType.String, "//IF:0\n1\tLocal\tA=B\n[K 12]\nPredefIndexedVars=LBL_3=42\n K 1 = x \n//END\n[PAGE]\nName=\n", 0, null).Accept(visitor);

			// The expected calls show the rules: //END arrives as a text line and ends section K
			// 12 before PAGE opens. A value keeps everything after the first "=" (LBL_3=42). The
			// key " K 1 " is trimmed while the value " x " is not. Name= gives an empty value.
			CollectionAssert.AreEqual(new[] { "begin", "text://IF:0", "text:1\tLocal\tA=B", "[K 12]PredefIndexedVars->LBL_3=42|K 1-> x ",
			                                  "text://END", "[PAGE]Name->", "end" }, visitor.Calls);
		}

		[Test]
		public void IniFileDataHelper_ValuesReadBackAsWritten()
		{
			// Each value is written with a GetString helper and read back with GetValue; Bad holds
			// text that is not an int.
			var keyValues = new Dictionary<string, string> {
				{ "P", new Point(3, -4).GetString() }, { "T", PageType.GroupSubtitle.GetString() }, { "U", 16777215u.GetString() },
				{ "B", true.GetString() }, { "M", IniFileDataHelper.GetString(true, IniFileDataHelper.BooleanFormatStyle.MiniEditor) }, { "Bad", "x" } };

			Assert.AreEqual(new Point(3, -4), keyValues.GetValue<Point>("P"));
			Assert.AreEqual(PageType.GroupSubtitle, keyValues.GetValue("T", PageType.General));
			Assert.AreEqual(16777215u, keyValues.GetValue<uint>("U"));
			Assert.IsTrue(keyValues.GetValue<bool>("B") && keyValues.GetValue<bool>("M"));
			// A value that does not parse gives the default 7, just as a missing key does, instead
			// of throwing.
			Assert.AreEqual(7, keyValues.GetValue("Bad", 7));
			Assert.AreEqual(7, keyValues.GetValue("Missing", 7));
		}

		[Test]
		public void Rect_IntersectUnionContains()
		{
			// The results show Rect as x, y, width, height: this one spans 0..4 on both axes.
			var rect = new Rect(0, 0, 4, 4);
			// The other rect spans x 4..7, so the only overlap is the edge x=4. This gives a
			// zero-width rect (4,1,0,2), not a null one.
			Assert.AreEqual(new Rect(4, 1, 0, 2), rect.IntersectRect(new Rect(4, 1, 3, 2)));
			Assert.AreEqual(new Rect(2, 2, 2, 2), rect.IntersectRect(new Rect(2, 2, 5, 5)));
			// No overlap at all gives a rect for which IsNull() is true.
			Assert.IsTrue(rect.IntersectRect(new Rect(5, 5, 1, 1)).IsNull());

			// The first UnionRect result is not stored, yet the second call returns a rect
			// covering both added rects. So UnionRect updates union itself, and Rect.Empty adds
			// nothing: (2,3,1,1) plus (5,0,1,1) gives x 2..6, y 0..4.
			Rect union = Rect.Empty;
			union.UnionRect(new Rect(2, 3, 1, 1));
			Assert.AreEqual(new Rect(2, 0, 4, 4), union.UnionRect(new Rect(5, 0, 1, 1)));

			// (4,4) is the far corner: it is on the border, so ContainsIncludingBorder is true
			// while Contains is false.
			Assert.IsTrue(rect.ContainsIncludingBorder(new Point(4, 4)) && !rect.Contains(new Point(4, 4)));
			Assert.IsFalse(rect.ContainsIncludingBorder(new Point(5, 4)));
			// A zero-width rect still holds its border end (3,5).
			Assert.IsTrue(new Rect(3, 0, 0, 5).ContainsIncludingBorder(new Point(3, 5)));
		}

		[Test]
		public void FBoxAdjust_FromValueToValue_ConversionErrors()
		{
			var type = new FBoxType();
			// Adj holds three adjust definitions split by ";" with fields split by ",". The first
			// has range 0:100 and init value 5, the second uses Hex format and the third
			// FloatingPoint.
			new FBoxTypeFormatter(null).Deserialize("T", new Dictionary<string, string> {
				{ "Adj", "R,2,X,Delay,Signed,None,0:100,5,,,;H,0,X,Mask,Signed,Hex,:,,,,;F,0,X,Gain,FloatingPoint,None,:,,,," } }, type, null);
			FBoxAdjust delay = type.Adjusts[0], mask = type.Adjusts[1], gain = type.Adjusts[2];

			// error is shared by ref across calls, and it must still be NoError after all the
			// successful conversions.
			var error = ConversionError.NoError;
			Assert.AreEqual(5, delay.InitValue);
			Assert.AreEqual("42", delay.FromValue(42, ref error));
			Assert.AreEqual("0x000000FF", mask.FromValue(255, ref error));
			// 0xFFFFFFFF read through the signed Hex adjust comes back as -1.
			Assert.AreEqual(-1, mask.ToValue("0xFFFFFFFF", ref error));
			Assert.AreEqual("0.1", gain.FromValue(0.1f, ref error));
			Assert.AreEqual(ConversionError.NoError, error);

			// A failed conversion returns an empty string and sets error. Text that is no number
			// gives InvalidText, 200 against range 0:100 gives OutOfRange, and a plain object
			// gives InvalidValue.
			Assert.AreEqual(string.Empty, delay.FromValue("abc", ref error));
			Assert.AreEqual(ConversionError.InvalidText, error);
			delay.ToValue("200", ref error);
			Assert.AreEqual(ConversionError.OutOfRange, error);
			Assert.AreEqual(string.Empty, delay.FromValue(new object(), ref error));
			Assert.AreEqual(ConversionError.InvalidValue, error);
		}

		[Test]
		public void FBoxTypeFormatter_SectionReadsBackAsWritten()
		{
			// %2C and %3B encode the "," and ";" that separate fields. The test checks both the
			// decoded texts and that Serialize writes the encoded forms back.
			var section = new Dictionary<string, string> {
				{ "Title", "A%2CB" }, { "Ver", "3" }, { "Led", "1" }, { "FacePos", "Middle" }, { "Stretch", "0,7,2,1" },
				{ "In", "X$,Binary,1,0;E,Analog,0,1" }, { "Out", "Q,Binary,0,1" }, { "C", "K,Analog,Register+Constant,0" },
				{ "S", "R,Register,0" }, { "Adj", "R,1,Sp,Limit,S8,None,:,a%2Cb,,Max,Upper" }, { "Variables0", "R,1,Max,Upper%3B limit" } };
			// The formatter reports to this fixture, so any problem while reading or writing fails
			// the IsEmpty check at the end.
			var formatter = new FBoxTypeFormatter(this);
			var type = new FBoxType();
			formatter.Deserialize("PUMP", section, type, null);
			string name;
			var written = new Dictionary<string, string>();
			formatter.Serialize(type, out name, written, null);

			Assert.AreEqual("PUMP", name);
			Assert.AreEqual("A,B", type.DisplayName);
			Assert.AreEqual("a,b", type.Adjusts.Single().InitValue);
			Assert.AreEqual("Upper; limit", type.Statics.Single().PredefinedIndexedSymbols.Single().Comment);
			// The written section must hold exactly the given keys and values, in any order.
			CollectionAssert.AreEquivalent(section, written);
			Assert.IsEmpty(_reports);
		}
	}
}
