using ox;
using System;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;
using System.Globalization;
#if !NETSTANDARD2_0
using System.Linq;
#endif

namespace GoBD_Importer
{
    class Xls_Export
    {
        xl_workbook wb;

        BackgroundWorker worker;
        public BackgroundWorker WriteAsync(GobdDataSet ds, string fn)
        {
            worker = new System.ComponentModel.BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;

            worker.DoWork += (o, e) =>
            {
                Write(ds, fn);
                if (worker.CancellationPending)
                {
                    File.Delete(fn);
                    e.Cancel = true;
                }
            };

            return worker;
        }

        public void Write(GobdDataSet ds, string fn)
        {
            int c = 0;
            if (worker != null)
            {
                worker.ReportProgress((int)(100f * (c + 0.5f) / ds.SelectedTables.Count), "Zusammenfassung");
            }
            wb = new xl_workbook(fn);

            AddSummary(ds);
            Error_AddSheet();
            foreach (GobdTable t in ds.SelectedTables)
            {
                if (worker != null && worker.CancellationPending) break;
                if (worker != null)
                {
                    worker.ReportProgress((int)(100f * (c + 0.5f) / ds.SelectedTables.Count), t.Name);
                    c++;
                }
                AddWorksheetTable(t);
            }
            Error_Close();

            wb.Close();
            if (worker != null && worker.CancellationPending) return;
        }

        public void AddSummary(GobdDataSet ds)
        {
            xl_sheet sh = wb.AddSheet(
                "Zusammenfassung",
                new int[] { 40, 80, 80 });
            int r = 1;
            int c = 1;
            if (!SW.IsReg)
            {
                c = 1;
                sh.CellText(r, c, xl_Style.bad, SW.g_Text("g.shareware"));
                r++;
            }
            sh.CellText(r, c, xl_Style.title, ds.Name);
            r++;
            sh.CellText(r, c, xl_Style.normal, ds.Location);
            r++;
            sh.CellText(r, c, xl_Style.normal, ds.Comment);
            r++;
            r++;

            c = 1;
            sh.CellText(r, c++, xl_Style.title, "Tabelle");
            sh.CellText(r, c++, xl_Style.title, "Beschreibung");
            sh.CellText(r, c++, xl_Style.title, "Datei");
            r++;
            foreach (GobdTable t in ds.Tables)
            {
                c = 1;
                sh.CellText(r, c++, xl_Style.normal, t.Name);
                sh.CellText(r, c++, xl_Style.normal, t.Description);
                sh.CellText(r, c++, xl_Style.normal, t.Url);
                r++;
            }

            sh.Close();
        }


        void AddWorksheetTable(GobdTable t)
        {
            foreach (GobdField fld in t.Fields)
            {
                if (fld.DateFormatError)
                {
                    Error_Add(t.Name, fld.Name, SW.g_Text("err.F005", fld.DateFormat));
                }
            }

            xl_sheet sh = wb.AddSheet(t.Name, null);
            int r = 1;
            int c = 1;

            if (!SW.IsReg)
            {
                c = 1;
                sh.CellText(r, c, xl_Style.bad, SW.g_Text("g.shareware"));
                r++;
            }
            if (t.ds.ShowTableName)
            {
                c = 1;
                sh.CellText(r, c, xl_Style.title, t.Name);
                r++;
            }
            if (t.ds.ShowFieldDescription)
            {
                c = 1;
                foreach (GobdField fld in t.Fields)
                {
                    sh.CellText(r, c, xl_Style.normal, fld.Description);
                    c++;
                }
                r++;
            }
            if (r > 1)
            {
                r++;
            }
            c = 1;
            foreach (GobdField fld in t.Fields)
            {
                sh.CellText(r, c, xl_Style.title, fld.Name);
                c++;
            }
            r++;
            if (t.FileOpen())
            {

                string[] s;
                while (t.FileReadRow(out s))
                {
                    int m = s.Length;
                    if (m > t.Fields.Count) m = t.Fields.Count;
                    for (int i = 0; i < m; i++)
                    {
                        c = i + 1;
                        if (!SW.IsReg && r >= 21 && (r - c) % 3 == 0)
                        {
                            sh.CellText(r, c, xl_Style.bad, "DEMO");
                        }
                        else
                        {
                            WriteCell(t.Fields[i], s[i], sh, r, c);
                        }
                    }
                    r++;
                }
                t.FileClose();
            }
            else
            {
                string msg = SW.g_Text("err.F004", t.Url);
                Error_Add(t.Name, "", msg);
                c = 1;
                sh.CellText(r, c++, xl_Style.bad, msg);
            }

            sh.Close();
        }

        void WriteCell(GobdField fld, string s, xl_sheet sh, int r, int c)
        {
            bool done = false;
            try
            {
                if (s == null || s == "") return;

                switch (fld.Type)
                {
                    case GobdField.DataTypeEnum.Text:
                        done = WriteCellText(fld, s, sh, r, c);
                        break;
                    case GobdField.DataTypeEnum.Numeric:
                        done = WriteCellNumeric(fld, s, sh, r, c);
                        break;
                    case GobdField.DataTypeEnum.Date:
                        done = WriteCellDate(fld, s, sh, r, c);
                        break;
                }
            }
            catch (Exception e)
            {
                done = false;
                Error_Add(fld.tbl.Name, fld.Name, SW.g_Text("err.F003", s, e.Message));
            }
            if (!done)
            {
                switch (fld.tbl.ds.ShowCellError)
                {
                    case GobdDataSet.CellErrorEnum.Empty:
                        break;
                    case GobdDataSet.CellErrorEnum.Text:
                        sh.CellText(r, c, xl_Style.bad, s);
                        break;
                    case GobdDataSet.CellErrorEnum.Error:
                        {
                            switch (fld.Type)
                            {
                                case GobdField.DataTypeEnum.Date:
                                    sh.CellText(r, c, xl_Style.bad, "FEHLER Datum: " + s);
                                    break;
                                case GobdField.DataTypeEnum.Numeric:
                                    sh.CellText(r, c, xl_Style.bad, "FEHLER Zahl: " + s);
                                    break;
                                case GobdField.DataTypeEnum.Text:
                                    sh.CellText(r, c, xl_Style.bad, "FEHLER Text: " + s);
                                    break;
                            }
                        }
                        break;
                }
            }
        }
        bool WriteCellText(GobdField fld, string s, xl_sheet sh, int r, int c)
        {
            sh.CellText(r, c, xl_Style.normal, s);
            return true;
        }
        bool WriteCellNumeric(GobdField fld, string s, xl_sheet sh, int r, int c)
        {
            string ss = s;
            if (fld.tbl.DigitGroupingSymbol != "")
            {
                ss = ss.Replace(
                    fld.tbl.DigitGroupingSymbol, "");
            }
            ss = ss.Replace(
                fld.tbl.DecimalSymbol, ".");

            decimal d;
            if (!decimal.TryParse(ss,
                NumberStyles.Number, CultureInfo.InvariantCulture, out d))
            {
                ss = "";
                foreach (char ch in s)
                {
                    if ((ch >= '0' && ch <= '9') || ch == '-') ss += ch;
                    else if (ch == fld.tbl.DecimalSymbol[0]) ss += ".";
                }
                if (!decimal.TryParse(ss,
                    NumberStyles.Number, CultureInfo.InvariantCulture, out d))
                {
                    Error_Add(fld.tbl.Name, fld.Name, SW.g_Text("err.F002",
                        s, fld.tbl.DecimalSymbol, fld.tbl.DigitGroupingSymbol));
                    return false;
                }
            }

            xl_Style st = xl_Style.normal;
            switch (fld.NumericAccuracy)
            {
                case 0: st = xl_Style.zweiNK; break;
                case 1: st = xl_Style.dreiNK; break;
                case 2: st = xl_Style.vierNK; break;
                case 3: st = xl_Style.fuenfNK; break;
                case 4: st = xl_Style.sechsNK; break;
                case 5: st = xl_Style.siebenNK; break;
                case 6: st = xl_Style.achtNK; break;
            }
            sh.CellDecimal(r, c, st, d);
            return true;
        }
        bool WriteCellDate(GobdField fld, string s, xl_sheet sh, int r, int c)
        {
            if (fld.DateFormatError)
            {
                return true;
            }
            if (s == null || s.Trim() == "")
            {
                return true;
            }
            DateTime d;
            if (DateTime.TryParseExact(s, fld.DateFormat_parse,
                CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
            {
                if (sh.CellDateTry(r, c, d)) return true;
            }
            return WriteCellText(fld, s, sh, r, c);
        }

        #region "Fehler"

        Dictionary<string, int> Error_Dict;
        const string Error_Delim = "^/*";
        xl_sheet Error_sh;

        public void Error_AddSheet()
        {
            Error_Dict = new Dictionary<string, int>();
            Error_sh = wb.AddSheetNoWriter(
                "Fehlerprotokoll");
        }
        void Error_Add(string table, string column, string msg)
        {
            string key = table + Error_Delim
                + column + Error_Delim + msg;
            if (Error_Dict.ContainsKey(key))
            {
                Error_Dict[key]++;
                return;
            }
            Error_Dict.Add(key, 1);
        }
        void Error_Close()
        {
            Error_sh.OpenWriter(new int[] { 10, 30, 30, 100 });

            int r = 1;
            int c = 1;
            if (!SW.IsReg)
            {
                c = 1;
                Error_sh.CellText(r, c, xl_Style.bad, SW.g_Text("g.shareware"));
                r++;
            }
            c = 1;
            Error_sh.CellText(r, c++, xl_Style.title, "Anzahl");
            Error_sh.CellText(r, c++, xl_Style.title, "Tabelle");
            Error_sh.CellText(r, c++, xl_Style.title, "Spalte");
            Error_sh.CellText(r, c++, xl_Style.title, "Fehler");
            r++;
            foreach (string key in Error_Dict.Keys)
            {
                c = 1;
                Error_sh.CellDouble(r, c++, xl_Style.normal, Error_Dict[key]);
                string[] list = key.Split(new string[] { Error_Delim }, 3,
                    StringSplitOptions.None);
                for (int i = 0; i < list.Length; i++)
                {
                    Error_sh.CellText(r, c++, xl_Style.normal, list[i]);
                }
                r++;
            }
            if (Error_Dict.Count == 0)
            {
                Error_sh.CellText(r, 1, xl_Style.normal, "Keine Fehler");
            }
            Error_sh.Close();
        }
        #endregion
    }
}
