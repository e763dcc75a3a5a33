/*
 * Tests for plan validation, parser errors, spreadsheet and CSV reading, parser and generator
 * lookup, and splitting of output into files. Each test works inside a fresh TempFolder, builds or
 * fetches a sample workbook through Plans, and constructs a Converter before parsing, which loads
 * settings and registers the pager types that parsing looks up. Fault tests compare the exact
 * German message of the thrown exception, so any change of wording in the program breaks them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fendemex.Tools.QuanoVan.Excel;
using Fendemex.Tools.QuanoVan.PagerObjects;
using Fendemex.Tools.QuanoVan.Utils;
using Xunit;

namespace Fendemex.Tools.QuanoVan.Tests
{
    /// <summary>The checks, errors and output rules that the conversion jobs rest on.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Parses the version 2.8 sample plan from its "Plan" sheet through the static Conversion
        /// API.
        /// </summary>
        private static UnifiedFloriFormat ParsedPlan2_8(TempFolder folder)
        {
            // The Converter is discarded; its constructor is needed for settings and pager types
            // before Parse runs.
            new Converter();
            return Conversion.Parse(Plans.Version2_8(folder.Path), "Plan", "2.8");
        }

        /// <summary>
        /// Each case changes one thing in a freshly parsed 2.8 plan and pairs it with the message
        /// Validate must throw.
        /// </summary>
        public static IEnumerable<object[]> ValidateErrors()
        {
            // Adding an entry built from the first RIC makes its number appear twice.
            yield return Case(uff => uff.RICs.Add(new RIC(uff.RICs[0])), "Fehler: RIC 1000A mehrfach vorhanden!");
            yield return Case(uff => uff.RICs[0].RICNr = "2097152", "Fehler: RIC 2097152 Adresse größer als erlaubt!");
            yield return Case(uff => uff.Pagers[0].Profiles[0].Active = false, "Fehler: Pager 301 (26) - Nicht mindestens ein aktives Wahlprofil definiert!");
            yield return Case(uff => uff.Pagers[0].Profiles[1].Active = true, "Fehler: Pager 301 (26) - Mehr als ein aktives Wahlprofil definiert!");
            // Switching the first pager to DE900 leaves it with two profiles, more than that type
            // allows according to the expected message.
            yield return Case(uff => uff.Pagers[0].Type = PagerType.PagerTypeFromPublicName("DE900"), "Fehler: Pager 301 - Zu viele Profile (2) für Pager Typ DE900!");
        }

        /// <summary>
        /// The array order matches the parameter order of the theory that consumes these cases.
        /// </summary>
        private static object[] Case(Action<UnifiedFloriFormat> fault, string message)
        {
            return new object[] { fault, message };
        }

        /// <summary>
        /// Validate gets a log callback that drops everything, since only the thrown message is
        /// checked. Assert.Throws requires exactly System.Exception, so a derived exception type
        /// would fail the test.
        /// </summary>
        [Theory]
        [MemberData(nameof(ValidateErrors))]
        public void ValidateStopsAtPlanFaults(Action<UnifiedFloriFormat> fault, string message)
        {
            using (var folder = new TempFolder())
            {
                var uff = ParsedPlan2_8(folder);
                fault(uff);

                Assert.Equal(message, Assert.Throws<Exception>(() => uff.Validate(s => { })).Message);
            }
        }

        /// <summary>
        /// Validate reports non-fatal issues through its callback and keeps going, and it shortens
        /// too-long start texts in place.
        /// </summary>
        [Fact]
        public void ValidateWarnsAndCutsStartTextsToTheirLength()
        {
            using (var folder = new TempFolder())
            {
                var uff = ParsedPlan2_8(folder);
                // The plan claims three pagers while only two are parsed.
                uff.PagerCount = 3;
                // A frame that differs from the expected one is only warned about.
                uff.RICs[0].Frame = 5;
                // Removing sub-RIC D of RIC 2000 triggers the missing SubRIC warning.
                uff.RICs.RemoveAll(r => r.RICNr == "2000" && r.SubRICName == "D");
                // This text has 33 characters against a limit of 21, so it is cut to its first 21:
                // "Freiwillige" (11), a space and "Feuerwehr" (9).
                uff.Pagers[0].StartTexts.StartText1 = "Freiwillige Feuerwehr Musterstadt";
                uff.Pagers[1].StartTexts.AllStartTexts = Enumerable.Repeat("Freiwillige Feuerwehr", 4).ToArray();
                var log = new List<string>();

                // log.Add collects every warning in the order Validate emits it.
                uff.Validate(log.Add);

                Assert.Contains("Achtung: Anzahl der gefundenen Pager (2) nicht wie im Plan angegeben (3)!", log);
                Assert.Contains("Achtung: RIC 1000A: Frame 5 statt 0", log);
                Assert.Contains("Achtung: SubRIC 'D' für RIC 2000 nicht gefunden!", log);
                Assert.Contains("Achtung: Pager 301 (Zeile 26), Starttext 1 zu lang (max. 21 Z.). Text wird abgeschnitten!", log);
                Assert.Equal("Freiwillige Feuerwehr", uff.Pagers[0].StartTexts.StartText1);
                // Four lines of 15 count 64 with their extra character each.
                Assert.Equal(Enumerable.Repeat("Freiwillige Feu", 4), uff.Pagers[1].StartTexts.AllStartTexts);
            }
        }

        /// <summary>
        /// Each case holds a function that writes a modified sample plan into the given folder and
        /// returns its path, then the sheet, the version and the message the parser must throw.
        /// </summary>
        public static IEnumerable<object[]> PlanFaults()
        {
            // The expected message names row 28, the row of cell I28.
            Func<string, string> unknownPagerType = folder => Plans.Version2_5(folder, plan => plan.Sheet("Plan").Put("I28", "DE999"));
            yield return new object[] { unknownPagerType, "Plan", "2.5", "Fehler: Unbekannter Pager-Typ in FloriPlan, Zeile 28" };
            // A zero in F21 of the "Alarmierung" sheet leaves no valid network.
            Func<string, string> noNetwork = folder => Plans.Version2_9(folder, plan => plan.Sheet("Alarmierung").Put("F21", 0));
            yield return new object[] { noNetwork, "Alarmierung", "2.9", "Es muss mindestens ein gültiges Netzwerk definiert werden!" };
            // "b" in H27 cannot be matched to a network for profile 2 of pager 101.
            Func<string, string> unknownNetwork = folder => Plans.Version1_0(folder, plan => plan.Sheet("Plan").Put("H27", "b"));
            yield return new object[] { unknownNetwork, "Plan", "1.0", "Pager 101: Netzwerk für Profil 2 nicht identifizierbar: b" };
        }

        /// <summary>
        /// The plan is written only after the Converter exists, inside the temporary folder.
        /// </summary>
        [Theory]
        [MemberData(nameof(PlanFaults))]
        public void ParserReportsPlanFaults(Func<string, string> plan, string sheet, string version, string message)
        {
            using (var folder = new TempFolder())
            {
                new Converter();
                var path = plan(folder.Path);

                Assert.Equal(message, Assert.Throws<Exception>(() => Conversion.Parse(path, sheet, version)).Message);
            }
        }

        [Fact]
        public void EmptyPriorityIsAllowedOnlyWithAllowEmptyRICParams()
        {
            using (var folder = new TempFolder())
            {
                var converter = new Converter();
                // The expected message shows that Y8 holds the priority of RIC 1000A.
                var path = Plans.Version2_9(folder.Path, plan => plan.Sheet("Alarmierung").Put("Y8", ""));

                Assert.Equal("RIC 1000A: Kein Wert für Priorität!",
                    Assert.Throws<Exception>(() => Conversion.Parse(path, "Alarmierung", "2.9")).Message);

                // Once the flag is set, Run succeeds and the output row simply lacks the Priority
                // column. Run returns a map from output file name to rows, each a map of column to
                // value.
                converter.Settings.AllowEmptyRICParams = true;
                var rows = Conversion.Run(path, "Alarmierung", "2.9")["de925_1_Alarmierung.xlsx"];
                Assert.Equal("1000", rows[0]["Bundle_1/ChannelPocsag_1/Address"]);
                Assert.False(rows[0].ContainsKey("Bundle_1/Priority"));
            }
        }

        [Fact]
        public void SheetWithOneOrNoUsedCellIsRead()
        {
            using (var folder = new TempFolder())
            {
                // "Leer" has no cells at all; "Eins" has only C5.
                var path = new PlanWorkbook().Sheet("Leer").Sheet("Eins").Put("C5", "x").Save(Path.Combine(folder.Path, "Mappe.xlsx"));
                using (var excel = new ExcelWrapper())
                {
                    excel.Open(path);

                    // The value of C5 sits at [1, 1], so the array starts at the used range with
                    // indexes from 1, not at A1; an empty sheet still yields "" there.
                    Assert.Equal("x", excel.SheetToValueArray("Eins")[1, 1]);
                    Assert.Equal("", excel.SheetToValueArray("Leer")[1, 1]);
                }
            }
        }

        [Fact]
        public void CsvParserKeepsQuotedTextAsWrittenAndStopsAtTheEndOfInput()
        {
            // The quoted field keeps its spaces, while the unquoted one is trimmed on both sides.
            Assert.Equal(new[] { " Feuerwehr ", "LZ Nord" }, CsvParser.Parse("\" Feuerwehr \",  LZ Nord "));
            // The reader overload returns null on empty input rather than an empty array.
            Assert.Null(CsvParser.Parse(new StringReader("")));
        }

        [Fact]
        public void FactoriesRejectUnknownFileTypesAndVersions()
        {
            using (var folder = new TempFolder())
            {
                // The file has an .xlsx name but plain text content.
                var unreadable = Path.Combine(folder.Path, "kaputt.xlsx");
                File.WriteAllText(unreadable, "kein Excel");

                // The file extension decides the parser, and .csv has none.
                Assert.Equal("Für den Dateityp .csv konnte kein Parser ermittelt werden",
                    Assert.Throws<Exception>(() => ParserFactory.GetParserFor("plan.csv", null, "2.9")).Message);
                Assert.Equal("Unsupported .xlsx-Version: plan.xlsx",
                    Assert.Throws<Exception>(() => ParserFactory.GetParserFor("plan.xlsx", null, "3.0")).Message);
                // With no version given, the factory opens the file itself and puts the open error
                // into its message; the test gets that error by opening the file directly.
                var openError = Assert.ThrowsAny<Exception>(() => new ExcelWrapper().Open(unreadable)).Message;
                Assert.Equal("Unsupported .xlsx-Version: " + openError,
                    Assert.Throws<Exception>(() => ParserFactory.GetParserFor(unreadable, null, null)).Message);
                Assert.Equal("Für den Dateityp .csv konnte kein Generator ermittelt werden",
                    Assert.Throws<Exception>(() => GeneratorFactory.GetGeneratorFor("out.csv", null)).Message);
            }
        }

        [Fact]
        public void OutputIsSplitAtMaxPagersPerFile()
        {
            using (var folder = new TempFolder())
            {
                new Converter();
                // MaxPagersPerFile is static, so 1 forces the two pagers of the 1.0 plan into two
                // files; finally restores 200 for the other tests.
                Globals.MaxPagersPerFile = 1;
                try
                {
                    var files = Conversion.Run(Plans.Version1_0(folder.Path), "Plan", "1.0");

                    Assert.Equal(new[] { "boss 915_1_Plan.xlsx", "boss 915_2_Plan.xlsx" }, files.Keys.OrderBy(k => k));
                    // Each file holds its pager's row followed by a row without PagerID whose
                    // "E1/E2/E3" value is "2".
                    Assert.Equal(new[] { "101", "2" }, files["boss 915_1_Plan.xlsx"].Select(r => r.ContainsKey("PagerID") ? r["PagerID"] : r["E1/E2/E3"]));
                    Assert.Equal(new[] { "102", "2" }, files["boss 915_2_Plan.xlsx"].Select(r => r.ContainsKey("PagerID") ? r["PagerID"] : r["E1/E2/E3"]));
                }
                finally
                {
                    Globals.MaxPagersPerFile = 200;
                }
            }
        }
    }
}
