/*
 * Turns a FloriPlan worksheet, already loaded as a two-dimensional string array, into a
 * UnifiedFloriFormat object. Parse runs a fixed sequence. It opens the workbook file through
 * ExcelWrapper to resolve the named cells and read the fix text list. It then reads version, pager
 * count, networks, password, start texts, pager types, RIC columns and pager rows from the array,
 * and each step stores its result in the shared _uff. Later steps rely on earlier ones: profiles
 * look up networks, RICs and pager types gathered before them, and the per-pager RIC and fix text
 * tables are built last. Malformed values abort the run with an exception carrying a German
 * message, while warnings go out through LoggingMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fendemex.Tools.QuanoVan.Excel;
using Fendemex.Tools.QuanoVan.PagerObjects;
using System.Data;
using System.Windows.Forms;
using System.Globalization;

namespace Fendemex.Tools.QuanoVan
{
	/// <summary>
	/// Holds per-run state in fields, so SheetData and InputFileName must be set before Parse, and
	/// each Parse call rebuilds _uff and _singleRICHandler from scratch.
	/// </summary>
	class FloriParser_v2_5 : IParser
	{

		public event Action<string> ProgressMessage;

        private void OnProgressMessage(string message)
        {
            if (ProgressMessage != null)
            {
                ProgressMessage(message);
            }
        }
		/// <summary>
		/// Receives warnings and counts while parsing; the same raiser is handed to
		/// UnifiedFloriFormat.Validate, so its messages arrive here as well.
		/// </summary>
		public event Action<string> LoggingMessage;

        /// <summary>
        /// Raises LoggingMessage only when a handler is attached; with no subscriber, messages are
        /// simply dropped.
        /// </summary>
        private void OnLoggingMessage(string message)
        {
            if (LoggingMessage != null)
            {
                LoggingMessage(message);
            }
        }

		/// <summary>
		/// Cell text indexed as [row, column]. Positions from the resolved names are used as
		/// indexes without any offset, and GetUpperBound gives the last row and column that the
		/// loops scan to.
		/// </summary>
		private string[,] _sheetData;

		private string _inputFileName;

		/// <summary>
		/// Filled by ResolveNames with one entry per name in _namesToResolve. Several parse steps
		/// treat an entry with a null pos as "name not found in the workbook".
		/// </summary>
		private Dictionary<string, ExcelWrapper.resolvedName> _resolvedNames;

		/// <summary>
		/// The result under construction; every Parse* and Collect* step writes into it, and Parse
		/// replaces it on each call.
		/// </summary>
		private UnifiedFloriFormat _uff;

        /// <summary>
        /// Builds the concrete single RICs that ParseProfile attaches to profiles from the template
        /// RICs.
        /// </summary>
        private SingleRICHandler _singleRICHandler;


		#region Sheets and Cells
		const string nmSheetFixTexte = "Fixmeldungen";
		
		const string nmFixtextListPos = "Fixtextliste";
		
		const string nmFloriPlanVersion = "FloriPlanVersion";

        const string nmMelderCount = "MelderCount"; // resolved

		const string nmMelderPassword = "MelderPassword";

		const string nmNetzwerke = "Netzwerke";

		const string nmLGMaske = "LGMaske";

		const string nmEinzelRICPos = "EinzelRICPos";

        const string nmFirstRICPos = "FirstRICPos";

        const string nmFirstPagerPos = "FirstPagerPos";

        const string nmProfileListPos = "ProfileListPos";

        const string nmProfileTypePos = "ProfileTypePos";

        const string nmPagerTypePos = "PagerTypePos";

        const string nmStarttext1 = "Starttext1";

        const string nmStarttext2 = "Starttext2";

        const string nmStarttext3 = "Starttext3";

        const string nmStarttext4 = "Starttext4";

        const string nmRicText = "RicText";

        const string nmRicTestAlarm = "RicTestAlarm";

        const string nmRicNetz = "RicNetz";

		/// <summary>
		/// Every name here is passed to ExcelWrapper.ResolveNames. A constant used as a key into
		/// _resolvedNames must be listed here, or its lookup has no entry to find.
		/// </summary>
		static string[] _namesToResolve = { nmFloriPlanVersion
											, nmMelderCount
											, nmMelderPassword
											, nmNetzwerke
											, nmLGMaske
											, nmEinzelRICPos
                                            , nmFirstRICPos
                                            , nmFirstPagerPos
                                            , nmProfileListPos
                                            , nmProfileTypePos
                                            , nmPagerTypePos
                                            , nmStarttext1
                                            , nmStarttext2
                                            , nmStarttext3
                                            , nmStarttext4
                                            
                                            , nmRicText
                                            , nmRicTestAlarm
                                            , nmRicNetz

		};

		/// <summary>
		/// Returns the shared static array itself rather than a copy, so element changes made
		/// through it affect every instance.
		/// </summary>
		public string[] NamesToResolve
		{
			get
			{
				return _namesToResolve;
			}
		}

		public Dictionary<string, ExcelWrapper.resolvedName> ResolvedNames { get; set; }

		/// <summary>
		/// Must be set before Parse. Parse also passes this same array on as _uff.SheetData, and
		/// every cell read in the parser goes through it.
		/// </summary>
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
		/// Path of the workbook that ResolveNamesAndParseFixTextList opens to resolve names and
		/// read fix texts, separately from the cell text in SheetData.
		/// </summary>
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
		#endregion

		public FloriParser_v2_5()
		{
		}

		/// <summary>
		/// Returns an empty string for a position past the last row or column and for a null cell,
		/// so scans can run off the end of the data safely. Only upper bounds are checked, so
		/// callers must pass non-negative indexes.
		/// </summary>
		private string GetTextForPos(int row, int column, bool trim)
		{
			string ret = String.Empty;
			if (SheetData.GetUpperBound(0) >= row
				&& SheetData.GetUpperBound(1) >= column)
			{
				ret = SheetData[row, column];
			}

			if (ret == null)
			{
				return String.Empty;
			}

			return trim ? ret.Trim() : ret;
		}

		private string GetTextForPos(int row, int column)
		{
			return GetTextForPos(row, column, true);
		}

		/// <summary>
		/// A null position reads as an empty cell, which lets callers pass positions of names that
		/// did not resolve.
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
			if (SheetData == null)
			{
				throw new Exception(String.Format("Keine Excel Sheet Daten vorhanden!"));
			}
		}

		/// <summary>
		/// Replaces any earlier lookup table with what the open workbook resolves for
		/// _namesToResolve.
		/// </summary>
		private void ResolveNames(ExcelWrapper excel)
		{
			_resolvedNames = excel.ResolveNames(_namesToResolve);
		}

		/// <summary>
		/// Strips a leading number and the one character after it, whatever that character is.
		/// Examples: "12-Brand" gives i = 2 and Substring(3) = "Brand"; "123" becomes empty;
		/// "Brand" is returned unchanged.
		/// </summary>
		private string FixFixText(string fixText)
		{
			int i = 0;
			while (i < fixText.Length
				&& fixText[i] >= '0' && fixText[i] <= '9')
			{
				i++;
			}

			if (i > 0) // found a number prefix
			{
				if (i < fixText.Length) // make sure the text consists of more than numbers
				{
					fixText = fixText.Substring(i + 1); // also remove the delimiting "-"
				}
				else
				{
					fixText = String.Empty;
				}
			}

			return fixText;
		}

		/// <summary>
		/// Reads the fix text rows from the workbook itself rather than from SheetData and stores
		/// them in _uff.FixTexts.
		/// </summary>
		private void ParseFixTextList(ExcelWrapper excel)
		{
			List<FixText> result = new List<FixText>();
            // This placeholder keeps each list position equal to its fix text number, which is why
            // ParseSubRIC rejects indexes below 1.
            result.Add(new FixText("PROGRAM ERROR: INDEX 0 MUST NOT BE USED", true));
            int r = FixText.FirstRow;
			// Reads a fixed window of 9999 data rows starting at row 2; the list ends at the first
			// empty text cell or after the last used row.
			int rMax = r + FixText.FixtextCount - 1;
			string[,] ary = excel.SheetToValueArray(FixText.FixtextSheetNumber, rMax, FixText.LastColumn, false, 1, 1);
			// The loop stops at the end of the returned array or at the first empty text cell,
			// whichever comes first.
			while (r <= ary.GetUpperBound(0) && !String.IsNullOrEmpty(ary[r, FixText.FixtextColumn]))
			{
				string fixText = FixFixText(ary[r, FixText.FixtextColumn]);
				string lineFeed = ary[r, FixText.LineFeedColumn].Trim();
				bool lf;
				// Only exactly "0" or "1" after trimming is accepted. Anything else aborts the
				// whole parse, and the message reports the fix text number as r - 1.
				if (lineFeed == "0")
				{
					lf = false;
				}
				else if (lineFeed == "1")
				{
					lf = true;
				}
				else
				{
					throw new Exception(String.Format("Fehler: LineFeed - Information für Fixtext {0} nicht 0 oder 1!", r - 1));
				}

				result.Add(new FixText(fixText, lf));
				r++;
			}

            // The reported count leaves out the placeholder at index 0.
            OnLoggingMessage(String.Format("{0} Fixtexte gefunden.", result.Count - 1));

            _uff.FixTexts = result;
		}

		/// <summary>
		/// Must run before every other parse step, because they all read _resolvedNames. The using
		/// block disposes the wrapper even when fix text parsing throws.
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


		/// <summary>
		/// An empty version cell aborts the parse.
		/// </summary>
		private void ParseVersion()
		{
			ExcelWrapper.resolvedName n = _resolvedNames[nmFloriPlanVersion];
			_uff.Version =  GetTextForPos(n.pos.Row, n.pos.Column);
			if (String.IsNullOrEmpty(_uff.Version))
			{
				throw new Exception("Fehler: Angabe über Version des FloriPlan (Name: FloriPlanVersion) konnte nicht gefunden werden!");
			}
		}

		/// <summary>
		/// An empty cell is only a warning and yields 0. A non-integer value such as "12,5" throws,
		/// while "12" yields 12.
		/// </summary>
		private void ParseMelderCount()
		{
			ExcelWrapper.resolvedName n = _resolvedNames[nmMelderCount];
			string s = GetTextForPos(n.pos.Row, n.pos.Column);
			if (String.IsNullOrEmpty(s))
			{
				OnLoggingMessage(String.Format("Achtung: Angabe über Anzahl der Melder (MelderCount) leer oder nicht vorhanden!"));
				_uff.PagerCount = 0;
			}
			else
			{
				int i;
				if (!int.TryParse(s, out i))
				{
					throw new Exception(String.Format("Fehler: Unzulässiger Wert ('{0}') für Anzahl der Melder", s));
				}

				_uff.PagerCount = i;
			}
		}

		/// <summary>
		/// Reads frequency and baud pairs downward from the Netzwerke cell until the first empty
		/// frequency cell. Letters are assigned by row, starting at 'a', and a row with 0 MHz or 0
		/// baud is dropped but still uses up its letter. For example, rows 147.5/512, 0/0 and
		/// 148.1/1200 give networks 'a' and 'c'. Profiles later refer to networks by these letters.
		/// </summary>
		private void ParseNetworks()
		{
            List<Network> list = new List<Network>();
            
            ExcelWrapper.resolvedName n = _resolvedNames[nmNetzwerke];
			if (n.pos == null)
			{
				throw new Exception(String.Format("Fehler: Netzwerk-Angabe in FloriPlan nicht gefunden!"));
			}

			int row = n.pos.Row;
			int column = n.pos.Column;
			char currentNetwork = 'a';
			while (!String.IsNullOrEmpty(GetTextForPos(row , column)))
			{
				Network network = new Network();
				network.NetworkName = currentNetwork;
				double frequence;
				int baud;
				// Commas become dots before parsing with the invariant culture, so both "147,55"
				// and "147.55" give 147.55.
				if (!Double.TryParse(_sheetData[row, column].Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out frequence)
					|| !int.TryParse(_sheetData[row, column + 1], out baud))
				{
					throw new Exception(String.Format("Netzwerk-Angabe in FloriPlan ungültig!"));
				}

				network.Mhz = frequence;
				network.Baud = baud;

                if (network.Mhz != 0 && network.Baud != 0)
                    list.Add(network);

				currentNetwork++;

				row++;
			}

			// At least one network must survive the zero filter; otherwise the parse aborts.
			if (list.Count == 0)
			{
				throw new Exception("Es muss mindestens ein gültiges Netzwerk definiert werden!");
			}

			_uff.Networks = list;
		}

		/// <summary>
		/// The password sits in the resolved cell, and the cell directly below enables the enhanced
		/// mode when it reads "ja" in any letter case.
		/// </summary>
		private void ParsePasswort()
		{
			ExcelWrapper.resolvedName n = _resolvedNames[nmMelderPassword];
			if (n.pos == null)
			{
				throw new Exception(String.Format("Passwort-Angabe in FloriPlan nicht gefunden!"));
			}

			Password p = new Password();
			int row = n.pos.Row;
			int column = n.pos.Column;
			p.PasswordString = _sheetData[row, column].Trim();
			string en = _sheetData[row + 1, column].Trim().ToLower();
			p.Enhanced = (en == "ja");

			// An empty password is still stored; the warning states that the device then keeps the
			// setting from the master file.
			if (p.PasswordString.Length > 0)
			{
				OnLoggingMessage("");
				OnLoggingMessage("Achtung: Passwort wird gesetzt!");
				OnLoggingMessage("");
			}
			else
			{
				OnLoggingMessage(String.Format("Achtung: Leeres Passwort wird gesetzt, d.h. die Einstellung wird aus dem Masterfile genommen!"));
			}

			if (p.Enhanced)
			{
				OnLoggingMessage("");
				OnLoggingMessage(String.Format("ACHTUNG!!! \"Enhanced\" Passwort wird gesetzt! ACHTUNG!!!"));
				OnLoggingMessage("");
			}

			_uff.Password = p;
		}

		/// <summary>
		/// All four start texts are required. They are all read first and then checked in order, so
		/// the first empty one decides which error is raised.
		/// </summary>
		private void ParseStartTexte()
		{
            ExcelWrapper.resolvedName rs1 = _resolvedNames[nmStarttext1];
            ExcelWrapper.resolvedName rs2 = _resolvedNames[nmStarttext2];
            ExcelWrapper.resolvedName rs3 = _resolvedNames[nmStarttext3];
            ExcelWrapper.resolvedName rs4 = _resolvedNames[nmStarttext4];
			StartTexts st = new StartTexts();
			st.StartText1 = GetTextForPos(rs1.pos.Row, rs1.pos.Column);
			st.StartText2 = GetTextForPos(rs2.pos.Row, rs2.pos.Column);
			st.StartText3 = GetTextForPos(rs3.pos.Row, rs3.pos.Column);
			st.StartText4 = GetTextForPos(rs4.pos.Row, rs4.pos.Column);
			if (String.IsNullOrEmpty(st.StartText1))
			{
				throw new Exception("Fehler: Angabe von StartText1 konnte nicht gefunden werden!");
			}

			if (String.IsNullOrEmpty(st.StartText2))
			{
				throw new Exception("Fehler: Angabe von StartText2 konnte nicht gefunden werden!");
			}

			if (String.IsNullOrEmpty(st.StartText3))
			{
				throw new Exception("Fehler: Angabe von StartText3 konnte nicht gefunden werden!");
			}

			if (String.IsNullOrEmpty(st.StartText4))
			{
				throw new Exception("Fehler: Angabe von StartText4 konnte nicht gefunden werden!");
			}

			_uff.StartTexts = st;
		}

		/// <summary>
		/// Collects the distinct pager types, trimmed and lowercased, from the pager type column,
		/// from its resolved row down to the last sheet row. Entries in PagerType.IgnoreType are
		/// skipped. ValidPagerType later uses this list to decide which rows belong to the pager
		/// list.
		/// </summary>
		private void ParsePagerTypes()
		{
			ExcelWrapper.resolvedName n = _resolvedNames[nmPagerTypePos];
			if (n.pos == null)
			{
				throw new Exception("Fehler: Spalte für Pager-Typ nicht gefunden!");
			}

			List<string> pagerTypes = new List<string>();
			int row = n.pos.Row;
			int column = n.pos.Column;
			while (row <= _sheetData.GetUpperBound(0))
			{
				string pt = _sheetData[row, column].Trim().ToLower();
				if (!String.IsNullOrEmpty(pt) 
					&& !pagerTypes.Contains(pt)
					&& !PagerType.IgnoreType.Contains(pt))
				{
					try
					{
						// Called only to validate the type. Its own exception is replaced by one
						// that names the offending row.
						PagerType.PublicTypeToInternalType(pt);
					}
					catch (Exception)
					{
						throw new Exception(String.Format("Fehler: Unbekannter Pager-Typ in FloriPlan, Zeile {0}", row));
					}

					pagerTypes.Add(pt);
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
			ExcelPosition typeForRicPos = new ExcelPosition(ricPos);
			typeForRicPos.Row = typeForRicPos.Row - 2;
			return GetTextForPos(typeForRicPos);
		}

		private void SkipSeparatorColumn(ExcelPosition ricPos)
		{
			string columnText = String.Empty;
			for ( int r = 1; r <= ricPos.Row; r++)
			{
				columnText += GetTextForPos(new ExcelPosition(ricPos.Column, r));
			}

			if (String.IsNullOrEmpty(columnText))
			{
				ricPos.Column += 1;
			}
		}

        /// <summary>
        /// yPos points two rows above the RIC number cell. Fields are read at fixed row offsets
        /// from it: +0 type, +3 LG alarm, +4 signal tone, +5 priority, +6 folder, +12 sub address
        /// letter, +14 fix text, +22 name, and +25 onward the profile selections. For example, a
        /// RIC number in row 10 gives yPos row 8, letter in row 20, fix text in row 22 and
        /// selections from row 33. This method either returns a RIC or throws.
        /// </summary>
        private RIC ParseSubRIC(ExcelPosition ricPos, string subRICName, string ricNr, int frame)
		{
            RIC ric = new RIC();
			ExcelPosition yPos = new ExcelPosition(ricPos);
            ric.SubRICName = GetTextForPos(yPos.Row + 12, yPos.Column);
            // The letter check forces the four sub RICs A to D into consecutive columns; a missing
            // or shifted column fails here.
            if (ric.SubRICName != subRICName)
			{
				throw new Exception(String.Format("Fehler in Formatierung. RIC {0} Subaddresse (A,B,C,D) nicht gefunden!", ricNr));
			}

            ric.SheetColumn = yPos.Column;

			string type = GetTextForPos(yPos);

			try
			{
                ric.Type = RIC.PublicTypeToRicType(type);
			}
			catch(Exception)
			{
				throw new Exception(String.Format("Kann Typ für RIC {0}{1} nicht ermitteln: Typ = {2}", ricNr, subRICName, type));
			}

            ric.RICNr = ricNr;
            ric.Frame = frame;
            ric.LGAlarm = GetTextForPos(yPos.Row + 3, yPos.Column);
			try
			{
				// Only validates the mask text; the raw string stays in ric.LGAlarm and the
				// converted value is discarded.
				RIC.LGAlarmForString(ric.LGAlarm);
			}
			catch(Exception)
			{
				throw new Exception(String.Format("Kann LG-Maske für RIC {0} nicht parsen!", ricNr));
			}

			int melody;
			if (!int.TryParse(GetTextForPos(yPos.Row + 4, yPos.Column), out melody))
			{
				throw new Exception(String.Format("Kann Signalton für RIC {0} nicht parsen!", ricNr));
			}

            ric.Melody = melody;

			string priorityString = GetTextForPos(yPos.Row + 5, yPos.Column).ToLower();
            // Only "x" or "1" sets priority; an empty cell or any other text leaves it false.
            ric.Priority = priorityString == "x" || priorityString == "1";

			int folder;
			if (!int.TryParse(GetTextForPos(yPos.Row + 6, yPos.Column), out folder))
			{
				throw new Exception(String.Format("Kann Ordner für RIC {0} nicht parsen!", ricNr));
			}

            ric.Folder = folder;

			// The cell must start with digits. "7-Brand" gives index 7, "0-Text" throws because
			// the index is below 1, and "Brand" throws because no index is found.
			string fixText = GetTextForPos(yPos.Row + 14, yPos.Column); 
			int i = 0;
			while (i < fixText.Length && fixText[i] >= '0' && fixText[i] <= '9') ++i;
			int index;
			if (i > 0 && int.TryParse(fixText.Substring(0, i), out index))
			{
                ric.FixtextIndex = index;

                if (index < 1)
                {
                    throw new Exception(String.Format("RIC {0}: Der Fixtext-Index darf nicht kleiner sein als 1!", ricNr + subRICName));
                }
			}
			else
			{
				throw new Exception(String.Format("Kann Index für Fixtext von RIC {0} nicht ermitteln!", ricNr));
			}

            ric.Name = GetTextForPos(yPos.Row + 22, yPos.Column);

            ric.Selections = new List<int>();
			int r = yPos.Row + 25;
			int rMax = SheetData.GetUpperBound(0);
			// Each row marked "x" is stored by its sheet row number; profiles later pick their
			// RICs by matching that row. Rows from r up to and including the last sheet row are
			// scanned.
			while (r <= rMax)
			{
				if (GetTextForPos(r, yPos.Column).ToLower() == "x")
				{
					ric.Selections.Add(r);
				}

				r++;
			}

			return ric;
		}

		/// <summary>
		/// Reads the LG mask switch, then walks RIC groups of four columns starting at FirstRICPos.
		/// A group whose number cell reads "einzelric" in any case becomes a template stored in
		/// SingleRICTemplate, with frame -1. Other groups need an integer frame in the row above
		/// the number and go into _uff.RICs. A group with an empty number cell is skipped, but the
		/// walk still advances four columns.
		/// </summary>
		private void ParseRICs()
		{
			if (_resolvedNames[nmLGMaske].pos == null)
			{
				throw new Exception("Kann Position für LG-Maske im FloriPlan nicht ermitteln!");
			}

			ExcelPosition lgm = new ExcelPosition(_resolvedNames[nmLGMaske].pos);
			string onOrOff = GetTextForPos(lgm).ToLower();
			// The LG mask counts as on when the cell contains "ein" anywhere, in any letter case,
			// but not as part of "nein".
			_uff.LGMaskOn = onOrOff.IndexOf("ein") >= 0 && onOrOff.IndexOf("nein") < 0;

			ExcelPosition ricPos = new ExcelPosition(_resolvedNames[nmFirstRICPos].pos);
			_uff.RICs = new List<RIC>();
            _uff.SingleRICTemplate = new List<RIC>();
			while(true)
			{
				string ricNr = GetTextForPos(ricPos);
				bool isSingleRIC = (ricNr.ToLower() == "einzelric");
				if (!String.IsNullOrEmpty(ricNr))
				{
					int frame = -1;
                    if (!isSingleRIC)
                    {
                        if (!int.TryParse(GetTextForPos(ricPos.Row - 1, ricPos.Column), out frame))
                        {
                            throw new Exception(String.Format("Kann Frame-Nr. von RIC {0} nicht parsen!", ricNr));
                        }
                    }

					ExcelPosition yPos = new ExcelPosition(ricPos);
                    yPos.Row = yPos.Row - 2;

                    foreach (string s in new string[] { "A", "B", "C", "D" })
                    {
                        RIC ric = ParseSubRIC(yPos, s, ricNr, frame);

                        if (ric != null)
                        {
                            if (!isSingleRIC)
                            {
                                _uff.RICs.Add(ric);
                            }
                            else
                            {
                                _uff.SingleRICTemplate.Add(ric);
                            }
                        }

                        yPos.Column += 1;
                    }
				}


                // Groups start every four columns. With FirstRICPos in column 20 and 30 as the
                // last column, groups at 20, 24 and 28 are visited. The group at 28 reads column
                // 31 as empty, so its "D" letter check throws.
                ricPos.Column += 4; 

				if (ricPos.Column > SheetData.GetUpperBound(1))
				{
					break;
				}
			}

            
			// Template groups do not count here; at least one regular RIC is required.
			if (_uff.RICs.Count == 0)
			{
				throw new Exception("Es konnten keine RICs geparsed werden!");
			}
		}

		/// <summary>
		/// Returns null for pager types without GSM capability. Otherwise it reads five consecutive
		/// cells: SIM, PIN, APN, user name and password. ParsePagers passes the ident column + 9,
		/// so an ident in column 5 reads columns 14 to 18.
		/// </summary>
		private GSMInfo ParseGSMInfo(Pager pager, int gsmRow, int gsmColumn)
		{
			if (!pager.Type.CanGSM)
			{
				return null;
			}

			GSMInfo gsm = new GSMInfo();
			gsm.SIM = GetTextForPos(gsmRow, gsmColumn++);
			gsm.PIN = GetTextForPos(gsmRow, gsmColumn++);
			gsm.APN = GetTextForPos(gsmRow, gsmColumn++);
			gsm.Username = GetTextForPos(gsmRow, gsmColumn++);
			gsm.Password = GetTextForPos(gsmRow, gsmColumn);

			return gsm;
		}

		/// <summary>
		/// A row counts as a pager row only when its type cell holds one of the types collected by
		/// ParsePagerTypes. An empty or ignored type therefore returns false, so ParsePagerTypes
		/// must run first.
		/// </summary>
		private bool ValidPagerType(int row)
		{
			ExcelWrapper.resolvedName n = _resolvedNames[nmPagerTypePos];
			if (n.pos == null)
			{
				throw new Exception("Fehler: Spalte für Pager-Typ nicht gefunden!");
			}

			string type = GetTextForPos(row, n.pos.Column).Trim().ToLower();
			return _uff.PagerTypes.Contains(type);
		}

		/// <summary>
		/// pColumn is the ident column + 3. Relative to it, the code reads +0 the type ("w" select,
		/// "s" toggle), +1 the profile number, +2 the name and +5 the network letter. With the
		/// ident in column 5, these are columns 8, 9, 10 and 13.
		/// </summary>
		private Profile ParseProfile(Pager pager, int pRow, int pColumn)
		{
			Profile result = new Profile();
			result.SheetRow = pRow;
			
			// parse type
			string type = GetTextForPos(pRow, pColumn).ToLower();
			if (type != "w" && type != "s")
			{
				throw new Exception(String.Format("Pager {0}: Falscher Wert für Profile-Typ: {1}", pager.PagerId, type));
			}

			result.Type = type == "w" ? Profile.profileTypes.profSelect : Profile.profileTypes.profToggle;

			// parse number
			string number = GetTextForPos(pRow, pColumn + 1);
			int profileNumber;
			if (!int.TryParse(number, out profileNumber))
			{
				throw new Exception(String.Format("Pager {0}: Kann Profile-Nummer nicht parsen: '{1}'", pager.PagerId, number));
			}

			result.Number = profileNumber;

			// make sure the number isn't used already; no need for case insensitivity here -> numbers
			if (pager.Profiles.FindIndex(p => p.Number == result.Number) >= 0)
			{
				throw new Exception(String.Format("Pager '{0}' ({2},{3}): Profil Nummer {1} mehrfach vergeben!", pager.PagerId, result.Number, pRow, pColumn));
			}

			// parse name and check for uniqueness
			result.Name = GetTextForPos(pRow, pColumn + 2);
			// Empty names are exempt from the uniqueness check, so any number of profiles may
			// leave the name blank.
			if (result.Name != String.Empty && pager.Profiles.FindIndex(p => p.Name == result.Name) >= 0)
			{
				throw new Exception(String.Format("Pager '{0}' ({2},{3}): Profil Name '{1}' mehrfach vergeben!", pager.PagerId, result.Name, pRow, pColumn));
			}

			// parse network
			string networkName = GetTextForPos(pRow, pColumn + 5).ToLower();
			if (networkName.Length != 1)
			{
				throw new Exception(String.Format("Pager '{0}' ({3},{4}): Netzwerk-Angabe für Profil {1} kann nicht geparst werden: '{2}'", pager.PagerId, result.Number, networkName, pRow, pColumn));
			}

			try
			{
				// Single throws on zero or several matches. A letter dropped by the zero filter in
				// ParseNetworks therefore ends here.
				result.Network = _uff.Networks.Where(n => n.NetworkName == networkName[0]).Single();
			}
			catch
			{
				throw new Exception(String.Format("Pager '{0}' ({3},{4}): Netzwerk für Profil {1} nicht identifizierbar: {2}", pager.PagerId, result.Number, networkName, pRow, pColumn));
			}

			// A profile gets every regular RIC that has an "x" in this profile's sheet row, which
			// is why ParseRICs must finish first.
			result.RICs = _uff.RICs.Where(ric => ric.Selections.Contains(result.SheetRow)).ToList();


            // single rics
            string singleRIC = GetTextForPos(pRow, _resolvedNames[nmEinzelRICPos].pos.Column);
            int singleRICIndex;
            // The cell must hold an integer, but the parsed value only validates it; the original
            // text is passed to GetRICFor. SingleRICs is set only when at least one template RIC
            // is marked in this row.
            if (singleRIC != String.Empty)
            {
                if (!int.TryParse(singleRIC, out singleRICIndex))
                {
                    throw new Exception(String.Format("Pager '{0}' ({2},{3}): Einzel-RIC kann nicht geparsed werden: '{1}'", pager.PagerId, singleRIC, pRow, pColumn));
                }

                List<RIC> einzelRics = _uff.SingleRICTemplate.Where(ric => ric.Selections.Contains(result.SheetRow)).ToList();

                if (einzelRics.Count > 0)
                {
                    result.SingleRICs = new List<RIC>();
                    foreach (RIC eRic in einzelRics)
                    {
                        result.SingleRICs.Add(_singleRICHandler.GetRICFor(eRic, singleRIC, ""));
                    }
                }
            }

			return result;
		}

		/// <summary>
		/// Parses the profile on pgRow, then keeps going on the following rows while the ident cell
		/// and the next two cells are empty and the row has a valid pager type. For example, a
		/// block at row 10 with blank continuation rows 11 and 12 yields three profiles and stops
		/// at row 13. It appends to pager.Profiles and returns that same list.
		/// </summary>
		private List<Profile> ParseProfiles(Pager pager, int pgRow, int pgColumn)
		{
			List<Profile> result = pager.Profiles;
			while(true)
			{
				pager.Profiles.Add(ParseProfile(pager, pgRow, pgColumn + 3));
				pgRow = pgRow + 1;
				if (!(String.IsNullOrEmpty(GetTextForPos(pgRow, pgColumn))
					&& String.IsNullOrEmpty(GetTextForPos(pgRow, pgColumn + 1))
					&& String.IsNullOrEmpty(GetTextForPos(pgRow, pgColumn + 2)))
					|| !ValidPagerType(pgRow))
				{
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// First records the header texts from the row above the first pager, running from the
		/// pager column to the column before the first RIC, with ColumnNamesBase marking the start
		/// column. It then reads pager blocks down to the last sheet row.
		/// </summary>
		private void ParsePagers()
		{
			ExcelWrapper.resolvedName n = _resolvedNames[nmFirstPagerPos];
			if (n.pos == null)
			{
				throw new Exception("Kann die Position der Liste der Pager nicht finden!");
			}

			ExcelWrapper.resolvedName pln = _resolvedNames[nmProfileListPos];
			ExcelWrapper.resolvedName ptCol = _resolvedNames[nmProfileTypePos];

			int maxRICColumn = _resolvedNames[nmFirstRICPos].pos.Column - 1; 

			int headerRow = n.pos.Row - 1;

			// collect column names
			int c = n.pos.Column;
			_uff.ColumnNames = new List<string>();
			_uff.ColumnNamesBase = c;
			while (c <= maxRICColumn)
			{
				_uff.ColumnNames.Add(GetTextForPos(headerRow, c));
				c++;
			}

			// collect pager data
			_uff.Pagers = new List<Pager>();
			int row = n.pos.Row;
			int column = n.pos.Column;
			int maxRow = _sheetData.GetUpperBound(0);
			bool first = true;
			bool hasIdents = false;

			// loop through all pager "blocks" where each pager can have multiple
			// profiles.
			while(row <= maxRow)
			{
				string ident = GetTextForPos(row, column);
				// The first pager row decides for the whole sheet whether pagers carry ident
				// numbers; any later row that differs aborts the parse.
				if (first)
				{
					hasIdents = !String.IsNullOrEmpty(ident);
					first = false;
				}

				if (String.IsNullOrEmpty(ident) == hasIdents)
				{
					throw new Exception(String.Format("Fehler: Zeile {0} - entweder müssen alle Pager eine Identnummer haben, oder keiner", row));
				}

				Pager pager;
				// A repeated ident reuses the existing pager, so its rows and profiles accumulate
				// across separate blocks. Without idents, every block creates a new pager.
				if (hasIdents && _uff.pagerIdToPager.ContainsKey(ident))
				{
					pager = _uff.pagerIdToPager[ident];
				}
				else
				{
					pager = new Pager();
					// The serial number comes from the column left of the ident, the pager type
					// from ident column + 7, and the GSM data from ident column + 9.
					pager.SerialNumber = GetTextForPos(row, column - 1).ToUpper();
					pager.PagerId = ident;

					// OK, so the idea is to collect all unique pagers based on their
					// CARD ID in the first column.
					_uff.Pagers.Add(pager);
					_uff.pagerIdToPager[pager.PagerId] = pager;

					// parse pager type string
					pager.Type = PagerType.PagerTypeFromPublicName(GetTextForPos(row, column + 7));

					// parse GSM stuff
					pager.GSMInfo = ParseGSMInfo(pager, row, column + 9);
				}

				// mark another row for this pager
				pager.SheetRows.Add(row);

				pager.Profiles = ParseProfiles(pager, row, column);
				row++;

				// skip empty rows - but check for pager type existance
				while 
				(   (String.IsNullOrEmpty(GetTextForPos(row, column))
					    && String.IsNullOrEmpty(GetTextForPos(row, column + 1))
					    && String.IsNullOrEmpty(GetTextForPos(row, column + 2))
						|| !ValidPagerType(row))
						    && row <= maxRow)
				{
					row++;
				}
			}
		}

		/// <summary>
		/// Now we have the pagers and their profiles and we need to collect all RICs used in all profiles
		/// of a pager in order to group and fixtext stuff appropriately.
		/// </summary>
		private void CollectAllPagerRICs()
		{
			foreach (Pager p in _uff.Pagers)
			{
				// The set merges a RIC that several profiles of the same pager share, so it is
				// listed only once.
				HashSet<RIC> useRics = new HashSet<RIC>();
				foreach (Profile rp in p.Profiles)
				{
					if (rp.RICs != null)
					{
						foreach (RIC ric in rp.RICs)
						{
							if (!useRics.Contains(ric))
							{
								useRics.Add(ric);
							}
						}
					}

					if (rp.SingleRICs != null)
					{
						foreach (RIC ric in rp.SingleRICs)
						{
							if (!useRics.Contains(ric))
							{
								useRics.Add(ric);
							}
						}
					}
				}

				// The order comes from set enumeration, and that order decides the local fix text
				// numbers assigned later.
				p.RICs = useRics.ToList();
			}
		}

		/// <summary>
		/// In this method, the fixtexts used by the RICs of each pager are mapped
		/// from their global index to a pager-local index and back.
		/// </summary>
		private void CollectAllPagerFixTexts()
		{
			foreach (Pager p in _uff.Pagers)
			{
				// Local numbers restart at 1 for each pager. For example, RICs with fix text
				// indexes 7, 3, 7 and 12 give ToPagerFixtexts {7→1, 3→2, 12→3} and the reverse in
				// ToGlobalFixtexts.
				int localFixtext = 1;
				foreach (RIC ric in p.RICs)
				{
					if (!p.ToPagerFixtexts.ContainsKey(ric.FixtextIndex))
					{
						p.ToPagerFixtexts.Add(ric.FixtextIndex, localFixtext);
						p.ToGlobalFixtexts.Add(localFixtext, ric.FixtextIndex);
						localFixtext++;
					}
				}
			}
		}

		/// <summary>
		/// The order of the steps matters. Names are needed by all steps, networks, pager types and
		/// RICs are needed by pager and profile parsing, and both collection steps need the
		/// finished pagers.
		/// </summary>
		public UnifiedFloriFormat Parse()
		{
			_uff = new UnifiedFloriFormat();
			_uff.SheetData = SheetData;

            _singleRICHandler = new SingleRICHandler();

			ResolveNamesAndParseFixTextList();
			ParseVersion();
			ParseMelderCount();
			ParseNetworks();
			ParsePasswort();
			ParseStartTexte();
			ParsePagerTypes();
			ParseRICs();
			ParsePagers();

			CollectAllPagerRICs();
			CollectAllPagerFixTexts();
			// Fix text replacement and validation run only after every pager has its RIC list and
			// local fix text mapping.
			_uff.ApplyFixTextReplacements();
			_uff.Validate(OnLoggingMessage);

			return _uff;
		}

	}
}
