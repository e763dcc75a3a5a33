/*
 * Turns a version 2.9 FloriPlan worksheet into a UnifiedFloriFormat object. Parse opens the
 * workbook once, to take the cell positions of the 2.9 layout from the settings and to read the
 * fix text sheet. Every later step reads the in-memory SheetData grid at those positions. The
 * steps share the _uff result, the resolved positions and the single-RIC handler, and they run in
 * a fixed order: networks, pager types, fix texts and RICs must exist before pagers and their
 * profiles are read, because profiles look them up. Afterwards each pager's RICs and fix texts are
 * gathered, and the result is validated, with warnings reported through LoggingMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Text.RegularExpressions;

using Fendemex.Tools.QuanoVan.PagerObjects;
using Fendemex.Tools.QuanoVan.Excel;
using System.Windows.Forms;

namespace Fendemex.Tools.QuanoVan
{
    class FloriParser_v2_9 : IParser
    {
        #region IParser implementation
        /// <summary>
        /// Returns the static list of named positions built in the static constructor; the same
        /// array is shared by every instance.
        /// </summary>
        public string[] NamesToResolve
        {
            get { return _namesToResolve; }
        }

        Dictionary<String, ExcelWrapper.resolvedName> _resolvedNames;
        public Dictionary<String, ExcelWrapper.resolvedName> ResolvedNames { get; set; }

        /// <summary>
        /// Grid of cell texts that all parsing except the fix text list reads. It must be set
        /// before Parse runs, because every cell lookup calls GetUpperBound on it, and Parse hands
        /// the same grid on to the result.
        /// </summary>
        private string[,] _sheetData;
        public string[,] SheetData
        {
            get
            {
                return _sheetData;
            }
            set
            {
                _sheetData = value;
            }
        }

        /// <summary>
        /// Path of the workbook that ResolveNamesAndParseFixTextList opens to resolve positions and
        /// read the fix text sheet.
        /// </summary>
        private string _inputFileName;
        public string InputFileName
        {
            get
            {
                return _inputFileName;
            }
            set
            {
                _inputFileName = value;
            }
        }

        public event Action<String> ProgressMessage;
        private void OnProgressMessage(string message)
        {
            var handler = ProgressMessage;
            if (handler != null) handler(message);
        }

        /// <summary>
        /// Receives warnings and counts during parsing, and is also handed to the final validation
        /// of the result.
        /// </summary>
        public event Action<String> LoggingMessage;
        private void OnLoggingMessage(string message)
        {
            // The delegate is copied to a local first, so a handler removed between the null check
            // and the call cannot cause a null invocation.
            var handler = LoggingMessage;
            if (handler != null) handler(message);
        }
        #endregion


        /// <summary>
        /// Created fresh in ResolveNames; supplies the stored version descriptions from which the
        /// 2.9 cell positions are taken.
        /// </summary>
        private Settings _settings;
        /// <summary>
        /// The result being built. Parse replaces it on each call, and every parsing step writes
        /// into it or reads earlier steps' output from it.
        /// </summary>
        private UnifiedFloriFormat _uff;
        /// <summary>
        /// Created anew per Parse call; ParseProfile uses it to turn a single-RIC template plus a
        /// pager's RIC number and fix text into a concrete RIC.
        /// </summary>
        private SingleRICHandler _singleRICHandler;
        

        #region Constants
        /// <summary>
        /// Fills the list of names that must be resolved for this layout; runs once for the type,
        /// before first use.
        /// </summary>
        static FloriParser_v2_9()
        {
            _namesToResolve = new string[] {
                nmFloriPlanVersion,
                nmOrganisationID,
                nmMelderCount,
                nmMelderPassword,
                nmNetzwerke,
                nmLGMaske,
                nmEinzelRICPos,
                nmFirstRICPos,
                nmFirstPagerPos,
                nmProfileListPos,
                nmPagerTypePos,
                nmStarttext1,
                nmStarttext2,
                nmStarttext3,
                nmStarttext4,
                nmRicText,
                nmRicTestAlarm,
                nmRicNetz
            };
        }

        private const string nmSheetFixTexte = "Fixmeldungen"; // Name the Excel sheet
        
        
        private const string nmFixtextListPos = "Fixtextliste";  // Position of the Fixtexts in the FloriPlans
        private const string nmFloriPlanVersion = "FloriPlanVersion";
        private const string nmOrganisationID = "OrganisationID";

        private const string nmMelderCount = "MelderCount";
        private const string nmMelderPassword = "MelderPassword";
        private const string nmNetzwerke = "Netzwerke";
        private const string nmLGMaske = "LGMaske";
        private const string nmEinzelRICPos = "EinzelRICPos";
        private const string nmFirstRICPos = "FirstRICPos";
        private const string nmFirstPagerPos = "FirstPagerPos";
        private const string nmProfileListPos = "ProfileListPos";
        private const string nmPagerTypePos = "PagerTypePos";
        private const string nmStarttext1 = "Starttext1";
        private const string nmStarttext2 = "Starttext2";
        private const string nmStarttext3 = "Starttext3";
        private const string nmStarttext4 = "Starttext4";
        private const string nmRicText = "RicText";
        private const string nmRicTestAlarm = "RicTestAlarm";
        private const string nmRicNetz = "RicNetz";

        private static string[] _namesToResolve;

        /// <summary>
        /// The fix text list is read from this worksheet number and row, and ParseFixTextList walks
        /// rightwards starting at FixTextColumn.
        /// </summary>
        private const int FixTextSheetNumber = 3;
        private const int FixTextRow    = 16;
        private const int FixTextColumn = 25; 

        /// <summary>
        /// Column offsets from the FirstPagerPos column for the fields of a pager row; negative
        /// values lie left of it. With the pager id in column 10, the serial number is read from
        /// column 8 and the pager type from column 20.
        /// </summary>
        private const int OffsetFirstPagerPos_SerialNo    = -2;
        private const int OffsetFirstPagerPos_DeviceID    = -1;
        private const int OffsetFirstPagerPos_Vorname     =  2;
        private const int OffsetFirstPagerPos_Name        =  3;
        private const int OffsetFirstPagerPos_PagerType   = 10; // March14
        private const int OffsetFirstPagerPos_GSMInfo     = 13; // March14
        private const int OffsetFirstPagerPos_CustomText  = 9; // March14
        private const int OffsetFirstPagerPos_Hybrid      = 12; // March14
        private const int OffsetFirstPagerPos_Pin         = 13; // March14

        private const int OffsetProfileListPos_ProfileType   =  0;
        private const int OffsetProfileListPos_ProfileNumber =  1;

        /// <summary>
        /// Row offsets from the row that holds a RIC number, applied within that RIC's own column.
        /// With the number in row 30, the sub-RIC letter is in row 29, the type in row 28, the
        /// melody in row 32 and the row selections start at row 52.
        /// </summary>
        private const int OffsetRicPos_RicType             = -2;
        private const int OffsetRicPos_LGAlarm             =  1;
        private const int OffsetRicPos_Melody              =  2;
        private const int OffsetRicPos_Priority            =  3;
        private const int OffsetRicPos_Folder              =  4;
        private const int OffsetRicPos_BackChannelNumber   =  5; // March14
        private const int OffsetRicPos_SubRICName          = -1;
        private const int OffsetRicPos_BackChannel         = 10; // March14
        /// <summary>
        /// The fix text row lies directly below the back channel flag row.
        /// </summary>
        private const int OffsetRicPos_Fixtext             = OffsetRicPos_BackChannel+1;
        private const int OffsetRicPos_RICName             = 19; //March14
        private const int OffsetRicPos_Selections          = 22; //March14
        #endregion

        #region Real parseing
        /// <summary>
        /// Returns the cell text, or an empty string when the row or column is beyond the grid's
        /// upper bound or the cell is null. Reading past the sheet's end therefore ends the
        /// scanning loops instead of throwing. Trimming is on unless the caller asks for the raw
        /// text, as the fix text lookup in ParseSubRIC does.
        /// </summary>
        private string GetTextForPos(int row, int column, bool trim)
        {
            string result = String.Empty;
            if ((_sheetData.GetUpperBound(0) >= row) && (_sheetData.GetUpperBound(1) >= column))
            {
                result = _sheetData[row, column];
            }

            if (result == null)
            {
                return String.Empty;
            }
            else
            {
                return trim ? result.Trim() : result;
            }
        }

        private string GetTextForPos(int row, int column)
        {
            return GetTextForPos(row, column, true);
        }

        /// <summary>
        /// A null position yields an empty text, which callers treat like an empty cell.
        /// </summary>
        private string GetTextForPos(ExcelPosition pos)
        {
            if (pos != null)
            {
                return GetTextForPos(pos.Row, pos.Column);
            }
            else
            {
                return String.Empty;
            }
        }
        
        private void CheckPreCondition()
        {
            if (this.SheetData == null)
            {
                throw new Exception(String.Format("Keine Excel Sheet Daten vorhanden!"));
            }
        }

        /// <summary>
        /// Positions come from the stored version description for "2.9", not from the workbook.
        /// Each DataPosition becomes a resolvedName keyed by its name, so a name listed twice would
        /// make Dictionary.Add throw. Every later step reads _resolvedNames, so this has to run
        /// first.
        /// </summary>
        private void ResolveNames(ExcelWrapper excel)
        {
            _settings = new Settings();
            _settings.SetDefaults();
            string parserName;
            List<DataPosition> positions;

            // lese die Versionsbeschreibung mit den relativen Offsets der Version 2.9 ein.
            VersionDescription.Match("2.9", _settings.VersionDescriptions, out parserName, out positions); 

            // Der wahre Wert intressiert nicht, wir brauchen nur die Positionen der Version 2.9.
            // erstellt aus den Positionen die resolvedName-Liste - (Name,Pos,PosStr)
            _resolvedNames = new Dictionary<string, ExcelWrapper.resolvedName>();
            foreach (DataPosition dp in positions)
            {
                ExcelWrapper.resolvedName rn = new ExcelWrapper.resolvedName();
                rn.name = dp.Name;
                rn.posStr = dp.PosStr;
                // The constructor is called column first here, as elsewhere in this class.
                rn.pos = new ExcelPosition(dp.Pos.Column, dp.Pos.Row);
                _resolvedNames.Add(dp.Name, rn);
            }
        }

        /// <summary>
        /// Builds the global fix text list that ParseSubRIC searches to assign each RIC its
        /// FixtextIndex, so this must run before ParseRICs.
        /// </summary>
        private void ParseFixTextList(ExcelWrapper excel)
        {
            // Angabe im Format 1..foo, nicht 0..foo
            int row = _resolvedNames[nmLGMaske].pos.Row;
            int column = _resolvedNames[nmLGMaske].pos.Column;

            // Create a fixtext list
            List<FixText> fixtextList = new List<FixText>();
            // Index 0 is taken by a marker entry, so real texts start at 1. The marker has no
            // trailing space, while every looked-up text gets one, so a RIC can never resolve to
            // index 0.
            fixtextList.Add(new FixText("PROGRAM ERROR: INDEX 0 MUST NOT BE USED", true));

            // read the row of the FixTextSheet until an empty cell is found
            string[,] fixTexte = excel.SheetToValueArray(FixTextSheetNumber, FixTextRow, 16384, false, 1, 1);
            int fixRowBoundry    = fixTexte.GetUpperBound(0);
            int fixColumnBoundry = fixTexte.GetUpperBound(1);

            // parse the GlobalFixText worksheet and retrieve the text for the PagerFixTextIndex
            for (int fix = FixTextColumn; fix <= fixColumnBoundry && String.IsNullOrEmpty(fixTexte[FixTextRow, fix]) == false; fix++)
            {
                string txt = fixTexte[FixTextRow, fix];
                // A trailing space is appended when missing, so these entries compare equal to RIC
                // cell texts, which get the same treatment in ParseSubRIC; 'Brand' and 'Brand '
                // both become 'Brand '.
                if (!txt.EndsWith(" ")) { txt += " "; }
                fixtextList.Add(new FixText(txt, false));
            }
            // The count leaves out the index 0 marker.
            OnLoggingMessage(String.Format("{0} Fixtexte gefunden.", fixtextList.Count - 1));
            _uff.FixTexts = fixtextList;
        }

        /// <summary>
        /// Holds the workbook open only for name resolution and the fix text sheet. The using block
        /// disposes the wrapper even if either step throws.
        /// </summary>
        private void ResolveNamesAndParseFixTextList()
        {
            using (ExcelWrapper excel = new ExcelWrapper())
            {
                excel.Open(_inputFileName);

                ResolveNames(excel);
                ParseFixTextList(excel);
            }
        }

        private void ParseVersion()
        {
            ExcelWrapper.resolvedName rn = _resolvedNames["FloriPlanVersion"];
            _uff.Version = GetTextForPos(rn.pos.Row, rn.pos.Column);

            // An empty or missing version cell stops parsing.
            if (String.IsNullOrEmpty(_uff.Version))
            {
                throw new Exception("Fehler: Angabe über ParserName des FloriPlan konnte nicht gefunden werden!");
            }
        }

        private void ParseOrganisationId()
        {
            ExcelWrapper.resolvedName rn = _resolvedNames[nmOrganisationID];
            _uff.OrganisationID = GetTextForPos(rn.pos.Row, rn.pos.Column);
        }

        /// <summary>
        /// An empty cell only produces a warning and a count of 0, while a non-integer such as
        /// '12a' throws.
        /// </summary>
        private void ParseMelderCount()
        {
            ExcelWrapper.resolvedName rn = _resolvedNames["MelderCount"];
            String pagerCount = GetTextForPos(rn.pos.Row, rn.pos.Column);

            if (String.IsNullOrEmpty(pagerCount))
            {
                OnLoggingMessage(String.Format("Achtung: Angabe über Anzahl der Melder (MelderCount) leer oder nicht vorhanden!"));
                _uff.PagerCount = 0;
            }
            else
            {
                int parsedPagerCount;
                if (!int.TryParse(pagerCount, out parsedPagerCount))
                {
                    throw new Exception(String.Format("Fehler: Unzulässiger Wert ('{0}') für Anzahl der Melder", pagerCount));
                }
                _uff.PagerCount = parsedPagerCount;
            }
        }

        /// <summary>
        /// Reads one network per row, going down from the Netzwerke position until the first empty
        /// cell, and names them a, b, c in row order.
        /// </summary>
        private void ParseNetworks()
        {
            List<Network> networks = new List<Network>();

            ExcelWrapper.resolvedName rn = _resolvedNames["Netzwerke"];
            if (rn.pos == null)
            {
                throw new Exception("Fehler: Netzwerk-Angabe in FloriPlan nicht gefunden!");
            }
            int row = rn.pos.Row;
            int column = rn.pos.Column;
            char netName = 'a';

            // Network settings                
            while (!String.IsNullOrEmpty(GetTextForPos(row, column))) // abbruch wenn leerer Text ...
            {
                Network network = new Network();
                // The letter advances for every row, including rows later dropped for a zero
                // frequency, so profile network letters follow row order. With rows '0' and
                // '147,3', only the second is kept, and it is named 'b'.
                network.NetworkName = netName++;
                string mhz = _sheetData[row, column];
                double oMhz;
                int oBaud = -1; // das Feld Baudrate wird von keinem Hersteller mehr benutzt, wurde aber von der alten DLL gesetzt
                // The comma is replaced and the invariant culture is used, so '147,3' and '147.3'
                // both parse as 147.3; any text that is not a number throws.
                if (!Double.TryParse(mhz.Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture,out oMhz))
                {
                    throw new Exception("Netzwerk-Angabe in FloriPlan ungültig!");
                }
                network.Mhz = oMhz;
                // Baud is -1 on every row, so in the check below only a zero frequency drops a
                // network.
                network.Baud = oBaud;
                // Nur Netzwerke mit Werten übernehmen. Dadurch wird die alte Bahn-Vorlage kompatibel
                if ((network.Mhz != 0) && (network.Baud != 0)) networks.Add(network);
                row++;
            }

            if (networks.Count == 0)
            {
                throw new Exception("Es muss mindestens ein gültiges Netzwerk definiert werden!");
            }

            _uff.Networks = networks;
        }

        /// <summary>
        /// The 2.9 layout reads no password; the result gets an empty, non-enhanced one.
        /// </summary>
        private void ParsePasswort()
        {
            _uff.Password = new Password() { PasswordString = String.Empty, Enhanced = false };
        }
        #endregion

        /// <summary>
        /// All four start texts are required; the first empty one throws.
        /// </summary>
        private void ParseStartTexte()
        {
            ExcelWrapper.resolvedName r1 = _resolvedNames["Starttext1"];
            ExcelWrapper.resolvedName r2 = _resolvedNames["Starttext2"];
            ExcelWrapper.resolvedName r3 = _resolvedNames["Starttext3"];
            ExcelWrapper.resolvedName r4 = _resolvedNames["Starttext4"];
            StartTexts startTexts = new StartTexts();
            startTexts.StartText1 = GetTextForPos(r1.pos.Row, r1.pos.Column);
            startTexts.StartText2 = GetTextForPos(r2.pos.Row, r2.pos.Column);
            startTexts.StartText3 = GetTextForPos(r3.pos.Row, r3.pos.Column);
            startTexts.StartText4 = GetTextForPos(r4.pos.Row, r4.pos.Column);

            if (String.IsNullOrEmpty(startTexts.StartText1))
            {
                throw new Exception("Fehler: Angabe von StartText1 konnte nicht gefunden werden!");
            }

            if (String.IsNullOrEmpty(startTexts.StartText2))
            {
                throw new Exception("Fehler: Angabe von StartText2 konnte nicht gefunden werden!");
            }

            if (String.IsNullOrEmpty(startTexts.StartText3))
            {
                throw new Exception("Fehler: Angabe von StartText3 konnte nicht gefunden werden!");
            }

            if (String.IsNullOrEmpty(startTexts.StartText4))
            {
                throw new Exception("Fehler: Angabe von StartText4 konnte nicht gefunden werden!");
            }
            _uff.StartTexts = startTexts;
        }

        /// <summary>
        /// Collects the distinct, trimmed, lowercased pager type names in the PagerTypePos column,
        /// from its row to the last sheet row. Names in PagerType.IgnoreType are skipped. Any other
        /// name must be accepted by PagerType.PublicTypeToInternalType, or parsing stops with the
        /// row number. ValidPagerType later uses this list to tell pager rows from the end of the
        /// pager list.
        /// </summary>
        private void ParsePagerTypes()
        {
            List<string> pagerTypes = new List<string>();
            ExcelWrapper.resolvedName ptp = _resolvedNames["PagerTypePos"];

            if (ptp.pos == null)
            {
                throw new Exception("Fehler: Spalte für Pager-Typ nicht gefunden!");
            }
            
            int row = ptp.pos.Row;
            int column = ptp.pos.Column;
            while (row <= _sheetData.GetUpperBound(0))
            {
                string pagerType = _sheetData[row, column].Trim().ToLower();
                if (!String.IsNullOrEmpty(pagerType) && !pagerTypes.Contains(pagerType) && !PagerType.IgnoreType.Contains(pagerType))
                {
                    try
                    {
                        // Called only to validate the name; the converted value is not kept.
                        PagerType.PublicTypeToInternalType(pagerType);
                    }
                    catch (Exception)
                    {
                        throw new Exception(String.Format("Fehler: Unbekannter Pager-Typ in FloriPlan, Zeile {0}", row));
                    }
                    pagerTypes.Add(pagerType);
                }
                row++;
            }

            if (pagerTypes.Count == 0)
            {
                throw new Exception("Keine Pager-Typen gefunden!");
            }
            _uff.PagerTypes = pagerTypes;
        }

        private string GetTypeFromRicPos(ExcelPosition ricPos)
        {
            ExcelPosition rowTypePos = new ExcelPosition(ricPos);
            rowTypePos.Row += OffsetRicPos_RicType;
            return GetTextForPos(rowTypePos);
        }

        private void SkipSeparatorColumn(ExcelPosition ricPos)
        {
            // 2 von 4.13g FloriPlan und 4.0 haben leere Spalten zwischen den Einzel-RICs und Pager RICs!
            // Definition: Spalte ist leer, wenn in den Zeilen bis zur RIC-Zeile alle Felder leer sind
            string columnText = string.Empty;
            for (int tmpRow = 1; tmpRow <= ricPos.Row; tmpRow++)
            {
                columnText += GetTextForPos(new ExcelPosition(ricPos.Column, tmpRow));
            }

            if (String.IsNullOrEmpty(columnText))
            {
                ricPos.Column++;
            }
        }

        /// <summary>
        /// Reads the settings stored in one RIC column, at the row offsets defined above relative
        /// to ricPos, and returns the RIC or throws with the RIC number in the message. The sub-RIC
        /// letter cell must equal subRICName. The frame defaults to 0 and is stored as given.
        /// </summary>
        private RIC ParseSubRIC(ExcelPosition ricPos, string subRICName, string ricNr, int frame = 0)
        {
            RIC ric = new RIC();
            ExcelPosition typePos = new ExcelPosition(ricPos);
            ric.SubRICName = GetTextForPos(typePos.Row + OffsetRicPos_SubRICName, typePos.Column);
            if (ric.SubRICName != subRICName)
            {
                throw new Exception(String.Format("Fehler in Formatierung. RIC {0} Subaddresse (A,B,C,D) nicht gefunden!", ricNr));
            }

            ric.SheetColumn = typePos.Column;  // Nummer der Excel Spalte für RIC lesen

            // The type text is converted by RIC.PublicTypeToRicType; any exception from it is
            // replaced by a message naming the RIC and the text.
            string typeStr = GetTextForPos(typePos.Row + OffsetRicPos_RicType, typePos.Column); // March14

            try
            {
                ric.Type = RIC.PublicTypeToRicType(typeStr);
            }
            catch (Exception)
            {
                throw new Exception(String.Format("Kann Typ für RIC {0}{1} nicht ermitteln: Typ = {2}", ricNr, subRICName, typeStr));
            }
            ric.RICNr = ricNr;
            ric.Frame = frame;

            string lgStr = GetTextForPos(typePos.Row + OffsetRicPos_LGAlarm, typePos.Column); // March14
            ric.LGAlarm = lgStr;
            try
            {
                RIC.LGAlarmForString(lgStr); // Parsen darf keinen Fehler erzeugen. Die Routine wird anschließend nicht weiter genutzt
            }
            catch (Exception)
            {
                throw new Exception(String.Format("Kann LG-Maske für RIC {0} nicht parsen!", ricNr));
            }

            int melody;
            if (!int.TryParse(GetTextForPos(typePos.Row + OffsetRicPos_Melody, typePos.Column), out melody)) // March14
            {
                throw new Exception(String.Format("Kann Signalton für RIC {0} nicht parsen!", ricNr));
            }
            ric.Melody = melody;

            // An empty priority is allowed only when Globals.Settings.AllowEmptyRICParams is set,
            // and it leaves Priority null. Otherwise 'x' or '1' means true, and any other text,
            // such as '0', means false.
            string prioStr = GetTextForPos(typePos.Row + OffsetRicPos_Priority, typePos.Column).ToLower(); // March14
            if (String.IsNullOrEmpty(prioStr))
            {
                ric.Priority = null;
                if (!Globals.Settings.AllowEmptyRICParams)
                {
                    throw new Exception(String.Format("RIC {0}: Kein Wert für Priorität!", ricNr + subRICName));
                }
            }
            else
            {
                ric.Priority = (prioStr == "x") || (prioStr == "1");
            }

            // The same empty rule applies to the folder, except that a non-empty value must be an
            // integer.
            string folderStr = GetTextForPos(typePos.Row + OffsetRicPos_Folder, typePos.Column); // March14
            if (String.IsNullOrEmpty(folderStr))
            {
                ric.Folder = null;
                if (!Globals.Settings.AllowEmptyRICParams)
                {
                    throw new Exception(String.Format("RIC {0}: Kein Wert für Ordner!", ricNr + subRICName));
                }
            }
            else
            {
                int parsedFolderInt;
                if (!int.TryParse(folderStr, out parsedFolderInt))
                {
                    throw new Exception(String.Format("RIC {0}: Kann Ordner nicht parsen!", ricNr + subRICName));
                }
                ric.Folder = parsedFolderInt;
            }
            // The back channel flag may be empty, in which case it is not set here, or 'x' in any
            // case, which sets it; anything else throws.
            string backChannel = GetTextForPos(typePos.Row + OffsetRicPos_BackChannel, typePos.Column).ToLower();
            if (!String.IsNullOrEmpty(backChannel))
            {
                if (backChannel != "x") 
                {
                    throw new Exception(String.Format("RIC {0}: Meld.Rückkanal muss leer oder 'x' sein!", ricNr + subRICName));
                }
                ric.BackChannel = true;
            }
            // An optional back channel number must be an integer from 1 to 8; '0' or '9' throws.
            string backChannelNo = GetTextForPos(typePos.Row + OffsetRicPos_BackChannelNumber, typePos.Column);
            if (!String.IsNullOrEmpty(backChannelNo))
            {
                int parsedbackChannelNo;
                if (int.TryParse(backChannelNo, out parsedbackChannelNo) && parsedbackChannelNo >= 1 && parsedbackChannelNo <= 8)
                {
                    ric.BackChannelNumber = parsedbackChannelNo;
                }
                else
                {
                    throw new Exception(String.Format("RIC {0}: Der Wert für MR1-8 muss im Bereich 1..8 liegen", ricNr + subRICName));
                }
            }

            // Read untrimmed and padded with one trailing space, to match the entries built in
            // ParseFixTextList.
            string fixTextStr = GetTextForPos(typePos.Row + OffsetRicPos_Fixtext, typePos.Column, false);
            if (!fixTextStr.EndsWith(" ")) 
            {
                fixTextStr += " "; 
            }

            // The index is the position in _uff.FixTexts, counting the marker at 0, so a RIC whose
            // text is the third entry on the fix text sheet gets index 3.
            int fixTextIdx = 0; bool found = false;
            foreach (var ft in _uff.FixTexts)
            {
                if (fixTextStr == ft.Text)
                {
                    found = true; break;
                }
                fixTextIdx++;
            }
            if (found)
            {
                ric.FixtextIndex = fixTextIdx;
            }
            else
            {
                throw new Exception(string.Format("RIC {0}: Kann Index für Fixtext nicht ermitteln!", ricNr + subRICName));
            }
            
            ric.Name = GetTextForPos(typePos.Row + OffsetRicPos_RICName, typePos.Column); // March14

            // Records the sheet row numbers, from the selections offset to the last row, whose
            // cell in this column is 'x'. ParseProfile later gives a profile this RIC when the
            // profile's row is in the list; with 'x' in rows 52 and 55, the profiles on rows 52
            // and 55 receive it.
            List<int> selections = new List<int>(); // March14
            for (int index = typePos.Row + OffsetRicPos_Selections; index <= _sheetData.GetUpperBound(0); index++) // March14
            {
                string tmpString = GetTextForPos(index, typePos.Column);
                if (tmpString.ToLower() == "x")
                {
                    selections.Add(index);
                }
            }
            ric.Selections = selections;

            return ric;
        }

        /// <summary>
        /// Scans the row of RIC numbers from FirstRICPos to the last column and parses every
        /// non-empty cell as a RIC. A cell reading 'EinzelRIC' in any case marks a single-RIC
        /// template, which ParseProfile uses for pagers with their own RIC number. All other cells
        /// become shared RICs, and at least one shared RIC is required.
        /// </summary>
        private void ParseRICs()
        {
            // Angabe im Format 1..foo, nicht 0..foo
            if (_resolvedNames["LGMaske"].pos == null)
            {
                throw new Exception("Kann Position für LG-Maske im FloriPlan nicht ermitteln!");
            }

            // Zunächst feststellen, ob LG-Maske ein- oder ausgeschaltet ist
            ExcelPosition lgPos = new ExcelPosition(_resolvedNames["LGMaske"].pos);
            string lgMaskStr = GetTextForPos(lgPos).ToLower();
            // Checks whether the lowercased cell contains "ein" but not "nein". For example, "Ein"
            // and "LG-Maske ein" both turn the mask on, "Nein" does not.
            _uff.LGMaskOn = (lgMaskStr.IndexOf("ein") >= 0 && lgMaskStr.IndexOf("nein") < 0);

            // Lese die RICs ein
            // Mehrfachadressierbare RICs und Einzel-RIC-Vorlagen (Spalte AP.....)
            ExcelPosition actPos = new ExcelPosition(_resolvedNames["FirstRICPos"].pos);
            _uff.RICs = new List<RIC>();
            _uff.SingleRICTemplate = new List<RIC>();
            while (true)
            {
                string ricNumber = GetTextForPos(actPos);
                bool singleRIC = ricNumber.ToLower() == "einzelric";

                if (!String.IsNullOrEmpty(ricNumber))
                {
                    ExcelPosition actPos2 = new ExcelPosition(actPos);
                    // The sub-RIC letter sits one row above the RIC number.
                    string subRic = GetTextForPos(actPos.Row-1, actPos.Column);

                    RIC subRICTmpl = ParseSubRIC(actPos2, subRic, ricNumber);

                    if (subRICTmpl != null)
                    {
                        if (!singleRIC)
                        {
                            _uff.RICs.Add(subRICTmpl);
                        }
                        else
                        {
                            _uff.SingleRICTemplate.Add(subRICTmpl);
                        }
                    }
                }
                // Empty cells do not end the scan; only the sheet's last column does, so gaps
                // between RIC groups are allowed.
                actPos.Column++;
                if (actPos.Column > this.SheetData.GetUpperBound(1))
                {
                    break;
                }
            }

            if (_uff.RICs.Count == 0)
            {
                throw new Exception("Es konnten keine RICs geparsed werden!");
            }
        }

        /// <summary>
        /// Only pager types that report CanGSM get GSM data. The five values are read from
        /// consecutive columns starting at gsmColumn, in the order PIN, SIM, APN, user name,
        /// password.
        /// </summary>
        private GSMInfo ParseGSMInfo(Pager pager, int gsmRow, int gsmColumn)
        {
            if (!pager.Type.CanGSM)
            {
                // kein Pager mit GSM, also brauchen wir auch keine GSM-Info parsen
                return null;
            }

            GSMInfo result = new GSMInfo();
            result.PIN = GetTextForPos(gsmRow, gsmColumn++);
            result.SIM = GetTextForPos(gsmRow, gsmColumn++);
            result.APN = GetTextForPos(gsmRow, gsmColumn++);
            result.Username = GetTextForPos(gsmRow, gsmColumn++);
            result.Password = GetTextForPos(gsmRow, gsmColumn);
            return result;
        }

        /// <summary>
        /// Returns true when the row's pager type cell is empty or names a type collected by
        /// ParsePagerTypes. A row past the sheet's end reads as empty and so counts as valid. A
        /// type in PagerType.IgnoreType was not collected and returns false, like an unknown type.
        /// ParsePagers and ParseProfiles use a false result to find the end of the pager list.
        /// </summary>
        private bool ValidPagerType(int row)
        {
            ExcelWrapper.resolvedName ptp = _resolvedNames["PagerTypePos"];
            if (ptp.pos == null)
            {
                throw new Exception("Fehler: Spalte für Pager-Typ nicht gefunden!");
            }
            string pagerType = GetTextForPos(row, ptp.pos.Column).Trim().ToLower();

            return (String.IsNullOrEmpty(pagerType) || _uff.PagerTypes.Contains(pagerType));
        }

        /// <summary>
        /// Parses one profile row from fixed column offsets to the right of pColumn: 0 holds w or
        /// s, 1 the number, 2 availability, 3 activity, 4 the name, 5 the user info and 7 the
        /// network letter. The uniqueness checks run against profiles already on the pager, so the
        /// caller adds profiles to pager.Profiles in row order.
        /// </summary>
        private Profile ParseProfile(Pager pager, int pRow, int pColumn)
        {
            Profile result = new Profile();
            result.SheetRow = pRow;

            string profileTypeStr = GetTextForPos(pRow, pColumn).ToLower();
            if (profileTypeStr != "w" && profileTypeStr != "s")
            {
                throw new Exception(String.Format("Pager '{0}' ({1},{2}): Falscher Wert für Profile-Typ ('{3}') oder kein \"Ende\"", pager.PagerId, pRow, pColumn, profileTypeStr));
            }
            // 'w' gives profSelect and 's' gives profToggle; any other text, including an empty
            // cell after the last profile, throws.
            result.Type = (profileTypeStr == "w") ? Profile.profileTypes.profSelect : Profile.profileTypes.profToggle;

            string profileNumberStr = GetTextForPos(pRow, pColumn + 1);
            int profileNumber;
            if (!int.TryParse(profileNumberStr, out profileNumber))
            {
                throw new Exception(String.Format("Pager {0}: Kann Profile-Nummer nicht parsen: '{1}'", pager.PagerId, profileNumberStr));
            }

            result.Number = profileNumber;
            // Numbers must be unique across the pager's profiles, including profiles from earlier
            // rows of a repeated pager id.
            if (pager.Profiles.FindIndex(p => p.Number == result.Number) >= 0)
            {
                throw new Exception(String.Format("Pager '{0}' ({2},{3}): Profil Nummer {1} mehrfach vergeben oder mehrere Pager mit gleicher Identnummer ('{0}')!", pager.PagerId, result.Number, pRow, pColumn));
            }

            string available = GetTextForPos(pRow, pColumn + 2);
            // Only the exact texts '0' and '1' are accepted, for availability here and for
            // activity below.
            if (available == "0")
            {
                result.Available = false;
            }
            else if (available == "1")
            {
                result.Available = true;
            }
            else
            {
                throw new Exception(String.Format("Pager '{0}' ({1},{2}): verfügbar/nicht verfügbar Angabe für Profil {3} ist nicht 0 oder 1: ", pager.PagerId, pRow, pColumn, result.Number));
            }

            string active = GetTextForPos(pRow, pColumn + 3);
            if (active == "0")
            {
                result.Active = false;
            }
            else if (active == "1")
            {
                result.Active = true;
            }
            else
            {
                throw new Exception(String.Format("Pager '{0}' ({1},{2}) aktiv/nicht aktiv Angabe für Profil {3} ist nicht 0 oder 1: ", pager.PagerId, pRow, pColumn, result.Number));
            }

            result.Name = GetTextForPos(pRow, pColumn + 4);
            // Names need to be unique only when non-empty, so several unnamed profiles are
            // allowed.
            if (result.Name != String.Empty && pager.Profiles.FindIndex(p => p.Name == result.Name) >= 0)
            {
                throw new Exception(String.Format("Pager '{0}' ({2},{3}): Profil Name '{1}' mehrfach vergeben!", pager.PagerId, result.Name, pRow, pColumn));
            }

            result.UserInfo = GetTextForPos(pRow, pColumn + 5);
            // The network letter must be a single character that matches exactly one network name
            // from ParseNetworks; 'B' selects the network named 'b'.
            string networkName = GetTextForPos(pRow, pColumn + 7).ToLower();
            if (networkName.Length != 1)
            {
                throw new Exception(String.Format("Pager '{0}' ({3},{4}): Netzwerk-Angabe für Profil {1} kann nicht geparst werden: '{2}'", pager.PagerId, result.Number, networkName, pRow, pColumn));
            }
            try
            {
                result.Network = _uff.Networks.Where(n => n.NetworkName == networkName[0]).Single();
            }
            catch
            {
                throw new Exception(String.Format("Pager '{0}' ({3},{4}): Netzwerk für Profil {1} nicht identifizierbar: {2}", pager.PagerId, result.Number, networkName, pRow, pColumn));
            }

            // Gives the profile every shared RIC whose Selections hold this profile's sheet row.
            result.RICs = _uff.RICs.Where(ric => ric.Selections.Contains(result.SheetRow)).ToList();

            // A non-empty single-RIC cell must be an integer; the cell to its right supplies the
            // fix text passed to the handler.
            string einzelricStr = GetTextForPos(pRow, _resolvedNames["EinzelRICPos"].pos.Column);
            string einzelric_fixtext = GetTextForPos(pRow, _resolvedNames["EinzelRICPos"].pos.Column + 1); // March14
            if (einzelricStr != String.Empty)
            {
                int einzelricIndex;
                if (!int.TryParse(einzelricStr, out einzelricIndex))
                {
                    throw new Exception(String.Format("Pager '{0}' ({2},{3}): Einzel-RIC kann nicht geparsed werden: '{1}'", pager.PagerId, einzelricStr, pRow, pColumn));
                }

                var einzelricList = _uff.SingleRICTemplate.Where(ric => ric.Selections.Contains(result.SheetRow)).ToList();
                // At most one single-RIC template may select this row: none leaves SingleRICs
                // unassigned, and more than one throws.
                if (einzelricList.Count > 0)
                {
                    if (einzelricList.Count != 1)
                    {
                        throw new Exception(String.Format("Pager '{0}' ({1},{2}): Einzel-RIC nicht eindeutig.", pager.PagerId, pRow, pColumn));
                    }
                    result.SingleRICs = new List<RIC>();
                    foreach (RIC singleRIC in einzelricList)
                    {
                        result.SingleRICs.Add(_singleRICHandler.GetRICFor(singleRIC, einzelricStr, einzelric_fixtext)); // März14: neue Einzel-Ric Tabelle
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads consecutive profile rows for the pager, starting at pgRow, and leaves pgRow on the
        /// first row after them, which ParsePagers then treats as the next pager row. pgColumn is
        /// the id column: an empty id continues the pager, and a different id throws.
        /// </summary>
        private List<Profile> ParseProfiles(Pager pager, ref int pgRow, int pgColumn)
        {
            List<Profile> result = pager.Profiles;
            ExcelWrapper.resolvedName profilePos = _resolvedNames["ProfileListPos"];

            // Erwartung: Spalte weiter rechts steht die Liste der Profile, beginnend links mit Spalte "w/s", weitere Spalten werden implizit nach rechts ausgewertet
            // Liste endet, wenn entweder kein w/s in der Spalte steht, oder die ProfileID sich ändert
            while (true)
            {
                string pgId = GetTextForPos(pgRow, pgColumn);
                if (!String.IsNullOrEmpty(pgId) && pgId != pager.PagerId)
                {
                    throw new Exception(String.Format("Fehler: Pager {0} Zeile {1} - Identnummer {2} passt nicht!", pager.PagerId, pgRow, pgId));
                }

                Profile profile = ParseProfile(pager, pgRow, profilePos.pos.Column);
                pager.Profiles.Add(profile);

                pgRow++;


                string profileNumberStr = GetTextForPos(pgRow, profilePos.pos.Column + 1);
                int profileNumber;
                // After each profile, the next row's profile number decides. A larger number on a
                // row with a valid pager type continues this pager, while a 1 or an invalid pager
                // type ends it. Any other number that is not larger than the current one throws,
                // so 1, 2, 4 is accepted and 1, 3, 2 throws at the 2.
                if ((int.TryParse(profileNumberStr, out profileNumber)) == true)
                {
                    if ((profileNumber <= profile.Number) || ValidPagerType(pgRow) == false)
                    {
                        if ((profileNumber != 1) && ValidPagerType(pgRow))
                        {
                            throw new Exception(String.Format("Fehler: Pager {0} Zeile {1} - Profilnummer nicht fortlaufend!", pager.PagerId, pgRow));
                        }
                        break;
                    }
                }
                else
                {
                    // Without a number, a row with a valid type continues, and ParseProfile then
                    // demands its w/s value. Past the last sheet row the type reads as empty and
                    // counts as valid, so the list must be closed by a row whose type was not
                    // collected; otherwise ParseProfile throws.
                    if (ValidPagerType(pgRow) == false)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the column titles left of the first RIC column, then the pager rows. Each pager's
        /// fixed fields are read from its first row, and then ParseProfiles consumes its profile
        /// rows and moves actPgRow forward. The method returns as soon as the row after a pager has
        /// a pager type that ParsePagerTypes did not collect.
        /// </summary>
        private void ParsePagers()
        {
            ExcelWrapper.resolvedName rn = _resolvedNames["FirstPagerPos"];
            if (rn.pos == null)
            {
                throw new Exception("Kann die Position der Liste der Pager nicht finden!");
            }

            int firstRICPosColIndex = _resolvedNames["FirstRICPos"].pos.Column;

            // die Spaltennamen der RIC-Auswahlspalten ermitteln
            int nameRow = rn.pos.Row - 1;
            int nameColumn = rn.pos.Column;
            _uff.ColumnNames = new List<string>(); // ggf. muß der Name der ersten Spalte auch ermittelt werden, da es Formate gibt, wo der Name in der ersten Auswahlspalte und bei anderen Formaten in der Spalte links daneben steht.
            _uff.ColumnNamesBase = nameColumn;
            // Titles are taken from the row above the first pager, from the pager id column up to
            // but not including the FirstRICPos column.
            while (nameColumn < firstRICPosColIndex)
            {
                _uff.ColumnNames.Add(GetTextForPos(nameRow, nameColumn++));
            }

            // Liste der Pager einlesen
            _uff.Pagers = new List<Pager>();
            int actPgRow = rn.pos.Row;
            int actPgColumn = rn.pos.Column;
            int rowBoundry = _sheetData.GetUpperBound(0);
            bool firstPager = true;
            bool withPagerIds = false;
            while (actPgRow <= rowBoundry)
            {
                Pager pager;
                string pgId = GetTextForPos(actPgRow, actPgColumn);

                // der erste Pager legt fest, ob alle Pager eine Identnummer haben
                if (firstPager)
                {
                    withPagerIds = !String.IsNullOrEmpty(pgId);
                    firstPager = false;
                }
                // Once the first pager has fixed the mode, a row whose id presence differs throws.
                if (String.IsNullOrEmpty(pgId) == withPagerIds)
                {
                    throw new Exception(String.Format("Fehler: Zeile {0} - entweder müssen alle Pager eine Identnummer haben, oder keiner", actPgRow));
                }
                if (String.IsNullOrEmpty(pgId))
                {
                    // Without ids, the row number becomes the id, for example '40' for a pager on
                    // row 40, so each block is a separate pager.
                    pgId = actPgRow.ToString();
                }

                // With ids, a repeated id continues the earlier pager: its fields are not read
                // again, and its new rows and profiles are appended.
                if (!withPagerIds || !_uff.pagerIdToPager.ContainsKey(pgId))
                {
                    pager = new Pager();
                    pager.SerialNumber = GetTextForPos(actPgRow, actPgColumn + OffsetFirstPagerPos_SerialNo).ToUpper();
                    pager.DeviceId = GetTextForPos(actPgRow, actPgColumn + OffsetFirstPagerPos_DeviceID);
                    pager.PagerId = pgId;
                    _uff.Pagers.Add(pager);
                    _uff.pagerIdToPager[pager.PagerId] = pager;

                    // Pager fields are read at the column offsets defined above; the hybrid flag
                    // is set only by the exact text '1'.
                    pager.Type = PagerType.PagerTypeFromPublicName(GetTextForPos(actPgRow, actPgColumn + OffsetFirstPagerPos_PagerType));
                    pager.HybridAlarm = GetTextForPos(actPgRow, actPgColumn + OffsetFirstPagerPos_Hybrid) == "1";
                    pager.Pin = GetTextForPos(actPgRow, actPgColumn + OffsetFirstPagerPos_Pin);
                    pager.CustomText = GetTextForPos(actPgRow, actPgColumn + OffsetFirstPagerPos_CustomText);

                    pager.GSMInfo = ParseGSMInfo(pager, actPgRow, actPgColumn + OffsetFirstPagerPos_GSMInfo);
                }
                else
                {
                    pager = _uff.pagerIdToPager[pgId];
                }
                pager.SheetRows.Add(actPgRow);

                // Profile des Pager einlesen, Zeilenzahl wird dabei angepasst
                pager.Profiles = ParseProfiles(pager, ref actPgRow, actPgColumn);

                if (!ValidPagerType(actPgRow))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Merges each pager's shared and single RICs from all its profiles into one set, so a RIC
        /// selected by several profiles appears once, and then orders them by sheet column.
        /// </summary>
        private void CollectAllPagerRICs()
        {
            foreach (Pager pager in _uff.Pagers)
            {
                HashSet<RIC> ricMasterList = new HashSet<RIC>();
                foreach (Profile profile in pager.Profiles)
                {
                    if (profile.RICs != null)
                    {
                        foreach (RIC profileRIC in profile.RICs)
                        {
                            if (!ricMasterList.Contains(profileRIC ))
                            {
                                ricMasterList.Add(profileRIC);
                            }
                        }
                    }
                    if (profile.SingleRICs != null)
                    {
                        foreach (RIC singleRIC in profile.SingleRICs)
                        {
                            if (!ricMasterList.Contains(singleRIC))
                            {
                                ricMasterList.Add(singleRIC);
                            }
                        }
                    }
                }
                // nach Excel-Spalte sortiert
                pager.RICs = ricMasterList.OrderBy(r => r.SheetColumn).ToList(); // März14
            }
        }

        /// <summary>
        /// Numbers each pager's fix texts from 1 in the order of its RICs and keeps the mapping in
        /// both directions between global and pager-local index. With RICs using global indices 5,
        /// 2, 5 and 7, the map is 5 to 1, 2 to 2 and 7 to 3. This relies on CollectAllPagerRICs
        /// having filled pager.RICs.
        /// </summary>
        private void CollectAllPagerFixTexts()
        {
            foreach (Pager pager in _uff.Pagers)
            {
                int pagerLocalFixTextIdx = 1;
                foreach (RIC ric in pager.RICs)
                {
                    if (!pager.ToPagerFixtexts.ContainsKey(ric.FixtextIndex))
                    {
                        pager.ToPagerFixtexts.Add(ric.FixtextIndex, pagerLocalFixTextIdx);
                        pager.ToGlobalFixtexts.Add(pagerLocalFixTextIdx, ric.FixtextIndex);
                        pagerLocalFixTextIdx++;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new result on each call, in dependency order. Names and fix texts come first,
        /// because every position lookup and the RIC fix text index need them. Networks, pager
        /// types and RICs come before pagers, because profiles and the pager list end check look
        /// them up. Pager RICs come before pager fix texts. For this layout, frame and sub-RIC
        /// validation are switched off and device ids are treated as pager ids.
        /// </summary>
        public UnifiedFloriFormat Parse()
        {
            _uff = new UnifiedFloriFormat();
            _uff.SheetData = this.SheetData;
            _uff.DontValidateFrames = true;
            _uff.DontValidateSubRics = true;
            _uff.DeviceIdIsPagerId = true;

            _singleRICHandler = new SingleRICHandler();

            ResolveNamesAndParseFixTextList();
            ParseVersion();
            ParseOrganisationId();

            ParseMelderCount();
            ParseNetworks();
            ParsePasswort();
            ParseStartTexte();
            ParsePagerTypes();

            ParseRICs();
            ParsePagers();

            CollectAllPagerRICs();
            CollectAllPagerFixTexts();

            // Runs after the per-pager fix text maps are built. Validation comes last and reports
            // through LoggingMessage.
            _uff.ApplyFixTextReplacements();

            _uff.Validate(OnLoggingMessage);
            return _uff;
        }
    }
}
