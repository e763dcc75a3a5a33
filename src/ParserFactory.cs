/*
 * Chooses an IParser for a spreadsheet from its file extension and a version string. GetParserFor
 * accepts only .xls and .xlsx and maps the version from DetectExcelSheetVersion to one of four
 * parser classes. A non-null hint is used as the version without opening the file; otherwise a
 * defined name in the workbook decides between "1.0" and "2.5".
 */
using System.IO;
using System;
using Fendemex.Tools.QuanoVan.Excel;

namespace Fendemex.Tools.QuanoVan
{
    public static class ParserFactory
    {
        private static string DetectExcelSheetVersion(string path, string[,] sheetData, string hint, ref string info)
        {
            // A non-null hint skips detection entirely, and it is the only way to get "2.8" or
            // "2.9".
            if (hint != null)
                return hint;

            using (var ew = new ExcelWrapper())
            {
                var versionName = "FloriPlanVersion";
                try
                {
                    var names = new[] { versionName };
                    ew.Open(path);
                    var resolvedNames = ew.ResolveNames(names);
                    // Only the presence of the defined name is checked, not its cell content.
                    if (resolvedNames.ContainsKey(versionName))
                        return "2.5";
                    return "1.0";
                }
                catch (Exception ex)
                {
                    // Any failure while opening or resolving is folded into "???" rather than
                    // thrown; the caller reports an unsupported version with the underlying error.
                    info = ex.Message;
                    return "???";
                }
            }
        }

        public static IParser GetParserFor(string path, string[,] sheetData, string hint)
        {
            string extension = Path.GetExtension(path);

            string versionInfo;
            // The extension comparison is case-sensitive, so a path ending in ".XLSX" falls to the
            // default branch and throws.
            switch (extension)
            {
                case ".xls":
                case ".xlsx":
                    {
                        // Seeded with the path so the final error names the file when a version
                        // was found but has no parser, e.g. a hint of "3.0". A detection failure
                        // overwrites it with the exception message instead.
                        versionInfo = path;
                        switch (DetectExcelSheetVersion(path, sheetData, hint, ref versionInfo))
                        {
                            case "1.0":
                                return new FloriParser_v1_0();
                            case "2.5":
                                return new FloriParser_v2_5();
                            case "2.8":
                                return new FloriParser_v2_8();
                            case "2.9":
                                return new FloriParser_v2_9();
                        }
                        break;
                    }


                default:
                    throw new Exception(string.Format("Für den Dateityp {0} konnte kein Parser ermittelt werden", extension));
            }

            throw new Exception(string.Format("Unsupported .xlsx-Version: {0}",versionInfo));
        }
    }
}
