/*
 * Turns a FloriPlan workbook laid out for version 2.8 into a UnifiedFloriFormat object. Parse
 * opens the input file once to build a name-to-cell table from the version 2.8 data positions in
 * Settings and to read the fixtext list. It then reads everything else from the in-memory
 * SheetData grid through GetTextForPos, using fixed row and column offsets from those named cells.
 * The steps must run in the order Parse calls them, because later steps look up the networks,
 * pager types, RICs and fixtexts that earlier ones stored in _uff. Layout and value errors end the
 * parse with exceptions carrying German messages, while warnings go out through LoggingMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Windows.Forms;

using Fendemex.Tools.QuanoVan.Excel;
using Fendemex.Tools.QuanoVan.PagerObjects;


namespace Fendemex.Tools.QuanoVan
{
    /// <summary>
    /// Implements IParser for one sheet layout and keeps all per-parse state in instance fields, so
    /// each Parse call rebuilds _uff, _settings, _resolvedNames and _singleRICHandler, and two
    /// Parse calls on one instance must not run at the same time.
    /// </summary>
    class FloriParser_v2_8 : Fendemex.Tools.QuanoVan.IParser
    {
        // -----------------------------------------
        // Names to resolve

        // SECTION: FloriPlan

        private const string nmSheetFixTexte = "Fixmeldungen";
        private const string nmFixtextListPos = "Fixtextliste";

        // Version Infos
        private const string nmFloriPlanVersion = "FloriPlanVersion";

        // Anzahl der zu programmierenden Melder
        private const string nmMelderCount = "MelderCount";

        // Passwortangabe
        private const string nmMelderPassword = "MelderPassword";

        // Netzwerke
        private const string nmNetzwerke = "Netzwerke";

        // LG-Mask
        private const string nmLGMaske = "LGMaske";

        // Einzel-Ric Position
        private const string nmEinzelRICPos = "EinzelRICPos";

        // Erste RIC-Nr
        private const string nmFirstRICPos = "FirstRICPos";

        // Erster Melder
        private const string nmFirstPagerPos = "FirstPagerPos";

        // Erstes Profil pro Melder
        private const string nmProfileListPos = "ProfileListPos";

        // Pagertyp
        private const string nmPagerTypePos = "PagerTypePos";

        // Starttexte
        private const string nmStarttext1 = "Starttext1";
        private const string nmStarttext2 = "Starttext2";
        private const string nmStarttext3 = "Starttext3";
        private const string nmStarttext4 = "Starttext4";

        // Ric-Texte
        private const string nmRicText = "RicText";

        // RIC Testalarm
        private const string nmRicTestAlarm = "RicTestAlarm";

        // RIC Netz
        private const string nmRicNetz = "RicNetz";

        /// <summary>
        /// Filled once by the static constructor with the seventeen names below. ResolveNames
        /// builds its table from the Settings data positions, so each name a parse step looks up
        /// must appear there, or that lookup throws KeyNotFoundException.
        /// </summary>
        private static string[] _namesToResolve = null;

        // -----------------------------------------
        // Constants

        private const int OffsetFirstPagerPos_Funktion = 2;
        /// <summary>
        /// Column offsets from the pager ID column of a pager row: custom text 9 columns to the
        /// right, type 10, hybrid flag 12, and the Pin at 13, where the five GSM cells also begin.
        /// For example, with IDs in column 5 the type is read from column 15 and the Pin from
        /// column 18.
        /// </summary>
        private const int OffsetFirstPagerPos_Name = 3;
        private const int OffsetFirstPagerPos_PagerType = 10;
        private const int OffsetFirstPagerPos_GSMInfo = 13;
        private const int OffsetFirstPagerPos_CustomText = 9;
        private const int OffsetFirstPagerPos_Hybrid = 12;
        private const int OffsetFirstPagerPos_Pin = 13;

        /// <summary>
        /// Column offsets within a profile row, counted from the ProfileListPos column;
        /// ParseProfile itself reads the cells with literal offsets 0 through 7.
        /// </summary>
        private const int OffsetProfileListPos_ProfileType = 0;
        private const int OffsetProfileListPos_ProfileNumber = 1;

        /// <summary>
        /// Row offsets from the RIC type row, which lies two rows above the RIC number cell,
        /// applied within one sub-RIC column. With the RIC number in row 10, the type is in row 8,
        /// the sub-RIC letter in row 20, the fixtext in row 22 and the name in row 30, and the
        /// pager selection marks begin in row 33.
        /// </summary>
        private const int OffsetRicPos_RicType = 0;
        private const int OffsetRicPos_LGAlarm = 3;
        private const int OffsetRicPos_Melody = 4;
        private const int OffsetRicPos_Priority = 5;
        private const int OffsetRicPos_Folder = 6;
        private const int OffsetRicPos_BackChannelNumber = 7;
        private const int OffsetRicPos_SubRICName = 12;
        private const int OffsetRicPos_BackChannel = 13;
        private const int OffsetRicPos_Fixtext = 14;
        private const int OffsetRicPos_RICName = 22; // 0-based!
        private const int OffsetRicPos_Selections = 25;

        #region IParser

        /// <summary>
        /// Returns the shared static array itself, so a caller that changes an element changes it
        /// for every instance.
        /// </summary>
        public string[] NamesToResolve
        {
            get { return _namesToResolve; }
        }

        /// <summary>
        /// Auto-property with its own storage; the parse steps read _resolvedNames, which
        /// ResolveNames fills, and not this property.
        /// </summary>
        public Dictionary<string, ExcelWrapper.resolvedName> ResolvedNames { get; set; }

        /// <summary>
        /// Sets the sheet that contains the FloriRelevant data (any version)
        /// Note: The sheet is valid and owned by the caller that got this parser from the ParserFactory
        /// </summary>
        public string[,] SheetData
        {
            get { return _sheetData; }
            set { _sheetData = value; }
        }

        /// <summary>
        /// Sets the Excel file that contains the FloriRelevant data (any version)
        /// Given to each parser for querying only!
        /// </summary>
        public string InputFileName
        {
            get { return _inputFileName; }
            set { _inputFileName = value; }
        }

        #endregion // IParser

        // -----------------------------------------

        /// <summary>
        /// Posted when the parser enters a new major step/sheet
        /// </summary>
        public event Action<string> ProgressMessage;
        private void OnProgressMessage(string message)
        {
            if (ProgressMessage != null)
                ProgressMessage(message);
        }

        /// <summary>
        /// Posted when something happens, that should be written to a log-window
        /// </summary>
        public event Action<string> LoggingMessage;
        /// <summary>
        /// Also handed to _uff.Validate as its logging callback; it does nothing when no handler is
        /// attached.
        /// </summary>
        private void OnLoggingMessage(string message)
        {
            if (LoggingMessage != null)
                LoggingMessage(message);
        }

        // -----------------------------------------
        // Members

        private string[,] _sheetData;
        private string _inputFileName;

        private Settings _settings;
        /// <summary>
        /// Maps each name to its cell and is rebuilt by every ResolveNames call; the ExcelPosition
        /// values stored here are used directly as row and column indices into SheetData.
        /// </summary>
        private Dictionary<string, ExcelWrapper.resolvedName> _resolvedNames;
        /// <summary>
        /// The result under construction: every parse step writes into it, and later steps read
        /// what earlier ones stored, such as Networks, PagerTypes and RICs.
        /// </summary>
        private UnifiedFloriFormat _uff;

        // Extra-Infos
        private PagerObjects.SingleRICHandler _singleRICHandler;

        // -----------------------------------------

        static FloriParser_v2_8()
        {
            _namesToResolve = new string[] 
            { 
                nmFloriPlanVersion, nmMelderCount, nmMelderPassword, nmNetzwerke, nmLGMaske, nmEinzelRICPos, 
                nmFirstRICPos, nmFirstPagerPos, nmProfileListPos, nmPagerTypePos,
                nmStarttext1, nmStarttext2, nmStarttext3, nmStarttext4, nmRicText, nmRicTestAlarm, nmRicNetz
            };
        }

        public FloriParser_v2_8()
        {
        }

        // -----------------------------------------

        #region Excel Data Handling

        private string GetTextForPos(int row, int column, bool trim)
        {
            // Coordinates past the upper bounds yield an empty string instead of an exception,
            // which lets scans run past the last used row or column; a null cell also becomes an
            // empty string.
            string res = string.Empty;
            if (SheetData.GetUpperBound(0) >= row && SheetData.GetUpperBound(1) >= column)
                res = SheetData[row, column];

            if (res == null)
                return string.Empty;

            return trim ? res.Trim() : res;
        }

        private string GetTextForPos(int row, int column)
        {
            return GetTextForPos(row, column, true);
        }

        /// <summary>
        /// A null position reads as an empty cell.
        /// </summary>
        private string GetTextForPos(ExcelPosition pos)
        {
            if (pos != null)
                return GetTextForPos(pos.Row, pos.Column);

            return string.Empty;
        }

        #endregion // Excel Data Handling

        // -----------------------------------------

        #region Parse & Validate

        /// <summary>
        /// Check syntax/format of Excel file
        /// </summary>
        private void CheckPreCondition()
        {
            if (SheetData == null)
                throw new Exception("Keine Excel Sheet Daten vorhanden!");
        }

        /// <summary>
        /// Resolve all Names on the supplied Excel file
        /// </summary>
        /// <param name="excel"></param>
        private void ResolveNames(ExcelWrapper excel)
        {
            // Cell positions come from the version 2.8 entry in the default Settings, not from
            // names defined in the workbook; VersionDescription.Match fills dataPositions for that
            // version string.
            _settings = new Settings();
            _settings.SetDefaults();

            string parserName;
            List<DataPosition> dataPositions;
            VersionDescription.Match("2.8", _settings.VersionDescriptions, out parserName, out dataPositions);
            _resolvedNames = new Dictionary<string, ExcelWrapper.resolvedName>();
            foreach (DataPosition dp in dataPositions)
            {
                ExcelWrapper.resolvedName rn = new ExcelWrapper.resolvedName();
                rn.name    = dp.Name;
                rn.posStr  = dp.PosStr;
                // ExcelPosition takes the column first, then the row.
                rn.pos     = new ExcelPosition(dp.Pos.Column, dp.Pos.Row);
                // Dictionary.Add throws ArgumentException if two data positions share a name.
                _resolvedNames.Add(dp.Name, rn);
            }
        }

        /// <summary>
        /// Strips a leading run of digits plus the one character after it, which separates the
        /// index from the text. For "12 Brand" firstNonDigit is 2 and the result is "Brand". A cell
        /// of digits only, such as "12", becomes empty, and text without leading digits is returned
        /// unchanged. The caller passes only non-empty cells.
        /// </summary>
        private string FixFixText(string fixText)
        {
            // Remove Fixtext Index (excel sheet is Text-Starting-With-Isnumeric-Is-Evil :()
            int firstNonDigit = 0;
            while (firstNonDigit < fixText.Length && fixText[firstNonDigit] >= '0' && fixText[firstNonDigit] <= '9')
                ++firstNonDigit;
            if (firstNonDigit > 0)
            {
                if (firstNonDigit < fixText.Length)
                    fixText = fixText.Substring(firstNonDigit + 1);
                else
                    fixText = string.Empty;
            }

            return fixText;
        }

        /// <summary>
        /// Parse out Fixtext information
        /// </summary>
        /// <param name="excel"></param>
        private void ParseFixTextList(ExcelWrapper excel)
        {
            // The row range and columns come from static FixText settings; last also limits how
            // many rows the bulk read fetches.
            int first = FixText.FirstRow;
            int last = first + FixText.FixtextCount - 1;

            // Spaltenheader: "Text (Nr. Inhalt, Typ, file, row, col)", "LineFeed?"

            List<FixText> fixTexts = new List<FixText>();
            // Placeholder at index 0, so that a fixtext number read from the sheet is also its
            // position in this list; ParseSubRIC rejects indices below 1, so the placeholder is
            // never chosen from the sheet.
            fixTexts.Add(new FixText("PROGRAM ERROR: INDEX 0 MUST NOT BE USED", true));

            // The rows are read in one bulk call directly from the file rather than from
            // SheetData; the list ends at the first row with an empty text cell or after the last row.
            string[,] fixTextListValues = excel.SheetToValueArray(FixText.FixtextSheetNumber, last, FixText.LastColumn, false, 1, 1);
            int row = first;
            while (row <= fixTextListValues.GetUpperBound(0) && !String.IsNullOrEmpty(fixTextListValues[row, FixText.FixtextColumn]))
            {
                string fixText = FixFixText(fixTextListValues[row, FixText.FixtextColumn]);

                // Each line-feed cell must be exactly "0" or "1" after trimming. Anything else
                // aborts with the 1-based position of the fixtext; for example, the third row read
                // is reported as fixtext 3.
                string lineFeed = fixTextListValues[row, FixText.LineFeedColumn].Trim();
                bool addLF;
                if (lineFeed == "0")
                    addLF = false;
                else if (lineFeed == "1")
                    addLF = true;
                else
                    throw new Exception(string.Format("LineFeed - Information für Fixtext {0} nicht 0 oder 1", row - first + 1));

                fixTexts.Add(new FixText(fixText, addLF));

                ++row;
            }

            // The count minus one leaves out the placeholder.
            OnLoggingMessage(string.Format("{0} Fixtexte gefunden.", fixTexts.Count - 1));
            _uff.FixTexts = fixTexts;
        }

        private void ResolveNamesAndParseFixTextList()
        {
            // The workbook stays open only while the name table is built and the fixtext list is
            // read; the using block disposes the wrapper even if parsing the list throws.
            using (ExcelWrapper excel = new ExcelWrapper())
            {
                excel.Open(_inputFileName);
                ResolveNames(excel);
                ParseFixTextList(excel);
            }
        }

        /// <summary>
        /// Extract Version
        /// </summary>
        private void ParseVersion()
        {
            // An empty version cell aborts the parse.
            ExcelWrapper.resolvedName pos = _resolvedNames[nmFloriPlanVersion];
            _uff.Version = GetTextForPos(pos.pos.Row, pos.pos.Column);
            if (string.IsNullOrEmpty(_uff.Version))
                throw new Exception("Fehler: Angabe über ParserName des FloriPlan konnte nicht gefunden werden!");
        }

        /// <summary>
        /// Extract Number of Pagers
        /// </summary>
        private void ParseMelderCount()
        {
            ExcelWrapper.resolvedName pos = _resolvedNames[nmMelderCount];
            string melderCount = GetTextForPos(pos.pos.Row, pos.pos.Column);
            // An empty count is only a warning and stores 0; non-empty text that is not an integer
            // aborts.
            if (string.IsNullOrEmpty(melderCount))
            {
                OnLoggingMessage(string.Format("Achtung: Angabe über Anzahl der Melder (MelderCount) leer oder nicht vorhanden!"));
                _uff.PagerCount = 0;
            }
            else
            {
                int count;
                if (!int.TryParse(melderCount, out count))
                    throw new Exception(string.Format("Fehler: Unzulässiger Wert ('{0}') für Anzahl der Melder", melderCount));
                _uff.PagerCount = count;
            }
        }

        /// <summary>
        /// Parse Networks
        /// </summary>
        private void ParseNetworks()
        {
            List<Network> networks = new List<Network>();

            ExcelWrapper.resolvedName netzPos = _resolvedNames[nmNetzwerke];
            if (netzPos.pos == null)
                throw new Exception("Fehler: Netzwerk-Angabe in FloriPlan nicht gefunden!");

            int row = netzPos.pos.Row;
            int col = netzPos.pos.Column;

            // Networks are lettered 'a', 'b' and so on by row, and the letter advances even for
            // rows dropped below, so a profile's network letter stays tied to one row. Example:
            // rows 439,5/512, 0/0 and 440/1200 yield networks a and c, and no b.
            char name = 'a';
            // Reads downward until the first empty frequency cell; a row past the end of the sheet
            // reads as empty and ends the loop.
            while (!String.IsNullOrEmpty(GetTextForPos(row, col)))
            {
                Network n = new Network();
                n.NetworkName = name;

                double  mhz;
                int     baud;

                // The frequency accepts a decimal comma, which is turned into a dot before parsing
                // with the invariant culture, and the baud rate sits in the next column. Either
                // value failing to parse aborts the whole parse.
                if (!double.TryParse(_sheetData[row, col].Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out mhz) ||
                    !int.TryParse(_sheetData[row, col + 1], out baud))
                    throw new Exception("Netzwerk-Angabe in FloriPlan ungültig!");

                n.Mhz  = mhz;
                n.Baud = baud;

                // A row with a zero frequency or a zero baud rate is skipped but still uses up its
                // letter.
                if (n.Mhz != 0 && n.Baud != 0)
                    networks.Add(n);

                name++;
                row++;
            }

            if (networks.Count == 0)
                throw new Exception("Es muss mindestens ein gültiges Netzwerk definiert werden!");

            _uff.Networks = networks;
        }

        /// <summary>
        /// Parse Password
        /// </summary>
        private void ParsePasswort()
        {
            ExcelWrapper.resolvedName pwPos = _resolvedNames[nmMelderPassword];
            if (pwPos.pos == null)
                throw new Exception("Passwort-Angabe in FloriPlan nicht gefunden!");

            Password password = new Password();

            int row = pwPos.pos.Row;
            int col = pwPos.pos.Column;

            // Reads the raw grid rather than going through GetTextForPos, so the password cell and
            // the cell directly below it must lie inside SheetData.
            password.PasswordString = _sheetData[row, col].Trim();

            string strEnhancedPw = _sheetData[row + 1, col].Trim().ToLower();
            // Only the text "ja", in any case and after trimming, turns on the enhanced password.
            password.Enhanced = (strEnhancedPw == "ja");

            // An empty password is still stored, and the log text states that the setting is then
            // taken from the master file.
            if (password.PasswordString.Length > 0)
            {
                OnLoggingMessage("");
                OnLoggingMessage("Achtung: Passwort wird gesetzt!");
                OnLoggingMessage("");
            }
            else
            {
                OnLoggingMessage("Achtung: Leeres Passwort wird gesetzt, d.h. die Einstellung wird aus dem Masterfile genommen!");
            }

            if (password.Enhanced)
            {
                OnLoggingMessage("");
                OnLoggingMessage("ACHTUNG!!! \"Enhanced\" Passwort wird gesetzt! ACHTUNG!!!");
                OnLoggingMessage("");
            }

            _uff.Password = password;
        }

        /// <summary>
        /// Parse out Startup Texts
        /// </summary>
        private void ParseStartTexte()
        {
            ExcelWrapper.resolvedName startText1Pos = _resolvedNames[nmStarttext1];
            ExcelWrapper.resolvedName startText2Pos = _resolvedNames[nmStarttext2];
            ExcelWrapper.resolvedName startText3Pos = _resolvedNames[nmStarttext3];
            ExcelWrapper.resolvedName startText4Pos = _resolvedNames[nmStarttext4];

            StartTexts startTexts = new StartTexts();
            // All four start texts are required; all are read first and then checked in order, so
            // the first empty one is the one reported.
            startTexts.StartText1 = GetTextForPos(startText1Pos.pos.Row, startText1Pos.pos.Column);
            startTexts.StartText2 = GetTextForPos(startText2Pos.pos.Row, startText2Pos.pos.Column);
            startTexts.StartText3 = GetTextForPos(startText3Pos.pos.Row, startText3Pos.pos.Column);
            startTexts.StartText4 = GetTextForPos(startText4Pos.pos.Row, startText4Pos.pos.Column);

            if (string.IsNullOrEmpty(startTexts.StartText1))
                throw new Exception("Fehler: Angabe von StartText1 konnte nicht gefunden werden!");
            if (string.IsNullOrEmpty(startTexts.StartText2))
                throw new Exception("Fehler: Angabe von StartText2 konnte nicht gefunden werden!");
            if (string.IsNullOrEmpty(startTexts.StartText3))
                throw new Exception("Fehler: Angabe von StartText3 konnte nicht gefunden werden!");
            if (string.IsNullOrEmpty(startTexts.StartText4))
                throw new Exception("Fehler: Angabe von StartText4 konnte nicht gefunden werden!");

            _uff.StartTexts = startTexts;
        }

        /// <summary>
        /// Parse out the Pager types from the Floriplan
        /// </summary>
        private void ParsePagerTypes()
        {
            ExcelWrapper.resolvedName pos = _resolvedNames[nmPagerTypePos];
            if (pos.pos == null)
                throw new Exception("Fehler: Spalte für Pager-Typ nicht gefunden!");

            List<string> pagerTypes = new List<string>();
            int row = pos.pos.Row;
            int col = pos.pos.Column;

            // Scans the whole type column from the named row to the bottom of the sheet, not only
            // the pager rows, and collects each distinct lower-cased token.
            while (row <= _sheetData.GetUpperBound(0))
            {
                string ptoken = _sheetData[row, col].Trim().ToLower();
                // Tokens listed in PagerType.IgnoreType are neither checked nor collected.
                // ValidPagerType later treats a non-empty token missing from this list, such as an
                // ignored one, as the end of the pager list.
                if (!string.IsNullOrEmpty(ptoken) && !pagerTypes.Contains(ptoken) && !PagerType.IgnoreType.Contains(ptoken))
                {
                    try
                    {
                        // Called only for its check: an unknown token makes it throw, and the
                        // exception is replaced by one giving the row index. The returned value is
                        // discarded.
                        PagerType.PublicTypeToInternalType(ptoken);
                    }
                    catch ( Exception )
                    {
                        throw new Exception(string.Format("Fehler: Unbekannter Pager-Typ in FloriPlan, Zeile {0}", row));
                    }

                    pagerTypes.Add(ptoken);
                }
                ++row;
            }

            if (pagerTypes.Count == 0)
                throw new Exception("Keine Pager-Typen gefunden!");

            _uff.PagerTypes = pagerTypes;
        }

        /// <summary>
        /// Get type string from excel sheet for a specific RIC position
        /// </summary>
        /// <param name="ricPos">Position of RIC Nr</param>
        private string GetTypeFromRicPos(ExcelPosition ricPos)
        {
            // The type row lies two rows above the RIC number, matching the shift of subRICPos in
            // ParseRICs.
            ExcelPosition typePos = new ExcelPosition(ricPos);
            typePos.Row -= 2;
            return GetTextForPos(typePos);
        }

        /// <summary>
        /// Skip Separator Columns
        /// </summary>
        /// <param name="ricPos"></param>
        private void SkipSeparatorColumn(ExcelPosition ricPos)
        {
            // Joins every cell in the column from row 1 down to the RIC row. If all of them are
            // empty, the column counts as a separator and the passed position is moved one column
            // right in place.
            string accumulator = string.Empty;
            for (int row = 1; row <= ricPos.Row; ++row)
            {
                accumulator += GetTextForPos(new ExcelPosition(ricPos.Column, row));
            }
            if (string.IsNullOrEmpty(accumulator))
                ++ricPos.Column;
        }

        /// <summary>
        /// Parse Sub-RIC information
        /// </summary>
        /// <param name="ricPos"></param>
        /// <param name="subRICName"></param>
        /// <param name="ricNr"></param>
        /// <param name="frame"></param>
        private RIC ParseSubRIC(ExcelPosition ricPos, string subRICName, string ricNr, int frame)
        {
            RIC ret = new RIC();

            // typePos is a copy taken at the type row, so the offsets below are added to the row
            // of the RIC type cell, and the caller's position is not changed here.
            ExcelPosition typePos = new ExcelPosition(ricPos);

            // Check SubRIC-Name (A, B, C, D)
            ret.SubRICName = GetTextForPos(typePos.Row + OffsetRicPos_SubRICName, typePos.Column);
            // The letter row must read exactly A, B, C and D across the four columns of a block,
            // in that order, because the caller passes the expected letter for each column.
            if (ret.SubRICName != subRICName)
                throw new Exception(string.Format("Fehler in Formatierung. RIC {0} Subaddresse (A,B,C,D) nicht gefunden!", ricNr));

            ret.SheetColumn = typePos.Column;

            string strRicType = GetTextForPos(typePos.Row, typePos.Column);
            // PublicTypeToRicType throws on an unknown type; the exception is replaced by one
            // naming the RIC number, the letter and the type text.
            try
            {
                ret.Type = RIC.PublicTypeToRicType(strRicType);
            }
            catch (Exception)
            {
                throw new Exception(string.Format("Kann Typ für RIC {0}{1} nicht ermitteln: Typ = {2}", ricNr, subRICName, strRicType));
            }

            ret.RICNr = ricNr;
            ret.Frame = frame;

            // LG-Mask
            ret.LGAlarm = GetTextForPos(typePos.Row + OffsetRicPos_LGAlarm, typePos.Column);
            // LGAlarmForString is called only to check that the mask text parses; the text itself
            // is what gets stored.
            try
            {
                RIC.LGAlarmForString(ret.LGAlarm);
            }
            catch (Exception)
            {
                throw new Exception(string.Format("Kann LG-Maske für RIC {0} nicht parsen!", ricNr));
            }

            int melOut;
            if (!int.TryParse(GetTextForPos(typePos.Row + OffsetRicPos_Melody, typePos.Column), out melOut))
                throw new Exception(string.Format("Kann Signalton für RIC {0} nicht parsen!", ricNr));

            ret.Melody = melOut;

            string priority = GetTextForPos(typePos.Row + OffsetRicPos_Priority, typePos.Column).ToLower();
            // Priority is on for "x" in either case or for "1"; any other text, including an empty
            // cell, leaves it off.
            ret.Priority = (priority == "x" || priority == "1");

            int folder;
            if (!int.TryParse(GetTextForPos(typePos.Row + OffsetRicPos_Folder, typePos.Column), out folder))
                throw new Exception(string.Format("RIC {0}: Kann Ordner nicht parsen!", ricNr + subRICName));

            ret.Folder = folder;

            // Melderrückkanal
            string backChannel = GetTextForPos(typePos.Row + OffsetRicPos_BackChannel, typePos.Column).ToLower();
            // The back-channel mark is optional, but when present it must be "x" in either case.
            if (!string.IsNullOrEmpty(backChannel))
            {
                if (backChannel != "x")
                    throw new Exception(string.Format("RIC {0}: Meld.Rückkanal muss leer oder 'x' sein!", ricNr + subRICName));

                ret.BackChannel = true;
            }

            // Rückkanal
            string backChannelNo = GetTextForPos(typePos.Row + OffsetRicPos_BackChannelNumber, typePos.Column);
            // The back-channel number is optional; when present it must be an integer from 1 to 8,
            // so "0" or "9" aborts.
            if (!string.IsNullOrEmpty(backChannelNo))
            {
                int bcNr;
                if (!int.TryParse(backChannelNo, out bcNr) || bcNr < 1 || bcNr > 8)
                    throw new Exception(string.Format("RIC {0}: Der Wert für MR1-8 muss im Bereich 1..8 liegen", ricNr + subRICName));
                else
                    ret.BackChannelNumber = bcNr;
            }

            // Fixtext
            string fixtext = GetTextForPos(typePos.Row + OffsetRicPos_Fixtext, typePos.Column);
            // Only the leading digits of the fixtext cell form the index, so "3 Brand" gives 3. A
            // cell without leading digits aborts, and so does index 0, because FixTexts[0] is the
            // placeholder.
            int firstNonDigit = 0;
            while (firstNonDigit < fixtext.Length && fixtext[firstNonDigit] >= '0' && fixtext[firstNonDigit] <= '9')
                ++firstNonDigit;
            int fixtextIndex;
            if (firstNonDigit > 0 && int.TryParse(fixtext.Substring(0, firstNonDigit), out fixtextIndex))
            {
                ret.FixtextIndex = fixtextIndex;
                if (fixtextIndex < 1)
                    throw new Exception(string.Format("RIC {0}: Der Fixtext-Index darf nicht kleiner sein als 1!", ricNr + subRICName));
            }
            else
                throw new Exception(string.Format("RIC {0}: Kann Index für Fixtext nicht ermitteln!", ricNr + subRICName));

            // RIC Name
            ret.Name = GetTextForPos(typePos.Row + OffsetRicPos_RICName, typePos.Column);

            // Melderzuordnung
            ret.Selections = new List<int>();
            int currentRow = typePos.Row + OffsetRicPos_Selections;
            int lastRow = _sheetData.GetUpperBound(0);
            // Scans every row below the selection start down to the last sheet row; the row
            // numbers stored here are later matched against profile SheetRow values.
            while (currentRow <= lastRow)
            {
                // A mark is "x" in either case. Each marked row number is kept, and ParseProfile
                // later picks the RICs whose Selections contain its profile row.
                if (GetTextForPos(currentRow, typePos.Column).ToLower() == "x")
                    ret.Selections.Add(currentRow);
                    
                ++currentRow;
            }

            return ret;
        }
        /// <summary>
        /// Parse RICs, switching between RIC-Lists depending on the currently active WrittenValue
        /// </summary>
        private void ParseRICs()
        {
            if (_resolvedNames[nmLGMaske].pos == null)
                throw new Exception("Kann Position für LG-Maske im FloriPlan nicht ermitteln!");

            ExcelPosition lgMaskPos = new ExcelPosition(_resolvedNames[nmLGMaske].pos);
            string lgMaskStr = GetTextForPos(lgMaskPos).ToLower();
            // Any text containing "ein" (e.g. "Ein", "LG-Maske ein"), but not "nein", switches the
            // mask on; comparison is on the lower-cased text.
            _uff.LGMaskOn = (lgMaskStr.IndexOf("ein") >= 0 && lgMaskStr.IndexOf("nein") < 0);

            _uff.RICs = new List<RIC>();
            _uff.SingleRICTemplate = new List<RIC>();

            // Starts at the first RIC number cell and walks right four columns at a time, one
            // block of sub-RICs A to D per RIC number. Example: with the first number in column
            // 30, blocks start at columns 30, 34 and 38, and the sub-RICs of the first block sit
            // in columns 30 to 33.
            ExcelPosition ricPos = new ExcelPosition(_resolvedNames[nmFirstRICPos].pos);

            while (true)
            {
                string ricNr = GetTextForPos(ricPos);

                // A block whose number cell reads "einzelric" in any case holds templates for
                // per-profile single RICs. These go into SingleRICTemplate instead of RICs and
                // keep frame -1.
                bool isSingleRIC = (ricNr.ToLower() == "einzelric");
                // An empty number cell skips the block, but the walk still advances four columns.
                if (!string.IsNullOrEmpty(ricNr))
                {
                    // Read frame from above RIC-Nr-Indicator
                    int frame = -1;
                    if (!isSingleRIC)
                    {
                        // The frame is read from the cell directly above the RIC number; a
                        // non-integer only logs a warning and leaves frame at -1.
                        if (!int.TryParse(GetTextForPos(ricPos.Row - 1, ricPos.Column), out frame))
                        {
                            frame = -1;
                            OnLoggingMessage(string.Format("Achtung: Kann Frame-Nr. von RIC {0} nicht parsen!", ricNr));
                        }
                    }

                    // Sub-RIC parsing starts at the type row, two rows above the number, and moves
                    // one column right for each letter.
                    ExcelPosition subRICPos = new ExcelPosition(ricPos);
                    subRICPos.Row -= 2;

                    string[] subRICName = {"A", "B", "C", "D"};
                    
                    for ( int i = 0; i < subRICName.Length; ++i )
                    {
                        RIC ric = ParseSubRIC(subRICPos, subRICName[i], ricNr, frame);
                        if ( ric != null )
                        {
                            if (!isSingleRIC)
                                _uff.RICs.Add(ric);
                            else
                                _uff.SingleRICTemplate.Add(ric);
                        }
                        subRICPos.Column += 1;
                    }
                }

                ricPos.Column += 4;

                // Stops once the next block's first column lies past the last sheet column.
                if (ricPos.Column > SheetData.GetUpperBound(1))
                    break;
            }

            // Only normal RICs count here, so a sheet that holds nothing but single-RIC templates
            // aborts.
            if (_uff.RICs.Count == 0)
                throw new Exception("Es konnten keine RICs geparsed werden!");
        }

        /// <summary>
        /// Parse GSM Info
        /// </summary>
        private GSMInfo ParseGSMInfo(Pager pager, int gsmRow, int gsmColumn)
        {
            // Pager types without GSM capability get null GSM info.
            if (!pager.Type.CanGSM)
                return null;

            GSMInfo gsm = new GSMInfo();
            // Reads five adjacent cells from left to right. The caller passes the Pin column, so
            // PIN is read from the same cell as Pager.Pin, and SIM, APN, user name and password
            // follow in the next four columns.
            gsm.PIN = GetTextForPos(gsmRow, gsmColumn++);
            gsm.SIM = GetTextForPos(gsmRow, gsmColumn++);
            gsm.APN = GetTextForPos(gsmRow, gsmColumn++);
            gsm.Username = GetTextForPos(gsmRow, gsmColumn++);
            gsm.Password = GetTextForPos(gsmRow, gsmColumn);

            return gsm;
        }

        /// <summary>
        /// A row counts as a pager row when its type cell is empty or holds a token collected by
        /// ParsePagerTypes; rows past the end of the sheet read as empty and so also count.
        /// ParseProfiles and ParsePagers stop when this returns false.
        /// </summary>
        private bool ValidPagerType(int row)
        {
            ExcelWrapper.resolvedName pos = _resolvedNames[nmPagerTypePos];
            if (pos.pos == null)
                throw new Exception("Fehler: Spalte für Pager-Typ nicht gefunden!");

            string ptoken = GetTextForPos(row, pos.pos.Column).Trim().ToLower();
            return (string.IsNullOrEmpty(ptoken) || _uff.PagerTypes.Contains(ptoken));
        }

        /// <summary>
        /// Parse a profile
        /// </summary>
        /// <param name="pager">The Pager that contains this Profile</param>
        /// <param name="pRow"></param>
        /// <param name="pColumn"></param>
        /// <returns></returns>
        private Profile ParseProfile(Pager pager, int pRow, int pColumn)
        {
            // SheetRow ties the profile to its row, so that the RIC selection marks, which store
            // row numbers, can be matched further down.
            Profile result = new Profile();
            result.SheetRow = pRow;

            // The type cell must be "w" (select) or "s" (toggle) in either case. Anything else
            // aborts, including the empty cell after the last profile, which is why the message
            // asks for an end marker.
            string profileType = GetTextForPos(pRow, pColumn).ToLower();
            if (profileType != "w" && profileType != "s")
                throw new Exception(string.Format("Pager '{0}' ({1},{2}): Falscher Wert für Profile-Typ ('{3}') oder kein \"Ende\"", pager.PagerId, pRow, pColumn, profileType));

            result.Type = profileType == "w" ? Profile.profileTypes.profSelect : Profile.profileTypes.profToggle;

            string profileNr = GetTextForPos(pRow, pColumn + 1);
            int nr;
            if (!int.TryParse(profileNr, out nr))
                throw new Exception(string.Format("Pager {0}: Kann Profile-Nummer nicht parsen: '{1}'", pager.PagerId, profileNr));

            result.Number = nr;
            // Profile numbers must be unique within the pager across all of its row blocks, so the
            // same ID used for two different pagers is also reported here.
            if (pager.Profiles.FindIndex(p => p.Number == result.Number) >= 0)
                throw new Exception(string.Format("Pager '{0}' ({2},{3}): Profil Nummer {1} mehrfach vergeben oder mehrere Pager mit gleicher Identnummer ('{0}')!",
                                                          pager.PagerId, result.Number, pRow, pColumn));

            string available = GetTextForPos(pRow, pColumn + 2);
            // The available and active flags must each be exactly "0" or "1".
            if (available == "0")
                result.Available = false;
            else if (available == "1")
                result.Available = true;
            else
                throw new Exception(string.Format("Pager '{0}' ({1},{2}): verfügbar/nicht verfügbar Angabe für Profil {3} ist nicht 0 oder 1: ", pager.PagerId, pRow, pColumn, result.Number));

            string activated = GetTextForPos(pRow, pColumn + 3);
            if (activated == "0")
                result.Active = false;
            else if (activated == "1")
                result.Active = true;
            else
                throw new Exception(string.Format("Pager '{0}' ({1},{2}) aktiv/nicht aktiv Angabe für Profil {3} ist nicht 0 oder 1: ", pager.PagerId, pRow, pColumn, result.Number));

            result.Name        = GetTextForPos(pRow, pColumn + 4);
            // An empty name may repeat; a non-empty name must be unique within the pager.
            if (result.Name != string.Empty && pager.Profiles.FindIndex(p => p.Name == result.Name) >= 0)
                throw new Exception(string.Format("Pager '{0}' ({2},{3}): Profil Name '{1}' mehrfach vergeben!", pager.PagerId, result.Name, pRow, pColumn));

            result.UserInfo = GetTextForPos(pRow, pColumn + 5);

            // Column +6 is not read. The network cell must hold one letter, which is matched
            // against the letters ParseNetworks assigned. A letter whose row was skipped for a
            // zero value, or one past the last network, finds no match and aborts through Single.
            string networkName = GetTextForPos(pRow, pColumn + 7).ToLower();
            if (networkName.Length != 1)
                throw new Exception(string.Format("Pager '{0}' ({3},{4}): Netzwerk-Angabe für Profil {1} kann nicht geparst werden: '{2}'", pager.PagerId, result.Number, networkName, pRow, pColumn));

            try
            {
                result.Network = _uff.Networks.Where(n => n.NetworkName == networkName[0]).Single();
            }
            catch
            {
                throw new Exception(string.Format("Pager '{0}' ({3},{4}): Netzwerk für Profil {1} nicht identifizierbar: {2}", pager.PagerId, result.Number, networkName, pRow, pColumn));
            }

            // Collects every normal RIC whose Selections contain this profile's row.
            result.RICs = _uff.RICs.Where(ric => ric.Selections.Contains(result.SheetRow)).ToList();

            // The single-RIC column is read at this profile's row. A non-empty value must parse as
            // an integer, but the text itself, not the parsed number, is what goes to GetRICFor.
            string singleRIC = GetTextForPos(pRow, _resolvedNames[nmEinzelRICPos].pos.Column);
            if (singleRIC != string.Empty)
            {
                int singleRICNr;
                if (!int.TryParse(singleRIC, out singleRICNr))
                    throw new Exception(string.Format("Pager '{0}' ({2},{3}): Einzel-RIC kann nicht geparsed werden: '{1}'", pager.PagerId, singleRIC, pRow, pColumn));

                // For each template marked at this row, the handler builds a concrete RIC from the
                // template and the profile's single-RIC text. When no template is marked,
                // SingleRICs is not assigned.
                var templateRICs = _uff.SingleRICTemplate.Where(ric => ric.Selections.Contains(result.SheetRow)).ToList();

                if (templateRICs.Count > 0)
                {
                    result.SingleRICs = new List<RIC>();
                    foreach (RIC template in templateRICs)
                    {
                        result.SingleRICs.Add(_singleRICHandler.GetRICFor(template, singleRIC, ""));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Parse the profiles for a given pager.
        /// </summary>
        /// <param name="pager"></param>
        /// <param name="pgRow">In/Out: start/end Row of profiles</param>
        /// <param name="pgColumn"></param>
        /// <returns></returns>
        private List<Profile> ParseProfiles(Pager pager, ref int pgRow, int pgColumn)
        {
            // Profiles are appended straight to pager.Profiles and that same list is returned. A
            // pager met again by ID therefore keeps its earlier profiles, and the duplicate checks
            // in ParseProfile span all of its blocks.
            List<Profile> ret = pager.Profiles;

            ExcelWrapper.resolvedName pos = _resolvedNames[nmProfileListPos];

            while (true)
            {
                // Each profile row may leave the ID cell empty or repeat the current pager's ID; a
                // different ID in the middle of a block aborts.
                string pagerId = GetTextForPos(pgRow, pgColumn);
                if (!string.IsNullOrEmpty(pagerId) && pagerId != pager.PagerId)
                    throw new Exception(string.Format("Fehler: Pager {0} Zeile {1} - Identnummer {2} passt nicht!", pager.PagerId, pgRow, pagerId));

                Profile p = ParseProfile(pager, pgRow, pos.pos.Column);
                pager.Profiles.Add(p);
                ++pgRow;

                // pgRow now points past the parsed profile, and the next row's profile number
                // decides whether the block goes on.
                string profileId = GetTextForPos(pgRow, pos.pos.Column + 1);
                int nextId;
                if (int.TryParse(profileId, out nextId))
                {
                    // A number not above the last one, or an invalid type cell, ends the block.
                    // Example: after profile 3, with a valid type cell, a next number of 1 starts
                    // a new pager, 2 or 3 aborts as non-consecutive, and 4 or 7 continues. With an
                    // invalid type cell, any number ends the block.
                    if (nextId <= p.Number || !ValidPagerType(pgRow))
                    {
                        // there needs to be either a new start-Id (1), or the end of the hour/profile-list
                        if (nextId != 1 && ValidPagerType(pgRow))
                            throw new Exception(string.Format("Fehler: Pager {0} Zeile {1} - Profilnummer nicht fortlaufend!", pager.PagerId, pgRow));
                        break;
                    }
                }
                else // "Profil Nr" unset
                {
                    // Without a number, the row still belongs to this pager while its type cell is
                    // valid, so it is parsed as the next profile and must then hold a valid
                    // profile type.
                    if (!ValidPagerType(pgRow))
                        break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Read pagers and their profiles from the FloriPlan
        /// </summary>
        private void ParsePagers()
        {
            ExcelWrapper.resolvedName firstPagerPos = _resolvedNames[nmFirstPagerPos];
            if (firstPagerPos.pos == null)
                throw new Exception("Kann die Position der Liste der Pager nicht finden!");

            // Column headers run from the pager ID column up to the first RIC column, which is not
            // included.
            int rightmostColumn = _resolvedNames[nmFirstRICPos].pos.Column;

            int columnNamesRow = firstPagerPos.pos.Row - 1;
            int columnNamesCol = firstPagerPos.pos.Column;

            _uff.ColumnNames = new List<string>();
            // ColumnNamesBase lets ColumnNames[i] be mapped back to sheet column ColumnNamesBase +
            // i.
            _uff.ColumnNamesBase = columnNamesCol;
            while ( columnNamesCol < rightmostColumn )
            { 
                _uff.ColumnNames.Add(GetTextForPos(columnNamesRow, columnNamesCol++));
            }

            _uff.Pagers = new List<Pager>();

            // Iterate over all pagers
            int pgRow = firstPagerPos.pos.Row;
            int pgColumn = firstPagerPos.pos.Column;
            int lastRow = _sheetData.GetUpperBound(0);

            // The first pager row decides for the whole sheet whether pagers carry IDs; every
            // later pager start row must agree, or the parse aborts.
            bool parsingFirst = true;
            bool withPagerIds = false;
            while (pgRow <= lastRow)
            {
                // Id Handling
                string pagerId = GetTextForPos(pgRow, pgColumn);

                // Determine type of id handling for sheet
                if (parsingFirst)
                {
                    withPagerIds = !string.IsNullOrEmpty(pagerId);
                    parsingFirst = false;
                }

                // Verify sheet is either fully id based, or none
                if (string.IsNullOrEmpty(pagerId) == withPagerIds)
                    throw new Exception(string.Format("Fehler: Zeile {0} - entweder müssen alle Pager eine Identnummer haben, oder keiner", pgRow));

                // Assign row number for profile
                if (string.IsNullOrEmpty(pagerId))
                    pagerId = pgRow.ToString();

                // Without IDs, the row index text serves as the ID, so each start row makes a new
                // pager. With IDs, a repeated ID reuses the pager built earlier and adds this
                // block's rows and profiles to it. Example: IDs 17, 18, 17 give two pagers, the
                // first with two row blocks.
                Pager p;
                if (withPagerIds && _uff.pagerIdToPager.ContainsKey(pagerId))
                {
                    // Already parsed
                    p = _uff.pagerIdToPager[pagerId];
                }
                else
                {
                    // New pager found
                    p = new Pager();
                    // The serial number sits one column left of the ID column and is stored in
                    // upper case.
                    p.SerialNumber = GetTextForPos(pgRow, pgColumn - 1).ToUpper();
                    p.PagerId    = pagerId;
                    _uff.Pagers.Add(p);
                    _uff.pagerIdToPager[p.PagerId] = p;

                    p.Type = PagerType.PagerTypeFromPublicName(GetTextForPos(pgRow, pgColumn + OffsetFirstPagerPos_PagerType));
                    // Hybrid alarm is on only for the exact text "1".
                    p.HybridAlarm = (GetTextForPos(pgRow, pgColumn + OffsetFirstPagerPos_Hybrid) == "1");
                    p.Pin = GetTextForPos(pgRow, pgColumn + OffsetFirstPagerPos_Pin);
                    p.CustomText = GetTextForPos(pgRow, pgColumn + OffsetFirstPagerPos_CustomText);
                    p.GSMInfo = ParseGSMInfo(p, pgRow, pgColumn + OffsetFirstPagerPos_Pin);
                }

                // Records the block's start row. ParseProfiles then moves pgRow past the block,
                // and an invalid type cell at the new row ends the pager list.
                p.SheetRows.Add(pgRow);

                // Read all profiles of current pager
                p.Profiles = ParseProfiles(p, ref pgRow, pgColumn);

                // Next pager type
                if (!ValidPagerType(pgRow))
                    break;
            }
        }

        /// <summary>
        /// Gives each pager the union of its profiles' normal and single RICs, with duplicates
        /// removed by the set's equality for RIC. The resulting order comes from HashSet
        /// enumeration, which the library does not specify, and CollectAllPagerFixTexts numbers
        /// fixtexts in this order.
        /// </summary>
        private void CollectAllPagerRICs()
        {
            // Collect list of unique RICs over all profiles per pager
            foreach (Pager p in _uff.Pagers)
            {
                HashSet<RIC> uniqueRICs = new HashSet<RIC>();
                foreach (Profile prof in p.Profiles)
                {
                    if (prof.RICs != null)
                        foreach (var ric in prof.RICs)
                        {
                            if (!uniqueRICs.Contains(ric))
                                uniqueRICs.Add(ric);
                        }

                    if (prof.SingleRICs != null)
                        foreach (var ric in prof.SingleRICs)
                        {
                            if (!uniqueRICs.Contains(ric))
                                uniqueRICs.Add(ric);
                        }
                }
                p.RICs = uniqueRICs.ToList();
            }
        }

        /// <summary>
        /// Merge Pager + FixText Information into Mapping for Pager Fixtexts <--> Global Fixtexts
        /// </summary>
        private void CollectAllPagerFixTexts()
        {
            // Collect list of unique FixTexts over all profiles per pager
            foreach (Pager p in _uff.Pagers)
            {
                // Global fixtext indices are renumbered per pager from 1, in first-seen order over
                // p.RICs, and both directions are stored. Example: RIC fixtext indices 5, 2, 5, 7
                // give 5→1, 2→2 and 7→3.
                int pagerFixtextIndex = 1; // Index/Nr of Fixtext on pager. Pager Cannot use Fixtext Index 0
                foreach (RIC r in p.RICs)
                {
                    // New FixText found...
                    if (!p.ToPagerFixtexts.ContainsKey(r.FixtextIndex))
                    {
                        p.ToPagerFixtexts.Add(r.FixtextIndex, pagerFixtextIndex);
                        p.ToGlobalFixtexts.Add(pagerFixtextIndex, r.FixtextIndex);
                        ++pagerFixtextIndex;
                    }
                }
            }
        }

        #endregion // Parse & Validate

        // -----------------------------------------
        #region IParser

        public UnifiedFloriFormat Parse()
        {
            // Builds a fresh result for each call, and the sheet grid is passed along into it.
            _uff = new UnifiedFloriFormat();
            _uff.SheetData = SheetData;
            _singleRICHandler = new SingleRICHandler();

            // Needs InputFileName set, because it opens that file; every later step reads
            // SheetData and the name table.
            ResolveNamesAndParseFixTextList();

            ParseVersion();
            ParseMelderCount();
            ParseNetworks();
            ParsePasswort();
            ParseStartTexte();
            ParsePagerTypes();
            ParseRICs();
            // Networks, pager types and RICs must all exist before this step, because each profile
            // looks up its network, checks the next row's type cell and selects RICs by row.
            ParsePagers();
            // Pager RIC lists must be complete before fixtexts are numbered per pager.
            CollectAllPagerRICs();
            CollectAllPagerFixTexts();
            // Replacements and validation run last, on the complete result, and Validate reports
            // through the same logging event.
            _uff.ApplyFixTextReplacements();
            _uff.Validate(OnLoggingMessage);

            return _uff;
        }



        #endregion // IParser

        // -----------------------------------------

    }
}
