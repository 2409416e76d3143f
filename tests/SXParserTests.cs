using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ClosedXML.Excel;
using Xunit;

namespace CSParser.Tests
{
    // One class, so that the tests, which share the console and the current directory, run in turn.
    public class SXParserTests : IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory("csparser").FullName;

        public SXParserTests()
        {
            // The build copies Templates/ beside the program, and the program looks for it in the
            // current directory.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        // Starts the program through its own entry point and returns what it printed.
        private static string Run(params string[] args)
        {
            StringWriter printed = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(printed);
            try
            {
                Assembly.Load("csparser").EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(console);
            }
            return printed.ToString();
        }

        private string Order(string xml)
        {
            string path = Path.Combine(dir, "order.xml");
            File.WriteAllText(path, xml);
            return path;
        }

        [Fact]
        public void FewerThanTwoArgumentsPrintUsage()
        {
            Assert.Equal("Usage: csparser <XML input file fullpath> <XLSX output file fullpath>" + Environment.NewLine, Run(dir));
        }

        [Fact]
        public void OrderFillsTheTemplate()
        {
            string output = Path.Combine(dir, "out", "pedido.xlsx");
            // A folder named temp beside the output holds the user's own file of the same name.
            string userFile = Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "out", "temp")).FullName, "pedido.xlsx");
            File.WriteAllText(userFile, "keep");
            string[] tempFolders = Directory.GetDirectories(Path.GetTempPath(), "csparser*");
            Assert.Equal("", Run(Order(@"<pedido>
  <cliente nome=""Maria Souza"" cpfcnpj=""123.456.789-00"" telefone=""11 5555-0000"" endereco=""Rua A, 10""/>
  <datas emissao=""2026-12-14"" entrega=""2026-12-20""/>
  <vendedor nome=""João""/>
  <item codigo=""A1"" descricao=""Parafuso"" quantidade=""10"" unitario=""0.5""/>
  <ITEM CODIGO=""B2"" DESCRICAO=""Porca"" QUANTIDADE=""4"" UNITARIO=""1.25""/>
  <item codigo=""C3"" descricao=""Arruela"" quantidade=""2"" unitario=""3""/>
</pedido>"), output));

            using XLWorkbook book = new XLWorkbook(output);
            IXLWorksheet sheet = book.Worksheet(1);
            Assert.Equal(new XLCellValue[] { "Maria Souza", "123.456.789-00", "11 5555-0000", "Rua A, 10", "2026-12-14", "2026-12-20", "João" },
                new[] { "C3", "C4", "C5", "C6", "E3", "E5", "C8" }.Select(address => sheet.Cell(address).Value));
            Assert.Equal(new XLCellValue[] { "A1", "Parafuso", 10, 0.5, "B2", "Porca", 4, 1.25, "C3", "Arruela", 2, 3 },
                sheet.Range("B11:E13").Cells().Select(cell => cell.Value));
            Assert.Equal("PRODUCT(D11,E11)", sheet.Cell("F11").FormulaA1);
            Assert.Equal("SUM(F11:F14)", sheet.Cell("F8").FormulaA1);
            book.RecalculateAllFormulas();
            Assert.Equal(16.0, sheet.Cell("F8").GetDouble());
            Assert.Equal("keep", File.ReadAllText(userFile));
            Assert.Equal(tempFolders, Directory.GetDirectories(Path.GetTempPath(), "csparser*"));
        }

        [Fact]
        public void FaultsArePrintedAsErrors()
        {
            // Malformed XML: the cells read before the fault are saved, the total is not written.
            string output = Path.Combine(dir, "broken.xlsx");
            Assert.StartsWith("ERROR: ", Run(Order(@"<pedido><cliente nome=""Maria""/><item codigo=""A1""></pedido>"), output));
            using (XLWorkbook book = new XLWorkbook(output))
            {
                Assert.Equal("Maria", book.Worksheet(1).Cell("C3").GetText());
                Assert.Equal("A1", book.Worksheet(1).Cell("B11").GetText());
                Assert.False(book.Worksheet(1).Cell("F8").HasFormula);
            }

            // An input that does not exist: nothing is written.
            string missing = Path.Combine(dir, "missing.xlsx");
            Assert.StartsWith("ERROR: ", Run(Path.Combine(dir, "none.xml"), missing));
            Assert.False(File.Exists(missing));

            // No Templates/ in the current directory: nothing is written.
            Directory.SetCurrentDirectory(dir);
            Assert.StartsWith("ERROR: ", Run(Order("<pedido/>"), missing));
            Assert.False(File.Exists(missing));
        }
    }
}
