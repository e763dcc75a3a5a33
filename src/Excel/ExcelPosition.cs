/*
 * Converts between spreadsheet cell references such as "$AB$12" and numeric 1-based column and row
 * values. Parse strips dollar signs, takes the first run of digits as the row and reads the
 * letters before it as a base-26 column. ToString reverses this through GetExcelColumnName.
 */
using System;
using System.Text.RegularExpressions;

namespace Fendemex.Tools.QuanoVan.Excel
{
    public class ExcelPosition
    {
        /// <summary>
        /// Returns null on null or empty input, and throws when no letters or no digits are found.
        /// Tracing "$AB$12": it becomes "AB12", the row is "12", and column "AB" gives 2·1 + 1·26 =
        /// 28.
        /// </summary>
        public static ExcelPosition Parse(string position)
        {
            if (string.IsNullOrEmpty(position)) return null;

			position = position.Replace("$", "");
            string row = string.Empty;
            var regex = new Regex(@"\d+", RegexOptions.IgnoreCase);
            Match match = regex.Match(position);
            if (match.Success)
            {
                row = match.Groups[0].ToString();
            }
            var col = position.Substring(0, position.Length - row.Length);

            int col_result = 0;
            for (int i = col.Length - 1; i >= 0; i--)
            {
                int n = col[i] - 64;
                col_result += n * (int)Math.Pow(26, col.Length - i - 1);
            }

            if (col_result == 0) throw new Exception(string.Format("ExcelPosition.Parse: Spalte von {0} kann nicht gelesen werden!", position));
            if (string.IsNullOrEmpty(row)) throw new Exception(string.Format("ExcelPosition.Parse: Zeile von {0} kann nicht gelesen werden!", position));

            return new ExcelPosition(col_result, Convert.ToInt32(row));
        }

        public ExcelPosition(int column, int row)
        {
            Row = row;
            Column = column;
        }

        public ExcelPosition(ExcelPosition originalObj)
        {
            this.Row = originalObj.Row;
            this.Column = originalObj.Column;
        }

        public int Row { get; set; }
        public int Column { get; set; }
        /// <summary>
        /// Uses bijective base 26: subtracting 1 before each modulo lets 26 map to "Z" rather than
        /// "A0". For 28, modulo 1 gives 'B', then 1 gives 'A', so the result is "AB". Zero or a
        /// negative number yields an empty string.
        /// </summary>
        public static string GetExcelColumnName(int columnNumber)
        {
            int dividend = columnNumber;
            string columnName = string.Empty;

            while (dividend > 0)
            {
                int modulo = (dividend - 1) % 26;
                columnName = Convert.ToChar(65 + modulo) + columnName;
                dividend = (dividend - modulo) / 26;
            }
            return columnName;
        }

        public override string ToString()
        {
            return string.Format("{0}{1}", GetExcelColumnName(Column), Row);
        }
    }
}
