// Stand-in for Microsoft.Office.Interop.Access.Dao: DAO is COM and runs on Windows only. Only the members
// that ACCESSDAL's ACCESS and EACCESS call, doing the real work on an SQLite file through Mono.Data.Sqlite.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace Microsoft.Office.Interop.Access.Dao
{
    public enum DataTypeEnum { dbBoolean = 1, dbByte = 2, dbLong = 4, dbSingle = 6, dbDate = 8, dbText = 10, dbLongBinary = 11 }

    public enum RecordsetTypeEnum { dbOpenDynaset = 2 }

    public enum LockTypeEnum { dbOptimistic = 3 }

    public interface DBEngine
    {
        Database CreateDatabase(string Name, string Locale, object Option);
        Database OpenDatabase(string Name, object Options, object ReadOnly, object Connect);
    }

    public class DBEngineClass : DBEngine
    {
        /// <summary>Paths arrive with '\' separators, some doubled.</summary>
        private static string LocalPath(string name) { return name.Replace('\\', Path.DirectorySeparatorChar); }

        /// <summary>
        /// Locale and Option are ignored and an empty SQLite file is made, whereas DAO uses them
        /// for the collating order and format of a new Access file.
        /// </summary>
        public Database CreateDatabase(string Name, string Locale, object Option)
        {
            string path = LocalPath(Name);
            if (File.Exists(path)) throw new IOException("Database already exists: " + path);
            SqliteConnection.CreateFile(path);
            return new Database(path);
        }

        /// <summary>
        /// Options and ReadOnly are ignored, so the file is always opened for writing, unlike DAO.
        /// </summary>
        public Database OpenDatabase(string Name, object Options, object ReadOnly, object Connect)
        {
            string path = LocalPath(Name);
            if (!File.Exists(path)) throw new FileNotFoundException("Database not found", path);
            return new Database(path);
        }
    }

    public class Database
    {
        private readonly SqliteConnection connection;

        internal Database(string path)
        {
            connection = new SqliteConnection("Data Source=" + path);
            connection.Open();
            TableDefs = new TableDefs(this);
        }

        public TableDefs TableDefs { get; private set; }

        /// <summary>
        /// Attributes, SourceTableName and Connect are ignored, so no linked table can be made,
        /// unlike DAO.
        /// </summary>
        public TableDef CreateTableDef(object Name, object Attributes, object SourceTableName, object Connect)
        {
            return new TableDef { Name = (string)Name };
        }

        public void Execute(string Query, object Options)
        {
            using (SqliteCommand command = new SqliteCommand(ToSqlite(Query), connection)) command.ExecuteNonQuery();
        }

        /// <summary>Reads every row at once, so no lock stays on the file.</summary>
        public Recordset OpenRecordset(string Name, object Type, object Options, object LockEdit)
        {
            // Type, Options and LockEdit are ignored. The result is a read-only copy that has only
            // Fields, EOF and GetRows, whereas a DAO dynaset can be edited and moved through.
            using (SqliteCommand command = new SqliteCommand(ToSqlite(Name), connection))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                Recordset recordset = new Recordset();
                string[] types = new string[reader.FieldCount];
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    recordset.Fields.Append(new Field { Name = reader.GetName(i) });
                    types[i] = reader.GetDataTypeName(i);
                }
                while (reader.Read())
                    recordset.Rows.Add(types.Select((type, i) => Typed(reader.GetValue(i), type)).ToArray());
                recordset.Move(0);
                return recordset;
            }
        }

        public void Close() { connection.Close(); }

        /// <summary>A column is declared with its DataTypeEnum name, so values come back as that type.</summary>
        private static object Typed(object value, string declaredType)
        {
            if (value is DBNull) return value;
            switch (declaredType)
            {
                case "dbText": return Convert.ToString(value);
                case "dbDate": return value is string ? DateTime.Parse((string)value) : Convert.ToDateTime(value);
                case "dbBoolean": return Convert.ToBoolean(value);
                case "dbSingle": return Convert.ToSingle(value);
                case "dbByte": return Convert.ToByte(value);
                case "dbLongBinary": return value;
                default: return value is long ? (object)Convert.ToInt32(value) : value;
            }
        }

        /// <summary>Access writes binary as 0x and hex digits; SQLite reads X'..'. Quoted strings stay as they are.</summary>
        internal static string ToSqlite(string sql)
        {
            return Regex.Replace(sql, @"'(?:[^']|'')*'|\b0x([0-9A-Fa-f]+)\b", m => m.Groups[1].Success ? "X'" + m.Groups[1].Value + "'" : m.Value);
        }

        internal IEnumerable<string> TableNames()
        {
            using (SqliteCommand command = new SqliteCommand("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%'", connection))
            using (SqliteDataReader reader = command.ExecuteReader())
                while (reader.Read()) yield return reader.GetString(0);
        }

        internal void CreateTable(TableDef def)
        {
            IEnumerable<string> columns = def.Fields.Select(f => "[" + f.Name + "] " + ((f.Attributes & 16) != 0
                ? "INTEGER PRIMARY KEY AUTOINCREMENT"
                : f.Type + (f.Required ? " NOT NULL" : "")));
            Execute("CREATE TABLE [" + def.Name + "] (" + string.Join(", ", columns) + ")", null);
        }
    }

    /// <summary>The tables of the file, each as a TableDef with its name.</summary>
    public class TableDefs : IEnumerable
    {
        private readonly Database db;

        internal TableDefs(Database db) { this.db = db; }

        public void Append(object Object) { db.CreateTable((TableDef)Object); }

        public void Delete(string Name) { db.Execute("DROP TABLE [" + Name + "]", null); }

        /// <summary>
        /// SQLite's own tables are left out and no system tables are listed, whereas DAO's
        /// TableDefs also lists the MSys tables of Access.
        /// </summary>
        public IEnumerator GetEnumerator() { return db.TableNames().Select(name => new TableDef { Name = name }).ToList().GetEnumerator(); }
    }

    public class TableDef
    {
        public TableDef() { Fields = new Fields(); }

        public string Name { get; set; }

        public Fields Fields { get; private set; }

        public Field CreateField(object Name, object Type)
        {
            return new Field { Name = (string)Name, Type = (DataTypeEnum)Type };
        }
    }

    public class Fields : List<Field>
    {
        public void Append(object Object) { Add((Field)Object); }
    }

    public class Field
    {
        public string Name { get; set; }
        public DataTypeEnum Type { get; set; }
        public int Attributes { get; set; }
        public bool Required { get; set; }
        public object Value { get; set; }
    }

    public class Recordset
    {
        internal readonly List<object[]> Rows = new List<object[]>();
        private int position;

        public Recordset() { Fields = new Fields(); }

        public Fields Fields { get; private set; }

        public bool EOF { get { return position >= Rows.Count; } }

        /// <summary>Up to NumRows rows from the current one, indexed [field, row]; the position moves past them.</summary>
        public object GetRows(object NumRows)
        {
            int count = Math.Min(Convert.ToInt32(NumRows), Rows.Count - position);
            object[,] rows = new object[Fields.Count, count];
            for (int r = 0; r < count; r++)
                for (int f = 0; f < Fields.Count; f++)
                    rows[f, r] = Rows[position + r][f];
            Move(position + count);
            return rows;
        }

        internal void Move(int row)
        {
            position = row;
            for (int f = 0; f < Fields.Count; f++) Fields[f].Value = EOF ? null : Rows[row][f];
        }
    }
}
