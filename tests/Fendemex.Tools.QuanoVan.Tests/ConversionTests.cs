/*
 * Converts one plan per FloriPlan layout through Conversion.Run and checks the written workbooks
 * cell by cell. Each value is addressed by its joined header path, and a missing value reads as an
 * empty string. The expected values trace back to the cells Plans writes: pager IDs, pager types,
 * start texts with "%Name%" replaced, profile types, and for each bundle its RIC, sub address,
 * name and profile flags. Theories with a null version check that the output is the same when no
 * version is passed on to ParserFactory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Fendemex.Tools.QuanoVan.Tests
{
    /// <summary>One plan per version converted as "Konvertieren" does, and the written workbooks read back.</summary>
    public class ConversionTests
    {
        /// <summary>
        /// A header absent from the row gives "", so an expected "" means the output left that
        /// column empty, as Protection/Password does for the 2.8 plan.
        /// </summary>
        private static string[] Cells(Dictionary<string, string> row, params string[] headers)
        {
            return headers.Select(h => row.TryGetValue(h, out var value) ? value : "").ToArray();
        }

        private static readonly string[] PagerColumns = { "E1/E2/E3", "Type", "PagerID", "Starttext_1", "Starttext_2", "Starttext_4" };

        /// <summary>
        /// The null case must give exactly the same files and cells as the explicit "1.0".
        /// </summary>
        [Theory]
        [InlineData("1.0")]
        [InlineData(null)]
        public void Version1_0PlanGivesOneFileForItsSinglePagerType(string version)
        {
            using (var folder = new TempFolder())
            {
                new Converter();
                var files = Conversion.Run(Plans.Version1_0(folder.Path), "Plan", version);

                var rows = Assert.Single(files).Value;
                // "BOSS" in B18 and "915" in B19 of the plan give the lowercase type "boss 915",
                // followed by "_1_" and the sheet name.
                Assert.Equal("boss 915_1_Plan.xlsx", files.Keys.Single());
                // The start text "%Name%" in C15 becomes the pager's name, "Meier" here.
                Assert.Equal(new[] { "S-001", "DE10A", "101", "Feuerwehr", "Meier", "LZ Nord" }, Cells(rows[0], PagerColumns));
                Assert.Equal(new[] { "S-002", "DE10A", "102", "Feuerwehr", "Schulz", "LZ Nord" }, Cells(rows[1], PagerColumns));
                // The pager row with "w" 1 "Tag" is expected as profile 1, SelectActive; its
                // follow-up row 27 with "s" 2 "Nacht" is expected as profile 2, ToggleActive.
                Assert.Equal(new[] { "SelectActive", "Tag", "ToggleActive", "Nacht" },
                    Cells(rows[0], "Profile_1/Type", "Profile_1/Name", "Profile_2/Type", "Profile_2/Name"));
                Assert.Equal(new[] { "1000", "A", "Vollalarm", "1", "1", "0", "Brand" },
                    Cells(rows[0], "Bundle_1/ChannelPocsag_1/Address", "Bundle_1/ChannelPocsag_1/SubAddress", "Bundle_1/Name",
                        "Bundle_1/Priority", "Bundle_1/Profile_1", "Bundle_1/Profile_2", "Fixtext_1"));
                // These values match column R of the plan: sub address C from R13, RIC 1000 taken
                // from P3 because R3 is empty, and an x only in the profile row 27, hence
                // Profile_1 0 and Profile_2 1.
                Assert.Equal(new[] { "1000", "C", "0", "1" },
                    Cells(rows[0], "Bundle_4/ChannelPocsag_1/Address", "Bundle_4/ChannelPocsag_1/SubAddress", "Bundle_4/Profile_1", "Bundle_4/Profile_2"));
                // The row after the two pagers carries only the end marker.
                Assert.Equal(new Dictionary<string, string> { { "E1/E2/E3", "2" } }, rows[2]);
            }
        }

        [Theory]
        [InlineData("2.5")]
        [InlineData(null)]
        public void Version2_5PlanTakesPositionsFromDefinedNames(string version)
        {
            using (var folder = new TempFolder())
            {
                new Converter();
                var files = Conversion.Run(Plans.Version2_5(folder.Path), "Plan", version);

                // The two pager types of the sheet (DE925 and BOSS 935) give one file each.
                Assert.Equal(new[] { "boss 935_1_Plan.xlsx", "de925_1_Plan.xlsx" }, files.Keys.OrderBy(k => k));
                var de925 = files["de925_1_Plan.xlsx"];
                Assert.Equal(2, de925.Count);
                Assert.Equal(new[] { "S-001", "DE925", "201", "Feuerwehr", "Meier", "LZ Nord" }, Cells(de925[0], PagerColumns));
                Assert.Equal(new[] { "geheim", "1", "Brand\n", "Unwetter" },
                    Cells(de925[0], "Protection/Password", "Protection/Enhanced", "Fixtext_1", "Fixtext_2"));
                Assert.Equal(new[] { "SelectActive", "ToggleActive", "2000", "A", "Probe", "2", "2" },
                    Cells(de925[0], "Profile_1/Type", "Profile_2/Type", "Bundle_2/ChannelPocsag_1/Address",
                        "Bundle_2/ChannelPocsag_1/SubAddress", "Bundle_2/Name", "Bundle_2/Fixtext", "Bundle_2/Folder"));
                // The second row of the DE925 file is its end marker, although the pager list
                // continues with a BOSS 935 pager.
                Assert.Equal("2", de925[1]["E1/E2/E3"]);
                Assert.Equal(new[] { "S-002", "DE10A", "202", "Feuerwehr", "Schulz", "LZ Nord" },
                    Cells(files["boss 935_1_Plan.xlsx"][0], PagerColumns));
            }
        }

        /// <summary>
        /// Each plan overwrites row 29 with a profile row for the second pager; in 2.5 this also
        /// replaces the "Ende" in I29. The sheet therefore ends on a profile row with no closing
        /// row.
        /// </summary>
        public static IEnumerable<object[]> PlansEndingWithAProfile()
        {
            Func<string, string> plan1_0 = folder => Plans.Version1_0(folder, plan => plan.Sheet("Plan").Put("E29", "s", 2, "Nacht", "a").Put("P29", "x"));
            yield return new object[] { plan1_0, "1.0", "boss 915_1_Plan.xlsx" };
            Func<string, string> plan2_5 = folder => Plans.Version2_5(folder, plan => plan.Sheet("Plan").Put("E29", "s", 2, "Nacht", null, "BOSS 935", "a").Put("P29", "x"));
            yield return new object[] { plan2_5, "2.5", "boss 935_1_Plan.xlsx" };
        }

        [Theory]
        [MemberData(nameof(PlansEndingWithAProfile))]
        public void ProfileInTheSheetsLastRowGetsItsRICs(Func<string, string> plan, string version, string file)
        {
            using (var folder = new TempFolder())
            {
                new Converter();
                var rows = Conversion.Run(plan(folder.Path), "Plan", version)[file];

                // The pager's row is second to last, before the end marker. Column P (RIC 1000,
                // sub A) is marked only in the added profile row, hence Profile_1 0 and Profile_2
                // 1.
                Assert.Equal(new[] { "1000", "A", "0", "1" }, Cells(rows[rows.Count - 2], "Bundle_3/ChannelPocsag_1/Address",
                    "Bundle_3/ChannelPocsag_1/SubAddress", "Bundle_3/Profile_1", "Bundle_3/Profile_2"));
            }
        }

        [Fact]
        public void Version2_8PlanTakesPositionsFromTheVersionDescription()
        {
            using (var folder = new TempFolder())
            {
                new Converter();
                var files = Conversion.Run(Plans.Version2_8(folder.Path), "Plan", "2.8");

                // The type "RES.Q-G" is expected as the file name prefix "res.q-g-GSM".
                Assert.Equal(new[] { "de935_1_Plan.xlsx", "res.q-g-GSM_1_Plan.xlsx" }, files.Keys.OrderBy(k => k));
                var de935 = files["de935_1_Plan.xlsx"];
                Assert.Equal(new[] { "S-001", "DE10A", "301", "Feuerwehr", "Meier", "LZ Nord" }, Cells(de935[0], PagerColumns));
                // The first pager has Hybrid 1, so bundle 1 (column V: RIC 1000, sub A) gets the
                // GSM identifier "1000A". Bundle 2 takes its confirmation channel 2 from W8, and
                // the empty E20 leaves no password.
                Assert.Equal(new[] { "SelectActive", "Select", "1000A", "2", "" },
                    Cells(de935[0], "Profile_1/Type", "Profile_2/Type", "Bundle_1/ChannelGSM_1/Identifier",
                        "Bundle_2/ConfirmationChannel", "Protection/Password"));
                var gsm = files["res.q-g-GSM_1_Plan.xlsx"];
                Assert.Equal(new[] { "S-002", "DE955e-G", "302", "Feuerwehr", "Schulz", "LZ Nord" }, Cells(gsm[0], PagerColumns));
                // The second pager has Hybrid 0, so its bundle gets no GSM identifier.
                Assert.Equal(new[] { "1000", "C", "Gruppe 2", "" },
                    Cells(gsm[0], "Bundle_1/ChannelPocsag_1/Address", "Bundle_1/ChannelPocsag_1/SubAddress", "Bundle_1/Name",
                        "Bundle_1/ChannelGSM_1/Identifier"));
                Assert.Equal("2", gsm[1]["E1/E2/E3"]);
            }
        }

        [Fact]
        public void Version2_9PlanTakesFixTextsFromTheThirdSheet()
        {
            using (var folder = new TempFolder())
            {
                new Converter();
                // "Alarmierung" is the second sheet of this plan; the third sheet holds its own
                // fix texts in row 16.
                var files = Conversion.Run(Plans.Version2_9(folder.Path), "Alarmierung", "2.9");

                Assert.Equal(new[] { "de925_1_Alarmierung.xlsx", "res.q xs_1_Alarmierung.xlsx" }, files.Keys.OrderBy(k => k));
                var de925 = files["de925_1_Alarmierung.xlsx"];
                // The pager ID is expected from the Geräte-ID column B, not from Ident.
                Assert.Equal(new[] { "S-001", "DE925", "D-401", "Feuerwehr", "Meier", "LZ Nord" }, Cells(de925[0], PagerColumns));
                // The fix texts are expected with a trailing space.
                Assert.Equal(new[] { "ORG-1", "Brand ", "Probealarm ", "SelectActive", "ToggleInactive", "" },
                    Cells(de925[0], "OrganisationID", "Fixtext_1", "Fixtext_2", "Profile_1/Type", "Profile_2/Type", "Network_1/Baudrate"));
                // These values come from column Z: sub B from Z4, RIC 1000 from Z5, folder 2 from
                // Z7 and confirmation channel 3 from Z10. The only x is in profile row 28, hence
                // profile flags 0 and 1.
                Assert.Equal(new[] { "1000", "B", "2", "3", "0", "1" },
                    Cells(de925[0], "Bundle_2/ChannelPocsag_1/Address", "Bundle_2/ChannelPocsag_1/SubAddress", "Bundle_2/Folder",
                        "Bundle_2/ConfirmationChannel", "Bundle_2/Profile_1", "Bundle_2/Profile_2"));
                Assert.Equal("2", de925[1]["E1/E2/E3"]);
                var resq = files["res.q xs_1_Alarmierung.xlsx"];
                Assert.Equal(new[] { "S-002", "DE955e-G", "D-402", "Feuerwehr", "Schulz", "LZ Nord" }, Cells(resq[0], PagerColumns));
                // "Numerisch" in AB3, the column marked for this pager, is expected as the bundle
                // type "Numeric".
                Assert.Equal(new[] { "Numeric", "Unwetter " }, Cells(resq[0], "Bundle_1/Type", "Fixtext_1"));
            }
        }
    }
}
