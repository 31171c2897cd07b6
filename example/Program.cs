using System;
using System.IO;
using System.Linq;

using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;

namespace ZALRIVO.PG5.Fupla.Example
{
    /// <summary>
    /// Loads a diagram, prints its blocks and pages with their content and used symbols, and saves
    /// it under a new name (name.copy.fup).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: FuplaExample <diagram.fup>");
                return 2;
            }

            var service = new FuplaModelServiceWrapper();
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

            string copy = Path.ChangeExtension(args[0], ".copy.fup");
            bool saved = service.SaveAs(file, copy);
            Console.WriteLine(saved ? "Saved as {0}" : "Could not save {0}", copy);
            return saved ? 0 : 1;
        }
    }
}
