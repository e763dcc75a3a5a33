/*
 * Holds the tool's user-editable configuration and persists it as XML through XmlSerializer. Load
 * deserializes the file into a temporary Settings object and copies it into the current instance
 * with Assign, so references already held to this instance stay valid. Clone uses the same Assign
 * path to build an independent copy. SetDefaults fills a fixed set of starting values. The
 * ProgClient and terminal update output flags are kept mutually exclusive by their setters, and
 * Assign copies them in an order that keeps that rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using Fendemex.Tools.QuanoVan.PagerObjects;
using Fendemex.Tools.QuanoVan.Utils;
using System.ComponentModel;

namespace Fendemex.Tools.QuanoVan
{
    /// <summary>
    /// The Category, DisplayName and Description attributes group and label the properties in a
    /// property grid. XmlSerializer writes public read/write properties, so the private backing
    /// fields below are saved only through OutputForProgClient and OutputForTUT.
    /// </summary>
    [Serializable]
    public class Settings : ICloneable
    {
        #region Dynamic Properties
        [Category("Pager Types"), DisplayName("PagerTypes"), Description("Names/Capabilities of known pagers")]
        public List<PagerType> PagerTypes { get; set; }

        [Category("Pager Types"), DisplayName("PagerTypesToIgnore"), Description("What texts to ignore in the pager type column (e.g. 'kein gerät' or 'ende')")]
        public List<string> PagerTypesToIgnore { get; set; }

        [Category("Data Sheet"), DisplayName("MaxPagersPerOutputFile"), Description("How many pagers per output file")]
        public int MaxPagersPerOutputFile { get; set; }

        [Category("Data Sheet"), DisplayName("VersionDescriptions"), Description("Description of specific sheet version")]
        public List<VersionDescription> VersionDescriptions { get; set; }

        [Category("Data Sheet"), DisplayName("CheckDataPositionsBySheetVersion"), Description("CheckDataPositionsBySheetVersion")]
        public bool CheckDataPositionsBySheetVersion { get; set; }

        [Category("Data Sheet"), DisplayName("UseDataPositionsBySheetVersion"), Description("UseDataPositionsBySheetVersion")]
        public bool UseDataPositionsBySheetVersion { get; set; }

        [Category("ProgClient Settings"), DisplayName("OutputForProgClient"), Description("Whether to create subdirectories for test pagers")]
        public bool OutputForProgClient
        {
            get
            {
                return _outputForProgClient;
            }
            set
            {
                _outputForProgClient = value;
                // Turning this flag on clears OutputForTUT, while turning it off leaves
                // OutputForTUT alone. Setting OutputForTUT to false does not call back into this
                // setter, so the two setters cannot recurse.
                if (OutputForProgClient)
                {
                    OutputForTUT = false;
                }
            }
        }
        [Category("ProgClient Settings"), DisplayName("ProgClientSettingsPath"), Description("Path to ProgClient settings file")]
        public string ProgClientSettingsPath { get; set; }

        [Category("ProgClient Settings"), DisplayName("ProgClientAutoRun"), Description("Whether to run ProgClient after conversion")]
        public bool ProgClientAutoRun { get; set; }

        [Category("ProgClient Settings"), DisplayName("TestPagers"), Description("List of test pagers")]
        public List<TestPager> TestPagers { get; set; }

        [Category("Terminal Update Tool"), DisplayName("OutputForTUT"), Description("Whether to create subdirectories for terminal update tool")]
        public bool OutputForTUT
        {
            get
            {
                return _outputForTUT;
            }
            set
            {
                _outputForTUT = value;
                // This mirrors the OutputForProgClient setter. Enabling terminal update output
                // switches ProgClient output off, so at most one of the two flags is true after
                // any setter call.
                if (OutputForTUT)
                {
                    OutputForProgClient = false;
                }
            }
        }
        [Category("Terminal Update Tool"), DisplayName("TUTSettingsPath"), Description("Path to Terminal Update Tool settings file")]
        public string TUTSettingsPath { get; set; }

        [Category("Validation"), DisplayName("AllowEmptyRICParams"), Description("Allow empty values for RIC Melody,Priority,Folder,MR1-8,BackChannel")]
        public bool AllowEmptyRICParams { get; set; }

        /// <summary>
        /// Browsable(false) hides this property and RecentSearchDirectory from the property grid,
        /// but both are still serialized with the rest.
        /// </summary>
        [Category("Environment"), Browsable(false)]
        public string OutputPrefix { get; set; }

        [Category("Environment"), Browsable(false)]
        public string RecentSearchDirectory { get; set; }
        #endregion

        /// <summary>
        /// This is the default argument for Load and Save. As a relative name, it resolves against
        /// the process's current directory.
        /// </summary>
        public const string SettingsFileName = "Fendemex.Tools.QuanoVan.xml";

        private Boolean _outputForProgClient = false;
        private Boolean _outputForTUT = false;

        /// <summary>
        /// Deep-copies lists of pager types, version descriptions and test pagers so the target can
        /// be edited without touching the source. Throws if any source list is null.
        /// </summary>
        public static void Assign(Settings from, Settings to)
        {
            // Each list in the target is replaced by a new list rather than cleared, so any list
            // object the target held before is left untouched.
            to.PagerTypes = new List<PagerType>();
            foreach (PagerType pt in from.PagerTypes)
            {
                PagerType newPagerType = new PagerType();
                PagerType.Assign(pt, newPagerType);
                to.PagerTypes.Add(newPagerType);
            }
            to.PagerTypesToIgnore = new List<string>();
            foreach (string s in from.PagerTypesToIgnore)
            {
                to.PagerTypesToIgnore.Add(s);
            }

            to.MaxPagersPerOutputFile = from.MaxPagersPerOutputFile;
            to.VersionDescriptions = new List<VersionDescription>();
            foreach (VersionDescription vd in from.VersionDescriptions)
            {
                VersionDescription newVersionDescription = new VersionDescription();
                VersionDescription.Assign(vd, newVersionDescription);
                to.VersionDescriptions.Add(newVersionDescription);
            }
            to.CheckDataPositionsBySheetVersion = from.CheckDataPositionsBySheetVersion;
            to.UseDataPositionsBySheetVersion = from.UseDataPositionsBySheetVersion;

            // OutputForProgClient is copied here and OutputForTUT further down, both through their
            // setters. If the source had both set to true, the later TUT assignment clears
            // ProgClient, so the target ends with at most one enabled.
            to.OutputForProgClient = from.OutputForProgClient;
            to.ProgClientSettingsPath = from.ProgClientSettingsPath;
            to.ProgClientAutoRun = from.ProgClientAutoRun;
            to.TestPagers = new List<TestPager>();
            foreach (TestPager tp in from.TestPagers)
            {
                TestPager newTestPager = new TestPager();
                TestPager.Assign(tp, newTestPager);
                to.TestPagers.Add(newTestPager);
            }

            to.OutputForTUT = from.OutputForTUT;
            to.TUTSettingsPath = from.TUTSettingsPath;
            to.AllowEmptyRICParams = from.AllowEmptyRICParams;

            to.OutputPrefix = from.OutputPrefix;

            to.RecentSearchDirectory = from.RecentSearchDirectory;
        }

        /// <summary>
        /// Loads settings from a file
        /// </summary>
        /// <param name="fileName">Name of file to load</param>
        public void Load(string fileName = SettingsFileName)
        {
            try
            {
                // Every failure inside the try is rewrapped by the catch with a German message
                // naming the file and the original exception as InnerException. That includes the
                // missing-file exception below, malformed XML and read errors.
                if (File.Exists(fileName))
                {
                    using (FileStream fs = new FileStream(fileName, FileMode.Open))
                    {
                        XmlSerializer ser = new XmlSerializer(this.GetType());
                        // The as cast yields null if the document does not deserialize to
                        // Settings. Assign then fails on the null source, and that error is
                        // wrapped like the others.
                        Settings settings = ser.Deserialize(fs) as Settings;
                        Assign(settings, this);
                    }
                }
                else
                {
                    throw new Exception(string.Format("LoadSettings: Settings file '{0}' not found - using Defaults", fileName));
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Fehler beim Lesen der Settings aus {0}", fileName), e);
            }
        }

        /// <summary>
        /// Saves settings to a file
        /// </summary>
        /// <param name="fileName">Name of file to save to</param>
        public void Save(string fileName = SettingsFileName)
        {
            try
            {
                XmlSerializer ser = new XmlSerializer(this.GetType());
                // FileMode.Create overwrites an existing file. The serializer is built before the
                // file is opened, so a failure to build it leaves any existing file intact.
                using (FileStream fs = new FileStream(fileName, FileMode.Create))
                {
                    ser.Serialize(fs, this);
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Fehler beim Schreiben der Settings nach {0}", fileName), e);
            }
        }

        /// <summary>
        /// Sets default settings
        /// </summary>
        public void SetDefaults()
        {
            // Only the listed properties are reset. CheckDataPositionsBySheetVersion,
            // UseDataPositionsBySheetVersion and AllowEmptyRICParams keep their current values,
            // which are false on a fresh instance.
            MaxPagersPerOutputFile = 200;
            OutputForProgClient = false;
            ProgClientSettingsPath = string.Empty;
            ProgClientAutoRun = false;
            OutputForTUT = false;
            TUTSettingsPath = string.Empty;
            TestPagers = new List<TestPager>();
            PagerTypes = PagerType.GetDefaultPagerTypes();
            PagerTypesToIgnore = PagerType.GetDefaultPagerTypesToIgnore();
            VersionDescriptions = VersionDescription.DefaultVersionDescriptions();
            // This is a relative prefix for the current directory, written with a Windows path
            // separator.
            OutputPrefix = ".\\";
            RecentSearchDirectory = "";
        }

        #region ICloneable Members
        /// <summary>
        /// The new instance is filled by Assign, so its lists are fresh and the pager types,
        /// version descriptions and test pagers in them are new objects filled by their own Assign
        /// methods.
        /// </summary>
        public object Clone()
        {
            Settings retval = new Settings();
            Settings.Assign(this, retval);
            return retval;
        }
        #endregion

    }
}
