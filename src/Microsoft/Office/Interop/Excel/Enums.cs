/*
 * Declares the three Excel enumerations that ExcelWrapper passes to Range.get_Value, SaveAs and
 * Workbooks.Add. Each value goes to Excel unchanged, so it must equal Excel's own constant.
 */
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlRangeValueDataType")]
    public enum XlRangeValueDataType
    {
        xlRangeValueDefault = 10,
        xlRangeValueMSPersistXML = 12,
        xlRangeValueXMLSpreadsheet = 11
    }

    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlSaveAsAccessMode")]
    public enum XlSaveAsAccessMode
    {
        xlExclusive = 3,
        xlNoChange = 1,
        xlShared = 2
    }

    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlWBATemplate")]
    public enum XlWBATemplate
    {
        xlWBATChart = -4109,
        xlWBATExcel4IntlMacroSheet = 4,
        xlWBATExcel4MacroSheet = 3,
        /// <summary>
        /// ExcelWrapper.Create passes xlWBATWorksheet to Workbooks.Add, which gives a new workbook
        /// that starts with one worksheet.
        /// </summary>
        xlWBATWorksheet = -4167
    }
}
