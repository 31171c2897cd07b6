/*
 * Loads the diagram named by the first argument through the model service and prints any reports
 * the service raises to standard error. It walks the file's blocks, the pages looked up by each
 * block's id and the boxes on each page, then lists the symbols the file uses. With a second
 * argument it runs a find over every field kind and prints each hit. It then saves a copy next to
 * the input, and the exit code tells whether loading and saving succeeded.
 */
using System;
using System.IO;
using System.Linq;

using ZALRIVO.PG5.Fupla.Application.Helpers;
using ZALRIVO.PG5.Fupla.Libraries;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;

namespace ZALRIVO.PG5.Fupla.Example
{
    /// <summary>
    /// Loads a diagram, prints its blocks and pages with their content and used symbols, and saves
    /// it under a new name (name.copy.fup). Given a text too, lists the places where the
    /// application's find helper finds it.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exit code 2 marks a usage error, kept apart from 1, which means a load or save
            // failure.
            if (args.Length != 1 && args.Length != 2)
            {
                Console.Error.WriteLine("usage: FuplaExample <diagram.fup> [text]");
                return 2;
            }

            var service = new FuplaModelServiceWrapper();
            // The handler is subscribed before Load, so reports raised while loading are printed
            // too.
            service.NewReport += report => Console.Error.WriteLine("report: {0} ({1})", report.LocalizedMessage, report.FileName);

            FuplaFile file = service.Load<FuplaFile>(args[0]);
            if (file == null)
            {
                Console.Error.WriteLine("{0} is not a diagram", args[0]);
                return 1;
            }

            foreach (FuplaBlock block in file.EnumerateChildElements<FuplaBlock>())
            {
                Console.WriteLine("Block {0} ({1})", block.Name, block.Type);
                foreach (FuplaPage page in file.EnumerateElements<FuplaPage>(block.Id))
                {
                    Console.WriteLine("  Page {0}: {1} boxes, {2} lines, {3} networks",
                        page.DisplayName,
                        page.EnumerateElements<FBox>().Count(),
                        page.EnumerateElements<Line>().Count(),
                        page.EnumerateElements<Network>().Count());
                    foreach (FBox fbox in page.EnumerateElements<FBox>())
                    {
                        Console.WriteLine("    FBox {0} at ({1},{2})", fbox.Name, fbox.Position.X, fbox.Position.Y);
                    }
                }
            }
            foreach (SymbolInfo symbol in file.EnumerateUsedSymbols())
            {
                Console.WriteLine("Symbol {0} {1} {2}", symbol.Name, symbol.Type, symbol.AddressExpression);
            }

            if (args.Length == 2)
            {
                var finder = new FindHelper(file, new LibraryManager());
                // Every FindIn value is switched on, so the search covers all field kinds. The
                // options and the search string must be set before FindInFile runs.
                foreach (FindOptions.FindIn field in Enum.GetValues(typeof(FindOptions.FindIn)))
                {
                    finder.Options.SetFindInState(field, true);
                }
                finder.Options.SearchString = args[1];
                finder.FindInFile();
                // Hits are pulled one at a time until GetNextResult returns null.
                for (HitPosition hit = finder.GetNextResult(); hit != null; hit = finder.GetNextResult())
                {
                    Console.WriteLine("Found in {0} ({1}): {2}", BlockHelper.GetPositionDescription(file, hit.FieldPos.FuplaId),
                        hit.FieldPos.Pos, hit.Value);
                }
            }

            // ChangeExtension replaces only the last extension. "plant.fup" becomes
            // "plant.copy.fup", and a name with no extension gets ".copy.fup" appended.
            string copy = Path.ChangeExtension(args[0], ".copy.fup");
            bool saved = service.SaveAs(file, copy);
            Console.WriteLine(saved ? "Saved as {0}" : "Could not save {0}", copy);
            // Reaching this line means loading succeeded, so 0 here depends only on whether the
            // save succeeded.
            return saved ? 0 : 1;
        }
    }
}
