/*
 * Holds the data read from one input sheet in a unified form and checks it.
 * ApplyFixTextReplacements turns the shared start texts into one copy per pager, filling %column%
 * placeholders from that pager's first sheet row. Validate walks the global RIC list and every
 * pager and reports warnings through the supplied callback. It truncates over-long start and user
 * texts in place and throws on the first hard error. The small types further down carry pager
 * data: fix texts with their sheet layout, cached per-address RIC copies, GSM access data,
 * networks and pagers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Resources;

namespace Fendemex.Tools.QuanoVan
{
    using System;
    using System.Collections.Generic;
    using Fendemex.Tools.QuanoVan.PagerObjects;
    using Fendemex.Tools.QuanoVan.Utils;
    using Fendemex.Tools.QuanoVan.Excel;
    using Fendemex;
    using System.Text.RegularExpressions;
    public class UnifiedFloriFormat {
        /// <summary>
        /// SheetData is indexed [row, column]. ColumnNamesBase is the sheet column of
        /// ColumnNames[0], so a name at list index k lives in column ColumnNamesBase + k.
        /// </summary>
        public string[,] SheetData { get; set; }
        public List<string> ColumnNames { get; set; }
        public int ColumnNamesBase { get; set; }
        public List<FixText> FixTexts { get; set; }
        public string OrganisationID { get; set; }
        public string Version { get; set; }
        public int PagerCount { get; set; }
        public List<Network> Networks { get; set; }
        public Password Password { get; set; }
        public Boolean LGMaskOn { get; set; }
        public StartTexts StartTexts { get; set; }
        public List<string> PagerTypes { get; set; }
        public List<RIC> RICs { get; set; }
        public List<RIC> SingleRICTemplate { get; set; }
        public List<Pager> Pagers { get; set; }
        public Boolean DeviceIdIsPagerId { get; set; }

        public Boolean DontValidateFrames { get; set; }
        public Boolean DontValidateSubRics { get; set; }

        public Dictionary<string, Pager> pagerIdToPager = new Dictionary<string, Pager>();
        /// <summary>
        /// This needs StartTexts.AllStartTexts with at least four entries and a non-empty SheetRows
        /// on every pager. Each pager receives its own new StartTexts object, so the shared
        /// template is not modified.
        /// </summary>
        public void ApplyFixTextReplacements() {
            // The regex captures the text between a pair of percent signs, and the captured part
            // is looked up as a column name.
            Regex replaceRegex = new Regex(@"%([^%]*)%");
            foreach (Pager pager in this.Pagers) {
                StartTexts pagerStartTexts = new StartTexts();
                for (int i = 0; i <= 3; i++) {
                    string startText = this.StartTexts.AllStartTexts[i];
                    MatchCollection matches = replaceRegex.Matches(startText);
                    if (matches.Count > 0) {
                        foreach (Match match in matches) {
                            string columnName = match.Groups[1].Value;
                            int sheetRow = pager.SheetRows[0];
                            // The column name must match exactly, including case, and a
                            // placeholder whose name is not found stays in the text unchanged.
                            // Example: with ColumnNamesBase 3 and 'Name' at index 2, '%Name%'
                            // becomes SheetData[row, 5].
                            int columnOffset = this.ColumnNames.FindIndex(name => name == columnName);
                            if (columnOffset >= 0) {
                                int sheetColumn = this.ColumnNamesBase + columnOffset;
                                startText = startText.Replace("%" + columnName + "%", this.SheetData[sheetRow, sheetColumn]);
                                
                            }
                        }
                    }
                    pagerStartTexts.AllStartTexts[i] = startText;
                }
                pager.StartTexts = pagerStartTexts;
            }
        }
        /// <summary>
        /// Warnings and info go to OnLoggingMessage, while hard errors are thrown, which ends
        /// validation at the first one. Start texts and custom texts are shortened in place, so
        /// Validate changes pager data as well as checking it.
        /// </summary>
        public void Validate(Action<string> OnLoggingMessage) {
            OnLoggingMessage("Eingabedaten werden überprüft");
            // A pager count that differs from the plan only produces a warning.
            if (this.Pagers.Count != this.PagerCount) {
                OnLoggingMessage(string.Format("Achtung: Anzahl der gefundenen Pager ({0}) nicht wie im Plan angegeben ({1})!", this.Pagers.Count, this.PagerCount));
            }
            if (Networks.Count == 0) {
                throw new Exception("Fehler: Es ist nicht mindestens ein Netzwerk definiert!");
            }
           
            // ricNrSet collects every address as RIC number plus sub-RIC name, for duplicate
            // detection here and the sub-RIC lookup further down. frameUsed records which frames
            // at least one RIC falls into.
            HashSet<string> ricNrSet = new HashSet<string>();
            Boolean[] frameUsed = new Boolean[RIC.RicNumberOfFrames];
            foreach (RIC ric in this.RICs) {
                string ricAddrStr = ric.RICNr + ric.SubRICName;
                if (ricNrSet.Contains(ricAddrStr)) {
                    // On a duplicate, every RIC sharing the address is logged with its sheet
                    // column, as a number and as an Excel column letter, before the exception is
                    // thrown.
                    foreach (RIC duplicateRic in RICs.Where(r => r.RICNr + r.SubRICName == ricAddrStr)) {
                        OnLoggingMessage(string.Format("Fehler: Konflikt '{0}' Spalte {1} ({2}) ", ricAddrStr, duplicateRic.SheetColumn, ExcelPosition.GetExcelColumnName(duplicateRic.SheetColumn)));
                    }
                    throw new Exception(string.Format("Fehler: RIC {0} mehrfach vorhanden!", ricAddrStr));
                }
                else {
                    ricNrSet.Add(ricAddrStr);
                }
                // RICNr must parse as an Int32 decimal string, otherwise Parse throws and
                // validation stops.
                Int64 ricL = Int32.Parse(ric.RICNr);
                if (ricL < RIC.RicAddressMin) {
                    throw new Exception(String.Format("Fehler: RIC {0} Adresse kleiner als erlaubt!", ric.RICNr));
                }
                if (ricL > RIC.RicAddressMax) {
                    throw new Exception(String.Format("Fehler: RIC {0} Adresse größer als erlaubt!", ric.RICNr));
                }
                // The expected frame is the address modulo the frame count; for example, with 8
                // frames address 1234 falls in frame 2. A differing frame from the sheet only
                // warns, and only while frame checks are on.
                int frame = (int)(ricL % RIC.RicNumberOfFrames);
                if (!DontValidateFrames) {
                    if (ric.Frame != frame) {
                        OnLoggingMessage(string.Format("Achtung: RIC {0}: Frame {1} statt {2}", ricAddrStr, ric.Frame, frame));
                    }
                }
                frameUsed[frame] = true;
                if (ric.FixtextIndex < 1) {
                    throw new Exception(string.Format("Fehler: RIC {0} Fixtext Index ({1}) < 1!", ric.RICNr, ric.FixtextIndex));
                }


            }
            // Frames that no RIC falls into are reported as information only.
            for (int i = 0; i < RIC.RicNumberOfFrames; i++) {
                if (!frameUsed[i]) {
                    OnLoggingMessage(string.Format("Info: Frame {0} nicht genutzt.", i));
                }
            }
            // For each RIC number, sub-RICs A to D are all expected to exist. The loop runs once
            // per RIC, so a number listed with several sub-RICs is checked, and any gap reported,
            // once for each of them.
            if (!DontValidateSubRics) {
                foreach (RIC ric in this.RICs) {
                    string baseRicNr = ric.RICNr;
                    foreach (string subRicName in new string[] { "A", "B", "C", "D" }) {
                        if (!ricNrSet.Contains(baseRicNr + subRicName)) {
                            OnLoggingMessage(string.Format("Achtung: SubRIC '{0}' für RIC {1} nicht gefunden!", subRicName, baseRicNr));
                        }
                    }
                }
            }
            // The pager's RIC, profile and pager fix text counts must stay within its type's
            // limits, and pager.Type is dereferenced here.
            foreach (Pager pager in this.Pagers) {
                if (pager.RICs.Count > pager.Type.MaxRICs) {
                    throw new Exception(string.Format("Fehler: Pager {0} - Zu viele RICs ({1}) für Pager Typ {2}!", pager.PagerId, pager.RICs.Count, pager.Type.PublicType));
                }
                if (pager.Profiles.Count > pager.Type.MaxProfiles) {
                    throw new Exception(string.Format("Fehler: Pager {0} - Zu viele Profile ({1}) für Pager Typ {2}!", pager.PagerId, pager.Profiles.Count, pager.Type.PublicType));
                }
                if (pager.ToPagerFixtexts.Count > pager.Type.MaxStaticMessages) {
                    throw new Exception(string.Format("Fehler: Pager {0} - Zu viele Fixtexte ({1}) für Pager Typ {2}!", pager.PagerId, pager.ToPagerFixtexts.Count, pager.Type.PublicType));
                }
                // pstrs is the pager's own array, so truncating its entries changes the pager's
                // start texts directly. A line shorter than 21 adds one to the total. Example:
                // lines of 21, 15, 0 and 0 characters count 21 + 16 + 1 + 1 = 39.
                string[] pstrs = pager.StartTexts.AllStartTexts;
                int pagerStartTextLength = 0;
                for (int i = 0; i < pstrs.Length; i++) {
                    if (pstrs[i].Length > 21) {
                        OnLoggingMessage(string.Format("Achtung: Pager {0} (Zeile {1}), Starttext {2} zu lang (max. {3} Z.). Text wird abgeschnitten!", pager.PagerId, pager.SheetRows[0], i + 1, 21));
                        pstrs[i] = pstrs[i].Substring(0, 21);
                    }
                    pagerStartTextLength += pstrs[i].Length;
                    if (pstrs[i].Length < 21) pagerStartTextLength++;
                }
                // When the total exceeds 64, one character at a time is removed from the end of
                // each line longer than 10, cycling over the lines until the excess is gone. A line
                // cut below 21 starts to count its extra character. Example: four full lines count
                // 84, so 24 characters are removed, six per line.
                if (pagerStartTextLength > 64) {
                    OnLoggingMessage(string.Format("Achtung: Pager {0} (Zeile {1}). Gesamtzahl der StartText-Zeichern > {2} Z. Texte werden abgeschnitten!", pager.PagerId, pager.SheetRows[0], 64));
                        int rest = pagerStartTextLength - 64;
                        while (rest > 0) {
                            for(int i = 0; i <= 3; i++) {
                                if (rest > 0 ) {
                                    if (pstrs[i].Length > 10) {
                                        if (pstrs[i].Length == 21) rest++;
                                        pstrs[i] = pstrs[i].Substring(0, pstrs[i].Length-1);
                                        rest--;
                                    }
                                }
                            }
                        }
                }
                // The custom line has the same 21-character limit as a start text line and is cut
                // with a warning rather than rejected.
                if (pager.CustomText != null && pager.CustomText != "") {
                    if (pager.CustomText.Length > 21) {
                        OnLoggingMessage(string.Format("Achtung: Pager {0} (Zeile {1}), Benutzerzeile zu lang (max. {2} Z.). Text wird abgeschnitten!", pager.PagerId, pager.SheetRows[0], 21));
                        pager.CustomText = pager.CustomText.Substring(0, 21);
                    }
                }

                // profilesCount counts select-type profiles, and activeCount counts those among
                // them marked active. After the loop, exactly one active select profile is
                // required.
                int profilesCount = 0;
                int activeCount = 0;
                foreach (Profile prof in pager.Profiles) {
                    // Profile numbers must lie between 1 and the pager type's MaxProfiles.
                    if (prof.Number < 1) {
                        throw new Exception(string.Format("Fehler: Pager {0} - Profil-Nummern müssen >= 1 sein", pager.PagerId));
                    }
                    if (prof.Number > pager.Type.MaxProfiles) {
                        throw new Exception(string.Format("Fehler: Pager {0} - Eine Profil-Nummer ist größer als die maximale Anzahl der Profile!", pager.PagerId));
                    }
                    if (prof.Type == Profile.profileTypes.profSelect) {
                        profilesCount++;
                        if (prof.Active) {
                            activeCount++;
                        }
                        Boolean eaToneRIC = false;
                        Boolean eaTextRIC = false;
                        Boolean ideaToneRIC = false;
                        Boolean ideaTextRIC = false;
                        // Both the profile's normal and single RICs are scanned, and each flag
                        // records whether at least one RIC of that kind is present.
                        foreach (RIC fric in prof.RICs.Concat(prof.SingleRICs)) {
                            eaToneRIC |= (fric.Type == RIC.ricTypes.ricTypeEaTone);
                            eaTextRIC |= (fric.Type == RIC.ricTypes.ricTypeEaText);
                            ideaToneRIC |= (fric.Type == RIC.ricTypes.ricTypeIdeaEaTone);
                            ideaTextRIC |= (fric.Type == RIC.ricTypes.ricTypeIdeaEaText);
                        }
                        // An IDEA text RIC needs a tone RIC of either kind, an IDEA tone RIC needs
                        // an IDEA text RIC, and an EA text RIC needs an EA tone RIC. An EA tone
                        // RIC needs a text RIC of either kind. A profile with none of these RICs
                        // passes.
                        if (ideaTextRIC && !(eaToneRIC || ideaToneRIC)) {
                            throw new Exception(string.Format("Fehler: Pager {0}, Zeile {1}, Profil {2}. IDEA-EA-Text-RIC, aber kein Ton-RIC!", pager.PagerId, prof.SheetRow, prof.Number));
                        }
                        if (ideaToneRIC && !ideaTextRIC) {
                            throw new Exception(string.Format("Fehler: Pager {0}, Zeile {1}, Profil {2}. IDEA-EA-Ton-RIC, aber kein IDEA-EA-Text-RIC!", pager.PagerId, prof.SheetRow, prof.Number));
                        }
                        if (eaTextRIC && !eaToneRIC) {
                            throw new Exception(string.Format("Fehler: Pager {0}, Zeile {1} Profil {2}. Ein EA-Text-RIC braucht einen EA-Ton-RIC!", pager.PagerId, prof.SheetRow, prof.Number));
                        }
                        if (eaToneRIC && !(eaTextRIC || ideaTextRIC)) {
                            throw new Exception(string.Format("Fehler: Pager {0}, Zeile {1} Profil {2}. Ein EA-Text-RIC braucht einen EA-Ton-RIC!", pager.PagerId, prof.SheetRow, prof.Number));
                        }
                    }
                    // Name and user info lengths are checked for every profile, not only select
                    // ones.
                    if (prof.Name.Length > pager.Type.MaxProfileNameLen) {
                        throw new Exception(string.Format("Fehler: Pager {0}, Zeile {1} Profil {2}. Profil-Name zu lang ({3}, max. {4} erlaubt)!", pager.PagerId, prof.SheetRow, prof.Number, prof.Name.Length, pager.Type.MaxProfileNameLen));
                    }
                    if (prof.UserInfo.Length > pager.Type.MaxUserInfoLen) {
                        throw new Exception(string.Format("Fehler: Pager {0}, Zeile {1}, Profil {2}. Benutzerzeile zu lang ({3}, max. {4} erlaubt)!", pager.PagerId, prof.SheetRow, prof.Number, prof.UserInfo.Length, pager.Type.MaxUserInfoLen));
                    }
                    foreach (RIC ric in pager.RICs) {
                        // Folder is nullable, and a RIC without a folder passes. This check covers
                        // all of the pager's RICs and repeats for each profile.
                        if (ric.Folder != null && ric.Folder > pager.Type.MaxFolders) {
                            throw new Exception(string.Format("Fehler: Pager {0}, RIC {1}. Ordner Nummer größer als für diesen Pager-Typ erlaubt!", pager.PagerId,ric.RICNr +ric.SubRICName));
                        }
                    }
                }
                // A pager with no select profile has activeCount 0 and fails here as well.
                if (activeCount < 1) {
                    throw new Exception(string.Format("Fehler: Pager {0} ({1}) - Nicht mindestens ein aktives Wahlprofil definiert!", pager.PagerId, pager.SheetRows[0].ToString()));
                }
                if (activeCount > 1) {
                    throw new Exception(string.Format("Fehler: Pager {0} ({1}) - Mehr als ein aktives Wahlprofil definiert!", pager.PagerId, pager.SheetRows[0].ToString()));
                }
            }
            OnLoggingMessage("Ende der Überprüfung der Eingabedaten");
        }

    }
}

namespace Fendemex.Tools.QuanoVan.PagerObjects
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Pairs a fix text with its line feed flag. The constants give the sheet number and name plus
    /// the row and columns used for fix texts.
    /// </summary>
    public class FixText
    {
        public string Text { get; set; }
        public bool LineFeed { get; set; }

        public FixText(string text, bool lineFeed)
        {
            Text = text;
            LineFeed = lineFeed;
        }
        public const int FixtextSheetNumber = 1;
        public const string FixtextSheetName = "Fixmeldungen";
        public const int FixtextRow = 2;
        public const int FixtextColumn = 3;
        public const int LineFeedColumn = 4;
        /// <summary>
        /// FirstRow and LastColumn alias the fix text row and the line feed column, so the used
        /// block starts at row 2 and ends at column 4.
        /// </summary>
        public const int FirstRow = FixtextRow;
        public const int LastColumn = LineFeedColumn;

        public const int FixtextCount = 9999;
        public const int FixtextMax = FixtextCount ;

    }
}
namespace Fendemex.Tools.QuanoVan.PagerObjects
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Hands out one RIC copy per address and reuses it on later calls, so callers asking for the
    /// same number and sub-RIC share a single object.
    /// </summary>
    public class SingleRICHandler
    {
        private Dictionary<string, RIC> _singleRICs = new Dictionary<string, RIC>();

        /// <summary>
        /// The key is the number plus subRicStr, or plus the template's SubRICName when subRicStr
        /// is empty; a template with SubRICName 'B' and number '1234' gives '1234B'. Only the first
        /// call for a key copies the template, and later calls return that copy whatever template
        /// they pass.
        /// </summary>
        public RIC GetRICFor(RIC ric, string ricNrStr, string subRicStr = "")
        {
            string nrsub = ricNrStr + (subRicStr == "" ? ric.SubRICName : subRicStr);
            if (!_singleRICs.ContainsKey(nrsub))
            {
                RIC newRIC = new RIC(ric);
                newRIC.RICNr = ricNrStr;
                if (subRicStr != "")
                {
                    newRIC.SubRICName = subRicStr;
                }
                _singleRICs[nrsub] = newRIC;
            }
            return _singleRICs[nrsub];
        }

    }
}
namespace Fendemex.Tools.QuanoVan.PagerObjects
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class GSMInfo
    {
        public string SIM { get; set; }
        public string PIN { get; set; }
        public string APN { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
namespace Fendemex.Tools.QuanoVan.PagerObjects
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Validate requires at least one network in the list.
    /// </summary>
    public class Network
    {
        public char NetworkName { get; set; }
        public double Mhz { get; set; }
        public int Baud { get; set; }
    }
}
namespace Fendemex.Tools.QuanoVan.PagerObjects
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The constructor fills the collections and strings, but StartTexts, Type, GSMInfo and RICs
    /// stay null until assigned. Validate dereferences StartTexts, Type and RICs.
    /// </summary>
    public class Pager
    {
        /// <summary>
        /// The first entry is the row used in messages and for placeholder values.
        /// </summary>
        public List<int> SheetRows { get; set; }
        public StartTexts StartTexts { get; set; }
        public List<Profile> Profiles { get; set; }
        public string SerialNumber { get; set; }
        public string DeviceId { get; set; }
        public string PagerId { get; set; }
        public PagerType Type { get; set; }

        public bool HybridAlarm { get; set; }
        public string  Pin { get; set; }
        
        public GSMInfo GSMInfo { get; set; }

        public List<RIC> RICs { get; set; }

        /// <summary>
        /// Validate checks its entry count against the type's MaxStaticMessages.
        /// </summary>
        public Dictionary<int, int> ToPagerFixtexts { get; set; }
        public Dictionary<int, int> ToGlobalFixtexts { get; set; }

        public string  CustomText {get; set;}

        public Pager()
        {
            SheetRows = new List<int>();
            SerialNumber = string.Empty;
            PagerId = string.Empty;
            DeviceId = string.Empty;
            HybridAlarm = false;
            Pin = string.Empty;
            Profiles = new List<Profile>();
            ToPagerFixtexts = new Dictionary<int, int>();
            ToGlobalFixtexts = new Dictionary<int, int>();
            CustomText = string.Empty;
        }
    }
}
