/*
 * Entry point: constructs a CsvParser, then runs the FormConverter window with visual styles
 * enabled.
 */
using System;
using System.Windows.Forms;
using Fendemex.Tools.QuanoVan.Utils;

namespace Fendemex.Tools.QuanoVan
{
    static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // "run-time-initialization"
            CsvParser csvp = new CsvParser();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            try
            {
                Application.Run(new FormConverter());
            }
            catch (Exception e)
            {
                // Any exception escaping the form loop, including one from its constructor, resets
                // the cursor and is shown before exit.
                Cursor.Current = Cursors.Default;
                MessageBox.Show(e.Message, "Initialisierungsfehler!", MessageBoxButtons.OK);
                Application.Exit();
            }
        }
    }
}
