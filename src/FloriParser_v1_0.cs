/*
 * Reads the cell grid of one Excel sheet in a fixed layout and builds a UnifiedFloriFormat from
 * it. Parse is the only public entry point. It first maps named positions to fixed cells and reads
 * the fixtext list, then reads the version, pager count, networks, password, start texts and pager
 * type from those cells. It then reads RIC column blocks and the pager rows with their profiles,
 * and finally collects each pager's RICs and fixtexts. The RIC and pager steps must follow the
 * earlier ones, because they look up fixtexts, networks and pager types that those steps have
 * already stored in _uff.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Fendemex.Tools.QuanoVan.PagerObjects;
using Fendemex.Tools.QuanoVan.Excel;

namespace Fendemex.Tools.QuanoVan
{
    class FloriParser_v1_0 : IParser
    {
        /// <summary>
        /// Raw cell text indexed as [row, column], supplied from outside through SheetData before
        /// Parse is called.
        /// </summary>
        string[,] _sheetData;
        string _inputFileName;
        /// <summary>
        /// Name-to-position map rebuilt on every Parse by ResolveNames; all parse steps read
        /// positions from this field, not from the ResolvedNames property.
        /// </summary>
        Dictionary<string, ExcelWrapper.resolvedName> _resolvedNames;
        /// <summary>
        /// Result under construction; Parse replaces it each run, and every parse step writes its
        /// part into it.
        /// </summary>
        UnifiedFloriFormat _uff;

        /// <summary>
        /// Created fresh per Parse and used by ParseProfile to turn template RICs into per-profile
        /// single RICs.
        /// </summary>
        PagerObjects.SingleRICHandler _singleRICHandler;

        const string nmSheetFixTexte = "Fixmeldungen";
        const string nmFixtextListPos = "Fixtextliste";
        const string nmFloriPlanVersion = "FloriPlanVersion";
        const string nmMelderCount = "MelderCount";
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
        /// Names exposed through NamesToResolve; nmFixtextListPos is not in this list although
        /// ResolveNames also assigns it.
        /// </summary>
        static string[] _namesToResolve = new string[] {nmFloriPlanVersion, 
                                                     nmMelderCount, 
                                                     nmMelderPassword, 
                                                     nmNetzwerke, 
                                                     nmLGMaske,
                                                     nmEinzelRICPos,
                                                     nmFirstRICPos,
                                                     nmFirstPagerPos,
                                                     nmProfileListPos,
                                                     nmProfileTypePos,
                                                     nmPagerTypePos,
                                                     nmStarttext1,
                                                     nmStarttext2,
                                                     nmStarttext3,
                                                     nmStarttext4,
                                                     nmRicText,
                                                     nmRicTestAlarm,
                                                     nmRicNetz
                                                     };

        public string[] NamesToResolve { get { return _namesToResolve; } }
        public Dictionary<string, ExcelWrapper.resolvedName> ResolvedNames { get; set; }
        public string[,] SheetData { get { return _sheetData; } set { _sheetData = value; } }
        public string InputFileName { get { return _inputFileName; } set { _inputFileName = value; } }
        public event Action<string> ProgressMessage;
        /// <summary>
        /// Copies the delegate to a local first, so an unsubscribe between the null check and the
        /// call cannot leave a null handler.
        /// </summary>
        private void OnProgressMessage(string message)
        {
            var handler = ProgressMessage;
            if(handler != null)
                handler(message);
        }
        public event Action<string> LoggingMessage;
        private void OnLoggingMessage(string message)
        {
            var handler = LoggingMessage;
            if(handler != null)
                handler(message);
        }

        /// <summary>
        /// Returns an empty string instead of failing when the cell lies past the last row or
        /// column, or is null. For example, with a last row index of 100, reading row 120 yields ""
        /// instead of throwing.
        /// </summary>
        private string GetTextForPos(int row, int column, bool trim)
        {
            string retVal = string.Empty;
            if (SheetData.GetUpperBound(0) >= row && SheetData.GetUpperBound(1) >= column)
            {
                retVal = _sheetData[row, column];
            }
            if (retVal == null) return string.Empty;
            return trim ? retVal.Trim() : retVal;
        }

        private string GetTextForPos(int row, int column)
        {
            return GetTextForPos(row, column, true);
        }

        private string GetTextForPos(ExcelPosition pos)
        {
            if (pos != null)
                return GetTextForPos(pos.Row, pos.Column);
            return string.Empty;
        }

        /// <summary>
        /// Throws when no sheet data has been assigned.
        /// </summary>
        private void CheckPreCondition()
        {
            if(SheetData == null)
                throw new Exception(string.Format("Keine Excel Sheet Daten vorhanden!"));
        }

        /// <summary>
        /// Stores or overwrites the entry for name, keeping the raw cell string next to the
        /// position that ExcelPosition.Parse makes from it.
        /// </summary>
        private void AddResolvedName(string name, string posStr)
        {
            ExcelWrapper.resolvedName newResolvedName; 
            
            newResolvedName.name = name;
            newResolvedName.posStr = posStr;
            newResolvedName.pos = ExcelPosition.Parse(posStr);

            _resolvedNames[name] = newResolvedName;
        }

        /// <summary>
        /// All positions are fixed cell references, so the sheet must keep this exact layout.
        /// </summary>
        private void ResolveNames()
        {
            _resolvedNames = new Dictionary<string, ExcelWrapper.resolvedName>();

            // Resolve known and static named positions
            // New positions must be added here (and all static positions should become dynamic)
            AddResolvedName(nmFixtextListPos, "O15");
            AddResolvedName(nmFloriPlanVersion, "D1");
            AddResolvedName(nmMelderCount, "D20");
            AddResolvedName(nmMelderPassword, "D21");
            AddResolvedName(nmNetzwerke, "H16");
            AddResolvedName(nmLGMaske, "O4");
            AddResolvedName(nmEinzelRICPos, "O26");
            AddResolvedName(nmFirstRICPos, "P3");
            AddResolvedName(nmFirstPagerPos, "B26");
            AddResolvedName(nmProfileListPos, "F26");
            AddResolvedName(nmProfileTypePos, "E26");
            AddResolvedName(nmPagerTypePos, "B18");
            AddResolvedName(nmStarttext1, "C14");
            AddResolvedName(nmStarttext2, "C15");
            AddResolvedName(nmStarttext3, "C16");
            AddResolvedName(nmStarttext4, "C17");

            //Wichtig, da diese unbedingt gebraucht werden:
            AddResolvedName(nmRicText, "");
            AddResolvedName(nmRicTestAlarm, "");
            AddResolvedName(nmRicNetz, "");
        }

        /// <summary>
        /// Starts at 1 so that the reserved empty entry at index 0 is never matched; a text that is
        /// not in the list gives -1.
        /// </summary>
        private int GetFixtextIndex(string text)
        {
            for (int i = 1; i < _uff.FixTexts.Count; i++)
                if (_uff.FixTexts[i].Text == text)
                    return i;
            return -1;
        }

        /// <summary>
        /// Reads every cell from the list start to the last column of that row and adds each
        /// distinct text once. Text is read untrimmed, so "A" and "A " become two entries. Empty
        /// cells add at most one "" entry, because GetFixtextIndex finds the earlier one.
        /// </summary>
        private void ParseFixTextList()
        {
            var resolvedName = _resolvedNames[nmFixtextListPos];
            int listRow = resolvedName.pos.Row;
            int listColumn = resolvedName.pos.Column;
            _uff.FixTexts = new List<FixText>();
            // First entry must be empty
            _uff.FixTexts.Add(new FixText(null, false));
            for (int col = listColumn; col <= _sheetData.GetUpperBound(1); col++)
            {
                string fixT = GetTextForPos(listRow, col, false);
                if (GetFixtextIndex(fixT) < 0)
                    _uff.FixTexts.Add(new FixText(fixT, false));
            }
        }

        /// <summary>
        /// Must run before ParseSubRIC, which resolves each RIC's fixtext against the list built
        /// here.
        /// </summary>
        private void ResolveNamesAndParseFixTextList()
        {
            ResolveNames();
            ParseFixTextList();
        }

        private void ParseVersion()
        {
            var resolvedName = _resolvedNames[nmFloriPlanVersion];
            _uff.Version = GetTextForPos(resolvedName.pos.Row, resolvedName.pos.Column);
            if (string.IsNullOrEmpty(_uff.Version))
            {
                throw new Exception("Fehler: Angabe über Version des FloriPlan konnte nicht gefunden werden!");
            }
        }

        /// <summary>
        /// An empty cell is logged and gives 0. Non-empty text that is not an integer stops
        /// parsing.
        /// </summary>
        private void ParseMelderCount()
        {
            var resolvedName = _resolvedNames[nmMelderCount];
            string melderCount = GetTextForPos(resolvedName.pos.Row, resolvedName.pos.Column);

            if (string.IsNullOrEmpty(melderCount))
            {
                // The PagerCount value is missing - to avoid "divide by zero" errors
                // a value of 0 is assumed.
                OnLoggingMessage(string.Format("Achtung: Angabe über Anzahl der Melder (MelderCount) leer oder nicht vorhanden!"));
                _uff.PagerCount = 0;
            }
            else
            {
                int count = 0;
                if (!int.TryParse(melderCount, out count))
                {
                    throw new Exception(string.Format("Fehler: Unzulässiger Wert ('{0}') für Anzahl der Melder", melderCount));
                }
                _uff.PagerCount = count;
            }
        }

        /// <summary>
        /// Walks down from the network cell one row at a time while the frequency cell is
        /// non-empty. The network letter is the last character of the cell to the left, lowercased,
        /// so a label ending in "A" becomes 'a'. Baud is read three rows below the frequency cell.
        /// </summary>
        private void ParseNetworks()
        {
            List<Network> networks = new List<Network>();

            var resolvedName = _resolvedNames[nmNetzwerke];
            if (resolvedName.pos == null)
            {
                throw new Exception(
                    "Fehler: Netzwerk-Angabe in FloriPlan nicht gefunden!");

            }
            int row = resolvedName.pos.Row;
            int column = resolvedName.pos.Column;
            char networkCounter = 'a';

            while (!String.IsNullOrEmpty(GetTextForPos(row, column)))
            {
                Network network = new Network();
                String netName = GetTextForPos(row, column - 1);
                network.NetworkName = netName[netName.Length - 1].ToString().ToLower()[0];

                double mhz;
                int baud;
                // A comma is replaced by a dot and the invariant culture is used, so "439,9875"
                // and "439.9875" both parse to the same value.
                if (!(double.TryParse (
                        _sheetData[row, column].Replace(',', '.'),
                        System.Globalization.NumberStyles.Any, 
                        System.Globalization.CultureInfo.InvariantCulture, // otherwise we will get nasty surprises from users of localized systems
                        out mhz) && 
                    int.TryParse(_sheetData[row + 3, column], out baud)))
                {
                    throw new Exception("Netzwerk-Angabe in FloriPlan ungültig!");
                }
                // Sometimes value is 0.000 or 0
                network.Mhz = mhz;
                network.Baud = baud;
                // Rows with a zero frequency or zero baud are read but not kept; if no row is
                // kept, an exception follows.
                if (network.Mhz != 0 && network.Baud != 0)
                    networks.Add(network);
                networkCounter++;
                row = row + 1;
            }

            if (networks.Count == 0)
            {
                throw new Exception("Es muss mindestens ein gültiges Netzwerk definiert werden!");
            }

            _uff.Networks = networks;
        }

        /// <summary>
        /// Reads the password cell and the cell just below it; only the text "ja" in any letter
        /// case turns on the enhanced mode. An empty password is allowed and only logged.
        /// </summary>
        private void ParsePasswort()
        {
            var resolvedName = _resolvedNames[nmMelderPassword];
            if (resolvedName.pos == null)
                throw new Exception("Passwort-Angabe in FloriPlan nicht gefunden!");

            Password password = new Password();
            int row = resolvedName.pos.Row;
            int column = resolvedName.pos.Column;

            password.PasswordString = _sheetData[row, column].Trim();

            string enh = _sheetData[row + 1, column].Trim().ToLower();
            password.Enhanced = (enh == "ja");

            if(password.PasswordString.Length > 0)
            {
                OnLoggingMessage("");
                OnLoggingMessage("Achtung: Passwort wird gesetzt!");
                OnLoggingMessage("");
            }
            else
                OnLoggingMessage("Achtung: Leeres Passwort wird gesetzt, d.h. die Einstellung wird aus dem Masterfile genommen!");
            if(password.Enhanced)
            {
                OnLoggingMessage("");
                OnLoggingMessage("ACHTUNG!!! \"Enhanced\" Passwort wird gesetzt! ACHTUNG!!!");
                OnLoggingMessage("");
            }

			_uff.Password = password;
		}

		/// <summary>
		/// All four start texts are required; the first empty one stops parsing with an exception
		/// naming it.
		/// </summary>
		private void ParseStartTexte()
		{
			var rn1 = _resolvedNames[nmStarttext1];
			var rn2 = _resolvedNames[nmStarttext2];
			var rn3 = _resolvedNames[nmStarttext3];
			var rn4 = _resolvedNames[nmStarttext4];

			StartTexts startTexts = new StartTexts();
			startTexts.StartText1 = GetTextForPos(rn1.pos.Row, rn1.pos.Column);
			startTexts.StartText2 = GetTextForPos(rn2.pos.Row, rn2.pos.Column);
			startTexts.StartText3 = GetTextForPos(rn3.pos.Row, rn3.pos.Column);
			startTexts.StartText4 = GetTextForPos(rn4.pos.Row, rn4.pos.Column);
			if (string.IsNullOrEmpty(startTexts.StartText1))
			{
				throw new Exception("Fehler: Angabe von StartText1 konnte nicht gefunden werden!");
			}
			if (string.IsNullOrEmpty(startTexts.StartText2))
			{
				throw new Exception("Fehler: Angabe von StartText2 konnte nicht gefunden werden!");
			}
			if (string.IsNullOrEmpty(startTexts.StartText3))
			{
				throw new Exception("Fehler: Angabe von StartText3 konnte nicht gefunden werden!");
			}
			if (string.IsNullOrEmpty(startTexts.StartText4))
			{
				throw new Exception("Fehler: Angabe von StartText4 konnte nicht gefunden werden!");
			}

			_uff.StartTexts = startTexts;
		}

		/// <summary>
		/// Builds the type name from two stacked cells, lowercased and joined by a space, and
		/// checks it by converting it to the internal type; an unknown name turns the conversion
		/// failure into a message with the row. Only one type is ever stored, and ParsePagers
		/// assigns it to every pager.
		/// </summary>
		private void ParsePagerTypes()
		{
			var resolvedName = _resolvedNames[nmPagerTypePos];

			if (resolvedName.pos == null)
				throw new Exception("Fehler: Spalte für Pager-Typ nicht gefunden!");

			_uff.PagerTypes = new List<string>();
			int row = resolvedName.pos.Row;
			int column = resolvedName.pos.Column;

			string type = _sheetData[row, column].Trim().ToLower() + " " + _sheetData[row + 1, column].Trim().ToLower();

			try
			{
				PagerType.PublicTypeToInternalType(type);
			}
			catch (Exception)
			{
				throw new Exception(string.Format("Fehler: Unbekannter Pager-Typ in FloriPlan, Zeile {0}", row));
			}

			_uff.PagerTypes.Add(type);
			
			if (_uff.PagerTypes.Count == 0)
			{
				throw new Exception("Keine Pager-Typen gefunden!");
			}
		}


        /// <summary>
        /// Returns the text two rows above the given position without changing the position passed
        /// in.
        /// </summary>
        private string GetTypeFromRicPos(ExcelPosition ricPos)
        {
            ExcelPosition cpyPos = new ExcelPosition(ricPos);
            cpyPos.Row = ricPos.Row - 2;
            return GetTextForPos(cpyPos);
        }

        // Note: BEWARE this code modifies the originally passed ExcelPosition class!
        private void SkipSeparatorColumn(ExcelPosition ricPos)
        {
            // Joins the texts of rows 1 to ricPos.Row in this column; when all are empty, the
            // column counts as a separator and ricPos moves one column right.
            string text = string.Empty;
            for (int row = 1; row <= ricPos.Row; row++)
                text += GetTextForPos(new ExcelPosition(ricPos.Column, row));
            if(string.IsNullOrEmpty(text))
                ricPos.Column = ricPos.Column + 1;
        }

        /// <summary>
        /// Reads one sub-address column whose rows are offsets from ricPos, the type row. Offsets:
        /// +3 LG mask, +4 melody, +5 priority marked "x", +6 folder, +12 sub-address letter, +14
        /// fixtext, +22 name, +25 onward pager selections. Any field that cannot be parsed stops
        /// parsing with a message naming the RIC.
        /// </summary>
        private RIC ParseSubRIC(ExcelPosition ricPos, string subRICName, string ricNr, int frame)
        {
            RIC retVal = new RIC();
			ExcelPosition cpyPos = new ExcelPosition(ricPos);

            retVal.SubRICName = GetTextForPos(cpyPos.Row + 12, cpyPos.Column);
            // The letter must match the expected A, B, C or D for this column, which confirms the
            // four columns are in order.
            if (retVal.SubRICName != subRICName)
				throw new Exception(string.Format("Fehler in Formatierung. RIC {0} Subaddresse (A,B,C,D) nicht gefunden!", ricNr));

			retVal.SheetColumn = cpyPos.Column;

			string type = GetTextForPos(cpyPos);

			try
			{
				retVal.Type = RIC.PublicTypeToRicType(type);
			}
			catch (Exception)
			{
				throw new Exception(string.Format("Kann Typ für RIC {0}{1} nicht ermitteln: Typ = {2}", ricNr, subRICName, type));
			}

			retVal.RICNr = ricNr;
			retVal.Frame = frame;
			retVal.LGAlarm = GetTextForPos(cpyPos.Row + 3, cpyPos.Column);

			try
			{
				// Called only to check that the mask text can be converted; the result is
				// discarded and the raw string stays in LGAlarm.
				RIC.LGAlarmForString(retVal.LGAlarm);
			}
			catch (Exception)
			{
				throw new Exception(string.Format("Kann LG-Maske für RIC {0} nicht parsen!", ricNr));
			}

            int melodie;
			if (!int.TryParse(GetTextForPos(cpyPos.Row + 4, cpyPos.Column), out melodie))
				throw new Exception(string.Format("Kann Signalton für RIC {0} nicht parsen!", ricNr));
            retVal.Melody = melodie;
			retVal.Priority = (GetTextForPos(cpyPos.Row + 5, cpyPos.Column).ToLower() == "x");

			int folder;
			if(!int.TryParse(GetTextForPos(cpyPos.Row + 6, cpyPos.Column), out folder))
				throw new Exception(string.Format("Kann Ordner für RIC {0} nicht parsen!", ricNr));
			retVal.Folder = folder;

            retVal.Name = GetTextForPos(cpyPos.Row + 22, cpyPos.Column);

			// Parse Fixtext	
			string fixtext = GetTextForPos(cpyPos.Row + 14, cpyPos.Column, false);
			int fixTextIndex = GetFixtextIndex(fixtext);
			retVal.FixtextIndex = fixTextIndex;
			if (fixTextIndex < 1)
			{
				throw new Exception(string.Format("RIC {0}: Der Fixtext-Index darf nicht kleiner sein als 1!", ricNr + subRICName));
			}

			// Parse pager selections
			retVal.Selections = new List<int>();
			int row = cpyPos.Row + 25;
			int maxRow = _sheetData.GetUpperBound(0);

			// Scans down to the last sheet row; selections store absolute sheet rows, which
			// ParseProfile matches against its profile row.
			while (row <= maxRow)
			{
				if (GetTextForPos(row, cpyPos.Column).ToLower() == "x")
				{
					retVal.Selections.Add(row);
				}
				row++;
			}

            return retVal;
        }

        /// <summary>
        /// Walks the RIC area in blocks of four columns starting at the first RIC position, one
        /// block per RIC number. Each block holds the sub-addresses A to D in adjacent columns,
        /// with the frame number one row above the RIC number and the type row two rows above it.
        /// Blocks with an empty RIC number are skipped, and the loop ends once the column passes
        /// the last sheet column.
        /// </summary>
        private void ParseRICs()
        {
			if (_resolvedNames[nmLGMaske].pos == null)
				throw new Exception("Kann Position für LG-Maske im FloriPlan nicht ermitteln!");

			// Detect LG offset
			ExcelPosition lgPos = new ExcelPosition(_resolvedNames[nmLGMaske].pos);
			string lgStr = GetTextForPos(lgPos).ToLower();

            _uff.LGMaskOn = true;

            // Real RIC parsing starts here!
			ExcelPosition cpyPos = new ExcelPosition(_resolvedNames[nmFirstRICPos].pos);

			_uff.RICs = new List<RIC>();
			_uff.SingleRICTemplate = new List<RIC>();

			while (true)
			{
				// Parse RIC number
				string ricNr = GetTextForPos(cpyPos);
				// A block labelled "einzelric" in any case is a template: it has no frame, and its
				// sub-RICs go to SingleRICTemplate instead of RICs.
				bool isTemplateRIC = ricNr.ToLower() == "einzelric";

				if (!string.IsNullOrEmpty(ricNr))
				{
					// Parse frame
					int	frame = -1;
					if (!isTemplateRIC)
					{
						if (!int.TryParse(GetTextForPos(cpyPos.Row - 1, cpyPos.Column), out frame))
							throw new Exception(string.Format("Kann Frame-Nr. von RIC {0} nicht parsen!", ricNr));
					}

					// parse subric configurations
					ExcelPosition ricColumnPos = new ExcelPosition(cpyPos);
					ricColumnPos.Row -= 2;
		
					foreach (string subRicName in new string[] { "A", "B", "C", "D" })
					{
						RIC newRIC = ParseSubRIC(ricColumnPos, subRicName, ricNr, frame);
						if (newRIC != null)
						{
							if (!isTemplateRIC)
							{
								_uff.RICs.Add(newRIC);
							}
							else
							{
								_uff.SingleRICTemplate.Add(newRIC);
							}
						}
						ricColumnPos.Column += 1;
					}
				}

				// Moves to the next block; for example, a first RIC in column P moves on to T, X
				// and so on.
				cpyPos.Column += 4;
				if (cpyPos.Column > SheetData.GetUpperBound(1))
					break;
            }

			if (_uff.RICs.Count == 0)
				throw new Exception("Es konnten keine RICs geparsed werden!");
        }

        /// <summary>
        /// Returns null for pager types without GSM support; otherwise reads SIM, PIN, APN, user
        /// name and password from five adjacent cells, starting at gsmColumn.
        /// </summary>
        GSMInfo ParseGSMInfo(Pager pager, int gsmRow, int gsmColumn)
        {
            if (!pager.Type.CanGSM)
                return null;

            GSMInfo info = new GSMInfo();
            info.SIM        = GetTextForPos(gsmRow, gsmColumn++);
            info.PIN        = GetTextForPos(gsmRow, gsmColumn++);
            info.APN        = GetTextForPos(gsmRow, gsmColumn++);
            info.Username   = GetTextForPos(gsmRow, gsmColumn++);
            info.Password   = GetTextForPos(gsmRow, gsmColumn);
            return info;
        }

		/// <summary>
		/// A row counts as valid when the ID cell and one of the two cells to its right are
		/// non-empty. Otherwise it is still valid unless the profile type and number cells hold "w"
		/// and "1". A row with an empty ID but profile data, such as "s" and "2", therefore
		/// continues the current pager.
		/// </summary>
		bool ValidRow(int row, int column)
		{
			bool retVal = (!string.IsNullOrEmpty(GetTextForPos(row, column)) &&
				(!string.IsNullOrEmpty(GetTextForPos(row, column + 1)) || !string.IsNullOrEmpty(GetTextForPos(row, column + 2))));
			if (!retVal)
			{
				retVal = (GetTextForPos(row, column + 3).ToLower() != "w" || GetTextForPos(row, column + 4) != "1");
			}
			return retVal;
		}

		/// <summary>
		/// Reads one profile row: type, number, name and network letter in four adjacent columns
		/// starting at pColumn. Numbers must be unique within the pager, and names too when
		/// non-empty. Its RICs are those whose selection lists contain this row.
		/// </summary>
		Profile ParseProfile(Pager pager, int pRow, int pColumn)
		{
			Profile result = new Profile();
			result.SheetRow = pRow;

			string profileType = GetTextForPos(pRow, pColumn).ToLower();
			if (profileType != "w" && profileType != "s")
			{
				throw new Exception(string.Format("Pager {0}: Falscher Wert für Profile-Typ: {1}", pager.PagerId, profileType));
			}

			// "w" maps to profSelect and "s" to profToggle; any other value has already been
			// rejected above.
			result.Type = profileType == "w" ? Profile.profileTypes.profSelect : Profile.profileTypes.profToggle;

			string profileNumberStr = GetTextForPos(pRow, pColumn + 1);
			int profileNumber;
			if (!int.TryParse(profileNumberStr, out profileNumber))
			{
				throw new Exception(string.Format("Pager {0}: Kann Profile-Nummer nicht parsen: '{1}'", pager.PagerId, profileNumberStr));
			}
			result.Number = profileNumber;

			if (pager.Profiles.FindIndex((p) => { return p.Number == result.Number; }) >= 0)
			{
				throw new Exception(string.Format("Pager {0}: Profil Nummer {1} mehrfach vergeben!", pager.PagerId, result.Number));
			}

			result.Name = GetTextForPos(pRow, pColumn + 2);
			if (result.Name != string.Empty)
				if (pager.Profiles.FindIndex((p) => { return p.Name == result.Name; }) >= 0)
				{
					throw new Exception(string.Format("Pager {0}: Profil Name '{1}' mehrfach vergeben!", pager.PagerId, result.Name));
				}

			string networkName = GetTextForPos(pRow, pColumn + 3).ToLower();
			if (networkName.Length != 1)
			{
				throw new Exception(string.Format("Pager {0}: Netzwerk-Angabe für Profil {1} kann nicht geparst werden: '{2}'", pager.PagerId, result.Number, networkName));
			}

			try
			{
				// Single throws when no network or more than one network carries this letter; both
				// cases are reported as an unknown network.
				result.Network = _uff.Networks.Where(n => (n.NetworkName == networkName[0])).Single();
			}
			catch
			{
				throw new Exception(string.Format("Pager {0}: Netzwerk für Profil {1} nicht identifizierbar: {2}", pager.PagerId, result.Number, networkName));
			}

            result.RICs = _uff.RICs.Where(ric => ric.Selections.Contains(result.SheetRow)).ToList();

            // The single RIC cell sits in this profile's row, in the column of the EinzelRICPos
            // position. It must hold an integer, although the handler receives the cell text
            // itself.
            string singleRIC = GetTextForPos(pRow, this._resolvedNames[nmEinzelRICPos].pos.Column);
            
            if (singleRIC != string.Empty)
            {
                int singleRICIndex;
                if (!int.TryParse(singleRIC, out singleRICIndex))
                    throw new Exception(string.Format("Pager {0}: Einzel-RIC kann nicht geparsed werden: '{1}'", pager.PagerId, singleRIC));

                var singleRICs = _uff.SingleRICTemplate.Where(ric => ric.Selections.Contains(result.SheetRow)).ToList();
                if( singleRICs.Count > 0 )
                {
                    result.SingleRICs = new List<RIC>();
                    foreach (var ric in singleRICs)
                    {
                        result.SingleRICs.Add(_singleRICHandler.GetRICFor(ric, singleRIC, ""));
                    }
                }
            }

		    return result;
		}

        /// <summary>
        /// Adds profiles to the pager's own list and advances pgRow through the caller's variable,
        /// so ParsePagers resumes at the row after the last profile. It stops at the end of the
        /// sheet, at a row that ValidRow rejects, or at a row whose profile is "w" with number "1",
        /// which starts the next pager.
        /// </summary>
        List<Profile> ParseProfiles(Pager pager, ref int pgRow, int pgColumn)
        {
            List<Profile> result = pager.Profiles;
            while(true)
            {
                pager.Profiles.Add(ParseProfile(pager, pgRow, pgColumn + 3));

                pgRow++;
                if (pgRow > _sheetData.GetUpperBound(0) || !ValidRow(pgRow, pgColumn))
                    break;
                string profileType = GetTextForPos(pgRow, pgColumn + 3).ToLower();
                string profileNumberStr = GetTextForPos(pgRow, pgColumn + 4);
                if (profileType == "w" && profileNumberStr == "1")
                {
                    break;
                }
            }

		    return result;
		}

        /// <summary>
        /// Reads column headers from the row above the first pager, from the pager column up to the
        /// first RIC column, and stores where they start. It then reads one pager per starting row;
        /// each pager's following rows are consumed as its profiles.
        /// </summary>
        private void ParsePagers()
        {
            if (_resolvedNames[nmFirstPagerPos].pos == null)
                throw new Exception("Kann die Position der Liste der Pager nicht finden!");

            ExcelPosition firstPagerPos = _resolvedNames[nmFirstPagerPos].pos;
			ExcelPosition profilePos = _resolvedNames[nmProfileListPos].pos;
			ExcelPosition proftypPos = _resolvedNames[nmProfileTypePos].pos;
			ExcelPosition ricFirstPos = _resolvedNames[nmFirstRICPos].pos;

            int columnEnd = ricFirstPos.Column;

            // Detect Row and column names
            int namesRow = firstPagerPos.Row - 1;
            int namesCol = firstPagerPos.Column;
            _uff.ColumnNames = new List<string>();
            _uff.ColumnNamesBase = namesCol;
            
            while (namesCol < columnEnd)
            {
                _uff.ColumnNames.Add(GetTextForPos(namesRow, namesCol++));
            }

            _uff.Pagers = new List<Pager>();

            int pgRow = firstPagerPos.Row;
            int pgColumn = firstPagerPos.Column;
            int maxRow = _sheetData.GetUpperBound(0);

            while(pgRow <= maxRow && ValidRow(pgRow, pgColumn))
            {
                string pgId = GetTextForPos(pgRow, pgColumn);
                // Pager IDs must be unique across the sheet; the map filled below is what detects
                // repeats.
                if(_uff.pagerIdToPager.ContainsKey(pgId))
                    throw new Exception("Fehler: Pager ID nicht eindeutig!");

                Pager pager = new Pager();
                // The serial number is taken from the column left of the ID, if such a column
                // exists.
                if(pgColumn > 1)
                    pager.SerialNumber = GetTextForPos(pgRow, pgColumn - 1);
                pager.PagerId = pgId;
                _uff.Pagers.Add(pager);

                _uff.pagerIdToPager[pager.PagerId] = pager;

                // Set the only pager type found in Excel:
                pager.Type = PagerType.PagerTypeFromPublicName(_uff.PagerTypes[0]);

				// By setting the type to the only type defined in Excel we ensure backwards
				// compatibility.

				// Bei Fendemex.Tools.QuanoVan.v1 darf sich der Pager-Typ nicht ändern, da sonst der FlashConfigurator nicht mehr funktioniert

                pager.SheetRows.Add(pgRow);

                // pgRow is passed by reference, so after this call it points at the next pager's
                // first row.
                pager.Profiles = ParseProfiles(pager, ref pgRow, pgColumn);
            }
        }

		/// <summary>
		/// Unites the plain and single RICs of all profiles of each pager; the HashSet keeps a RIC
		/// selected by several profiles only once, using the RIC type's equality.
		/// </summary>
		void CollectAllPagerRICs()
		{
			foreach (Pager pager in _uff.Pagers)
			{
				HashSet<RIC> rics = new HashSet<RIC>();
				foreach (Profile profile in pager.Profiles)
				{
                    if (profile.RICs != null)
                    {
                        foreach (RIC ric in profile.RICs)
                        {
                            if (!rics.Contains(ric))
                            {
                                rics.Add(ric);
                            }
                        }
                    }
                    if (profile.SingleRICs != null)
                    {
                        foreach (RIC ric in profile.SingleRICs)
                        {
                            if (!rics.Contains(ric))
                            {
                                rics.Add(ric);
                            }
                        }
                    }
				}

                pager.RICs = rics.ToList();
			}
		}

        /// <summary>
        /// Must run after CollectAllPagerRICs, because it reads pager.RICs. For example, RICs with
        /// global fixtext indexes 5, 2, 5 map to pager indexes 5→1 and 2→2, with the reverse map
        /// filled to match.
        /// </summary>
        void CollectAllPagerFixTexts()
        {
            // In the original FloriPlan application, the implicit fixtext "empty" has index 0.
            // In Flash (i.e. IrDA protocol for hardware programming of pagers) and the Floribrowser,
            // there is an explicit "empty" fixtext for each pager. Therefore, the fixtext index is
            // increased by 1 for every used fixtext.
            //
            // We collect the global RIC fixtexts here (i.e. for all RICS)
            // and map them to pager index (i.e. for a single pager)

            foreach (var pager in _uff.Pagers)
            {
                int fixIdx = 1; // must start with 1 because 0 is the empty fixtext
                foreach (var ric in pager.RICs)
                {
                    if (!pager.ToPagerFixtexts.ContainsKey(ric.FixtextIndex))
                    {
                        pager.ToPagerFixtexts.Add(ric.FixtextIndex, fixIdx);
                        pager.ToGlobalFixtexts.Add(fixIdx, ric.FixtextIndex);
                        fixIdx++;
                    }
                }
            }
        }


		/// <summary>
		/// Order matters: the fixtext list comes before the RICs, and the networks, pager type and
		/// RICs come before the pagers whose profiles refer to them. Every run starts from a new
		/// result and a new handler; the first step that fails stops the run with an exception.
		/// </summary>
		public UnifiedFloriFormat Parse()
        {
            _uff = new UnifiedFloriFormat();
			_uff.SheetData = this.SheetData;
			
            _singleRICHandler = new Fendemex.Tools.QuanoVan.PagerObjects.SingleRICHandler();
            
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

            // Fixtext replacements and validation run only after all per-pager maps exist;
            // validation messages go out through LoggingMessage.
            _uff.ApplyFixTextReplacements();
            _uff.Validate(OnLoggingMessage);

            return _uff;
        }


    }
}
