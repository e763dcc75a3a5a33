/*
 * Holds debug switches in static fields and dumps a two-dimensional string array to a text file.
 */
namespace Fendemex.Tools.QuanoVan.Utils
{
    using System.IO;

    public static class DebugHelper
    {
        public const string ConfigDebugSection = "DEBUG";
        public static string TestPagerSerial;
        public static string TestPagerType;

        public static bool DEBUG = false;

        public static void Dump(string baseFileName, string[,] arr)
        {
            // GetUpperBound gives the highest index and the loops start at 1, so row and column 0
            // are not written.
            int numRows = arr.GetUpperBound(0);
            int numColumns = arr.GetUpperBound(1);
            string fileName = baseFileName;
            int fileNum = 0;
            // A counter is appended until the name is unused: if 'dump' exists, 'dump1' is tried,
            // then 'dump2'.
            while (File.Exists(fileName))
            {
                fileNum++;
                fileName = baseFileName + fileNum;
            }
            StreamWriter writer = new StreamWriter(fileName);
            for (int row = 1; row <= numRows; row++)
            {
                for (int column = 1; column <= numColumns; column++)
                {
                    writer.Write('"');
                    writer.Write(arr[row, column]);
                    writer.Write('"');
                    if (column != numColumns)
                        writer.Write(", ");
                }
                writer.Write(writer.NewLine);
            }
            writer.Close();
        }
    }
}
