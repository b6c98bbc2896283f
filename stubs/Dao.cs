// A plain stand-in for the MS Access database engine (DAO, Microsoft.Office.Interop.Access.Dao),
// which these machines lack: only the types and members that MsAccess and MsAccessTable call.
// It keeps the tables, their typed fields and rows in a System.Data.DataSet and, when the database
// is closed, writes it with its schema as XML to the database file; that file is not a real
// Access database.
using System;
using System.Collections.Generic;
using System.Data;

namespace Microsoft.Office.Interop.Access.Dao
{
    public enum DataTypeEnum
    {
        dbDouble = 7,
        dbDate = 8,
        dbText = 10,
        dbMemo = 12
    }

    public static class LanguageConstants
    {
        public const string dbLangGeneral = ";LANGID=0x0409;CP=1252;COUNTRY=0";
    }

    public class DBEngine
    {
        public Database CreateDatabase(string Name, string Locale)
        {
            return new Database(Name);
        }
    }

    public class Database
    {
        readonly string fileName;
        readonly DataSet data = new DataSet("Database");
        public readonly TableDefs TableDefs;

        internal Database(string name)
        {
            fileName = name;
            TableDefs = new TableDefs(data);
        }

        public TableDef CreateTableDef(string Name)
        {
            return new TableDef { Name = Name };
        }

        public Recordset OpenRecordset(string Name)
        {
            return new Recordset(data.Tables[Name]);
        }

        public void Close()
        {
            data.WriteXml(fileName, XmlWriteMode.WriteSchema);
        }
    }

    public class TableDefs
    {
        readonly DataSet data;

        internal TableDefs(DataSet data)
        {
            this.data = data;
        }

        public void Append(TableDef td)
        {
            DataTable table = data.Tables.Add(td.Name);
            foreach (Field f in td.Fields.list)
            {
                f.column = table.Columns.Add(f.Name, f.Type == DataTypeEnum.dbDouble ? typeof(double)
                    : f.Type == DataTypeEnum.dbDate ? typeof(DateTime) : typeof(string));
                if (f.Type == DataTypeEnum.dbText)
                    f.column.MaxLength = f.Size;
            }
        }
    }

    public class TableDef
    {
        public string Name;
        public readonly Fields Fields = new Fields();

        public Field CreateField(string Name, DataTypeEnum Type, int Size)
        {
            return new Field { Name = Name, Type = Type, Size = Size };
        }
    }

    public class Fields
    {
        internal readonly List<Field> list = new List<Field>();

        public Field this[int Item]
        {
            get { return list[Item]; }
        }

        public void Append(Field f)
        {
            list.Add(f);
        }
    }

    public class Field
    {
        public string Name;
        public DataTypeEnum Type;
        public int Size;
        public object Value;
        internal DataColumn column;

        public Properties Properties
        {
            get { return new Properties(this); }
        }

        public Property CreateProperty(string Name, DataTypeEnum Type, object Value)
        {
            return new Property { Name = Name, Value = Value };
        }
    }

    public class Property
    {
        public string Name;
        public object Value;
    }

    public class Properties
    {
        readonly Field field;

        internal Properties(Field field)
        {
            this.field = field;
        }

        // Of the properties, only the description is kept: as the column's caption.
        public void Append(Property p)
        {
            if (p.Name == "Description")
                field.column.Caption = (string)p.Value;
        }
    }

    public class Recordset
    {
        readonly DataTable table;
        public readonly Fields Fields = new Fields();

        internal Recordset(DataTable table)
        {
            this.table = table;
            foreach (DataColumn col in table.Columns)
                Fields.Append(new Field { Name = col.ColumnName });
        }

        public void AddNew()
        {
            foreach (Field f in Fields.list)
                f.Value = null;
        }

        // The values are checked against the fields' types here, as a database does on update.
        public void Update()
        {
            DataRow row = table.NewRow();
            for (int i = 0; i < Fields.list.Count; i++)
                row[i] = Fields.list[i].Value ?? DBNull.Value;
            table.Rows.Add(row);
        }

        public void Close()
        {
        }
    }
}
