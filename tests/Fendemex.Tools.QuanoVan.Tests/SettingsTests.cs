/*
 * Tests that changed settings survive save, load and clone, that settings assigned to a Converter
 * register their pager types and reject clashing public names, and that a missing or unreadable
 * settings file falls back to defaults and rewrites the file. Each test runs in a TempFolder
 * because the settings file is read and written in the current folder.
 */
using System;
using System.IO;
using System.Linq;
using Fendemex.Tools.QuanoVan.PagerObjects;
using Xunit;

namespace Fendemex.Tools.QuanoVan.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Flattens the last pager type's public name, the file limit, the flag, the prefix and
        /// every version description with its parser and cell positions into one string, so two
        /// Settings compare with a single equality.
        /// </summary>
        private static string Describe(Settings settings)
        {
            return string.Join("|", settings.PagerTypes.Last().PublicType, settings.MaxPagersPerOutputFile,
                settings.AllowEmptyRICParams, settings.OutputPrefix,
                string.Join(",", settings.VersionDescriptions.Select(vd => vd.VersionHint + ":" + vd.ParserName + ":" +
                    string.Join(" ", vd.Positions.Select(p => p.Name + "=" + p.PosStr)))));
        }

        [Fact]
        public void ChangedSettingsSurviveSaveLoadAndClone()
        {
            using (new TempFolder())
            {
                var settings = new Settings();
                settings.SetDefaults();
                settings.PagerTypes.Add(new PagerType("DE990", "DE990", 1, 32, 4, 16, 16, 1, 32, false));
                settings.MaxPagersPerOutputFile = 50;
                settings.AllowEmptyRICParams = true;
                settings.OutputPrefix = "Ausgaben";
                settings.VersionDescriptions[0].Positions[0].PosStr = "B2";
                // The first description stays 2.9 with FloriParser_v2_9; only its first position
                // moves to B2, and the second keeps F20.
                var expected = "DE990|50|True|Ausgaben|2.9:FloriParser_v2_9:FloriPlanVersion=B2 OrganisationID=F20";

                settings.Save();
                var loaded = new Settings();
                loaded.Load();

                // StartsWith is used because further version descriptions follow the first.
                Assert.StartsWith(expected, Describe(loaded));
                Assert.Equal(Describe(settings), Describe(loaded));
                Assert.Equal(Describe(settings), Describe((Settings)settings.Clone()));
            }
        }

        [Fact]
        public void SettingsInForceRegisterTheirPagerTypes()
        {
            using (new TempFolder())
            {
                var converter = new Converter();
                var settings = (Settings)converter.Settings.Clone();
                // The public name "DE 990" differs from the internal "DE990".
                settings.PagerTypes.Add(new PagerType("DE990", "DE 990", 1, 32, 4, 16, 16, 1, 32, false));

                converter.Settings = settings;
                // Looking up "de 990" succeeds, so public names match regardless of letter case.
                Assert.Equal("DE990", PagerType.PagerTypeFromPublicName("de 990").InternalType);

                // "de-990" counts as the same public name as "DE 990", so the comparison ignores
                // more than letter case.
                settings.PagerTypes.Add(new PagerType("DE900", "de-990", 1, 32, 1, 16, 16, 1, 32, false));
                var error = Assert.Throws<Exception>(() => converter.Settings = settings);
                Assert.StartsWith("Konfigurationsfehler: 'PublicType' muss eindeutig sein!", error.Message);
            }
        }

        [Theory]
        [InlineData(null)]
        [InlineData("<Settings><MaxPagersPerOutputFile>x</MaxPagersPerOutputFile></Settings>")]
        public void MissingOrUnreadableSettingsFileGivesTheDefaults(string fileContent)
        {
            using (new TempFolder())
            {
                // The null case leaves no file; the other holds a non-numeric value.
                if (fileContent != null)
                    File.WriteAllText(Settings.SettingsFileName, fileContent);

                var settings = new Converter().Settings;

                Assert.Equal(200, settings.MaxPagersPerOutputFile);
                Assert.Equal(new[] { "2.9", "2.8" }, settings.VersionDescriptions.Select(vd => vd.VersionHint));
                // The defaults are written back over the unreadable file.
                Assert.Contains("<MaxPagersPerOutputFile>200</MaxPagersPerOutputFile>", File.ReadAllText(Settings.SettingsFileName));
            }
        }
    }
}
