/*
 * Settings types that are copyable and serializable: test pager entries, named cell positions, and
 * version descriptions. A VersionDescription links a version hint to a parser name and a list of
 * DataPosition entries given as A1-style cell references. DefaultVersionDescriptions builds the
 * built-in set, and Match looks one up by hint. Each type has an Assign that copies one instance
 * into another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;


namespace Fendemex.Tools.QuanoVan
{
    [Serializable]
    public class TestPager
    {
        public bool Enabled { get; set; }
        public string Description { get; set; }
        public string SerialNumber { get; set; }
        public string Type { get; set; }
        public string PathToMasterFile { get; set; }
        public string PathToIDEAKey { get; set; }

        /// <summary>
        /// Copies every property field by field. Both instances must be non-null.
        /// </summary>
        public static void Assign(TestPager from, TestPager to)
        {
            to.Enabled = from.Enabled;
            to.Description = from.Description;
            to.SerialNumber = from.SerialNumber;
            to.Type = from.Type;
            to.PathToMasterFile = from.PathToMasterFile;
            to.PathToIDEAKey = from.PathToIDEAKey;
        }
    }

    [Serializable]
    public class DataPosition
    {
        public string Name { get; set; }
        public string Description { get; set; }

        private string _posStr;
        /// <summary>
        /// Setting the string parses it into Pos, and setting Pos rewrites the string, so the two
        /// always describe the same cell. A string that DataSheetPosition cannot parse fails here,
        /// at assignment.
        /// </summary>
        public string PosStr
        {
            get { return _posStr; }
            set
            {
                _posStr = value;
                Pos = new DataSheetPosition(_posStr);
            }
        }

        private DataSheetPosition _pos;
        /// <summary>
        /// Excluded from XML serialization; the position round-trips through PosStr, whose setter
        /// rebuilds Pos on deserialization.
        /// </summary>
        [XmlIgnore]
        public DataSheetPosition Pos
        {
            get { return _pos; }
            set
            {
                _pos = value;
                _posStr = _pos.ToString(); 
            }
        }

        public static void Assign(DataPosition from, DataPosition to)
        {
            to.Name = from.Name;
            to.Description = from.Description;
            // Goes through the PosStr setter, so the target gets its own freshly parsed
            // DataSheetPosition.
            to.PosStr = from.PosStr;
        }

        public DataPosition()
        {
        }

        public DataPosition(string name, string description, string posStr)
        {
            Name = name;
            Description = description;
            PosStr = posStr;
        }
    }

    [Serializable]
    public class VersionDescription
    {
        public string VersionHint { get; set; }

        private System.Text.RegularExpressions.Regex _versionRegex;
        private string _versionRex;
        /// <summary>
        /// The setter compiles the pattern immediately, so an invalid regular expression throws
        /// when assigned, e.g. during deserialization.
        /// </summary>
        public string VersionRex
        {
            get { return _versionRex; }
            set
            {
                _versionRex = value;
                _versionRegex = new System.Text.RegularExpressions.Regex(_versionRex);
            }
        }

        public string ParserName { get; set; }

        public string Description { get; set; }

        public List<DataPosition> Positions { get; set; }



        /// <summary>
        /// Position names that the version descriptions below attach to cells.
        /// </summary>
        private const string nmSheetFixTexte = "Fixmeldungen";

        private const string nmFixtextListPos = "Fixtextliste";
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
        private const string nmProfileTypePos = "ProfileTypePos";
        private const string nmPagerTypePos = "PagerTypePos";
        private const string nmStarttext1 = "Starttext1";
        private const string nmStarttext2 = "Starttext2";
        private const string nmStarttext3 = "Starttext3";
        private const string nmStarttext4 = "Starttext4";
        private const string nmRicText = "RicText";
        private const string nmRicTestAlarm = "RicTestAlarm";
        private const string nmRicNetz = "RicNetz";

        /// <summary>
        /// Built-in layout for hint "2.8": each entry pairs a name, used as its own description,
        /// with a cell reference.
        /// </summary>
        private static VersionDescription VersionDescription2_8()
        {
            var vd = new VersionDescription();


            vd.VersionHint = "2.8";
            vd.VersionRex = "Version 2.8, 2014.08.22";
            vd.ParserName = "FloriParser_v2_8";
            vd.Positions = new List<DataPosition>();
            
            vd.Positions.Add(new DataPosition(nmFloriPlanVersion, nmFloriPlanVersion,"E1"));
            vd.Positions.Add(new DataPosition(nmMelderCount, nmMelderCount, "E19"));
            vd.Positions.Add(new DataPosition(nmMelderPassword, nmMelderPassword, "E20"));
            vd.Positions.Add(new DataPosition(nmNetzwerke, nmNetzwerke, "L15"));
            vd.Positions.Add(new DataPosition(nmLGMaske, nmLGMaske, "T4"));
            vd.Positions.Add(new DataPosition(nmEinzelRICPos,nmEinzelRICPos, "T26"));
            vd.Positions.Add(new DataPosition(nmFirstRICPos, nmFirstRICPos, "V3"));
            vd.Positions.Add(new DataPosition(nmFirstPagerPos, nmFirstPagerPos,"B26"));
            vd.Positions.Add(new DataPosition(nmProfileListPos,nmProfileListPos,"F26"));
            vd.Positions.Add(new DataPosition(nmPagerTypePos, nmPagerTypePos, "L26"));
            vd.Positions.Add(new DataPosition(nmStarttext1, nmStarttext1, "D13"));
            vd.Positions.Add(new DataPosition(nmStarttext2, nmStarttext2, "D14"));
            vd.Positions.Add(new DataPosition(nmStarttext3, nmStarttext3, "D15"));
            vd.Positions.Add(new DataPosition(nmStarttext4, nmStarttext4, "D16"));

            return vd;
        }

        private static VersionDescription VersionDescription2_9()
        {
            var vd = new VersionDescription();

            vd.VersionHint = "2.9";
            vd.VersionRex = "Version 2.9, 2016.06.17";
            vd.ParserName = "FloriParser_v2_9";
            vd.Positions = new List<DataPosition>();
            vd.Positions.Add(new DataPosition(nmFloriPlanVersion, nmFloriPlanVersion, "A1"));
            vd.Positions.Add(new DataPosition(nmOrganisationID, nmOrganisationID, "F20"));
            vd.Positions.Add(new DataPosition(nmMelderCount, nmMelderCount, "F23"));
            vd.Positions.Add(new DataPosition(nmNetzwerke, nmNetzwerke, "F21"));
            vd.Positions.Add(new DataPosition(nmLGMaske, nmLGMaske, "W6"));
            vd.Positions.Add(new DataPosition(nmEinzelRICPos, nmEinzelRICPos, "U27"));
            vd.Positions.Add(new DataPosition(nmFirstRICPos, nmFirstRICPos, "Y5"));
            vd.Positions.Add(new DataPosition(nmFirstPagerPos, nmFirstPagerPos, "C27"));
            vd.Positions.Add(new DataPosition(nmProfileListPos, nmProfileListPos, "G27"));
            vd.Positions.Add(new DataPosition(nmPagerTypePos, nmPagerTypePos, "M27"));
            vd.Positions.Add(new DataPosition(nmStarttext1, nmStarttext1, "F16"));
            vd.Positions.Add(new DataPosition(nmStarttext2, nmStarttext2, "F17"));
            vd.Positions.Add(new DataPosition(nmStarttext3, nmStarttext3, "F18"));
            vd.Positions.Add(new DataPosition(nmStarttext4, nmStarttext4, "F19"));

            return vd;
        }

        /// <summary>
        /// Lists "2.9" before "2.8"; Match returns the first entry whose hint equals the version
        /// string.
        /// </summary>
        public static List<VersionDescription> DefaultVersionDescriptions()
        {
            var vds = new List<VersionDescription>();
            vds.Add(VersionDescription2_9());
            vds.Add(VersionDescription2_8());

            return vds;
        }

        public static void Assign(VersionDescription from, VersionDescription to)
        {
            to.VersionHint = from.VersionHint;
            to.VersionRex = from.VersionRex;
            to.ParserName = from.ParserName;
            to.Description = from.Description;
            // Positions is deep-copied, with new DataPosition objects, so edits to the target do
            // not reach the source. A null source list throws.
            to.Positions = new List<DataPosition>();
            foreach (var dp in from.Positions)
            {
                var tDP = new DataPosition();
                DataPosition.Assign(dp,tDP);
                to.Positions.Add(tDP);
            }
        }

        public static bool Match(string versionString, List<VersionDescription> versionDescriptions, out string parserID, out List<DataPosition> dataPositions)
        {
            // The hint must match exactly, with a case-sensitive comparison; no regular expression
            // is used for this lookup.
            var vd = versionDescriptions.FirstOrDefault(v => v.VersionHint == versionString);
            if (vd == null)
            {
                parserID = null;
                dataPositions = null;
                return false;
            }
            parserID = vd.ParserName;
            // Hands out the description's own list rather than a copy, so changes by the caller
            // affect that description.
            dataPositions = vd.Positions;

            return true;
        }
    }
}
