/*
 * Tests that a GoBD index.xml export is read into tables and fields, and that numeric and date
 * values are converted with each table's settings. ReadsTheExport loads the sample index beside
 * the test assembly and reads every row of its tables through ReadRows. The other tests write
 * their own index to a fresh temp folder, or build tables and fields in code. Parallel test runs
 * are switched off for the whole assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GoBD_Importer.Tests
{
    public class ReadTests
    {
        /// <summary>
        /// Resolved against the test output directory, so the sample data folder must be copied
        /// next to the built assembly.
        /// </summary>
        internal static readonly string Index = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "index.xml");

        /// <summary>
        /// Each call makes a new uniquely named directory, so tests writing files cannot collide;
        /// nothing here deletes it afterwards.
        /// </summary>
        internal static string TempPath(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "gobd-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        /// <summary>
        /// Fails the test if the table cannot be opened, then collects rows until FileReadRow
        /// returns false and closes the file.
        /// </summary>
        static List<string[]> ReadRows(GobdTable t)
        {
            List<string[]> rows = new List<string[]>();
            Assert.True(t.FileOpen());
            string[] row;
            while (t.FileReadRow(out row))
            {
                rows.Add(row);
            }
            t.FileClose();
            return rows;
        }

        [Fact]
        public void ReadsTheExport()
        {
            GobdDataSet ds = new GoBD().read(Index);
            // The table named "Fehlt" is still listed even though its file cannot be opened, so
            // reading the index does not depend on the data files.
            Assert.Equal(new[] { "Buchungen", "Konten", "Fehlt" }, ds.Tables.Select(t => t.Name));

            GobdTable buchungen = ds.Tables[0];
            Assert.Equal("Text Date Numeric Text", String.Join(" ", buchungen.Fields.Select(f => f.Type)));
            Assert.Equal("#,##0.00", buchungen.Fields[2].NumericFormat);
            // DateFormat_parse holds the .NET pattern, with lowercase day and year letters.
            Assert.Equal("dd.MM.yyyy", buchungen.Fields[1].DateFormat_parse);
            List<string[]> rows = ReadRows(buchungen);
            // Range/From 2 skips the header line; the data file is Windows-1252.
            Assert.Equal(25, rows.Count);
            Assert.Equal(new[] { "B0001", "01.02.2025", "1.234,56", "Büromaterial" }, rows[0]);
            Assert.Equal("Firma \"Nord\" GmbH", rows[5][3]);

            GobdTable konten = ds.Tables[1];
            Assert.True(konten.isFixed);
            rows = ReadRows(konten);
            Assert.Equal(5, rows.Count);
            // Fixed-width values keep their trailing padding, and the fourth row expects null in
            // its third column.
            Assert.Equal(new[] { "1200", "Bank Köln           ", "-12.345,67" }, rows[1]);
            Assert.Equal(new[] { "1800", "Privat", null }, rows[3]);

            Assert.False(ds.Tables[2].FileOpen());
        }

        [Fact]
        public void MissingAndEmptyElementsTakeTheDefaults()
        {
            string fn = TempPath("index.xml");
            // The first table gives only a decimal point; the second has empty DecimalSymbol,
            // ColumnDelimiter and date Format elements.
            File.WriteAllText(fn, "<DataSet><Media>"
                + "<Table><URL>a.csv</URL><Name>Punkt</Name><DecimalSymbol>.</DecimalSymbol>"
                + "<VariableLength><VariableColumn><Name>Betrag</Name><Numeric/></VariableColumn></VariableLength></Table>"
                + "<Table><URL>b.csv</URL><Name>Leer</Name><DecimalSymbol></DecimalSymbol><VariableLength><ColumnDelimiter></ColumnDelimiter>"
                + "<VariableColumn><Name>Datum</Name><Date><Format></Format></Date></VariableColumn></VariableLength></Table>"
                + "</Media></DataSet>");
            GobdDataSet ds = new GoBD().read(fn);

            // A decimal point with no grouping symbol given: the default grouping "." gives way.
            Assert.Equal(1234.56, ds.Tables[0].Fields[0].ConvertNumeric("1234.56"));

            // Empty elements are expected to fall back to the same defaults: "," for decimals, ";"
            // for columns and a day.month.year date.
            GobdTable leer = ds.Tables[1];
            Assert.Equal(",", leer.DecimalSymbol);
            Assert.Equal(";", leer.Delimiter);
            Assert.Equal(new DateTime(2025, 3, 1), leer.Fields[0].ConvertDate("01.03.2025"));
        }

        [Fact]
        public void ConvertsNumbersWithTheTablesSymbols()
        {
            GobdTable t = new GobdTable { DecimalSymbol = ",", DigitGroupingSymbol = "." };
            // The field converts with its owning table's symbols, as changing t.DecimalSymbol
            // below shows.
            GobdField f = t.AddField("Betrag");
            Assert.Equal(-1234.5, f.ConvertNumeric("-1.234,50"));
            // Leading text such as a currency code is skipped; text with no number, or blank
            // input, gives null.
            Assert.Equal(1234.5, f.ConvertNumeric("EUR 1.234,50"));
            Assert.Null(f.ConvertNumeric("k.A."));
            Assert.Null(f.ConvertNumeric(" "));
            // Rewrites with the given decimal separator and drops grouping, so "1.234,50" becomes
            // "1234.50".
            Assert.Equal("1234.50", f.CsvConvertNumeric("1.234,50", "."));
            Assert.Equal("", f.CsvConvertNumeric(" ", "."));

            // A decimal symbol equal to the grouping symbol clears grouping.
            t.DecimalSymbol = ".";
            Assert.Equal(1234.5, f.ConvertNumeric("1234.50"));
        }

        [Fact]
        public void AcceptsOnlyDateFormatsWithDayMonthAndYear()
        {
            GobdField f = new GobdTable().AddField("Datum");
            f.Type = GobdField.DataTypeEnum.Date;
            // Accepted patterns use DD, MM and YYYY or YY in uppercase; single letters, a
            // three-letter year, a missing day and other letters all set DateFormatError.
            foreach (string format in new[] { "DD.MM.YYYY", "YYYYMMDD", "DD.MM.YY" })
            {
                f.DateFormat = format;
                Assert.False(f.DateFormatError, format);
            }
            foreach (string format in new[] { "D.M.YYYY", "DD.MM.YYY", "MM.YYYY", "DD.MDM.YYYY", "TT.MM.JJJJ" })
            {
                f.DateFormat = format;
                Assert.True(f.DateFormatError, format);
                // Once DateFormatError is set, every ConvertDate call returns null.
                Assert.Null(f.ConvertDate("01.03.2025"));
            }

            f.DateFormat = "YYYYMMDD";
            Assert.Equal(new DateTime(2025, 3, 1), f.ConvertDate("20250301"));
            Assert.Null(f.ConvertDate("2025-03-01"));
            Assert.Equal("01.03.2025", f.CsvConvertDate("20250301", "dd.MM.yyyy"));
            // Text that does not match the format is passed through unchanged.
            Assert.Equal("kein Datum", f.CsvConvertDate("kein Datum", "dd.MM.yyyy"));
        }
    }
}
