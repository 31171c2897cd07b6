/*
 * Builds the test data folder paths by joining SolutionDirectory with fixed relative folders; the
 * symbols folder lies inside the main one.
 */
using System.IO;

namespace ZALRIVO.PG5.Fupla.Model.UnitTests
{
	public class TestConstants
	{
		static string SolutionDirectory
		{
			get { return string.Empty; }
		}

		public static string MainTestsDirectory
		{
			get { return Path.Combine(SolutionDirectory, @"FuplaModel/UnitTests/TestData"); }
		}

		public static string SymbolsTestsDirectory
		{
			get { return Path.Combine(SolutionDirectory, @"FuplaModel/UnitTests/TestData/Symbols"); }
		}
	}
}
