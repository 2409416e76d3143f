// Stand-in for the OfficeOpenXml library, which no package registry here serves: only the members
// that src/SXParser.cs calls, handing the real work (open the template, set values and formulas,
// save the .xlsx) to ClosedXML.
using System;
using System.Globalization;
using System.IO;
using ClosedXML.Excel;

namespace OfficeOpenXml
{
    public class ExcelPackage : IDisposable
    {
        private readonly FileInfo newFile;
        private XLWorkbook book;

        // The workbook is a copy of the template that is written to newFile on Save.
        public ExcelPackage(FileInfo newFile, FileInfo template)
        {
            this.newFile = newFile;
            book = new XLWorkbook(template.FullName);
            Workbook = new ExcelWorkbook(book);
        }

        public bool DebugMode { get; set; }

        public ExcelWorkbook Workbook { get; }

        public void Save()
        {
            book.SaveAs(newFile.FullName);
        }

        public void Dispose()
        {
            book?.Dispose();
            book = null;
        }
    }

    public class ExcelWorkbook
    {
        internal ExcelWorkbook(XLWorkbook book)
        {
            Worksheets = new ExcelWorksheets(book);
        }

        public ExcelWorksheets Worksheets { get; }
    }

    public class ExcelWorksheets
    {
        private readonly XLWorkbook book;

        internal ExcelWorksheets(XLWorkbook book)
        {
            this.book = book;
        }

        // Worksheets are numbered from 1.
        public ExcelWorksheet this[int position] => new ExcelWorksheet(book.Worksheet(position));
    }

    public class ExcelWorksheet
    {
        private readonly IXLWorksheet sheet;

        internal ExcelWorksheet(IXLWorksheet sheet)
        {
            this.sheet = sheet;
        }

        public ExcelCell Cell(int row, int col) => new ExcelCell(sheet.Cell(row, col));
    }

    public class ExcelCell
    {
        private readonly IXLCell cell;

        internal ExcelCell(IXLCell cell)
        {
            this.cell = cell;
        }

        // Text that reads as a number is stored as one, so the formulas over it can count it.
        public string Value
        {
            set
            {
                if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) && double.IsFinite(number))
                    cell.Value = number;
                else
                    cell.Value = value;
            }
        }

        // Set without the leading '='.
        public string Formula
        {
            set { cell.FormulaA1 = value; }
        }

        public string CellAddress => cell.Address.ToString();
    }
}

namespace OfficeOpenXml.Style
{
}
