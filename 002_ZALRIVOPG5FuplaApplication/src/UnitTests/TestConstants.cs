/*
 * Holds the relative folder path where tests find their data files.
 */
using System;

namespace ZALRIVO.PG5.Fupla.Application.UnitTests
{
  public class TestConstants
  {
    public const String MainTestsDirectory = @"FuplaApplication/UnitTests/TestData";
  }
}
