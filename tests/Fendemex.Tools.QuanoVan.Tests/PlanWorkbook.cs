using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fendemex.Tools.QuanoVan.Excel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace Fendemex.Tools.QuanoVan.Tests
{
    /// <summary>Builds test workbooks from small cell tables: each Put writes one row rightwards.</summary>
    public class PlanWorkbook
    {
        private readonly XSSFWorkbook _book = new XSSFWorkbook();
        private ISheet _sheet;

        public PlanWorkbook Sheet(string name)
        {
            _sheet = _book.GetSheet(name) ?? _book.CreateSheet(name);
            return this;
        }

        /// <summary>Writes the values from the given address to the right; null leaves a cell empty.</summary>
        public PlanWorkbook Put(string address, params object[] values)
        {
            var start = new CellReference(address);
            var row = _sheet.GetRow(start.Row) ?? _sheet.CreateRow(start.Row);
            for (var i = 0; i < values.Length; i++)
            {
                if (values[i] == null)
                    continue;
                var cell = row.GetCell(start.Col + i) ?? row.CreateCell(start.Col + i);
                if (values[i] is string)
                    cell.SetCellValue((string)values[i]);
                else
                    cell.SetCellValue(Convert.ToDouble(values[i]));
            }
            return this;
        }

        /// <summary>Defines a workbook-wide name for a cell of the current sheet.</summary>
        public PlanWorkbook Name(string name, string address)
        {
            var definedName = _book.CreateName();
            definedName.NameName = name;
            definedName.RefersToFormula = string.Format("'{0}'!{1}", _sheet.SheetName, new CellReference(address).FormatAsString());
            return this;
        }

        public string Save(string path)
        {
            using (var stream = File.Create(path))
                _book.Write(stream);
            return path;
        }
    }

    /// <summary>The conversion as the main window runs it for one sheet, and its output read back.</summary>
    public static class Conversion
    {
        public static UnifiedFloriFormat Parse(string inputFile, string sheetName, string version)
        {
            string[,] sheetContent;
            using (var excel = new ExcelWrapper())
            {
                excel.Open(inputFile);
                sheetContent = excel.SheetToValueArray(sheetName, 16384, 16384, false);
            }
            var parser = ParserFactory.GetParserFor(inputFile, sheetContent, version);
            parser.SheetData = sheetContent;
            parser.InputFileName = inputFile;
            return parser.Parse();
        }

        /// <summary>Converts one sheet into the folder of the input and returns the written files by name.</summary>
        public static Dictionary<string, List<Dictionary<string, string>>> Run(string inputFile, string sheetName, string version)
        {
            var uff = Parse(inputFile, sheetName, version);
            var outputFile = Path.Combine(Path.GetDirectoryName(inputFile), sheetName) + ".xlsx";
            GeneratorFactory.GetGeneratorFor(outputFile, uff).Generate(outputFile);
            return Directory.GetFiles(Path.GetDirectoryName(inputFile), "*_*_" + sheetName + ".xlsx")
                .ToDictionary(Path.GetFileName, ReadOutput);
        }

        /// <summary>
        /// One entry per row below the three header rows, keyed by the header rows joined with '/'
        /// (e.g. "Profile_1/Type"); the end marker row has the key "E1/E2/E3" only.
        /// </summary>
        public static List<Dictionary<string, string>> ReadOutput(string path)
        {
            IWorkbook book;
            using (var stream = File.OpenRead(path))
                book = new XSSFWorkbook(stream);
            var sheet = book.GetSheetAt(0);
            Func<int, int, string> text = (r, c) =>
            {
                var cell = sheet.GetRow(r)?.GetCell(c);
                return cell == null ? "" : cell.StringCellValue;
            };
            var width = sheet.GetRow(0).LastCellNum;
            var headers = Enumerable.Range(0, width)
                .Select(c => string.Join("/", new[] { text(0, c), text(1, c), text(2, c) }.Where(h => h != "")))
                .ToList();
            var rows = new List<Dictionary<string, string>>();
            for (var r = 3; r <= sheet.LastRowNum && text(r, 0) != ""; r++)
            {
                var row = new Dictionary<string, string>();
                for (var c = 0; c < width; c++)
                    if (headers[c] != "" && text(r, c) != "")
                        row[headers[c]] = text(r, c);
                rows.Add(row);
            }
            return rows;
        }
    }
}
