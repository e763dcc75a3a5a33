/*
 * Turns the pagers of a UnifiedFloriFormat into spreadsheets: one or more files per pager type,
 * with GSM-capable types split into PIN and non-PIN groups. For each chunk of pagers,
 * GenerateHeaders builds a list of up to three header strings per column, sized by maxima over
 * that chunk. GenerateDataSheet then copies those headers into rows 1 to 3 of a grid and writes
 * one row per pager through the Generate*Data methods, which fill cells left to right via AddData
 * and the shared _currentRow and _currentColumn cursor. Each Generate*Data method must add exactly
 * as many cells as its Generate*Header counterpart, or later columns shift under the wrong
 * headers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fendemex.Tools.QuanoVan.Excel;
using Fendemex.Tools.QuanoVan.PagerObjects;
using Fendemex.Tools.QuanoVan.Utils;


namespace Fendemex.Tools.QuanoVan
{
    public class PhoenixGenerator : IGenerator
    {
        #region Member

        private UnifiedFloriFormat _uff;
        private string _fileName;

        /// <summary>
        /// Index 0 holds a placeholder, so a header's list index equals its column index in the
        /// data sheet.
        /// </summary>
        private List<string[]> _headers;
        private string[,] _dataSheet;

        private int _currentRow;
        private int _currentColumn;

        /// <summary>
        /// The chunk currently being written. It is set before GenerateHeaders because both the
        /// column maxima and the row count come from it.
        /// </summary>
        private List<Pager> _pagersToHandle; 

        /// <summary>
        /// Shared type of every pager in the current group; it fixes the number of fixtext columns.
        /// </summary>
        private PagerType _pagerTypeToHandle;
        private Pager _currentPager;

        /// <summary>
        /// Column maxima across the current chunk. A pager with fewer profiles or bundles still
        /// fills every profile column, but leaves its trailing bundle columns empty.
        /// </summary>
        private int _maxNumberOfProfiles;
        private int _maxNumberOfChannelPocsag;
        private int _maxNumberOfBundles;

        #endregion

        #region Properties

        public UnifiedFloriFormat Input
        {
            get { return _uff; }
            set { _uff = value; }
        }

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        #endregion

        #region Construction & Destruction

        public PhoenixGenerator(UnifiedFloriFormat input)
        {
            _uff = input;
        }

        #endregion

        #region Events

        public event Action<string> ProgressMessage;

        /// <summary>
        /// The handler is copied to a local first so an unsubscribe between the null check and the
        /// call cannot cause a null invocation.
        /// </summary>
        private void OnProgressMessage(string message)
        {
            var handler = ProgressMessage;
            if (handler != null)
                handler.Invoke(message);
        }

        public event Action<string> LoggingMessage;

        private void OnLoggingMessage(string message)
        {
            var handler = LoggingMessage;
            if (handler != null)
                handler(message);
        }
        #endregion

        #region Methods

        private string BoolToString(bool b)
        {
            return b ? "1" : "0";
        }

        public bool Validate()
        {
            return false;
        }

        private void AddHeader(string r1, string r2 = "", string r3 = "")
        {
            _headers.Add(new[] { r1, r2, r3 });
        }

        /// <summary>
        /// Writes at the cursor and moves one column right. The overloads below do the same for two
        /// to four consecutive cells.
        /// </summary>
        private void AddData(string value)
        {
            _dataSheet[_currentRow, _currentColumn] = value;
            _currentColumn++;
        }

        private void AddData(string value1, string value2)
        {
            _dataSheet[_currentRow, _currentColumn] = value1;
            _currentColumn++;
            _dataSheet[_currentRow, _currentColumn] = value2;
            _currentColumn++;
        }

        private void AddData(string value1, string value2, string value3)
        {
            _dataSheet[_currentRow, _currentColumn] = value1;
            _currentColumn++;
            _dataSheet[_currentRow, _currentColumn] = value2;
            _currentColumn++;
            _dataSheet[_currentRow, _currentColumn] = value3;
            _currentColumn++;
        }

        private void AddData(string value1, string value2, string value3, string value4)
        {
            _dataSheet[_currentRow, _currentColumn] = value1;
            _currentColumn++;
            _dataSheet[_currentRow, _currentColumn] = value2;
            _currentColumn++;
            _dataSheet[_currentRow, _currentColumn] = value3;
            _currentColumn++;
            _dataSheet[_currentRow, _currentColumn] = value4;
            _currentColumn++;
        }

        private void GenerateBasicHeaders()
        {
            AddHeader("E1", "E2", "E3");
            AddHeader("Type");
        }

        /// <summary>
        /// Fills the two columns under "E1/E2/E3" and "Type". Without a serial number, the sheet
        /// row index is used instead, e.g. the first pager row gets "4". In DEBUG mode every pager
        /// gets the same test serial.
        /// </summary>
        private void GenerateBasicData()
        {
            if (DebugHelper.DEBUG)
            {
                AddData(DebugHelper.TestPagerSerial);
            }
            else
            {
                if (!String.IsNullOrEmpty(_currentPager.SerialNumber))
                    AddData(_currentPager.SerialNumber);
                else
                    AddData(_currentRow.ToString());
            }
            
            AddData(_currentPager.Type.InternalType);
        }

        private void GeneratePagerIdHeader()
        {
            AddHeader("PagerID");
        }

        private void GeneratePagerIdData()
        {
            // Uses the same column either way; the format flag decides whether the device id or
            // the pager id goes into it.
            if (_uff.DeviceIdIsPagerId)
            {
                AddData(_currentPager.DeviceId);
            }
            else
            {
                AddData(_currentPager.PagerId);
            }
        }

        private void GenerateOrganisationIdHeader()
        {
            AddHeader("OrganisationID");
        }

        private void GenerateOrganisationIdData()
        {
            AddData(_uff.OrganisationID);
        }

        private void GenerateStartTextHeaders()
        {
            const string baseId = "Starttext_";
            for (int i = 1; i <= 4; i++)
            {
                AddHeader(baseId + i);
            }
        }

        /// <summary>
        /// Reads indices 0 to 3, so AllStartTexts must hold at least four entries.
        /// </summary>
        private void GenerateStartTextData()
        {
            for (int i = 0; i <= 3; i++) // initially, a given pager possesses 4 start texts
            {
                AddData(_currentPager.StartTexts.AllStartTexts[i]);
            }
        }

        private void GenerateCustomTextHeader()
        {
            AddHeader("Customtext");
        }

        private void GenerateCustomTextData()
        {
            AddData(_currentPager.CustomText);
        }

        private void GeneratePasswordHeaders()
        {
            // Header and data use the same condition, so both emit either zero or two columns.
            if (_uff.Password.PasswordString != String.Empty)
            {
                AddHeader("Protection", "Password");
                AddHeader("Protection", "Enhanced");
            }
        }

        private void GeneratePasswordData()
        {
            if (_uff.Password.PasswordString != String.Empty)
            {
                AddData(_uff.Password.PasswordString);
                AddData(BoolToString(_uff.Password.Enhanced));
            }
        }

        private void GenerateGSMHeaders()
        {
            AddHeader("GSM", "SIM");
            AddHeader("GSM", "PIN");
            AddHeader("GSM", "APN");
            AddHeader("GSM", "Username");
            AddHeader("GSM", "Password");
        }

        private void GenerateGSMData()
        {
            // Five empty cells, one for each of the five GSM headers.
            AddData("", "", "");
            AddData("", "");
        }

        private void GenerateFolderNameHeaders()
        {
            for (int i = 1; i <= 3; i++)
            {
                AddHeader("Folder_" + i, "Name");
            }
        }

        private void GenerateFolderNameData()
        {
                for (int i = 1; i <= 3; i++)
                {
                    AddData("");
                }
        }

        private void GenerateFixTextHeaders()
        {
            // Column count comes from the pager type, not from the pagers, so every pager in the
            // group gets the same number of fixtext cells.
            for (int i = 1; i <= _pagerTypeToHandle.MaxStaticMessages; i++)
            {
                AddHeader("Fixtext_" + i);
            }
        }

        private void GenerateFixTextData()
        {
            for (int i = 1; i <= _pagerTypeToHandle.MaxStaticMessages; i++ )
            {
                
                // ToGlobalFixtexts maps a 1-based pager slot to an index into the format's
                // FixTexts. With LineFeed set, trailing whitespace is trimmed before a single "\n"
                // is appended, e.g. "Alarm  " becomes "Alarm\n".
                if (_currentPager.ToGlobalFixtexts.ContainsKey(i))
                {
                    FixText ft = _uff.FixTexts[_currentPager.ToGlobalFixtexts[i]];
                    if (ft.LineFeed)
                        AddData(ft.Text.TrimEnd() + "\n");
                    else
                        AddData(ft.Text);
                }
                else
                {
                    // Problem im-Batch Modus beim Erstellen von Pagern ohne FloriPlan:
                    // - unterschiedliche Anzahl max. Fixtexte je Pager
                    // - fehlende Angabe von Fixtexten je Pager
                    // => einfach mit "leer"auffüllen, wenn man bis MaxStaticMessages am Pager kommt
                    AddData("");
                }
            }
        }

        private void GenerateChargerHeaders()
        {
            AddHeader("Charger", "Enable");
        }

        private void GenerateChargerData()
        {
            if(_uff.LGMaskOn)
                AddData("1");
            else
                AddData("0");
        }

        private void GenerateProfileHeaders()
        {
            for (int i = 1; i <= _maxNumberOfProfiles; i++)
            {
                var baseId = "Profile_" + i; 
                AddHeader(baseId, "Type");
                AddHeader(baseId, "Available");
                AddHeader(baseId, "Name");
            }
        }

        private void GenerateProfileData()
        {
            // Profiles are matched by their Number, not their list position. A missing number
            // still takes three cells ("Select", "0", empty name) so the columns stay aligned.
            for (int i = 1; i <= _maxNumberOfProfiles; i++)
            {
                int index = _currentPager.Profiles.FindIndex(p => p.Number == i);
                if (index >= 0)
                {
                    var profile = _currentPager.Profiles[index];
                    // Select profiles encode only Active. Toggle profiles encode Active only when
                    // Available and otherwise emit plain "Toggle". Any other type throws.
                    switch (profile.Type)
                    {
                        case Profile.profileTypes.profSelect:
                            if (profile.Active)
                                AddData("SelectActive");
                            else
                                AddData("Select");
                            break;
                        case Profile.profileTypes.profToggle:
                            if (profile.Available)
                            {
                                AddData(profile.Active ? "ToggleActive" : "ToggleInactive");
                            }
                            else
                            {
                                AddData("Toggle");
                            }
                            break;
                        default:
                            throw new Exception("Interner Fehler: Profile Typ kann nicht ausgegeben werden!");
                    }

                    AddData(BoolToString(profile.Available));
                    AddData(profile.Name);
                }
                else
                {
                    AddData("Select", BoolToString(false), "");
                }

                
            }
        }

        private void GenerateNetworkHeaders()
        {
            for (int i = 1; i <= _uff.Networks.Count; i++)
            {
                var baseId = "Network_" + i;
                AddHeader(baseId, "Frequency");
                AddHeader(baseId, "Baudrate");
            }
        }

        private void GenerateNetworkData()
        {
            for (var i = 1; i <= _uff.Networks.Count; i++)
            {
                // Swaps a decimal comma from culture-dependent formatting for a dot, e.g. "12,5"
                // becomes "12.5".
                AddData(_uff.Networks[i-1].Mhz.ToString().Replace(',', '.'));
                int baud = _uff.Networks[i-1].Baud;
                // A baud rate of zero or less is written as an empty cell.
                AddData(baud > 0 ? baud.ToString() : "");
            }
        }

        /// <summary>
        /// One bundle spans nine fixed columns, then one column per profile, three per POCSAG
        /// channel, and one GSM identifier column. AddBundle must write the same sequence.
        /// </summary>
        private void GenerateBundleHeader(int bundleNo)
        {
            var baseId = "Bundle_" + bundleNo; 

            AddHeader(baseId, "Name");
            
            AddHeader(baseId, "Type");
            AddHeader(baseId, "Melody");
            AddHeader(baseId, "Priority");
            AddHeader(baseId, "Folder");

            AddHeader(baseId, "Fixtext");
            AddHeader(baseId, "ConfirmationChannel");

            AddHeader(baseId, "Charger");
            AddHeader(baseId, "MultiCharger");


            for (int i = 1; i <= _maxNumberOfProfiles; i++)
            {
                AddHeader(baseId, "Profile_" + i);
            }

            for (int i = 1; i <= _maxNumberOfChannelPocsag; i++)
            {
                var cP = "ChannelPocsag_" + i; 
                AddHeader(baseId, cP, "Network");
                AddHeader(baseId, cP, "Address");
                AddHeader(baseId, cP, "SubAddress");
            }

            AddHeader(baseId, "ChannelGSM_1", "Identifier");
        }

        private void GenerateBundleHeaders()
        {
            for (int i = 1; i <= _maxNumberOfBundles; i++)
                GenerateBundleHeader(i);
        }

        private void AddBundle(RIC ric)
        {
            AddData(ric.Name);
            AddData(RIC.InternalTypeFromRicType(ric.Type));
            AddData(ric.Melody?.ToString() ?? "");
            AddData(ric.Priority.HasValue ? BoolToString(ric.Priority.Value) : "");
            // Folder is stored zero-based and written one-based, e.g. 0 becomes "1"; a null folder
            // leaves the cell empty.
            AddData(ric.Folder.HasValue ? (ric.Folder + 1).ToString() : "");

            // Maps the RIC's global fixtext index to this pager's slot number. This lookup throws
            // if the pager has no slot for that index.
            AddData((_currentPager.ToPagerFixtexts[ric.FixtextIndex]).ToString());

            AddData(ric.BackChannelNumber > 0 ? ric.BackChannelNumber.ToString() : "");
            AddData(RIC.LGAlarmForString(ric.LGAlarm));
            // Empty cell under the "MultiCharger" header.
            AddData("");

            int j = 1;
            for ( ; j <= _maxNumberOfProfiles; j++)
            {
                int index = _currentPager.Profiles.FindIndex(p => p.Number ==j);
                if (index >= 0)
                {
                    var p = _currentPager.Profiles[index];
                    // "1" if the RIC appears in either the profile's RICs or its SingleRICs; null
                    // lists count as not containing it.
                    AddData(BoolToString((p.RICs != null && p.RICs.Contains(ric)) || (p.SingleRICs != null && p.SingleRICs.Contains(ric))));
                }
                else
                {
                    AddData(BoolToString(false)); 
                }
            }

            for (int i = 1; i <= _maxNumberOfChannelPocsag; i++)
            {
                // Every POCSAG channel is written with network "1" and the same RIC number and
                // sub-RIC.
                AddData("1");
                AddData(ric.RICNr);
                AddData(ric.SubRICName);   
            }

            // For hybrid-alarm pagers, the GSM identifier is the RIC number directly followed by
            // the sub-RIC name.
            if (_currentPager.HybridAlarm)
                AddData(ric.RICNr + ric.SubRICName);
            else
                AddData("");
        }

        private void GenerateBundleData()
        {

            foreach (var r in _currentPager.RICs)
            {
                AddBundle(r);
            }
        }

        private void ComputeMaxValues()
        {
            // Both Max calls throw on an empty sequence, so the chunk must be non-empty and at
            // least one of its pagers must have a profile.
            _maxNumberOfBundles = _pagersToHandle.Select(pager => pager.RICs.Count).Max();
            _maxNumberOfProfiles = _pagersToHandle.SelectMany(pager => pager.Profiles, (pager, profile) => profile.Number).Max();
            _maxNumberOfChannelPocsag = 1;
        }

        public void GenerateHeaders()
        {
            _headers = new List<string[]>();
            // Placeholder for column 0, which is never written.
            AddHeader("");

            ComputeMaxValues();
            GenerateBasicHeaders();
            GeneratePagerIdHeader();
            GenerateOrganisationIdHeader();
            GenerateStartTextHeaders();
            GenerateCustomTextHeader();
            GeneratePasswordHeaders();
            GenerateGSMHeaders();
            GenerateFixTextHeaders();
            GenerateChargerHeaders();
            GenerateProfileHeaders();
            GenerateNetworkHeaders();
            GenerateBundleHeaders();
        }

        public void GeneratePagerRow()
        {
            // Column 0 is skipped, matching the placeholder header. The call order below must
            // match GenerateHeaders exactly.
            _currentColumn = 1;

            GenerateBasicData();
            GeneratePagerIdData();
            GenerateOrganisationIdData();
            GenerateStartTextData();
            GenerateCustomTextData();
            GeneratePasswordData();
            GenerateGSMData();
            GenerateFixTextData();
            GenerateChargerData();
            GenerateProfileData();
            GenerateNetworkData();
            GenerateBundleData();
        }

        public string[,] GenerateDataSheet()
        {
            // Row 0 is unused, rows 1 to 3 hold headers, one row per pager follows from row 4, and
            // one more row takes the end marker. For example, two pagers give 7 rows: pagers in
            // rows 4 and 5, marker in row 6.
            var rows = _pagersToHandle.Count + 1 + 1 + 3;
            var columns = _headers.Count;
            _dataSheet = new string[rows,columns];

            // create header rows
            for (var r = 1; r <= 3; r++)
            {
                var c = 1;
                while (c < columns)
                {
                    // Each header entry has exactly three strings, so r - 1 ranges over 0 to 2.
                    _dataSheet[r,c] = _headers[c][r - 1];
                    c++;
                }    
            }
            
            // create pager rows
            _currentRow = 4;
            foreach (var pager in _pagersToHandle)
            {
                _currentPager = pager;
                GeneratePagerRow();

                _currentRow++;
            }
            
            // After the loop, _currentRow points one row past the last pager, which is where the
            // "2" marker goes.
            _dataSheet[_currentRow, 1] = "2";

            return _dataSheet;
        }

        private void EmitSheet(string fileName, string[,] dataSheet)
        {
            var excel = new ExcelWrapper();
            try
            {
                excel.Create();
                excel.ValueArrayToSheet("Test", dataSheet);
                excel.SaveAs(fileName);
            }
            finally
            {
                // Disposed in finally so the wrapper is released even when creating or saving the
                // sheet throws.
                excel.Dispose();
            }
        }

        /// <summary>
        /// This method empties the passed list by removing each chunk after it is written, so
        /// callers must not reuse it. An empty list produces no file.
        /// </summary>
        public void GenerateAndEmitDataSheets(List<Pager> pagers, String pagerType)
        {
            if (pagers.Count == 0)
                return;

            // 1. make sure all pagers share the same pager type
            _pagerTypeToHandle = pagers[0].Type;
            foreach (var pager in pagers)
            {
                if (pager.Type != _pagerTypeToHandle)
                    throw new Exception("Fehler: Pro Ausgabe ist nur ein Pager-Typ erlaubt!");
            }

            
            // 2. create one (or more) sheet(s) for each pager group - note: the pagers have already been separated to their respective pager type at this point
            int fileCounter = 1;

            while (pagers.Count > 0)
            {
                // Takes at most Globals.MaxPagersPerFile pagers from the front; headers are
                // rebuilt for every chunk because the maxima depend on it.
                _pagersToHandle = pagers.GetRange(0, (pagers.Count > Globals.MaxPagersPerFile) ? Globals.MaxPagersPerFile : pagers.Count);

                GenerateHeaders();

                var dataSheet = GenerateDataSheet();

                var localPath = Path.GetDirectoryName(FileName);
                var localFilename = Path.GetFileNameWithoutExtension(FileName);
                var localExtension = Path.GetExtension(FileName);
                // Prefixes the base file name with the group name and a 1-based counter. For
                // example, "plan.xlsx" with group "X" gives "X_1_plan.xlsx" next to the original.
                localFilename = pagerType + "_" + fileCounter + "_" + localFilename;

                // DEBUG-CODE for emitting individual data per device
                if (DebugHelper.DEBUG && DebugHelper.TestPagerType.ToLower() == pagerType.ToLower())
                {
                    // In DEBUG mode, files for the test pager's type go into a subfolder named
                    // after the test serial, with dots replaced by underscores.
                    string folderName = DebugHelper.TestPagerSerial.Replace('.', '_');

                    localPath = Path.Combine(localPath, folderName);
                    if (!File.Exists(localPath))
                        Directory.CreateDirectory(localPath);
                }

                var newPath = Path.Combine(localPath, localFilename) + localExtension;

                EmitSheet(newPath, dataSheet);

                pagers.RemoveRange(0, _pagersToHandle.Count);

                fileCounter++;
            }
        }

        public void Generate(String fileName)
        {
            FileName = fileName;

            int iGSM = 0;
            int iNonGSM = 0;
            // Each listed type is handled once. GSM-capable types are split by whether a PIN is
            // set, and the PIN group gets a "-GSM" suffix in its file names.
            foreach (var key in _uff.PagerTypes)
            {
                var pagerType = PagerType.PagerTypeFromPublicName(key);
                if(pagerType.CanGSM)
                {
                    var pagersWithPin = _uff.Pagers.Where(pager => pager.Type == pagerType && !String.IsNullOrEmpty(pager.Pin)).ToList();
                    if (pagersWithPin.Count > 0)
                    {
                        iGSM += pagersWithPin.Count;
                        GenerateAndEmitDataSheets(pagersWithPin, key + "-GSM");
                    }

                    var pagersWithoutPin = _uff.Pagers.Where(pager => pager.Type == pagerType && String.IsNullOrEmpty(pager.Pin)).ToList();
                    if (pagersWithoutPin.Count > 0)
                    {
                        iNonGSM += pagersWithoutPin.Count;
                        GenerateAndEmitDataSheets(pagersWithoutPin, key);
                    }
                }
                else
                {
                    var pagers = _uff.Pagers.Where(pager => pager.Type == pagerType).ToList();
                    if (pagers.Count > 0)
                    {
                        iNonGSM += pagers.Count;
                        GenerateAndEmitDataSheets(pagers, key);
                    }
                }
                
            }

            // A pager whose type is not in PagerTypes is never written, and a type listed twice
            // writes its pagers twice. Either case makes the counts differ and throws after the
            // files were written.
            if (iGSM+iNonGSM != _uff.Pagers.Count)
                throw new Exception(String.Format("Fehler: Weniger Pager-Definitionen ausgegeben ({0}) als eingelesen ({1})!", iGSM+iNonGSM, _uff.Pagers.Count));
        }
        #endregion
    }
}
