/*
 * Drives a workbook-to-output conversion from a single window. Opening a file lists its usable
 * sheets through ExcelWrapper, and choosing a sheet enables conversion. For each chosen sheet,
 * BtnConvertClick reads the cells, hands them to a parser from ParserFactory, and writes the
 * result through a generator from GeneratorFactory. Progress and log text flow through
 * HandleProgressMessage, OnProgressStep and HandleLoggingMessage, which share one log file that is
 * opened lazily and closed either at the end of a run or in HandleException. Settings live on
 * _converter, are edited through a dialog, and are saved when the form closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using Fendemex.Tools.QuanoVan.Excel;
using Fendemex.Tools.QuanoVan.PagerObjects;
using Fendemex.Tools.QuanoVan.Utils;

namespace Fendemex.Tools.QuanoVan
{
    public partial class FormConverter : Form
    {
        #region Fields
        /// <summary>
        /// Holds the Settings object read and written throughout: the recent directory, the output
        /// prefix, and the whole object replaced by the settings dialog.
        /// </summary>
        private Converter _converter;

        /// <summary>
        /// Full path of the chosen input file; it also fixes the log file name and the default
        /// output folder.
        /// </summary>
        private string _inputFileName = string.Empty;
        /// <summary>
        /// Opened on the first HandleLoggingMessage call and closed at the end of a run or in
        /// HandleException, so the next message opens a fresh file that overwrites the previous
        /// one.
        /// </summary>
        private StreamWriter _loggingFile;
        /// <summary>
        /// Set per sheet during conversion and read later by the open-output button, so it keeps
        /// the folder of the last sheet written.
        /// </summary>
        private string _outputDir;
        /// <summary>
        /// Window title captured on the first file open, so later opens swap the bracketed file
        /// name instead of appending another.
        /// </summary>
        private string _orgWindowText;


        /// <summary>
        /// Running pager total over all sheets of one conversion, reset at the start of each run.
        /// </summary>
        private int _sumOfPagers;
        private System.Windows.Forms.TextBox _txtBoxResult;
        private Label _lbCountPager;
        private TextBox _txtOutputPrefix;
        private Label label1;
        private Button BtnEinstellungen;
        private ComboBox cbParserVersion;
        private Label lbParserVersion;
        #endregion

        #region CTors
        public FormConverter()
        {
            InitializeComponent();
            _converter = new Converter();
        }
        #endregion

        #region GUI Events
        /// <summary>
        /// Resets results and buttons, lets the user pick a file, then fills the sheet list;
        /// Convert stays disabled until ComboBoxExcelSheetsSelectedIndexChanged sees a selection.
        /// </summary>
        private void BtnOpenInputFileClick(object sender, EventArgs e)
        {
            _comboBoxExcelSheets.Items.Clear();
            
            _txtBoxResult.Text = "";
            _btnLogFile.Enabled = false;
            _btnOpenOutput.Enabled = false;
            _btnConvert.Enabled = false;

            var recentDir = _converter.Settings.RecentSearchDirectory;
            if (string.IsNullOrEmpty(recentDir))
            {
                // Fallback start folder when no directory has been remembered yet.
                recentDir = "C:\\";
            }
            _openInputFile.InitialDirectory = recentDir;
            _openInputFile.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            // FilterIndex is 1-based, so 2 preselects "All files".
            _openInputFile.FilterIndex = 2;
            _openInputFile.RestoreDirectory = true;

            if (_openInputFile.ShowDialog() == DialogResult.OK)
            {
                var excel = new ExcelWrapper();
                try
                {
                    _inputFileName = _openInputFile.FileName;

                    _txtExcelInputFile.Text = _openInputFile.FileName;

                    // These lines go through HandleLoggingMessage, so in debug mode the log file
                    // is already created at file open, before any conversion.
                    if (DebugHelper.DEBUG)
                    {
                        HandleLoggingMessage("");
                        HandleLoggingMessage("ACHTUNG!!! DEBUGGING AKTIV!");
                        HandleLoggingMessage("TestPagerSerial:");
                        HandleLoggingMessage(DebugHelper.TestPagerSerial);
                        HandleLoggingMessage("TestPagerType:");
                        HandleLoggingMessage(DebugHelper.TestPagerType);
                        HandleLoggingMessage("");
                    }

                    string inputFile = _txtExcelInputFile.Text.Trim();

                    TextRenderer.MeasureText(inputFile,
                                             _txtExcelInputFile.Font,
                                             new Size(_txtExcelInputFile.Width,
                                                      _txtExcelInputFile.Height),
                                             TextFormatFlags.ModifyString |
                                             TextFormatFlags.PathEllipsis);

                    _txtOutputPrefix.Enabled = true;

                    _txtExcelInputFile.Text = inputFile;
                    _comboBoxExcelSheets.Enabled = true;
                    _toolTip.AutomaticDelay = 200;
                    _toolTip.SetToolTip(_txtExcelInputFile, _inputFileName);

                    // Only the first call stores the title; e.g. "Title <a.xlsx>" followed by
                    // opening b.xlsx gives "Title <b.xlsx>", not "Title <a.xlsx> <b.xlsx>".
                    if (_orgWindowText == null)
                    {
                        _orgWindowText = this.Text;
                    }

                    this.Text = string.Format("{0} <{1}>", _orgWindowText, Path.GetFileName(_inputFileName));
                    // The workbook is opened only to read its sheet names; conversion reopens it
                    // for each sheet.
                    excel.Open(_inputFileName);
                    _txtOutputPrefix.Text = _converter.Settings.OutputPrefix;
                    // Remembers the folder of the chosen file as the next dialog's start
                    // directory.
                    _converter.Settings.RecentSearchDirectory = Path.GetDirectoryName(_openInputFile.FileName);

                    List<string> sheetNames = excel.SheetNames.ToList();

                    //remove all sheets which are not for pager programming
                    List<string> sheetsToRemove = new List<string>{ FixText.FixtextSheetName, "deckblatt", "ricbestellungrückgabe" };
                    foreach (var sheetToIgnore in sheetsToRemove)
                    {
                        // Match is a case-insensitive prefix test, and FindIndex returns only the
                        // first hit, so at most one sheet is dropped per entry in the list.
                        var index = sheetNames.FindIndex(sheetName => sheetName.ToLower().StartsWith(sheetToIgnore.ToLower()));
                        
                        if (index >= 0)
                        {
                            sheetNames.RemoveAt(index);
                        }
                    }
                    
                    // "ALLE" is offered only when two or more sheets remain; BtnConvertClick
                    // expands it to every other item in the list.
                    if (sheetNames.Count > 1)
                    {
                        _comboBoxExcelSheets.Items.Add("ALLE");
                    }

                    _comboBoxExcelSheets.Items.AddRange(sheetNames.ToArray());

                    // Disposed on success here and in the catch block on failure, so the workbook
                    // is released on both paths.
                    excel.Dispose();

                    // Opens the drop-down right away so the user picks a sheet next.
                    _comboBoxExcelSheets.DroppedDown = true;
                }
                catch (System.Exception ex)
                {
                    excel.Dispose();
                    MessageBox.Show(
                        string.Format("Datei kann nicht gelesen werden.\n\r\n\r{0}", ex.Message),
                        "Dateifehler");
                }
            }

        }

        #endregion

        #region Helper methods
        /// <summary>
        /// DoEvents lets the label repaint while conversion runs synchronously on the UI thread.
        /// </summary>
        private void HandleProgressMessage(string message)
        {
            _labelProgressText.Text = message;
            Application.DoEvents();
        }

        /// <summary>
        /// Advances the bar by its Step of 1; an empty message keeps the previous label text.
        /// </summary>
        private void OnProgressStep(string message = "")
        {
            _progressBarConversion.PerformStep();
            if (!(string.IsNullOrEmpty(message)))
            {
                _labelProgressText.Text = message;
            }
            Application.DoEvents();
        }

        /// <summary>
        /// Writes each message both to the log file and to the result box; the file sits beside the
        /// input with a .log extension, is overwritten (append false), and uses code page 1252.
        /// </summary>
        private void HandleLoggingMessage(string message)
        {
            //Used for writing stuff into the log file and the TextBox on the Main Window
            if (_loggingFile == null)
            {
                string logFileName = Path.ChangeExtension(_inputFileName, ".log");
                _loggingFile = new StreamWriter(logFileName, false, Encoding.GetEncoding(1252));
            }
            _loggingFile.WriteLine(message);
            _txtBoxResult.AppendText(message);
            _txtBoxResult.AppendText(Environment.NewLine);
        }

        /// <summary>
        /// Goes through string.Format, so message text containing braces must be passed as an
        /// argument rather than as the format itself.
        /// </summary>
        private void Log(string msg, params object[] args)
        {
            HandleLoggingMessage(string.Format(msg, args));
        }

        /// <summary>
        /// Ends a failed run: resets progress, reports the error in a box, label and log, then
        /// re-enables Convert and Open. The log write happens before Close, so _loggingFile has
        /// been created by then.
        /// </summary>
        private void HandleException(string caption, string message, params object[] args)
        {
            var errorMessage = string.Format(message, args);
            Cursor.Current = Cursors.Default;
            MessageBox.Show(errorMessage, caption, MessageBoxButtons.OK);
            _progressBarConversion.Value = 0;
            HandleProgressMessage(errorMessage);
            HandleLoggingMessage(errorMessage);
            // The conversion ends here, so its log is closed; the next run writes its own log.
            _loggingFile.Close();
            _loggingFile = null;
            _btnConvert.Enabled = true;
            _btnOpenExcelFile.Enabled = true;
        }

        private void SaveConfigSettings()
        {
            _converter.Settings.OutputPrefix = _txtOutputPrefix.Text;
        }

        /// <summary>
        /// Single-letter profile code for the listing: "W" for profSelect, "S" for every other
        /// type.
        /// </summary>
        private string ProfileType(Profile p)
        {
            if (p.Type == Profile.profileTypes.profSelect)
                return "W";
            return "S";
        }

        /// <summary>
        /// Writes a per-sheet table with one row per profile and one column per distinct pager
        /// type, marking each pager's type with an 'x' and ending with a count row under the
        /// columns.
        /// </summary>
        private void LogSheetInfo(UnifiedFloriFormat uff)
        {
            List<string> pagerTypes = uff.Pagers.Select(pager => pager.Type.PublicType).Distinct().ToList();

            // A sheet that parsed to zero pagers has no types; its width starts at 0.
            var longestTextLength = pagerTypes.Select(pagerType => pagerType.Length).DefaultIfEmpty().Max();

            // Forces an odd column width so an 'x' can sit exactly in the middle; a longest type
            // of 4 becomes 5, and 3 stays 3.
            if (longestTextLength % 2 != 1)
                longestTextLength++;

            string blanks = new string(' ', longestTextLength);
            StringBuilder pagerTypesHeader = new StringBuilder("|");
            StringBuilder lines = new StringBuilder("|");

            for (int i = 0; i < pagerTypes.Count; i++)
            {
                // Centres each type name, with any odd leftover space on the right; e.g. width 3
                // and type "AB" gives textStart 0 and textEnd 1, so "AB " and a header of "|AB
                // |CDE|".
                var textStart = (longestTextLength - pagerTypes[i].Length) / 2;
                var textEnd = longestTextLength - pagerTypes[i].Length - textStart;
                pagerTypesHeader.Append(blanks.Substring(0, textStart)).Append(pagerTypes[i]).Append(blanks.Substring(0, textEnd)).Append("|");
                lines.Append(blanks).Append("|");
            }

            var numberOfTypes = pagerTypes.Count;
            // Index of the middle character of the first column, counting past the leading "|";
            // width 3 gives 2.
            int field = 1 + longestTextLength / 2;
            string[] countsHeader = new string[numberOfTypes];
            for (int i = 0; i < numberOfTypes; i++)
            {
                // Builds one row template per type by placing 'x' in that type's column and then
                // clearing it; with width 3 and two types, field 2 gives "| x |   |" and field 6
                // gives "|   | x |".
                lines[field] = 'x';
                countsHeader[i] = lines.ToString();
                lines[field] = ' ';
                field += longestTextLength + 1;
            }

            Pager pagerWithSerial = uff.Pagers.Where(pager => !string.IsNullOrEmpty(pager.SerialNumber)).FirstOrDefault();
            
            string headerFormatString ;
            string formatString;
            string formatStringZeroPager;
            string formatStringCounter;
            // The serial-number column ({1}) appears only if at least one pager on the sheet has a
            // serial; otherwise the format strings skip argument 1.
            if (pagerWithSerial == null) // no Pager with Serialnumber
            {
                headerFormatString = "       Identnummer     Profiles                        ";
                formatString       = "{0,5}. {2,-15} {3} {4,-2} {5} {6} {7,-22} {8}";
                formatStringZeroPager = "{0,5}  {2,-15} {3} {4,-2} {5} {6} {7,-22} {8}";
                // Indents the count row by a fixed 56 (or 71 with serials) characters before the
                // counts.
                formatStringCounter = "{0,56}{1}";
            }
            else
            {
                // device serial number is in second field
                headerFormatString = "       Gerätenummer   Identnummer     Profiles                        ";
                formatString = "{0,5}. {1,-14} {2,-15} {3} {4,-2} {5} {6} {7,-22} {8}";
                formatStringZeroPager = "{0,5}  {1,-14} {2,-15} {3} {4,-2} {5} {6} {7,-22} {8}";
                formatStringCounter = "{0,71}{1}";
            }

            Log("");
            Log("Anzahl der gefundenen Melder in diesem Sheet: {0}", uff.Pagers.Count);
            Log("");

            Log(headerFormatString + pagerTypesHeader.ToString());

            int[] counters = new int[numberOfTypes];
            int lineNumber = 1;

            // Ausgabe, welcher Melder mit welchem Profil in der Excel Datei definiert ist
            foreach (var pager in uff.Pagers)
            {
                // Always found, since pagerTypes was built from these same pagers.
                var typeIndex = pagerTypes.FindIndex(s => s == pager.Type.PublicType);
                var line = countsHeader[typeIndex];

                counters[typeIndex]++;

                // Each pager must have at least one profile; the first one shares the numbered row
                // with the pager's id and its type marker.
                var p = pager.Profiles[0];

                Log(formatString, lineNumber++, pager.SerialNumber, pager.PagerId,
                    ProfileType(p), p.Number, p.Available ? "1" : "0", p.Active ? "1" : "0",
                    "'" + p.Name + "'", line);

                // Further profiles go on unnumbered rows whose type columns are blank.
                for (int i = 1; i < pager.Profiles.Count; i++)
                {
                    p = pager.Profiles[i];
                    Log(formatStringZeroPager, "", "", "",
                        ProfileType(p), p.Number, p.Available ? "1" : "0", p.Active ? "1" : "0",
                        "'" + p.Name + "'", lines.ToString());
                }
            }

            StringBuilder counterLine = new StringBuilder();
            for (int i = 0; i < numberOfTypes; i++)
            {
                string numberText = counters[i].ToString();
                var textStart = (longestTextLength - numberText.Length) / 2;
                var textEnd = longestTextLength - numberText.Length - textStart;
                // Each count is centred in its column, with the extra space standing in for the
                // "|" separator.
                counterLine.Append(blanks.Substring(0, textStart)).Append(numberText).Append(" ").Append(blanks.Substring(0, textEnd));
            }

            Log(formatStringCounter, "", counterLine);

            if (uff.Pagers.Any(p => p.Type.CanGSM))
            {
                Log("");
                Log("Achtung: GSM Info wird nicht ins Programmierfile geschrieben!");
            }
        }

        /// <summary>
        /// Converts each selected sheet in four progress steps and stops at the first failure,
        /// leaving later sheets unprocessed.
        /// </summary>
        private void BtnConvertClick(object sender, EventArgs e)
        {
            IEnumerable<string> sheetNames;
            // DoEvents lets clicks through during the run, so Convert and Open are off until it ends.
            _btnConvert.Enabled = false;
            _btnOpenExcelFile.Enabled = false;

            try
            {
                SaveConfigSettings();
            }
            catch (Exception ex)
            {
                HandleException("Eingabe Fehler", "Positionsfelder sind nicht korrekt: {0}",
                                ex.Message);
                return;
            }


            if (_comboBoxExcelSheets.Text == "ALLE")
            {
                // A lazy query over the combo items; Count() and the foreach below each enumerate
                // it.
                sheetNames = (from item in _comboBoxExcelSheets.Items.Cast<string>()
                              where item != "ALLE"
                              select item);
            }
            else
            {
                sheetNames = new List<string> { _comboBoxExcelSheets.Text };
            }

            // Progress steps come from the OnProgressStep calls after opening, after scanning,
            // before saving and after success, four per sheet.
            _progressBarConversion.Maximum = 4 * sheetNames.Count(); //4fach: 1. Datei öffnen, 2. Parse Werte, 3. Datei schreiben, 4. Msg "Datei(en) erfolgreich erstellt" anzeigen

            Cursor.Current = Cursors.WaitCursor;

            // Resets the total, so the pager count shown covers this run only.
            _sumOfPagers = 0;

            foreach (var sheetName in sheetNames)
            {
                string[,] sheetContent;
                // A fresh wrapper per sheet; the workbook is opened and released around reading
                // the cells, before parsing starts.
                var excel = new ExcelWrapper();

                try
                {
                    HandleProgressMessage(string.Format("Eingabedaten {0} öffnen ...", sheetName));
                    Log("Eingabedaten aus Sheet '{0}' verarbeiten...", sheetName);

                    excel.Open(_inputFileName);

                    OnProgressStep("Eingabedaten scannen ...");

                    sheetContent = excel.SheetToValueArray(sheetName, 16384, 16384, false);
                    excel.Dispose();
                    OnProgressStep("");
                }
                catch (Exception ex)
                {
                    excel.Dispose();
                    HandleException("Excel Fehler", "Excel Daten können nicht gelesen werden:\n\r{0}", ex.Message);
                    return;
                }
                HandleProgressMessage("Eingabedaten parsen ...");
                Log(@"Eingabedaten parsen...");

                UnifiedFloriFormat uff = null;
                try
                {
                    // The parser is chosen from the file name, the sheet content and the version
                    // text in the combo box, which starts at "2.9".
                    var parser = ParserFactory.GetParserFor(_inputFileName, sheetContent, cbParserVersion.Text);
                    Log("Parser: {0}", parser);
                    parser.SheetData = sheetContent;
                    // Parser progress and log events feed the same label and log as this form.
                    parser.ProgressMessage += HandleProgressMessage;
                    parser.LoggingMessage += HandleLoggingMessage;
                    parser.InputFileName = _inputFileName;

                    uff = parser.Parse();
                }
                catch (Exception ex)
                {
                    HandleException("Excel Fehler", "Excel Daten können nicht ausgewertet werden:\n\r{0}", ex.Message);
                    return;
                }

                OnProgressStep("FloriPlan Daten speichern ...");
                try
                {

                    // Output folder: beside the input when the prefix is empty, the prefix itself
                    // when it is an absolute path, or input folder plus prefix when it is
                    // relative; e.g. D:\in\plan.xlsx with prefix "out" gives D:\in\out\Ausgabe
                    // plan.
                    _outputDir = Path.GetDirectoryName(_inputFileName);
                    string subDir = _txtOutputPrefix.Text.Trim();
                    if (!(subDir == string.Empty))
                    {
                        if (Path.IsPathRooted(subDir))
                        {
                            _outputDir = subDir;
                        }
                        else
                        {
                            _outputDir = Path.Combine(_outputDir, subDir);
                        }
                    }
                    _outputDir =
                        Path.Combine(
                            _outputDir,
                            string.Format("Ausgabe {0}", Path.GetFileNameWithoutExtension(_inputFileName)));

                    if (!File.Exists(_outputDir))
                    {
                        Directory.CreateDirectory(_outputDir);
                    }

                    // One output file per sheet, named after the sheet.
                    var outputFile = Path.Combine(_outputDir, sheetName) + ".xlsx";
                    Log("FloriPlan Daten in '{0}' speichern.", outputFile);
                    var gen = GeneratorFactory.GetGeneratorFor(outputFile, uff);
                    Log("Generator: {0}", gen);

                    gen.ProgressMessage += HandleProgressMessage;
                    gen.LoggingMessage += HandleLoggingMessage;
                    gen.Generate(outputFile);

                    // Runs after Generate, so the listing appears only for sheets whose output was
                    // written.
                    LogSheetInfo(uff);

                    Log("");
                    Log("Fertig mit Sheet '{0}'.", sheetName);
                    Log("");

                    _sumOfPagers += uff.Pagers.Count;
                    _lbCountPager.Text = string.Format("Pager Anzahl gesamt: {0}", _sumOfPagers);
                }
                catch (Exception ex)
                {
                    HandleException("Fehler", "Ausgabedatei kann nicht geschrieben werden:\n\r{0}", ex.Message);
                    return;
                }

                OnProgressStep("Ausgabedatei(en) erfolgreich erstellt!");
            } // Schleife für alle Sheets

            Log("Anzahl der gefundenen Pager insgesamt: {0}", _sumOfPagers);

            _progressBarConversion.Value = 0;
            Cursor.Current = Cursors.Default;

            // After a full successful run the log file is closed here; an early return closes it in
            // HandleException.
            if (_loggingFile != null)
            {
                _loggingFile.Close();
                _loggingFile = null;
                _btnLogFile.Enabled = true;
            }
            _btnOpenOutput.Enabled = true;
            _btnConvert.Enabled = true;
            _btnOpenExcelFile.Enabled = true;
        }

        /// <summary>
        /// Enables Convert once any sheet or "ALLE" is selected, and shows the full name as a
        /// tooltip for entries wider than the box.
        /// </summary>
        private void ComboBoxExcelSheetsSelectedIndexChanged(object sender, EventArgs e)
        {
            string currentText = _comboBoxExcelSheets.Text;

            if (!string.IsNullOrEmpty(currentText))
            {
                _toolTip.SetToolTip(_comboBoxExcelSheets, _comboBoxExcelSheets.Text);

                _btnConvert.Enabled = true;
            }

        }

        private void BtnLogFileClick(object sender, EventArgs e)
        {
            // Rebuilds the same name HandleLoggingMessage uses, so it opens the log of the current
            // input file.
            string logFileName = Path.ChangeExtension(_inputFileName, ".log");
            Process.Start("notepad.exe", logFileName);
        }

        private void BtnOpenOutputClick(object sender, EventArgs e)
        {
            // Quoted, so that a path with spaces or backslashes (output prefix ".\") reaches the
            // program as one argument.
            Process.Start("explorer.exe", "\"" + _outputDir + "\"");
        }

        private void TxtExcelInputFileDoubleClick(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(_inputFileName))
            {
                // Hands the input path to the shell.
                Process.Start("explorer.exe", _inputFileName);
            }
        }

        /// <summary>
        /// Copies the prefix into the settings and saves them to the settings file; it always
        /// returns true, so closing is never cancelled.
        /// </summary>
        private bool OnCloseForm()
        {
            SaveConfigSettings();

            _converter.Settings.Save(Settings.SettingsFileName);
            return true;
        }

        private void FormConverterFormClosing(object sender, FormClosingEventArgs e)
        {
            if (!OnCloseForm())
            {
                e.Cancel = true;
            }
        }

        #endregion

        private void BtnCancelClick(object sender, EventArgs e)
        {
            Close();
        }

        private void TxtBoxResultTextChanged(object sender, EventArgs e)
        {
            TextBox tb = sender as TextBox;
            // Moves the caret to the end and scrolls there, so the latest log line stays visible.
            tb.SelectionStart = tb.Text.Length;
            tb.ScrollToCaret();
        }

        private void BtnEinstellungen_Click(object sender, EventArgs e)
        {
            var formSettings = new FormSettings(_converter.Settings);
            formSettings.StartPosition = FormStartPosition.CenterParent;
            DialogResult result= formSettings.ShowDialog();
            // The settings are replaced only when the dialog is confirmed with OK; any other
            // result keeps the current ones.
            if (result == DialogResult.OK)
            {
                _converter.Settings = formSettings.Settings;
            }
        }
    }
}
