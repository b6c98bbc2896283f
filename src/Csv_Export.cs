/*
 * Writes each selected table of a GobdDataSet to its own delimited text file in a target folder,
 * driven either synchronously with a progress form or on a BackgroundWorker whose dialog shows
 * progress. Both entry points end in Run, which first reloads the format fields from the
 * application settings and then calls ExportFile per table. ExportFile converts every cell through
 * FieldConvert, so numeric and date cells use the configured decimal mark and date format and all
 * other cells get text qualifiers. The worker and frm fields are shared by all methods: a non-null
 * worker routes progress and cancellation through the worker, otherwise through the form.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.CompilerServices;


namespace GoBD_Importer
{
    public class Csv_Export
    {

        #region ExportSettings
        /// <summary>
        /// Defaults only; Run overwrites every one of these fields from the application settings
        /// before each export.
        /// </summary>
        public string delim = "\t";
        public string eol = "\r\n";
        public string textqual = "DQUOTE";
        public string fileext = ".csv";

        public string dateformat = "dd.MM.yyyy";
        public string decmark = ".";
        public string encoding = "UTF-8";
        #endregion

        Csv_frmImport frm;
        System.ComponentModel.BackgroundWorker worker;

        public Csv_Export()
        {

        }
        /// <summary>
        /// Returns null when the folder exists or was created (CreateDirectory also creates missing
        /// parents and does nothing for an existing folder), otherwise the exception message for
        /// display.
        /// </summary>
        public string CheckFolder( string path){
            try
            {
                Directory.CreateDirectory(path);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            return null;
        }

        /// <summary>
        /// Runs the export on the calling thread; the form is shown modeless so the export can
        /// proceed, and the finally block closes it even when Run throws.
        /// </summary>
        public void RunForeground(GobdDataSet ds, string fn, System.Windows.Forms.Form frmParent)
        {
            try{
                frm = new Csv_frmImport();
                frm.ReportProgress(0, "");
                frm.SetCancelVisibility(true);
                // A null worker makes ReportProgress and the cancel checks in Run and ExportFile
                // use the form directly.
                frm.worker = null;
                frm.Show( );

                //center form on parent
                if (frmParent != null)
                {
                    // Centers the form on the parent; Math.Max keeps it from landing at negative
                    // screen coordinates when the parent is smaller or partly off-screen.
                    int x = frmParent.Location.X + (frmParent.Width - frm.Width) / 2;
                    int y = frmParent.Location.Y + (frmParent.Height - frm.Height) / 2;
                    frm.Location = new Point(Math.Max(x, 0), Math.Max(y, 0));
                }

                Run(ds, fn);
            }
            finally{
                if (frm != null)
                {
                    frm.Close();
                }
            }
        }

        /// <summary>
        /// Runs the export on a worker thread while ShowDialog blocks the caller until one of the
        /// completion paths closes the form.
        /// </summary>
        public void RunBackground(GobdDataSet ds, string fn)
        {
            worker = new System.ComponentModel.BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;

            worker.DoWork += delegate(object o, DoWorkEventArgs e)
            {
                Run(ds, fn);
                // Run returns early on cancellation, so partially written files are removed;
                // File.Delete does not fail for a file that was never created.
                if (worker.CancellationPending)
                {
                    foreach (GobdTable tbl in ds.SelectedTables)
                    {
                        File.Delete(Path.Combine(fn, tbl.Name) + fileext);
                    }
                    e.Cancel = true;
                }
            };

            worker.ProgressChanged += delegate(object o, ProgressChangedEventArgs e)
            {
                // ProgressChanged runs on the thread that started the worker, so the form can be
                // updated here without marshalling.
                frm.ReportProgress(e.ProgressPercentage, e.UserState.ToString());
            };

            worker.RunWorkerCompleted += delegate(object o, RunWorkerCompletedEventArgs e)
            {
                if (e.Cancelled){
                    frm.ReportProgress(-1, "Abgebrochen.");
                    frm.Close();
                    return;
                }
                // On error the form is left open so the message stays visible until the user
                // closes it.
                if (e.Error != null)
                {
                    frm.ReportProgress(-1, "Fehler: " + e.Error.Message);
                    return;
                }
                frm.SetCancelVisibility(false);
                frm.ReportProgress(100, "Import abgeschlossen - MS-Access wird geöffnet.");
                // fn is the target folder here, so the shell opens that folder.
                Process.Start(fn);
                frm.Close();
            };


            frm = new Csv_frmImport();
            frm.ReportProgress(0, "");
            frm.SetCancelVisibility(true);
            frm.worker = worker;
            worker.RunWorkerAsync();
            frm.ShowDialog();
        }

        /// <summary>
        /// Worker progress is raised as ProgressChanged and reaches the form through the handler
        /// above; without a worker the form is updated directly.
        /// </summary>
        void ReportProgress(int progress, string msg)
        {
            if (worker != null)
                worker.ReportProgress(progress, msg);
            else
                frm.ReportProgress(progress, msg);
            
        }

        void Run(GobdDataSet ds, string path)
        {
            // Settings accept keywords (TAB, SPACE) case-insensitively; any other value is used
            // literally as the separator.
            delim = GoBD_Importer.Properties.Settings.Default.Delim;
            if (delim.ToUpper().Trim() == "TAB"){
                delim = "\t";
            }
            if (delim.ToUpper().Trim() == "SPACE"){
                delim = " ";
            }
            eol = GoBD_Importer.Properties.Settings.Default.EOL;
            if (eol.ToUpper().Trim() == "CR+LF"){
                eol = "\r\n";
            }
            if (eol.ToUpper().Trim() == "LF"){
                eol = "\n";
            }
            if (eol.ToUpper().Trim() == "CR"){
                eol = "\r";
            }
            // An empty EOL setting falls back to CR+LF; an unknown keyword is written literally.
            if (eol == "")
            {
                eol = "\r\n";
            }
            textqual = GoBD_Importer.Properties.Settings.Default.Textqual;
            // NONE yields an empty qualifier, which makes CsvConvertString return values unquoted.
            if (textqual.ToUpper().Trim() == "NONE")
            {
                textqual = "";
            }
            if (textqual.ToUpper().Trim() == "DQUOTE")
            {
                textqual = "\"";
            }
            if (textqual.ToUpper().Trim() == "QUOTE")
            {
                textqual = "'";
            }
            fileext = GoBD_Importer.Properties.Settings.Default.FileExt;
            dateformat = GoBD_Importer.Properties.Settings.Default.Dateformat;
            decmark = GoBD_Importer.Properties.Settings.Default.Decmark;
            // Only the decimal mark gets a fallback; an empty date format or file extension is
            // used as given.
            if(decmark == ""){
                decmark = ".";
            }
            encoding = GoBD_Importer.Properties.Settings.Default.Encoding;

            int ProgressTblCounter = 0;     
                            

            foreach (GobdTable tbl in ds.SelectedTables)
            {
                ProgressTblCounter ++;    
                if ((worker != null && worker.CancellationPending) || (worker == null && frm.cancelPressed))  break;       
                // Progress is placed in the middle of each table's slot out of count+1 slots, so
                // it never reaches 100; with 3 tables the values are 100*1.5/4=37, 62 and 87.
                this.ReportProgress( (int)(100f * (ProgressTblCounter + 0.5f) / (ds.SelectedTables.Count + 1)), String.Format("Tabelle {0}", tbl.Name));

                // A table whose file cannot be opened is skipped and the loop continues with the
                // next one.
                if (!tbl.FileOpen())
                {
                    SW.g_Text("err.F004", tbl.Url);
                    continue;
                }

                ExportFile(ds, tbl, path, ProgressTblCounter);
            }

            // In background mode the form is closed by RunWorkerCompleted instead.
            if(worker == null)
                frm.Close();
        }


        /// <summary>
        /// Writes one file named after the table, overwriting any existing file; the header row has
        /// no leading line break and each data row is preceded by eol, so the file ends without a
        /// trailing line break.
        /// </summary>
        void ExportFile(GobdDataSet ds, GobdTable t, string path, int ProgressTblCounter)
        {
            string fn = Path.Combine(path, t.Name) + fileext;

            System.Text.Encoding enc = System.Text.Encoding.GetEncoding(encoding);
            using (var objWriter = new System.IO.StreamWriter(fn, false, enc))
            {
                int cols = t.Fields.Count;
                string[] data;
                int c, i;
                i = 0;
                foreach (GobdField fld in t.Fields){
                    if(i != 0)
                        objWriter.Write(delim);
                    i ++;
                    // Header names are always passed through the text qualifier, independent of
                    // the field types.
                    objWriter.Write(CsvConvertString(fld.Name));
                }

                c = 0;
                while (t.FileReadRow(out data))
                {
                    c++;

                    // Progress and the foreground cancel check run only every 100 rows, so
                    // cancelling can take up to 100 more rows.
                    if(c % 100 == 0){
                        this.ReportProgress( (int)(100f * (ProgressTblCounter + 0.5f) / (ds.SelectedTables.Count + 1)), String.Format("Tabelle {0}   {1}", t.Name, c));
                        if (worker == null && frm.cancelPressed)
                        {
                            t.FileClose();
                            frm.Close();
                            return;
                        }
                    }

                    // Cells beyond data.Length stay null and String.Join writes them as empty;
                    // values beyond the field count are dropped.
                    string[] arrstr = new string[cols];
                    for (i = 0; i < Math.Min(cols, data.Length); i++)
                    {
                        arrstr[i] = FieldConvert(t.Fields[i], data[i]);
                    }

                    // When SW.IsReg is false, from row 21 on the first column is replaced by a
                    // qualified DEMO on every row where c is divisible by 3; the loop leaves after
                    // its first pass, so only column 0 is considered.
                    if (!SW.IsReg)
                    {
                        for (i = 0; i < Math.Min(cols, data.Length); i++)
                        {
                            if (c >= 21 && (c - i) % 3 == 0)
                            {
                                arrstr[i] = textqual + "DEMO" + textqual;
                            }
                            break;
                        }
                    }

                    try
                    {
                        objWriter.Write(eol);
                        objWriter.Write(String.Join(delim, arrstr));
                    }
                    catch (Exception)
                    {
                        // Closes the source table before rethrowing; the using block still
                        // disposes the writer.
                        t.FileClose();
                        throw;
                    }
                }

                t.FileClose();

            }

        }

        /// <summary>
        /// Numeric and date results are written without a text qualifier; every other type is
        /// quoted.
        /// </summary>
        string FieldConvert(GobdField fld, string s)
        {
            switch (fld.Type)
            {
                case GobdField.DataTypeEnum.Numeric:
                    return fld.CsvConvertNumeric(s, decmark);
                case GobdField.DataTypeEnum.Date:
                    return fld.CsvConvertDate(s, dateformat);
            }

            return CsvConvertString(s);
        }
       
        /// <summary>
        /// Doubles any qualifier inside the value; with a double quote as qualifier, a"b becomes
        /// "a""b". Null stays null and an empty qualifier leaves the value unchanged.
        /// </summary>
        string CsvConvertString(string s)
        {
            if (textqual.Length > 0 && s != null)
                return textqual + s.Replace(textqual, textqual + textqual) + textqual;
            else
                return s;
        }


    }



}
