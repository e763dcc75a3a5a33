using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;
using _Application = Microsoft.Office.Interop.Excel.Application;

namespace Fendemex.Tools.QuanoVan.Excel
{
    /// <summary>
    /// Keeps one hidden spreadsheet application and one workbook alive between calls; Open or
    /// Create must be called first, and Dispose quits the application.
    /// </summary>
    public class ExcelWrapper : IDisposable
    {
        private _Application _application;
        private Workbook _workBook;

        /// <summary>
        /// Open an existing excel file read only
        /// </summary>
        /// <param name="fileName">the name of the file to open</param>
        public void Open(string fileName)
        {
            try
            {
                // Alerts and screen updates are off so the hidden instance never waits on a dialog
                // nobody can see.
                _application = new _Application {Visible = false, DisplayAlerts = false, ScreenUpdating = false};
                // The third argument opens the file read only; the skipped second argument keeps
                // its default.
                _workBook = _application.Workbooks.Open(fileName, Type.Missing, true);
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Exception: {0} closing excel", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Create a new excel file
        /// </summary>
        public void Create()
        {
            try
            {
                _application = new _Application {Visible = false, DisplayAlerts = false, ScreenUpdating = false};
                // The worksheet template creates a workbook with a single worksheet, so sheet 1
                // exists for ValueArrayToSheet.
                _workBook = _application.Workbooks.Add(XlWBATemplate.xlWBATWorksheet);
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Exception: {0} closing excel", ex.Message);
                throw;
            }
        }

        public void SaveAs(string fileName)
        {
            // The access mode leaves the workbook's sharing unchanged; every other option keeps
            // its default.
            _workBook.SaveAs(fileName, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
        }

        /// <summary>
        /// Close the excel file
        /// </summary>
        public void Close()
        {
            // After Close the wrapper cannot be reopened, because Dispose runs only once and
            // clears both references.
            Dispose();
        }

        /// <summary>
        /// Get the list of the names of all present sheets
        /// </summary>
        public List<string> SheetNames
        {
            get
            {
                try
                {
                    var sheets = _workBook.Sheets;
                    // Iterating as Worksheet throws if the workbook holds a chart sheet, since the
                    // cast is applied to every sheet.
                    var result = (from Worksheet curSheet in sheets select curSheet.Name).ToList();
                    sheets = null;
                    return result;
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("Exception: {0} getting the excel sheet names", ex.Message);
                    throw;
                }
            }
        }

        public struct resolvedName
        {
            public string name;
            public ExcelPosition pos;
            public string posStr;
        }

        public resolvedName ResolveName(string sheetName, string name)
        {
            // An unknown sheet name throws here, outside the try, so the caller sees that error.
            var sheet = (Worksheet) _workBook.Sheets[sheetName];
            Range range = null;
            resolvedName result;
            result.name = null;
            result.posStr = null;
            result.pos = null;
            // A name that does not resolve on this sheet is not an error: the result keeps a null
            // pos and posStr.
            try
            {
                range = sheet.Range[name];
                result.pos = new ExcelPosition(range.Column, range.Row);
                // Builds the cell address, so column 3 and row 7 give the column letters followed
                // by 7.
                result.posStr = ExcelPosition.GetExcelColumnName(range.Column) + range.Row;
            }
            catch (Exception)
            {
                result.name = null;
            }
            // Only the resolved range is released; the worksheet reference is left to the garbage
            // collector. Only COM objects can be released; the Excel stand-in's ranges are not.
            if (range != null && Marshal.IsComObject(range)) Marshal.FinalReleaseComObject(range);
            return result;
        }

        public Dictionary<string, resolvedName> ResolveNames(string sheetName, string[] names)
        {
            Dictionary<string, resolvedName> result = new Dictionary<string, resolvedName>();
            foreach (var name in names)
            {
                // Later duplicates in names overwrite earlier entries with the same result.
                result[name] = ResolveName(sheetName, name);

            }
            return result;
        }

        public Dictionary<string, resolvedName> ResolveNames(string[] names)
        {
            Dictionary<string, resolvedName> result = new Dictionary<string, resolvedName>();
            foreach (var name in names)
            {
                // Sheets are tried in workbook order and the first sheet where the name resolves
                // wins; names found nowhere are left out of the result.
                foreach (var sheetName in SheetNames)
                {
                    try
                    {
                        var r = ResolveName(sheetName, name);
                        if (r.pos != null)
                        {
                            result[name] = r;
                            break;
                        }
                    }
                    catch { }
                }
            }
            return result;
        }

        /// <summary>
        /// Get the content of a excel sheet.
        /// </summary>
        /// <param name="sheetName">The name of the sheet to retrieve</param>
        /// <param name="maxRows">Maximal number of rows to read (Default: 16384)</param>
        /// <param name="maxColumns">Maximal number of columns to read (Default: 16384)</param>
        /// <param name="trim">Cut of empty rows or columns at the end of the sheet (Default:false)</param>
        /// <param name="trimRow">The row to look for empty cells for trim (Default:1)</param>
        /// <param name="trimColumn">The column to look for emptied cells for trim (Default:1)</param>
        /// <returns></returns>
        public string[,] SheetToValueArray(string sheetName, int maxRows = 16384, int maxColumns = 16384, bool trim = false, int trimRow = 1, int trimColumn = 1)
        {
            try
            {
                var sheet = (Worksheet) _workBook.Sheets[sheetName];
                // The used range may start below row 1 or right of column 1, so result indexes
                // count from its corner, not from the sheet origin.
                var rowCount = sheet.UsedRange.Rows.Count;
                var columnCount = sheet.UsedRange.Columns.Count;
                Range range;
                if ((rowCount > maxRows) || (columnCount > maxColumns))
                {
                    if (rowCount > maxRows) rowCount = maxRows;
                    if (columnCount > maxColumns) columnCount = maxColumns;
                    // Resize keeps the top-left corner of the used range and cuts the extra rows
                    // and columns.
                    range = sheet.UsedRange.get_Resize(rowCount, columnCount);
                }
                else
                {
                    range = sheet.UsedRange;
                }
                // A multi-cell range yields a 1-based object array, index 0 unused; a single used
                // cell (or an empty sheet) returns its value alone, which is put in such an array.
                var value = range.get_Value(XlRangeValueDataType.xlRangeValueDefault);
                var values = value as object[,];
                if (values == null)
                {
                    values = (object[,]) Array.CreateInstance(typeof(object), new[] { 1, 1 }, new[] { 1, 1 });
                    values[1, 1] = value;
                }
                if (Marshal.IsComObject(range)) Marshal.FinalReleaseComObject(range);
                range = null;
                var valueY = values.GetUpperBound(0);
                var valueX = values.GetUpperBound(1);
                int retY, retX;
                if (trim)
                {
                    retY = valueY;
                    // Trimming looks only at trimColumn: rows are dropped from the bottom while
                    // that column is empty, even if other cells in the row hold data.
                    while ((retY > 0) && (values[retY, trimColumn] == null))
                    {
                        retY--;
                    }
                    retX = valueX;
                    // Columns are likewise dropped from the right while trimRow is empty.
                    while ((retX > 0) && (values[trimRow, retX] == null))
                    {
                        retX--;
                    }
                }
                else
                {
                    retY = valueY;
                    retX = valueX;
                }
                // The result keeps the 1-based layout: row 0 and column 0 stay null, so 3 rows and
                // 2 columns give a 4 by 3 array.
                var result = new string[retY + 1, retX + 1];
                for (var r = 1; r <= retY; r++)
                {
                    for (var c = 1; c <= retX; c++)
                    {
                        // Empty cells become empty strings here.
                        result[r, c] = Convert.ToString(values[r, c]);
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Exception: {0} getting the excel value array", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Get the content of a excel sheet.
        /// </summary>
        /// <param name="sheet">The number of the sheet to retrieve, beginning with 1</param>
        /// <param name="maxRows">Maximal number of rows to read (Default: 1000)</param>
        /// <param name="maxColumns">Maximal number of columns to read (Default: 16384)</param>
        /// <param name="trim">Cut of empty rows or columns at the end of the sheet (Default:false)</param>
        /// <param name="trimRow">The row to look for empty cells for trim (Default:1)</param>
        /// <param name="trimColumn">The column to look for emptied cells for trim (Default:1)</param>
        /// <returns></returns>
        public string[,] SheetToValueArray(int sheet, int maxRows = 1000, int maxColumns = 16384, bool trim = false, int trimRow = 1, int trimColumn = 1)
        {
            // sheet is 1-based while the name list is 0-based; this overload caps reading at 1000
            // rows by default.
            return SheetToValueArray(SheetNames[sheet - 1], maxRows, maxColumns, trim, trimRow, trimColumn);
        }


        /// <summary>
        /// write the contents of a two dimensional array to the first sheet
        /// </summary>
        /// <param name="sheetName">The name of the sheet (the values are always written to the first sheet)</param>
        /// <param name="values">the values to be written as a tow dimensional array</param>
        public void ValueArrayToSheet(string sheetName, string[,] values)
        {
            var sheets = _workBook.Sheets;
            // sheetName is ignored; values always go to the first sheet.
            var sheet = (Worksheet) sheets[1];
            // The input is read as 1-based, like SheetToValueArray output; row 0 and column 0 are
            // skipped.
            var yMax = values.GetUpperBound(0) + 1;
            var xMax = values.GetUpperBound(1) + 1;
            var yStart = 1; // we need to start in row 1
            var valArray = new object[yMax, xMax];
            // Copy values in valArray to object[,] (CopyTo does not work)
            for (var Y = 1; Y < yMax; Y++)
                for (var X = 1; X < xMax; X++)
                    valArray[Y - 1, X - 1] = values[Y, X];

            // get the range into which to put the values (the location is parametrized)
            var startRange = (Range)sheet.Cells[yStart, 1];
            // The target range is one row and one column larger than the copied data, so its last
            // row and column receive nulls and are written as empty.
            var endRange = (Range)sheet.Cells[yStart + yMax - 1, xMax];
            var range = sheet.Range[startRange, endRange];
            // Columns listed as type string are saved as "scientific format" unless formatted as text
            range.NumberFormat = "@";
            range.set_Value(Type.Missing, valArray);
        }

        /// <summary>
        /// Disposes any excel data
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool _disposed;
        /// <summary>
        /// Dispose excel data
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                try
                {
                    try
                    {
                        // Closes without saving, so unsaved changes are lost; SaveAs must come
                        // first. There is no workbook when Open failed.
                        if (_workBook != null) _workBook.Close(false, "", true);
                    }
                    finally
                    {
                        // The application quits even when there is no workbook or closing it fails.
                        if (_application != null) _application.Quit();
                    }

                    // Releasing the workbook before the application lets the hidden process exit
                    // once no references remain.
                    if (_workBook != null && Marshal.IsComObject(_workBook)) Marshal.FinalReleaseComObject(_workBook);
                    _workBook = null;

                    if (_application != null && Marshal.IsComObject(_application)) Marshal.FinalReleaseComObject(_application);
                    _application = null;

                    // Forces collection so any runtime wrappers still holding the application are
                    // released.
                    GC.Collect();
                }
                catch (Exception ex)
                {
                    // Errors during closing are only logged, so Dispose never throws and still
                    // marks the wrapper disposed.
                    Debug.WriteLine("Exception: {0} closing excel", ex.Message);
                }
                _disposed = true;
            }
        }

        ~ExcelWrapper()
        {
            // The finalizer still runs the full close and release of the spreadsheet objects if
            // Dispose was never called.
            Dispose(false);
        }
    }
}
