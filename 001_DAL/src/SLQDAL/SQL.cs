/*
 * Maps the public fields of plain classes to SQL Server tables by reflection and sends the built
 * statements through DB. A field takes part when it carries custom attributes, and its
 * DescriptionAttribute gives the column name. A field with a second attribute is the key:
 * CreateDefinition makes it IDENTITY, and inserts and updates leave it out. Fields of other class
 * types (CheckType) are stored as an int "<name>ID" column, and the same generic method is first
 * invoked on the referenced object, so a whole object graph is created, inserted, updated, deleted
 * or loaded by one call. SQLValue turns each value into the literal text spliced into the
 * statement.
 */
namespace SLQDAL {
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Data;
    using System.Linq;
    using System.Text;
    using System.Reflection;
    using System.CodeDom;
    using Helpers;
    using DAL;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Globalization;
    //Reference needed: System.Data
    public static class SQL {
         /// <summary>
         /// True for class types other than string, Bitmap and byte[]; those three get a column of
         /// their own, while any other class is treated as a row in another table.
         /// </summary>
         private static bool CheckType(Type type) { return type.IsClass && type != typeof(string) && type!=typeof(Bitmap) && type != typeof(byte[]); }
        #region System
        /// <summary>
        /// Returns SQL literal text: null gives null and O'Neil gives 'O''Neil'. A DateTime keeps
        /// only its date, in yyyy-MM-dd form. bool becomes 'True' or 'False', and float uses the
        /// round-trip format with an invariant decimal point. Unlisted types fall through to
        /// ToString.
        /// </summary>
        private static object SQLValue(this object source) {
            if (source == null) return "null"; 
            Type type = source.GetType();
            if (type == typeof(int)) return source.ToString();
            else if (type == typeof(string)) return "'" + ((string)source).Replace("'", "''") + "'";
            else if (type.IsEnum) return source.Parse(typeof(int)).ToString();
            else if (type == typeof(DateTime)) return "'" + ((DateTime)source).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'";
            else if (type == typeof(bool)) return "'" + source.ToString() + "'";
            else if (type == typeof(float)) return ((float)source).ToString("R", CultureInfo.InvariantCulture);
            else if (type == typeof(Bitmap)) {
                MemoryStream ms = new MemoryStream();
                ((Bitmap)source).Save(ms, ImageFormat.Png);
                // The bitmap is saved as PNG bytes and written as a hex binary literal, so bytes 1
                // and 255 give 0x01FF.
                return "0x"+System.BitConverter.ToString(ms.ToArray()).Replace("-", "");
            }
            else if (type == typeof(byte[])) return "0x" + System.BitConverter.ToString((byte[])source).Replace("-", "");
            else return source.ToString();
        }
        /// <summary>
        /// Returns 1 when created, 0 when a database of that name already exists, and -1 when
        /// creating it or updating the config throws.
        /// </summary>
        public static int CreateSQLServerDB(string Name, string Path) {
            
            if (!DataBaseExists(Name)) {
                Path = (Path.LastIndexOf('\\') != Path.Length - 1) ? Path + '\\' : Path;

                // The name is escaped two ways: ] is doubled for bracketed identifiers, and ' is
                // doubled for string literals, as is the path.
                string identName = Name.Replace("]", "]]");
                string literalName = Name.Replace("'", "''");
                string literalPath = Path.Replace("'", "''");
                // With Name Shop and Path C:\db, the data file is C:\db\ShopData.mdf with logical
                // name Shop_Data, and the log is C:\db\ShopLog.ldf.
                string dataClause = string.Format("ON PRIMARY (NAME = [{0}_Data] ,FILENAME = '{1}{2}Data.mdf',SIZE = 3MB, FILEGROWTH = 10%)", identName, literalPath, literalName);
                string logClause = string.Format("LOG ON (NAME =[{0}_Log],  FILENAME = '{1}{2}Log.ldf',  SIZE = 1MB, MAXSIZE= 5MB, FILEGROWTH =10%)", identName, literalPath, literalName);
                try {
                    DB.Execute(string.Format(" CREATE DATABASE [{0}] {1} {2}", identName, dataClause, logClause));
                    //Tilbagee til det source.
                    Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                    // Appends Initial Catalog to the connection string named source in the
                    // executable's config file and saves it, so configuration read afterwards
                    // points at the new database.
                    config.ConnectionStrings.ConnectionStrings["source"].ConnectionString += ";Initial Catalog=" + Name + ";";
                    config.Save(ConfigurationSaveMode.Full);

                    return 1;
                } catch { return -1; }
            } else { return 0; }
        }
        public static int DeleteSQLServerDB(string Name) {
            if (DataBaseExists(Name)) {
                try { 
                    // After clearing backup history, SINGLE_USER WITH ROLLBACK IMMEDIATE rolls
                    // back and disconnects other sessions, so DROP DATABASE is not blocked by open
                    // connections; {0} is bracket-escaped and {1} is quote-escaped.
                    DB.Execute(string.Format("EXEC msdb.dbo.sp_delete_database_backuphistory @database_name = N'{1}';USE [master];ALTER DATABASE [{0}] SET  SINGLE_USER WITH ROLLBACK IMMEDIATE;USE [master];DROP DATABASE [{0}];", Name.Replace("]", "]]"), Name.Replace("'", "''")));
                    return 1;
                } catch { return -1; }
            } else { return 0; }

        }
        public static bool DataBaseExists(string Name) {
            // This query runs outside the try, so a failure here reaches the caller instead of
            // returning false. Double spaces are collapsed before the banner is checked for SQL
            // Server 2000.
            string version = DB.Select("SELECT @@VERSION").Rows[0][0].ToString().Replace("  ", " ");
            DataTable dt = null;
            try {
                string escaped = Name.Replace("'", "''");
                // SQL Server 2000 lacks the sys catalog views, so on that version the name is
                // looked up in INFORMATION_SCHEMA.SCHEMATA.
                if (!version.Contains("Microsoft SQL Server 2000"))
                    dt = DB.Select(string.Format("SELECT NAME FROM sys.sysdatabases WHERE name = '{0}'", escaped));
                else dt = DB.Select(string.Format("SELECT CATALOG_NAME AS NAME FROM INFORMATION_SCHEMA.SCHEMATA WHERE CATALOG_NAME = '{0}'", escaped));
                // The comparison ignores case; when no row matches, Rows[0] throws and the catch
                // returns false.
                return Name.ToUpperInvariant() == dt.Rows[0][0].ToString().ToUpperInvariant();
            } catch { return false; }
        }
        #endregion
        #region Inserts
        /// <summary>
        /// Inserts the items in list order, one statement each.
        /// </summary>
        public static void Add<T>(this List<T> list) { list.ForEach(item => item.Add()); }
        public static void Add<T>(this T item) {
            StringBuilder query = new StringBuilder("INSERT INTO [");
            query.Append(HLP.GetTableName<T>());
            query.Append("] (");
            item.GetType().GetFields().ToList().ForEach(fi => {
                object[] attributes = fi.GetCustomAttributes(true);
                // Only fields with exactly one attribute become columns, so the two-attribute key
                // field is left for IDENTITY to fill.
                if (attributes.Length > 0 & attributes.Length < 2) {
                    string name = ((System.ComponentModel.DescriptionAttribute)attributes[0]).Description;
                    Type type = HLP.GetType(fi);
                    // A reference field is stored under its name plus ID, so Owner becomes
                    // [OwnerID].
                    if (SQL.CheckType(type)) query.Append("[" + name + "ID],");
                    else query.Append("[" + name + "],");
                }
            });
            // Turns the trailing comma into ") VALUES (".
            query.Replace(",", ") VALUES (", query.Length - 1, 1);
            object value = null;
            StringBuilder values = new StringBuilder();
            // Inserts the referenced objects first, so their IDs are set before the third pass
            // reads them with GetIDValue; null references are skipped.
            item.GetType().GetFields().ToList().ForEach(fi => {
                Type type = HLP.GetType(fi);
                if (SQL.CheckType(type) && fi.GetCustomAttributes(true).Length > 0 && fi.GetValue(item) != null) {
                    // Picks the single-item overload by its parameter name item, which the list
                    // overload does not share; the target passed to Invoke is ignored because the
                    // method is static.
                    MethodInfo method = typeof(SQL).GetMethods().First(mi => mi.Name == "Add" && mi.GetParameters()[0].Name == "item");
                    MethodInfo generic = method.MakeGenericMethod(type);
                    generic.Invoke(fi.GetValue(item), new object[] { fi.GetValue(item) });
                }
            });
            // Walks the fields in the same order with the same filter as the column pass, so each
            // value lines up with its column. Name Bo and an Owner with ID 7 give INSERT INTO [T]
            // ([Name],[OwnerID]) VALUES ('Bo',7); a null reference is written as null.
            item.GetType().GetFields().ToList().ForEach(fi => {
                object[] attributes = fi.GetCustomAttributes(true);
                if (attributes.Length > 0 & attributes.Length < 2) {
                    Type type = HLP.GetType(fi);
                    if (SQL.CheckType(type) && fi.GetValue(item) != null) value = fi.GetValue(item).GetIDValue();
                    else value = SQL.SQLValue(fi.GetValue(item));
                    values.Append(value + ",");
                }
            });
            values.Replace(",", ")", values.Length - 1, 1);
            
            // The integer from DB.ExecuteResult is stored on the item as its ID.
            int result = DB.ExecuteResult(query + values.ToString());
            item.SetIDValue(result);
        }
        #endregion
        #region Updates
        public static void Update<T>(this List<T> list) { list.ForEach(item => item.Update()); }
        /// <summary>
        /// Only scalar fields with exactly one attribute go into SET. Non-null referenced objects
        /// are updated in their own tables, but their ID column here is not rewritten. The return
        /// inside the lambda only skips to the next field.
        /// </summary>
        public static void Update<T>(this T item) {
            StringBuilder query = new StringBuilder("UPDATE [");
            query.Append(HLP.GetTableName<T>());
            query.Append("] SET ");
            object value = null;
            item.GetType().GetFields().ToList().ForEach(fi => {
                object[] attributes = fi.GetCustomAttributes(true);
                if (attributes.Length > 0 & attributes.Length < 2) {
                    Type type = HLP.GetType(fi);
                    if (SQL.CheckType(type)) {
                        if (fi.GetValue(item) == null) return;
                        MethodInfo method = typeof(SQL).GetMethods().First(mi => mi.Name == "Update" && mi.GetParameters()[0].Name == "item");
                        MethodInfo generic = method.MakeGenericMethod(type);
                        generic.Invoke(fi.GetValue(item), new object[] { fi.GetValue(item) });
                    } else {
                        string name = ((System.ComponentModel.DescriptionAttribute)attributes[0]).Description;
                        query.Append("[" + name + "] = ");
                        value = SQL.SQLValue(fi.GetValue(item));
                        query.Append(value + ",");
                    }
                }
            });
            string filter = "WHERE [ID]=" + item.GetIDValue();
            // The trailing comma becomes a space before the WHERE, giving UPDATE [T] SET [Name] =
            // 'Bo' WHERE [ID]=5.
            query.Replace(",", " ", query.Length - 1, 1);
            query.Append(filter);
            DB.Execute(query.ToString());
        }
        /// <summary>
        /// Works like Update, but the WHERE clause is built from every scalar field whose current
        /// value equals filterobj, instead of from the ID.
        /// </summary>
        public static void UpdateBy<T>(this T item, object filterobj) {
            StringBuilder query = new StringBuilder("UPDATE [");
            query.Append(HLP.GetTableName<T>());
            query.Append("] SET ");
            object value = null;
            StringBuilder filter = new StringBuilder("WHERE ");
            item.GetType().GetFields().ToList().ForEach(fi => {
                object[] attributes = fi.GetCustomAttributes(true);
                if (attributes.Length > 0 & attributes.Length < 2) {
                    Type type = HLP.GetType(fi);
                    if (SQL.CheckType(type)) {
                        if (fi.GetValue(item) == null) return;
                        MethodInfo method = typeof(SQL).GetMethods().First(mi => mi.Name == "Update" && mi.GetParameters()[0].Name == "item");
                        MethodInfo generic = method.MakeGenericMethod(type);
                        generic.Invoke(fi.GetValue(item), new object[] { fi.GetValue(item) });
                    } else {
                        string name = ((System.ComponentModel.DescriptionAttribute)attributes[0]).Description;
                        query.Append("[" + name + "] = ");
                        value = SQL.SQLValue(fi.GetValue(item));
                        query.Append(value + ",");
                        // With filterobj "Bo", and Name and Nick both "Bo", this gives WHERE
                        // [Name] = 'Bo' AND [Nick] = 'Bo'. object.Equals is used, so a boxed int 5
                        // matches an int field but not a long one.
                        if (Equals(fi.GetValue(item), filterobj)) filter.Append((filter.Length > "WHERE ".Length ? " AND " : "") + "[" + name + "] = " + value);
                    }
                }
            });  
            query.Replace(",", " ", query.Length - 1, 1);
            query.Append(filter);
            DB.Execute(query.ToString());
        }
        #endregion
        #region Delete
        /// <summary>
        /// Each non-null referenced object is passed to the first public method named Delete before
        /// this item's own row is removed by its ID.
        /// </summary>
        public static void Delete<T>(this T item) {
            StringBuilder query = new StringBuilder("DELETE FROM [");
            query.Append(HLP.GetTableName<T>());
            query.Append("] ");
            item.GetType().GetFields().ToList().ForEach(fi => {
                object[] attributes = fi.GetCustomAttributes(true);
                if (attributes.Length > 0 & attributes.Length < 2) {
                    Type type = HLP.GetType(fi);
                    if (SQL.CheckType(type)) {
                        if (fi.GetValue(item) == null) return;
                        MethodInfo method = typeof(SQL).GetMethods().First(mi => mi.Name == "Delete");
                        MethodInfo generic = method.MakeGenericMethod(type);
                        generic.Invoke(fi.GetValue(item), new object[] { fi.GetValue(item) });
                    }
                }
            });
            // The statement ends up as DELETE FROM [T] WHERE [ID]=5.
            string filter = "WHERE [ID]=" + item.GetIDValue();
            query.Replace(",", " ", query.Length - 1, 1);
            query.Append(filter);
            DB.Execute(query.ToString());
        }
        public static void Delete<T>(this List<T> list) { list.ForEach(item => item.Delete()); }
        #endregion

        #region Select
        public static List<T> SelectAll<T>() {
            DataTable dt = DB.Select("SELECT * FROM [" + HLP.GetTableName<T>() + "]");
            return dt.Select<T>();
        }
        public static List<T> SelectWhere<T>(object filter, object value) {
            // The filter is placed as raw text before the value literal, so it must carry the
            // column and operator: ("ID=", 5) gives WHERE ID= 5.
            DataTable dt = DB.Select(string.Format("SELECT * FROM [{0}] WHERE {1} {2}", HLP.GetTableName<T>(), filter, SQLValue(value)));
            return dt.Select<T>();
        }
        public static T SelectSingleWhere<T>(object filter, object value) {
            DataTable dt = DB.Select(string.Format("SELECT * FROM [{0}] WHERE {1} {2}", HLP.GetTableName<T>(), filter, SQLValue(value)));
            // Index 0 throws when no row matches.
            return dt.Select<T>()[0];
        }
        public static List<T> Select<T>(this DataTable dt) {
            List<T> objects = new List<T>(); // Definerer en list som at indholde mange items objecter.
            dt.AsEnumerable().ToList().ForEach(row => {
                // T must have a public parameterless constructor for Activator to build it.
                T item = Activator.CreateInstance<T>();
                item.SelectValues(row);
                objects.Add(item);

            });
            return objects; // returner listen med alle obkecterne.
        }
        /// <summary>
        /// Fills every field that carries an attribute, the key field included, from the column
        /// named by GetDescription.
        /// </summary>
        public static void SelectValues(this object value, DataRow row) {
            value.GetType().GetFields().ToList().ForEach(fi => {
                object[] attributes = fi.GetCustomAttributes(true);
                if (attributes.Length > 0) {
                    string name = fi.GetDescription();
                    if (fi.FieldType.IsGenericType && fi.FieldType.GetGenericTypeDefinition() == typeof(Nullable<>))
                        fi.SetValue(value, row[name].Parse(Nullable.GetUnderlyingType(fi.FieldType)) );
                    else {
                        if (SQL.CheckType(fi.FieldType)) {  // er det class
                            string identifier = ((System.ComponentModel.DescriptionAttribute)fi.GetCustomAttributes(true)[0]).Description + "ID";
                            // A DBNull ID turns into an empty string and leaves the reference
                            // null. Otherwise the referenced object is loaded by its own query,
                            // recursively. The string ID is quoted by SQLValue, as in WHERE ID=
                            // '7'.
                            string id = row[identifier].ToString();
                            MethodInfo method = typeof(SQL).GetMethod("SelectSingleWhere");
                            MethodInfo generic = method.MakeGenericMethod(fi.FieldType);
                            object result = id == "" ? null : generic.Invoke(null, new object[] { "ID=", id });
                            fi.SetValue(value, result);
                        } else {
                            fi.SetValue(value, row[name].Parse(fi.FieldType)); 
                        }
                    }
                }
            });


        }
        #endregion
        #region Definition
        public static void DeleteTable<T>() {
            // ] is doubled for the bracketed name, then ' is doubled for the N'' literal inside
            // OBJECT_ID. Type U limits the check to user tables, so DROP runs only when such a
            // table exists.
            string name = "[" + HLP.GetTableName<T>().Replace("]", "]]") + "]";
            string query = String.Format(@"IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'{0}') AND type in (N'U'))
                DROP TABLE {1}", name.Replace("'", "''"), name);
            DB.Execute(query);
        }
        #region Help
        /// <summary>
        /// Tables for referenced classes are created by a recursive call before this table's own
        /// CREATE runs.
        /// </summary>
        public static void CreateDefinition<T>() {
            StringBuilder query = new StringBuilder("CREATE TABLE [");
            query.Append(HLP.GetTableName<T>());
            query.Append("] (");
            T item = Activator.CreateInstance<T>();
          
            item.GetType().GetFields().ToList().ForEach(fi => {
                object[] attributes = fi.GetCustomAttributes(true);
                if (attributes.Length > 0) {
                    string name = fi.GetDescription(); //DescriptionAttribute
                    query.Append("[" + name + "]");
                    Type type = HLP.GetType(fi);
                    if (SQL.CheckType(type)) {
                        MethodInfo method = typeof(SQL).GetMethod("CreateDefinition");
                        MethodInfo generic = method.MakeGenericMethod(type);
                        generic.Invoke(null, null);
                        // Inserts ID before the closing bracket, turning [Owner] into [OwnerID],
                        // and the next append gives [OwnerID][int],.
                        query.Insert(query.Length - 1, "ID");
                        query.Append("[int],");
                    } else {
                        string sqltype = string.Empty;
                        if (type == typeof(int) || type.IsEnum) {
                            sqltype = " int";
                            // A second attribute marks the key column, the same field that Add and
                            // Update leave out.
                            if (attributes.Length > 1) sqltype = " int PRIMARY KEY IDENTITY(1,1)";
                        } else if (type == typeof(string)) { sqltype = " nvarchar(255)"; }
                        else if (type == typeof(DateTime)) { sqltype = " date"; }
                        else if (type == typeof(bool)) { sqltype = " bit"; }
                        else if (type == typeof(float)) { sqltype = " float"; }
                        else if (type == typeof(Bitmap)) sqltype = " varbinary(MAX)";
                        else if (type == typeof(byte[])) sqltype = " varbinary(MAX)";
                        // Nullable<T> fields become NULL columns and all other scalar fields NOT
                        // NULL.
                        if (fi.FieldType.IsGenericType && fi.FieldType.GetGenericTypeDefinition() == typeof(Nullable<>)) {
                            query.Append(sqltype + " NULL,");
                        } else {
                            query.Append(sqltype + " NOT NULL,");
                        }
                    }
                }
            });
            // The final comma becomes the closing parenthesis.
            query.Replace(",", ")", query.Length - 1, 1);          
            DB.Execute(query.ToString());
        }
        #endregion
        #endregion
    }
}
