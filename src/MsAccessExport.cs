/*
 * Imports the selected tables of a GobdDataSet into a newly created Access database, either
 * synchronously or on a BackgroundWorker with a progress dialog. Run deletes any existing file at
 * the target path, creates the database and a _Fehlerprotokoll log table, then builds one typed
 * table per source table and inserts its rows. Rows that fail to insert and tables whose file
 * cannot be opened are written to the log table instead of stopping the import. MsAccessTable
 * wraps a DAO recordset for appending rows. The worker, frm and Completed fields are shared by the
 * entry points and Run, as in the CSV exporter.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using System.Data;
using System.IO;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Office.Interop.Access.Dao;


namespace GoBD_Importer
{
    /// <summary>
    /// Thin wrapper that appends rows to one table through a DAO recordset opened by table name.
    /// </summary>
    class MsAccessTable 
    {
        Recordset daoRecord;
                
        public MsAccessTable(Database daoDb, string TableName) 
        {
            daoRecord = daoDb.OpenRecordset(TableName);
        }

        /// <summary>
        /// Values are assigned by position, so data must match the table's column order and must
        /// not be longer than its field count.
        /// </summary>
        public void AddRow(object[] data)
        {
            daoRecord.AddNew();
            for (int i = 0; i < data.Length; i++ )
            {
                daoRecord.Fields[i].Value = data[i];
            }
            // Update commits the row begun by AddNew; an exception from a value assignment leaves
            // the AddNew pending and propagates to the caller.
            daoRecord.Update();
        }

        /// <summary>
        /// Errors while closing are ignored, and the reference is cleared so a second Close does
        /// nothing.
        /// </summary>
        internal void Close()
        {
            try{
                if (daoRecord != null)
                    daoRecord.Close();
            }catch {
            }
            daoRecord = null;
        }
    }



    public class MsAccess_Export
    {
        MsAccess_frmImport frm;
        System.ComponentModel.BackgroundWorker worker;
        /// <summary>
        /// Set true only by a foreground Run that reaches the end; RunForeground returns it so the
        /// caller can distinguish a finished import from a cancelled one.
        /// </summary>
        bool Completed;

        /// <summary>
        /// Runs the import on the calling thread with a modeless form; the finally block closes the
        /// form even when Run throws, and the result is false after a cancel or an exception.
        /// </summary>
        public bool RunForeground(GobdDataSet ds, string fn, System.Windows.Forms.Form frmParent)
        {
            Completed = false;
            try{
                frm = new MsAccess_frmImport();
                frm.ReportProgress(0, "");
                frm.SetCancelVisibility(true);
                frm.worker = null;
                frm.Show();

                //center form on parent
                if (frmParent != null)
                {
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
            return Completed;
        }

        public void RunBackground(GobdDataSet ds, string fn)
        {
            worker = new System.ComponentModel.BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;

            // On cancellation the whole database file is deleted, because Run leaves it partially
            // filled.
            worker.DoWork += delegate(object o, DoWorkEventArgs e)
            {
                Run(ds, fn);
                if (worker.CancellationPending)
                {
                    File.Delete(fn);
                    e.Cancel = true;
                }
            };

            worker.ProgressChanged += delegate(object o, ProgressChangedEventArgs e)
            {
                frm.ReportProgress(e.ProgressPercentage, e.UserState.ToString());
            };

            worker.RunWorkerCompleted += delegate(object o, RunWorkerCompletedEventArgs e)
            {
                if (e.Cancelled){
                    frm.ReportProgress(-1,"Abgebrochen.");
                    frm.Close();
                    return;
                }
                // On error the form stays open so the message remains visible.
                if (e.Error != null)
                {
                    frm.ReportProgress(-1, "Fehler: " + e.Error.Message);
                    return;
                }
                frm.SetCancelVisibility(false);
                frm.ReportProgress(100, "Import abgeschlossen - MS-Access wird geöffnet.");
                // fn is the database file, so the shell opens it with the program registered for
                // its extension.
                Process.Start(fn);
                frm.Close();
            };


            frm = new MsAccess_frmImport();
            frm.ReportProgress(0, "");
            frm.SetCancelVisibility(true);
            frm.worker = worker;
            worker.RunWorkerAsync();
            frm.ShowDialog();
        }

        /// <summary>
        /// With a worker, progress is raised as ProgressChanged and forwarded to the form on the UI
        /// thread; otherwise the form is updated directly.
        /// </summary>
        void ReportProgress(int progress, string msg)
        {
            if(worker != null)
                worker.ReportProgress(progress, msg);
            else
                frm.ReportProgress(progress, msg);
        }

        void Run(GobdDataSet ds, string fn)
        {
            Completed = false;
            MsAccess access = null;
            try
            {
                int ProgressTblCounter = 0;
                // The database is always created fresh; an existing file at the path is removed
                // first.
                if (System.IO.File.Exists(fn)){
                    System.IO.File.Delete(fn);
                }

                access = new MsAccess();
                access.DbCreate(fn);

                // The log table stores the table name, the error text and the raw row data; the
                // 9999 maximum lengths apply to the two text columns.
                DataTable ert = new DataTable();
                ert.TableName = "_Fehlerprotokoll";
                ert.Columns.Add("Tabelle", typeof(string) );
                ert.Columns.Add("Fehler", typeof(string) ).MaxLength = 9999;
                ert.Columns.Add("Data", typeof(string)).MaxLength = 9999;
                access.CreateTable(ert);

                MsAccessTable daoErt = access.TableOpen(ert.TableName);

                foreach (GobdTable tbl in ds.SelectedTables)
                {
                    ProgressTblCounter++;
                    // This check happens between tables; the foreground cancel flag is checked
                    // only inside the row loop every 100 rows.
                    if (worker != null && worker.CancellationPending) break;
                    // Progress uses the midpoint of each table's slot out of count+1 slots; with 4
                    // tables the values are 30, 50, 70 and 90.
                    this.ReportProgress( (int)(100f * (ProgressTblCounter + 0.5f) / (ds.SelectedTables.Count + 1)), String.Format("Tabelle {0}", tbl.Name));

                    DataTable dt = new DataTable();
                    // Table and column names pass through MsAccess.SafeName, and TableOpen uses
                    // the same converted name so both refer to the created table.
                    dt.TableName = MsAccess.SafeName( tbl.Name);
                    int cols = tbl.Fields.Count;
                    foreach(GobdField fld in tbl.Fields)
                    {
                        DataColumn col = new DataColumn();
                        col.ColumnName = MsAccess.SafeName( fld.Name);
                        // Numeric maps to double and Date to DateTime; every other type becomes a
                        // string column.
                        switch (fld.Type)
                        {
                            case GobdField.DataTypeEnum.Numeric:
                                col.DataType = typeof(double);
                                break;
                            case GobdField.DataTypeEnum.Date:
                                col.DataType = typeof(DateTime);
                                break;
                            default:
                                col.DataType = typeof(string);
                                break;
                        }
                        
                        col.Caption = fld.Description;
                        dt.Columns.Add(col);
                    }
                    access.CreateTable(dt);

                    MsAccessTable daoDt = access.TableOpen(dt.TableName);

                    // A failed open is only logged; execution continues into the read loop for
                    // this table.
                    if (!tbl.FileOpen())
                    {
                        string err = SW.g_Text("err.F004", tbl.Url);
                        daoErt.AddRow(new object[]{dt.TableName, err, null});
                    }

                    string[] data;
                    int c = 0;
                    while (tbl.FileReadRow(out data))
                    {
                        c ++;

                        if(c % 100 == 0){
                            this.ReportProgress( (int)(100f * (ProgressTblCounter + 0.5f) / (ds.SelectedTables.Count + 1)), String.Format("Tabelle {0}   {1}", tbl.Name, c));
                            // A foreground cancel closes the source file and the database and
                            // returns, leaving Completed false.
                            if (worker == null && frm.cancelPressed){
                                tbl.FileClose();
                                access.DbClose();
                                frm.Close();
                                return;
                            }
                        }

                        // Columns missing from a short row stay null; extra values in the row are
                        // ignored.
                        object[] arrOBJ = new object[cols];
                        for (int i = 0; i < Math.Min(cols, data.Length); i++ )
                        {
                            arrOBJ[i] = FieldConvert(tbl.Fields[i], data[i]);
                        }

                        // When SW.IsReg is false, from row 21 on the columns with (c - i)
                        // divisible by 3 are replaced by a fixed value of their type: row 21
                        // replaces columns 0, 3, 6 and so on, row 22 columns 1, 4, 7, row 23
                        // columns 2, 5, 8.
                        if (!SW.IsReg)
                        {
                            for (int i = 0; i < Math.Min(cols, data.Length); i++)
                            {
                                if (c >= 21 && (c - i) % 3 == 0)
                                {
                                    switch (tbl.Fields[i].Type)
                                    {
                                        case GobdField.DataTypeEnum.Numeric:
                                            arrOBJ[i] = 9999.99;
                                            break;
                                        case GobdField.DataTypeEnum.Date:
                                            arrOBJ[i] = new DateTime(1999, 9, 9);
                                            break;
                                        default:
                                            arrOBJ[i] = "DEMO";
                                            break;
                                    }

                                }
                            }
                        }

                        // A failed insert is logged with the exception text and the raw fields
                        // joined by newlines, and the import continues with the next row.
                        try{
                            daoDt.AddRow(arrOBJ);
                        }catch(System.Exception ex){
                            daoErt.AddRow(new object[] {dt.TableName, "AddRow: " + ex.ToString(), String.Join("\n", data)});
                        }
                    }

                    access.TableClose(daoDt);

                    tbl.FileClose();
                }
                access.TableClose(daoErt);
                access.DbClose();

                if (worker == null)
                {
                    frm.Close();
                    Completed = true;
                }
            }
            finally
            {
                // Disposal runs on every exit, including exceptions and the early return after a
                // foreground cancel.
                if(access != null)
                    access.Dispose();
            }

            return;
        }

        /// <summary>
        /// Numeric and date values come from the field's own converters; every other value is
        /// converted to a string and passed through MsAccess.StringTruncate with a limit of 255.
        /// </summary>
        Object FieldConvert(GobdField fld, string s)
        {
            switch (fld.Type)
            {
                case GobdField.DataTypeEnum.Numeric:
                    return fld.ConvertNumeric(s);
                case GobdField.DataTypeEnum.Date:
                    return fld.ConvertDate(s);
            }

            return MsAccess.StringTruncate(fld.ConvertString(s), 255);
        }


    }



}
