/*
 * Converts between spreadsheet cell references such as B3 and numeric columns and rows: the string
 * constructor splits letters from digits and reads the letters as base 26 with A as 1, and
 * GetColumnName reverses that for ToString.
 */
using System;
using System.Text.RegularExpressions;

namespace Fendemex.Tools.QuanoVan
{
    public class DataSheetPosition
    {
        public int Row { get; set; }
        public int Column { get; set; }

        public DataSheetPosition(int column, int row)
        {
            this.Row = row;
            this.Column = column;
        }

        public DataSheetPosition(string position)
        {
            if (string.IsNullOrEmpty(position))
            {
                throw new Exception("DataSheetPosition: Positionsangabe darf nicht leer sein!");
            }

            // Absolute markers as in $B$3 are dropped before parsing.
            position = position.Replace("$", "");
            string rowNr = string.Empty;
            Regex regExNr = new Regex(@"\d+", RegexOptions.IgnoreCase);
            Match ma = regExNr.Match(position);
            if (ma.Success)
            {
                rowNr = ma.Groups[0].ToString();
            }

            // The column letters are taken as everything left once the length of the digit run is
            // cut from the end.
            string colName = position.Substring(0, position.Length - rowNr.Length);
             
            int colNr = 0;

            for (int i = (colName.Length - 1); i >= 0; i--)
            {
                // Uppercase A is 65, so A maps to 1 and Z to 26; for AB this gives 2 plus 1 times
                // 26, so 28.
                int digit = colName[i] - 64;
                colNr += digit * (int)Math.Pow(26, colName.Length - (i + 1));
            }

            if (colNr == 0)
            {
                throw new Exception(string.Format("DataSheetPosition: Spalte von {0} kann nicht verarbeitet werden!", position));
            }
            if (string.IsNullOrEmpty(rowNr))
            {
                throw new Exception(string.Format("DataSheetPosition: Zeile von {0} kann nicht verarbeitet werden!", position));
            }

            this.Row = Convert.ToInt32(rowNr);
            this.Column = colNr;
        }

        public DataSheetPosition(DataSheetPosition originalObj)
        {
            this.Row = originalObj.Row;
            this.Column = originalObj.Column;
        }

        public static string GetColumnName(int columnNumber)
        {
            int dividend = columnNumber;
            string columnName = string.Empty;
            while (dividend > 0)
            {
                // Subtracting one makes each digit 0 to 25; for 28, 27 % 26 is 1 giving B, the
                // dividend becomes 1, giving A, so AB.
                int modulo = (dividend - 1) % 26;
                columnName = Convert.ToChar(65 + modulo).ToString() + columnName;
                dividend = (dividend - modulo) / 26;
            }
            return columnName;    
        }

        public override string ToString()
        {
            return string.Format("{0}{1}", GetColumnName(Column), Row);
        }

    }
}
