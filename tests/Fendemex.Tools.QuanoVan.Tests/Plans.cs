/*
 * Builds the plan workbooks the tests convert, with one method per layout writing the same data at
 * the cells that layout is read from. Each method applies an optional change after the layout is
 * complete and before saving, so a test can alter or overwrite cells. RicBlocks fills the RIC
 * columns of the 1.0, 2.5 and 2.8 layouts, FixTextSheet adds the numbered fix texts that 2.5 and
 * 2.8 refer to, and 2.9 writes its RIC columns and fix texts itself.
 */
using System;
using System.IO;

namespace Fendemex.Tools.QuanoVan.Tests
{
    /// <summary>
    /// Plan workbooks laid out as each parser reads them: two RICs (1000, 2000) with the sub
    /// addresses A to D, three fix texts, a start text "%Name%" and two pagers.
    /// </summary>
    public static class Plans
    {
        /// <summary>The RIC rows shared by the layouts 1.0, 2.5 and 2.8, from the given column on.</summary>
        public static PlanWorkbook RicBlocks(this PlanWorkbook plan, char column, params string[] fixTexts)
        {
            // The block is eight columns wide. The RIC in row 3 is set only in the first and fifth
            // column (1000, 2000), and the tests expect the empty columns between them to take the
            // RIC on their left, e.g. column R gives 1000. Row 13 repeats the sub addresses A to
            // D, row 15 holds the given fix texts and row 23 the bundle names.
            return plan
                .Put(column + "1", "Alpha", "Alpha", "Alpha", "Alpha", "Alpha", "Alpha", "Numerisch", "Alpha")
                .Put(column + "2", 0, null, null, null, 0)
                .Put(column + "3", 1000, null, null, null, 2000)
                .Put(column + "4", "A", "A", "N", "L", "A", "A", "A", "A")
                .Put(column + "5", 1, 2, 3, 4, 5, 6, 7, 8)
                .Put(column + "6", "x", "", "", "", "x", "", "", "")
                .Put(column + "7", 0, 0, 0, 0, 1, 0, 0, 0)
                .Put(column + "13", "A", "B", "C", "D", "A", "B", "C", "D")
                .Put(column + "15", fixTexts)
                .Put(column + "23", "Vollalarm", "Gruppe 1", "Gruppe 2", "Info", "Probe", "Gruppe 3", "Status", "Test");
        }

        /// <summary>Applies a test's change to the finished plan, e.g. a fault in one cell.</summary>
        public static PlanWorkbook Change(this PlanWorkbook plan, Action<PlanWorkbook> change)
        {
            // A null change leaves the plan as it is.
            change?.Invoke(plan);
            return plan;
        }

        public static PlanWorkbook FixTextSheet(this PlanWorkbook plan)
        {
            // The fix texts are written as "number-text" in column C, with their LineFeed flag in
            // column D from row 2 on. The tests expect "2-Brand", whose flag is 1, to gain a
            // newline.
            return plan.Sheet("Fixmeldungen")
                .Put("A1", "Nr", "Art", "Text", "LineFeed")
                .Put("C2", "1-Probealarm", 0)
                .Put("C3", "2-Brand", 1)
                .Put("C4", "3-Unwetter", 0);
        }

        public static string Version1_0(string folder, Action<PlanWorkbook> change = null)
        {
            // Row 25 holds the column heads and row 26 the first pager. Row 27, which has no
            // device number, adds a second profile to that pager. Row 28 is the second pager, and
            // row 29, starting with "w" 1, closes the list. An x from column P on marks the
            // bundles a row selects.
            return new PlanWorkbook().Sheet("Plan")
                .Put("A1", "FloriPlan").Put("D1", "1.0")
                .Put("O4", "LG ein")
                .Put("C14", "Feuerwehr").Put("C15", "%Name%").Put("C16", "Musterstadt").Put("C17", "LZ Nord")
                .Put("O15", "Probealarm")
                .RicBlocks('P', "Brand", "Brand", "Probealarm", "Probealarm", "Unwetter", "Brand", "Probealarm", "Unwetter")
                .Put("G16", "Netz A", "466,075").Put("H19", 512)
                .Put("B18", "BOSS").Put("B19", "915")
                .Put("D20", 2).Put("D22", "nein")
                .Put("A25", "Gerätenummer", "Ident", "Name", "Funktion", "Typ", "Nr", "Profil", "Netz")
                .Put("A26", "S-001", 101, "Meier", "ZF", "w", 1, "Tag", "a").Put("P26", "x", "x", null, null, "x")
                .Put("E27", "s", 2, "Nacht", "a").Put("R27", "x")
                .Put("A28", "S-002", 102, "Schulz", "GF", "w", 1, "Tag", "a").Put("S28", "x", null, "x")
                .Put("E29", "w", 1)
                .Change(change).Save(Path.Combine(folder, "Plan10.xlsx"));
        }

        /// <summary>Positions come from defined names; "Plan" and "Plan2" are copies of one sheet.</summary>
        public static string Version2_5(string folder, Action<PlanWorkbook> change = null)
        {
            // The fix text sheet is created first, so it is the workbook's first sheet. "Plan" and
            // "Plan2" receive identical cells. Fix texts are given as numbered references such as
            // "2-Brand" or a bare "1", and the list ends with "Ende" in column I, the Pagertyp
            // column.
            var plan = new PlanWorkbook().FixTextSheet();
            foreach (var sheet in new[] { "Plan", "Plan2" })
                plan.Sheet(sheet)
                    .Put("A1", "FloriPlan").Put("D1", "2.5")
                    .Put("O4", "LG ein")
                    .Put("C14", "Feuerwehr").Put("C15", "%Name%").Put("C16", "Musterstadt").Put("C17", "LZ Nord")
                    .RicBlocks('P', "2-Brand", "2-Brand", "1-Probealarm", "1-Probealarm", "3-Unwetter", "2-Brand", "1", "3")
                    .Put("H16", "466,075", 512)
                    .Put("D20", 2).Put("D21", "geheim").Put("D22", "ja")
                    .Put("A25", "Gerätenummer", "Ident", "Name", "Funktion", "Typ", "Nr", "Profil", null, "Pagertyp", "Netz")
                    .Put("A26", "s-001", 201, "Meier", "ZF", "w", 1, "Tag", null, "DE925", "a").Put("P26", "x", null, null, null, "x")
                    .Put("E27", "s", 2, "Nacht", null, "DE925", "a").Put("Q27", "x")
                    .Put("A28", "s-002", 202, "Schulz", null, "w", 1, "Tag", null, "BOSS 935", "a").Put("R28", "x", null, null, "x")
                    .Put("I29", "Ende");
            // The names are defined after the loop, while "Plan" is the current sheet, so every
            // workbook-wide name refers to cells of "Plan" only. The 1.0 and 2.8 layouts define no
            // names.
            return plan.Sheet("Plan")
                .Name("FloriPlanVersion", "D1").Name("MelderCount", "D20").Name("MelderPassword", "D21")
                .Name("Netzwerke", "H16").Name("LGMaske", "O4").Name("EinzelRICPos", "O26")
                .Name("FirstRICPos", "P3").Name("FirstPagerPos", "B26").Name("ProfileListPos", "E26")
                .Name("ProfileTypePos", "E26").Name("PagerTypePos", "I26")
                .Name("Starttext1", "C14").Name("Starttext2", "C15").Name("Starttext3", "C16").Name("Starttext4", "C17")
                .Change(change).Save(Path.Combine(folder, "Plan25.xlsx"));
        }

        public static string Version2_8(string folder, Action<PlanWorkbook> change = null)
        {
            // Here the version is part of the text in E1 and no names are defined. The layout
            // shifts: start texts are in D13 to D16, RICs begin at column V and pager names are in
            // column E. W8 gives bundle 2 a confirmation channel of 2. The first pager has Hybrid
            // 1, and the second has Hybrid 0 and a PIN.
            return new PlanWorkbook().FixTextSheet().Sheet("Plan")
                .Put("A1", "FloriPlan").Put("E1", "Version 2.8, 2014.08.22")
                .Put("T4", "LG ein")
                .Put("D13", "Feuerwehr").Put("D14", "%Name%").Put("D15", "Musterstadt").Put("D16", "LZ Nord")
                .RicBlocks('V', "2-Brand", "2-Brand", "1-Probealarm", "1-Probealarm", "3-Unwetter", "2-Brand", "1", "3")
                .Put("V8", null, 2).Put("V14", "x")
                .Put("L15", "466,075", 512)
                .Put("E19", 2).Put("E20", "").Put("E21", "nein")
                .Put("A25", "Gerätenummer", "Ident", null, "Funktion", "Name", "Typ", "Nr", "verfügbar", "aktiv", "Profil",
                     "Benutzer", "Pagertyp", "Netz", "Hybrid", "PIN")
                .Put("A26", "s-001", 301, null, "ZF", "Meier", "w", 1, 1, 1, "Tag", "", "DE935", "a", 1).Put("V26", "x", "x")
                .Put("F27", "w", 2, 1, 0, "Nacht", "", "DE935", "a").Put("Z27", "x")
                .Put("A28", "s-002", 302, null, "GF", "Schulz", "w", 1, 1, 1, "Tag", "", "RES.Q-G", "a", 0, "1234").Put("X28", "x", null, null, "x")
                .Put("L29", "Ende")
                .Change(change).Save(Path.Combine(folder, "Plan28.xlsx"));
        }

        /// <summary>One RIC per column from Y; fix texts in row 16 of the third sheet.</summary>
        public static string Version2_9(string folder, Action<PlanWorkbook> change = null)
        {
            // "Deckblatt" comes first, so "Alarmierung" is the second sheet and
            // "RICBestellungRückgabe" the third. Each column from Y to AB is one RIC with its own
            // number in row 5 and sub address in row 4. Row 16 carries fix texts on both sheets,
            // and the tests expect those of the third sheet. The list ends with "Ende" in M30, the
            // Pagertyp column.
            return new PlanWorkbook()
                .Sheet("Deckblatt").Put("A1", "Deckblatt")
                .Sheet("Alarmierung")
                .Put("A1", "Version 2.9, 2016.06.17")
                .Put("Y3", "Alpha", "Alpha", "Alpha", "Numerisch")
                .Put("Y4", "A", "B", "A", "B")
                .Put("Y5", 1000, 1000, 2000, 2000)
                .Put("W6", "LG ein").Put("Y6", "A", "N", "A", "")
                .Put("Y7", 1, 2, 3, 4)
                .Put("Y8", "x", "0", "1", "0")
                .Put("Y9", 0, 1, 0, 2)
                .Put("Y10", null, 3)
                .Put("Y15", "x")
                .Put("F16", "Feuerwehr").Put("Y16", "Brand", "Probealarm", "Brand", "Unwetter")
                .Put("F17", "%Name%").Put("F18", "Musterstadt").Put("F19", "LZ Nord")
                .Put("F20", "ORG-1").Put("F21", "466,075").Put("F23", 2)
                .Put("Y24", "Vollalarm", "Gruppe 1", "Probe", "Status")
                .Put("A26", "Gerätenummer", "Geräte-ID", "Ident", null, "Vorname", "Name", "Typ", "Nr", "verfügbar", "aktiv",
                     "Profil", "Benutzer", "Pagertyp", "Netz", "Hybrid", "PIN")
                .Put("A27", "s-001", "D-401", 401, null, "Hans", "Meier", "w", 1, 1, 1, "Tag", "", "DE925", "a").Put("Y27", "x", null, "x")
                .Put("G28", "s", 2, 1, 0, "Nacht", "", "DE925", "a").Put("Z28", "x")
                .Put("A29", "s-002", "D-402", 402, null, "Eva", "Schulz", "w", 1, 1, 1, "Tag", "", "RES.Q XS", "a").Put("AB29", "x")
                .Put("M30", "Ende")
                .Sheet("RICBestellungRückgabe").Put("A1", "RIC Bestellung").Put("Y16", "Probealarm", "Brand", "Unwetter")
                .Change(change).Save(Path.Combine(folder, "Plan29.xlsx"));
        }
    }
}
