/*
 * Runs a whole "ALLE" conversion of the 2.5 plan through the main window. The window is created on
 * a separate STA thread, its private fields are set and its private click handler is invoked by
 * reflection. The test then checks the pager total shown in a label, the files written per sheet
 * and pager type, and lines of the log.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Fendemex.Tools.QuanoVan.Tests
{
    /// <summary>The main window's own conversion run ("Konvertieren"), driven through its handlers.</summary>
    public class FormTests
    {
        private static T Field<T>(object form, string name)
        {
            // GetField gives null for a name the form does not have, which fails here with a
            // NullReferenceException, so these names must match the form's fields exactly.
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>Runs on a window thread of its own, so that a message box fails the test instead of stopping it.</summary>
        private static void OnWindowThread(Action action)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try { action(); }
                catch (Exception e) { error = e; }
            }) { IsBackground = true };
            // Windows Forms controls need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // If the thread hangs, the assertion fails after one minute; IsBackground keeps the
            // stuck thread from holding the test process open.
            Assert.True(thread.Join(TimeSpan.FromMinutes(1)), "the window is waiting on a message box");
            // The window thread's exception is wrapped and rethrown so that xUnit sees it on the
            // test thread.
            if (error != null)
                throw new Exception(error.Message, error);
        }

        [Fact]
        public void ConvertAllSheetsWritesEverySheetTheOverviewAndTheLog()
        {
            using (var folder = new TempFolder())
            {
                var input = Plans.Version2_5(folder.Path);
                string pagerTotal = null;

                OnWindowThread(() =>
                {
                    var form = new FormConverter();
                    // The input path is set directly into the form's private field.
                    form.GetType().GetField("_inputFileName", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, input);
                    Field<TextBox>(form, "_txtOutputPrefix").Text = ".\\";
                    Field<ComboBox>(form, "cbParserVersion").Text = "2.5";
                    var sheets = Field<ComboBox>(form, "_comboBoxExcelSheets");
                    sheets.Items.AddRange(new object[] { "ALLE", "Plan", "Plan2" });
                    // "ALLE" selects every listed sheet, so both "Plan" and "Plan2" are converted.
                    sheets.Text = "ALLE";

                    form.GetType().GetMethod("BtnConvertClick", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(form, new object[] { null, EventArgs.Empty });
                    pagerTotal = Field<Label>(form, "_lbCountPager").Text;
                });

                // Two pagers on each of the two sheets give 4.
                Assert.Equal("Pager Anzahl gesamt: 4", pagerTotal);
                // The output folder name is "Ausgabe" followed by the input file name without its
                // extension, here Plan25.
                var output = Path.Combine(folder.Path, "Ausgabe Plan25");
                Assert.Equal(new[] { "boss 935_1_Plan.xlsx", "boss 935_1_Plan2.xlsx", "de925_1_Plan.xlsx", "de925_1_Plan2.xlsx" },
                    Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(f => f));
                var log = File.ReadAllLines(Path.Combine(folder.Path, "Plan25.log"), Encoding.GetEncoding(1252));
                Assert.Contains("Fertig mit Sheet 'Plan2'.", log);
                Assert.Contains("Anzahl der gefundenen Pager insgesamt: 4", log);
                // This is the log line of the first pager, S-001 with Ident 201, on profile "Tag".
                Assert.Contains(log, line => line.StartsWith("    1. S-001          201             W 1  1 1 'Tag'"));
            }
        }
    }
}
