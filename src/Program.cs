using System;
using System.IO;


namespace GoBD_Importer
{
    static class Program
    {
        // GoBD_Importer.exe <index.xml> <target> [table ...]
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Aufruf: GoBD_Importer.exe <index.xml> <Ziel.xlsx | Ziel.accdb | Ziel.mdb | Ordner> [Tabelle ...]");
                return 2;
            }

            GobdDataSet ds = new GoBD().read(args[0]);
            if (args.Length > 2)
            {
                foreach (GobdTable tbl in ds.Tables)
                {
                    tbl.selected = Array.IndexOf(args, tbl.Name, 2) >= 0;
                }
            }
            Properties.Settings settings = Properties.Settings.Default;
            ds.ShowTableName = settings.ShowTableName;
            ds.ShowFieldDescription = settings.ShowFieldDescription;
            ds.ShowCellError = (GobdDataSet.CellErrorEnum)Enum.Parse(typeof(GobdDataSet.CellErrorEnum), settings.ShowCellError, true);

            string fn = args[1];
            string ext = Path.GetExtension(fn).ToLower();
            if (ext == ".xlsx")
            {
                new Xls_Export().Write(ds, fn);
                return 0;
            }
            if (ext == ".accdb" || ext == ".mdb")
            {
                return new MsAccess_Export().RunForeground(ds, fn, null) ? 0 : 1;
            }

            Csv_Export csv = new Csv_Export();
            string msg = csv.CheckFolder(fn);
            if (msg != null)
            {
                Console.WriteLine(msg);
                return 1;
            }
            csv.RunForeground(ds, fn, null);
            return 0;
        }
    }
}
