// A small working replacement for the ox workbook writer, outside code that no package registry
// serves: only the members Xls_Export calls. It writes a real .xlsx file (Office Open XML, a zip
// of XML parts) through ZipArchive and XmlWriter, one sheet at a time.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Security;
using System.Text;
using System.Xml;

namespace ox
{
    // The order is that of the cell formats in styles.xml.
    public enum xl_Style { normal, bad, title, zweiNK, dreiNK, vierNK, fuenfNK, sechsNK, siebenNK, achtNK }

    public class xl_workbook
    {
        internal const string MainNs = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        const string RelNs = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        const string PackageRelNs = "http://schemas.openxmlformats.org/package/2006/relationships";
        const string ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.";
        internal const int DateStyle = 10;

        internal readonly ZipArchive zip;
        readonly List<string> names = new List<string>();

        public xl_workbook(string fn)
        {
            zip = new ZipArchive(new FileStream(fn, FileMode.Create), ZipArchiveMode.Create);
        }

        public xl_sheet AddSheet(string name, int[] widths)
        {
            xl_sheet sh = AddSheetNoWriter(name);
            sh.OpenWriter(widths);
            return sh;
        }

        // Keeps the sheet's place in the workbook; its writer is opened later.
        public xl_sheet AddSheetNoWriter(string name)
        {
            foreach (char ch in @":\/?*[]")
            {
                name = name.Replace(ch, '_');
            }
            names.Add(name.Length > 31 ? name.Substring(0, 31) : name);
            return new xl_sheet(zip, names.Count);
        }

        public void Close()
        {
            StringBuilder sheets = new StringBuilder(), rels = new StringBuilder(), types = new StringBuilder();
            for (int i = 1; i <= names.Count; i++)
            {
                sheets.AppendFormat("<sheet name=\"{0}\" sheetId=\"{1}\" r:id=\"rId{1}\"/>", SecurityElement.Escape(names[i - 1]), i);
                rels.AppendFormat("<Relationship Id=\"rId{0}\" Type=\"{1}/worksheet\" Target=\"worksheets/sheet{0}.xml\"/>", i, RelNs);
                types.AppendFormat("<Override PartName=\"/xl/worksheets/sheet{0}.xml\" ContentType=\"{1}worksheet+xml\"/>", i, ContentType);
            }
            rels.AppendFormat("<Relationship Id=\"rId{0}\" Type=\"{1}/styles\" Target=\"styles.xml\"/>", names.Count + 1, RelNs);

            StringBuilder numFmts = new StringBuilder(), xfs = new StringBuilder();
            for (int n = 2; n <= 8; n++)
            {
                numFmts.AppendFormat("<numFmt numFmtId=\"{0}\" formatCode=\"#,##0.{1}\"/>", 162 + n, new string('0', n));
                xfs.AppendFormat("<xf numFmtId=\"{0}\" fontId=\"0\" fillId=\"0\" borderId=\"0\" applyNumberFormat=\"1\"/>", 162 + n);
            }

            WritePart("[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">"
                + "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>"
                + "<Default Extension=\"xml\" ContentType=\"application/xml\"/>"
                + "<Override PartName=\"/xl/workbook.xml\" ContentType=\"" + ContentType + "sheet.main+xml\"/>"
                + "<Override PartName=\"/xl/styles.xml\" ContentType=\"" + ContentType + "styles+xml\"/>" + types + "</Types>");
            WritePart("_rels/.rels", "<Relationships xmlns=\"" + PackageRelNs + "\">"
                + "<Relationship Id=\"rId1\" Type=\"" + RelNs + "/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
            WritePart("xl/_rels/workbook.xml.rels", "<Relationships xmlns=\"" + PackageRelNs + "\">" + rels + "</Relationships>");
            WritePart("xl/workbook.xml", "<workbook xmlns=\"" + MainNs + "\" xmlns:r=\"" + RelNs + "\"><sheets>" + sheets + "</sheets></workbook>");
            // Cell formats: normal; bad (dark red on light red); title (bold); two to eight decimals; date.
            WritePart("xl/styles.xml", "<styleSheet xmlns=\"" + MainNs + "\">"
                + "<numFmts count=\"8\">" + numFmts + "<numFmt numFmtId=\"171\" formatCode=\"dd.mm.yyyy\"/></numFmts>"
                + "<fonts count=\"3\"><font><sz val=\"11\"/><name val=\"Calibri\"/></font>"
                + "<font><b/><sz val=\"11\"/><name val=\"Calibri\"/></font>"
                + "<font><color rgb=\"FF9C0006\"/><sz val=\"11\"/><name val=\"Calibri\"/></font></fonts>"
                + "<fills count=\"3\"><fill><patternFill patternType=\"none\"/></fill><fill><patternFill patternType=\"gray125\"/></fill>"
                + "<fill><patternFill patternType=\"solid\"><fgColor rgb=\"FFFFC7CE\"/></patternFill></fill></fills>"
                + "<borders count=\"1\"><border><left/><right/><top/><bottom/><diagonal/></border></borders>"
                + "<cellStyleXfs count=\"1\"><xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\"/></cellStyleXfs>"
                + "<cellXfs count=\"11\"><xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\"/>"
                + "<xf numFmtId=\"0\" fontId=\"2\" fillId=\"2\" borderId=\"0\" applyFont=\"1\" applyFill=\"1\"/>"
                + "<xf numFmtId=\"0\" fontId=\"1\" fillId=\"0\" borderId=\"0\" applyFont=\"1\"/>" + xfs
                + "<xf numFmtId=\"171\" fontId=\"0\" fillId=\"0\" borderId=\"0\" applyNumberFormat=\"1\"/></cellXfs>"
                + "<cellStyles count=\"1\"><cellStyle name=\"Normal\" xfId=\"0\" builtinId=\"0\"/></cellStyles></styleSheet>");
            zip.Dispose();
        }

        void WritePart(string name, string xml)
        {
            using (StreamWriter w = new StreamWriter(zip.CreateEntry(name).Open()))
            {
                w.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" + xml);
            }
        }
    }

    // Rows and columns are 1-based and must come rising.
    public class xl_sheet
    {
        readonly ZipArchive zip;
        readonly int index;
        XmlWriter w;
        int row;

        internal xl_sheet(ZipArchive zip, int index)
        {
            this.zip = zip;
            this.index = index;
        }

        // widths: column widths in characters; null keeps the default.
        public void OpenWriter(int[] widths)
        {
            Stream entry = zip.CreateEntry("xl/worksheets/sheet" + index + ".xml").Open();
            w = XmlWriter.Create(entry, new XmlWriterSettings { CloseOutput = true });
            w.WriteStartElement("worksheet", xl_workbook.MainNs);
            if (widths != null)
            {
                w.WriteStartElement("cols");
                for (int i = 0; i < widths.Length; i++)
                {
                    w.WriteStartElement("col");
                    w.WriteAttributeString("min", (i + 1).ToString());
                    w.WriteAttributeString("max", (i + 1).ToString());
                    w.WriteAttributeString("width", widths[i].ToString());
                    w.WriteAttributeString("customWidth", "1");
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
            w.WriteStartElement("sheetData");
        }

        void StartCell(int r, int c, int style)
        {
            if (r != row)
            {
                if (row != 0)
                {
                    w.WriteEndElement();
                }
                w.WriteStartElement("row");
                w.WriteAttributeString("r", r.ToString());
                row = r;
            }
            string reference = "";
            for (int n = c; n > 0; n = (n - 1) / 26)
            {
                reference = (char)('A' + (n - 1) % 26) + reference;
            }
            w.WriteStartElement("c");
            w.WriteAttributeString("r", reference + r);
            w.WriteAttributeString("s", style.ToString());
        }

        void CellNumber(int r, int c, int style, string value)
        {
            StartCell(r, c, style);
            w.WriteElementString("v", value);
            w.WriteEndElement();
        }

        // A null text writes no cell.
        public void CellText(int r, int c, xl_Style st, string s)
        {
            if (s == null)
            {
                return;
            }
            StartCell(r, c, (int)st);
            w.WriteAttributeString("t", "inlineStr");
            w.WriteStartElement("is");
            w.WriteStartElement("t");
            w.WriteAttributeString("xml", "space", null, "preserve");
            w.WriteString(s);
            w.WriteEndElement();
            w.WriteEndElement();
            w.WriteEndElement();
        }

        public void CellDecimal(int r, int c, xl_Style st, decimal d)
        {
            CellNumber(r, c, (int)st, d.ToString(CultureInfo.InvariantCulture));
        }

        public void CellDouble(int r, int c, xl_Style st, double d)
        {
            CellNumber(r, c, (int)st, d.ToString("R", CultureInfo.InvariantCulture));
        }

        // Writes the date as a date serial; a date before 1900-01-01, which a sheet cannot hold,
        // writes nothing and returns false.
        public bool CellDateTry(int r, int c, DateTime d)
        {
            if (d.Year < 1900)
            {
                return false;
            }
            double serial = (d - new DateTime(1899, 12, 31)).TotalDays;
            // Excel counts a 29 February 1900, so its serials from 1 March 1900 on are one higher.
            if (serial >= 60)
            {
                serial++;
            }
            CellNumber(r, c, xl_workbook.DateStyle, serial.ToString(CultureInfo.InvariantCulture));
            return true;
        }

        public void Close()
        {
            w.WriteEndDocument();
            w.Close();
        }
    }
}
