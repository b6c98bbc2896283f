using System;
using System.Data;
using System.Text;
using Microsoft.Office.Interop.Access.Dao;


namespace GoBD_Importer
{
    class MsAccess : IDisposable
    {
        Database daoDb;

        public void DbCreate(string fn)
        {
            daoDb = new DBEngine().CreateDatabase(fn, LanguageConstants.dbLangGeneral);
        }

        public void CreateTable(DataTable dt)
        {
            TableDef daoTable = daoDb.CreateTableDef(dt.TableName);
            foreach (DataColumn col in dt.Columns)
            {
                daoTable.Fields.Append(daoTable.CreateField(col.ColumnName, FieldType(col), 255));
            }
            daoDb.TableDefs.Append(daoTable);

            // A field takes its properties once its table is in the database.
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                string caption = dt.Columns[i].Caption;
                if (!String.IsNullOrEmpty(caption))
                {
                    Field daoField = daoTable.Fields[i];
                    daoField.Properties.Append(daoField.CreateProperty("Description", DataTypeEnum.dbText, caption));
                }
            }
        }

        static DataTypeEnum FieldType(DataColumn col)
        {
            if (col.DataType == typeof(double))
                return DataTypeEnum.dbDouble;
            if (col.DataType == typeof(DateTime))
                return DataTypeEnum.dbDate;
            if (col.MaxLength > 255)
                return DataTypeEnum.dbMemo;
            return DataTypeEnum.dbText;
        }

        public MsAccessTable TableOpen(string name)
        {
            return new MsAccessTable(daoDb, name);
        }

        public void TableClose(MsAccessTable t)
        {
            t.Close();
        }

        public void DbClose()
        {
            if (daoDb != null)
                daoDb.Close();
            daoDb = null;
        }

        public void Dispose()
        {
            DbClose();
        }

        // Access refuses . ! ` [ ] and control characters in table and field names, and names
        // longer than 64 characters.
        public static string SafeName(string name)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in name)
            {
                sb.Append(c < ' ' || ".!`[]".IndexOf(c) >= 0 ? '_' : c);
            }
            return StringTruncate(sb.ToString(), 64);
        }

        public static string StringTruncate(string s, int len)
        {
            if (s != null && s.Length > len)
                return s.Substring(0, len);
            return s;
        }
    }
}
