using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace GoBD_Importer.Tests
{
    public class ExportTests
    {
        static readonly XNamespace Main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";

        // The sheets in the workbook's order, each with its cells: reference -> text or value.
        static List<Tuple<string, Dictionary<string, string>>> ReadWorkbook(string fn)
        {
            using (ZipArchive zip = new ZipArchive(File.OpenRead(fn)))
            {
                XDocument wb = XDocument.Load(zip.GetEntry("xl/workbook.xml").Open());
                return wb.Descendants(Main + "sheet").Select((sheet, i) => Tuple.Create((string)sheet.Attribute("name"),
                    XDocument.Load(zip.GetEntry("xl/worksheets/sheet" + (i + 1) + ".xml").Open()).Descendants(Main + "c")
                        .ToDictionary(c => (string)c.Attribute("r"), c => c.Value))).ToList();
            }
        }

        [Fact]
        public void CsvExportWritesAFilePerTable()
        {
            string dir = ReadTests.TempPath("csv");
            Assert.Equal(0, Program.Main(new[] { ReadTests.Index, dir }));

            Assert.Equal(new[] { "Buchungen.csv", "Konten.csv" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n));
            string[] lines = File.ReadAllLines(Path.Combine(dir, "Buchungen.csv"), Encoding.UTF8);
            Assert.Equal(26, lines.Length);
            Assert.Equal("\"Belegnr\"\t\"Datum\"\t\"Betrag\"\t\"Text\"", lines[0]);
            Assert.Equal("\"B0001\"\t01.02.2025\t1234.56\t\"Büromaterial\"", lines[1]);
            Assert.Equal("\"B0006\"\t06.07.2025\t822.06\t\"Firma \"\"Nord\"\" GmbH\"", lines[6]);
            Assert.Equal(new[] { 21, 24 }, Enumerable.Range(1, 25).Where(i => lines[i].StartsWith("\"DEMO\"\t")));
            lines = File.ReadAllLines(Path.Combine(dir, "Konten.csv"), Encoding.UTF8);
            Assert.Equal("\"1200\"\t\"Bank Köln           \"\t-12345.67", lines[2]);
            // A fixed-length line that ends before a text field leaves that field empty.
            Assert.Equal("\"1900\"\t\t", lines[5]);
        }

        [Fact]
        public void CsvExportCancelStopsAllTables()
        {
            string index = ReadTests.TempPath("index.xml");
            string dir = Path.GetDirectoryName(index);
            File.WriteAllLines(Path.Combine(dir, "zeilen.csv"), Enumerable.Range(1, 5000).Select(i => "Z" + i));
            string table = "<Table><URL>zeilen.csv</URL><Name>{0}</Name><VariableLength><VariableColumn><Name>Nr</Name><AlphaNumeric/></VariableColumn></VariableLength></Table>";
            File.WriteAllText(index, "<DataSet><Media>" + String.Format(table, "Eins") + String.Format(table, "Zwei") + "</Media></DataSet>");

            // "Abbrechen" is clicked as soon as the progress window shows; the export looks at it every 100 rows.
            using (Timer timer = new Timer { Interval = 1 })
            {
                timer.Tick += delegate
                {
                    foreach (Csv_frmImport frm in Application.OpenForms.OfType<Csv_frmImport>())
                    {
                        frm.Controls.OfType<Button>().Single().PerformClick();
                        timer.Stop();
                    }
                };
                timer.Start();
                Program.Main(new[] { index, Path.Combine(dir, "out") });
            }
            Assert.Equal(new[] { "Eins.csv" }, Directory.GetFiles(Path.Combine(dir, "out")).Select(Path.GetFileName));
        }

        [Fact]
        public void ExcelExportWritesSummaryErrorsAndTables()
        {
            string fn = ReadTests.TempPath("out.xlsx");
            Assert.Equal(0, Program.Main(new[] { ReadTests.Index, fn }));

            var sheets = ReadWorkbook(fn);
            Assert.Equal(new[] { "Zusammenfassung", "Fehlerprotokoll", "Buchungen", "Konten", "Fehlt" }, sheets.Select(s => s.Item1));
            Dictionary<string, string> buchungen = sheets[2].Item2;
            Assert.Equal(SW.g_Text("g.shareware"), buchungen["A1"]);
            Assert.Equal("45689", buchungen["B4"]);
            Assert.Equal("1234.56", buchungen["C4"]);
            Assert.Equal("FEHLER Zahl: k.A.", buchungen["C8"]);
            Assert.Equal("DEMO", buchungen["C21"]);
            Assert.Equal("DEMO", buchungen["A22"]);

            Dictionary<string, string> errors = sheets[1].Item2;
            Assert.Equal(new[] { "1", "Buchungen", "Betrag", SW.g_Text("err.F002", "k.A.", ",", ".") },
                new[] { "A3", "B3", "C3", "D3" }.Select(r => errors[r]));
            Assert.Equal(new[] { "1", "Fehlt", "", SW.g_Text("err.F004", "fehlt.csv") },
                new[] { "A4", "B4", "C4", "D4" }.Select(r => errors[r]));
        }

        [Fact]
        public void ChosenTablesAndExcelOptionsComeFromTheStart()
        {
            Properties.Settings settings = Properties.Settings.Default;
            settings["ShowTableName"] = true;
            settings["ShowFieldDescription"] = true;
            settings["ShowCellError"] = "Text";
            try
            {
                string fn = ReadTests.TempPath("auswahl.xlsx");
                Assert.Equal(0, Program.Main(new[] { ReadTests.Index, fn, "Buchungen" }));

                var sheets = ReadWorkbook(fn);
                Assert.Equal(new[] { "Zusammenfassung", "Fehlerprotokoll", "Buchungen" }, sheets.Select(s => s.Item1));
                Dictionary<string, string> buchungen = sheets[2].Item2;
                Assert.Equal("Buchungen", buchungen["A2"]);
                Assert.Equal("Belegnummer", buchungen["A3"]);
                Assert.Equal("Belegnr", buchungen["A5"]);
                Assert.Equal("k.A.", buchungen["C10"]);
            }
            finally
            {
                settings["ShowTableName"] = false;
                settings["ShowFieldDescription"] = false;
                settings["ShowCellError"] = "Error";
            }
        }

        [Fact]
        public void AccessExportWritesTypedTablesAndTheErrorTable()
        {
            string fn = ReadTests.TempPath("out.accdb");
            Assert.Equal(0, Program.Main(new[] { ReadTests.Index, fn }));

            DataSet db = new DataSet();
            db.ReadXml(fn);
            DataRow error = db.Tables["_Fehlerprotokoll"].Rows.Cast<DataRow>().Single();
            Assert.Equal("Fehlt", error["Tabelle"]);
            Assert.Equal(SW.g_Text("err.F004", "fehlt.csv"), error["Fehler"]);
            Assert.Equal(0, db.Tables["Fehlt"].Rows.Count);
            Assert.Equal(5, db.Tables["Konten"].Rows.Count);

            DataTable buchungen = db.Tables["Buchungen"];
            Assert.Equal(25, buchungen.Rows.Count);
            Assert.Equal("Betrag in EUR", buchungen.Columns["Betrag"].Caption);
            Assert.Equal(1234.56, buchungen.Rows[0]["Betrag"]);
            Assert.Equal(new DateTime(2025, 2, 1), buchungen.Rows[0]["Datum"]);
            Assert.Equal(DBNull.Value, buchungen.Rows[4]["Betrag"]);
            Assert.Equal("DEMO", buchungen.Rows[20]["Belegnr"]);
            Assert.Equal("DEMO", buchungen.Rows[20]["Text"]);
            Assert.Equal(new DateTime(1999, 9, 9), buchungen.Rows[21]["Datum"]);
            Assert.Equal(9999.99, buchungen.Rows[22]["Betrag"]);
        }

        [Fact]
        public void AccessNamesAndTextsAreMadeToFit()
        {
            Assert.Equal("Konto_Nr_ _1_", MsAccess.SafeName("Konto.Nr! [1]"));
            Assert.Equal("a_b_c", MsAccess.SafeName("a`b\tc"));
            Assert.Equal(new string('x', 64), MsAccess.SafeName(new string('x', 70)));
            Assert.Null(MsAccess.StringTruncate(null, 5));
            Assert.Equal("abc", MsAccess.StringTruncate("abc", 5));
            Assert.Equal("abcde", MsAccess.StringTruncate("abcdef", 5));
        }

        [Fact]
        public void StartRefusesTooFewArgumentsAndATargetThatCannotBeAFolder()
        {
            Assert.Equal(2, Program.Main(new[] { ReadTests.Index }));
            string file = ReadTests.TempPath("datei.txt");
            File.WriteAllText(file, "");
            Assert.NotNull(new Csv_Export().CheckFolder(file));
            Assert.Equal(1, Program.Main(new[] { ReadTests.Index, file }));
        }

        [Fact]
        public void RegistrationRefusesMalformedAndWrongCodes()
        {
            foreach (string code in new[] { null, "3ABCDEFG", "3ABC:Name", "4" + new string('A', 30) + ":Name", "3" + new string('A', 30) + ":Name" })
            {
                Assert.False(SWReg.Check(code, out _, out _, out _), code);
            }
            Assert.False(SW.IsReg);
        }
    }
}
