// Stand-in for the Excel application. Excel is a host program that cannot run here; this small
// replacement does the work that ExcelWrapper asks of it on real .xlsx/.xls files through NPOI:
// it opens workbooks into memory, reads cell values, defined names and used ranges, and writes
// new .xlsx workbooks. Only the members that ExcelWrapper calls are there.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public bool Visible { get; set; }
        public bool DisplayAlerts { get; set; }
        public bool ScreenUpdating { get; set; }
        public Workbooks Workbooks { get; } = new WorkbookCollection();

        /// <summary>There is no process to end: workbooks live in memory only.</summary>
        public void Quit()
        {
        }
    }

    public class WorkbookCollection : Workbooks
    {
        private readonly List<Workbook> _workbooks = new List<Workbook>();

        /// <summary>
        /// This stub ignores the template argument and always starts a new .xlsx workbook with one
        /// sheet named "Sheet1"; Excel can build the workbook from a template.
        /// </summary>
        public Workbook Add(object template)
        {
            var book = new XSSFWorkbook();
            book.CreateSheet("Sheet1");
            return Keep(new Workbook(book));
        }

        public Workbook Open(string fileName, object updateLinks, object readOnly, object format, object password,
            object writeResPassword, object ignoreReadOnlyRecommended, object origin, object delimiter, object editable,
            object notify, object converter, object addToMru, object local, object corruptLoad)
        {
            // Read into memory first, so an open workbook does not keep the file locked.
            using (var stream = new MemoryStream(File.ReadAllBytes(fileName)))
                return Keep(new Workbook(WorkbookFactory.Create(stream)));
        }

        private Workbook Keep(Workbook workbook)
        {
            _workbooks.Add(workbook);
            return workbook;
        }

        public IEnumerator GetEnumerator()
        {
            return _workbooks.GetEnumerator();
        }
    }

    public class Workbook
    {
        internal IWorkbook Book { get; private set; }

        public Workbook(IWorkbook book)
        {
            Book = book;
        }

        public Sheets Sheets
        {
            get { return new SheetCollection(this); }
        }

        /// <summary>
        /// This stub uses only the file name and writes the workbook in the format it already has,
        /// while Excel saves in the given fileFormat.
        /// </summary>
        public void SaveAs(object filename, object fileFormat, object password, object writeResPassword,
            object readOnlyRecommended, object createBackup, object accessMode, object conflictResolution,
            object addToMru, object textCodepage, object textVisualLayout, object local)
        {
            using (var stream = File.Create((string)filename))
                Book.Write(stream);
        }

        /// <summary>
        /// No argument is used and nothing is saved here; Excel saves first when saveChanges is
        /// true.
        /// </summary>
        public void Close(object saveChanges, object filename, object routeWorkbook)
        {
            Book = null;
        }
    }

    public class SheetCollection : Sheets
    {
        private readonly List<Worksheet> _sheets = new List<Worksheet>();

        public SheetCollection(Workbook workbook)
        {
            for (var i = 0; i < workbook.Book.NumberOfSheets; i++)
                _sheets.Add(new Worksheet(workbook.Book, workbook.Book.GetSheetAt(i)));
        }

        /// <summary>A sheet name or a 1-based number; an unknown sheet throws.</summary>
        public object this[object index]
        {
            get
            {
                var sheet = index is string
                    ? _sheets.FirstOrDefault(s => string.Equals(s.Name, (string)index, StringComparison.OrdinalIgnoreCase))
                    : _sheets.ElementAtOrDefault(Convert.ToInt32(index) - 1);
                if (sheet == null)
                    throw new ArgumentException(string.Format("Sheet '{0}' not found", index));
                return sheet;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _sheets.GetEnumerator();
        }
    }

    public class Worksheet
    {
        private static readonly Regex Address = new Regex(@"^\$?[A-Za-z]{1,3}\$?\d+$");

        internal IWorkbook Book { get; private set; }
        internal ISheet Sheet { get; private set; }

        public Worksheet(IWorkbook book, ISheet sheet)
        {
            Book = book;
            Sheet = sheet;
        }

        public string Name
        {
            get { return Sheet.SheetName; }
        }

        /// <summary>Range[cell1] or Range[cell1, cell2], as Excel's parameterized property.</summary>
        public RangeAccessor Range
        {
            get { return new RangeAccessor(this); }
        }

        public Range Cells
        {
            get { return new CellRange(this, 1, 1, 1048576, 16384); }
        }

        /// <summary>From the first to the last used row and column; an empty sheet gives A1.</summary>
        public Range UsedRange
        {
            get
            {
                var rows = Enumerable.Range(Sheet.FirstRowNum, Sheet.LastRowNum - Sheet.FirstRowNum + 1)
                    .Select(r => Sheet.GetRow(r)).Where(r => r != null && r.LastCellNum > 0).ToList();
                if (rows.Count == 0)
                    return new CellRange(this, 1, 1, 1, 1);
                int firstColumn = rows.Min(r => r.FirstCellNum), lastColumn = rows.Max(r => r.LastCellNum) - 1;
                int firstRow = rows.First().RowNum, lastRow = rows.Last().RowNum;
                return new CellRange(this, firstRow + 1, firstColumn + 1, lastRow - firstRow + 1, lastColumn - firstColumn + 1);
            }
        }

        /// <summary>
        /// An A1 address, or a defined name (workbook-wide or of this sheet) that refers to cells of
        /// this sheet; anything else throws, as Excel does.
        /// </summary>
        internal CellRange Resolve(object cell)
        {
            if (cell is CellRange)
                return (CellRange)cell;
            var text = (string)cell;
            // This stub matches only a single-cell address here, so "A1:B2", which Excel accepts,
            // is looked up as a name and throws.
            if (Address.IsMatch(text))
            {
                var reference = new CellReference(text.Replace("$", ""));
                return new CellRange(this, reference.Row + 1, reference.Col + 1, 1, 1);
            }
            var sheetIndex = Book.GetSheetIndex(Sheet);
            var name = Enumerable.Range(0, Book.NumberOfNames).Select(i => Book.GetNameAt(i))
                .Where(n => string.Equals(n.NameName, text, StringComparison.OrdinalIgnoreCase))
                .OrderBy(n => n.SheetIndex == sheetIndex ? 0 : 1)
                .FirstOrDefault(n => n.SheetIndex == sheetIndex || n.SheetIndex < 0);
            if (name == null)
                throw new ArgumentException(string.Format("Name '{0}' not found", text));
            var corners = name.RefersToFormula.Split(':').Select(part => new CellReference(part)).ToList();
            var sheetName = corners[0].SheetName;
            if (!string.Equals(sheetName, Name, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException(string.Format("Name '{0}' refers to sheet '{1}'", text, sheetName));
            var first = new CellRange(this, corners[0].Row + 1, corners[0].Col + 1, 1, 1);
            var last = new CellRange(this, corners.Last().Row + 1, corners.Last().Col + 1, 1, 1);
            return CellRange.Between(first, last);
        }
    }

    public class RangeAccessor
    {
        private readonly Worksheet _sheet;

        public RangeAccessor(Worksheet sheet)
        {
            _sheet = sheet;
        }

        public Range this[object cell1, object cell2 = null]
        {
            get
            {
                var first = _sheet.Resolve(cell1);
                return cell2 == null ? first : CellRange.Between(first, _sheet.Resolve(cell2));
            }
        }
    }

    public class CellRange : Range
    {
        private readonly Worksheet _sheet;
        private readonly int _rows, _columns, _count;

        public CellRange(Worksheet sheet, int row, int column, int rows, int columns, int count = -1)
        {
            _sheet = sheet;
            Row = row;
            Column = column;
            _rows = rows;
            _columns = columns;
            _count = count;
        }

        /// <summary>The rectangle spanned by the top-left corners of two ranges.</summary>
        internal static CellRange Between(CellRange a, CellRange b)
        {
            int top = Math.Min(a.Row, b.Row), left = Math.Min(a.Column, b.Column);
            return new CellRange(a._sheet, top, left, Math.Max(a.Row, b.Row) - top + 1, Math.Max(a.Column, b.Column) - left + 1);
        }

        public int Row { get; private set; }
        public int Column { get; private set; }
        public int Count { get { return _count < 0 ? _rows * _columns : _count; } }
        public Range Rows { get { return new CellRange(_sheet, Row, Column, _rows, _columns, _rows); } }
        public Range Columns { get { return new CellRange(_sheet, Row, Column, _rows, _columns, _columns); } }

        public object this[object rowIndex, object columnIndex]
        {
            get { return new CellRange(_sheet, Row + Convert.ToInt32(rowIndex) - 1, Column + Convert.ToInt32(columnIndex) - 1, 1, 1); }
            // Setting a value through this indexer throws in this stub; Excel allows it.
            set { throw new NotSupportedException(); }
        }

        /// <summary>Only "@" (text) is used: every cell of the range gets a text format.</summary>
        public object NumberFormat
        {
            // Reading the format throws here, while Excel returns it.
            get { throw new NotSupportedException(); }
            set
            {
                // The new style replaces each cell's whole style, so fonts and borders are lost;
                // Excel changes only the number format.
                var style = _sheet.Book.CreateCellStyle();
                style.DataFormat = _sheet.Book.CreateDataFormat().GetFormat((string)value);
                foreach (var cell in AllCells(true))
                    cell.CellStyle = style;
            }
        }

        public Range get_Resize(object rowSize, object columnSize)
        {
            return new CellRange(_sheet, Row, Column, Convert.ToInt32(rowSize), Convert.ToInt32(columnSize));
        }

        /// <summary>A 1-based object[,]; a single cell gives its value alone, as Excel does.</summary>
        public object get_Value(object rangeValueDataType)
        {
            if (_rows == 1 && _columns == 1)
                return ValueOf(GetCell(Row, Column, false));
            var values = (object[,])Array.CreateInstance(typeof(object), new[] { _rows, _columns }, new[] { 1, 1 });
            for (var r = 1; r <= _rows; r++)
                for (var c = 1; c <= _columns; c++)
                    values[r, c] = ValueOf(GetCell(Row + r - 1, Column + c - 1, false));
            return values;
        }

        /// <summary>Writes a 0-based object[,] from the top-left cell on.</summary>
        public void set_Value(object rangeValueDataType, object p1)
        {
            var values = (object[,])p1;
            for (var r = 0; r < Math.Min(_rows, values.GetLength(0)); r++)
                for (var c = 0; c < Math.Min(_columns, values.GetLength(1)); c++)
                {
                    var value = values[r, c];
                    if (value == null)
                        continue;
                    var cell = GetCell(Row + r, Column + c, true);
                    if (value is double)
                        cell.SetCellValue((double)value);
                    else if (value is bool)
                        cell.SetCellValue((bool)value);
                    else if (value is DateTime)
                        cell.SetCellValue((DateTime)value);
                    else
                        cell.SetCellValue(Convert.ToString(value));
                }
        }

        public IEnumerator GetEnumerator()
        {
            throw new NotSupportedException();
        }

        private IEnumerable<ICell> AllCells(bool create)
        {
            for (var r = Row; r < Row + _rows; r++)
                for (var c = Column; c < Column + _columns; c++)
                    yield return GetCell(r, c, create);
        }

        private ICell GetCell(int row, int column, bool create)
        {
            var sheetRow = _sheet.Sheet.GetRow(row - 1) ?? (create ? _sheet.Sheet.CreateRow(row - 1) : null);
            if (sheetRow == null)
                return null;
            return sheetRow.GetCell(column - 1) ?? (create ? sheetRow.CreateCell(column - 1) : null);
        }

        private static object ValueOf(ICell cell)
        {
            if (cell == null)
                return null;
            var type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
            switch (type)
            {
                case CellType.Numeric:
                    if (DateUtil.IsCellDateFormatted(cell))
                        return cell.DateCellValue;
                    return cell.NumericCellValue;
                case CellType.String:
                    return cell.StringCellValue;
                case CellType.Boolean:
                    return cell.BooleanCellValue;
                // This stub returns null for error cells as for blank ones, while Excel returns an
                // error code.
                default:
                    return null;
            }
        }
    }
}
