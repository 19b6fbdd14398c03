using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.Office.Interop.Access.Dao;
using System.Linq.Expressions;
using Helpers;
using System.Drawing;

namespace ACCESSDAL
{

    public static class EACCESS
    {
        #region Metodi
        #region DdlSql
        /// <summary>
        /// Drops the table mapped to T. Tables of nested types are left in place.
        /// </summary>
        public static void DeleteTable<T>(this ACCESS access)
        {
            access.OpenEngine();
            access.db.TableDefs.Delete(HLP.GetTableName<T>());
            access.db.Close();
        }
        /// <summary>
        /// True for types stored as a row of their own table and linked by an "ID" column. string,
        /// Bitmap and byte arrays are classes too, but they are stored inline.
        /// </summary>
        private static Boolean CheckType(Type type)
        {
            return type.IsClass && type != typeof(string) && type != typeof(Bitmap) && type != typeof(Byte[]);
        }
        /// <summary>
        /// Gives the DataTable column type for a result column. Any name containing "ID" is taken
        /// as Int32, which covers keys, ParentID and link columns. Bitmap fields are read back as
        /// raw bytes.
        /// </summary>
        private static Type RetrieveType<T>(String description)
        {
            if (description.Contains("ID"))
                return typeof(Int32);
            T dummy = Activator.CreateInstance<T>();
            // Throws if no field of T has this description.
            FieldInfo fi = dummy.GetType().GetFields().ToList().First(x => x.GetDescription() == description);
            Type type = HLP.GetType(fi);
            if (type.Name == "Bitmap")
                return typeof(Byte[]);
            return type;
        }

        public static void CreateDefinition<T>(this ACCESS access)
        {
            access.db = access.engine.OpenDatabase(access.Path + @"\" + access.Name + ".mdb", Missing.Value, Missing.Value, Missing.Value);
            TableDef table = access.db.CreateTableDef(HLP.GetTableName<T>(), Missing.Value, Missing.Value, Missing.Value);

            T dummy = Activator.CreateInstance<T>();

            List<Field> fields = new List<Field>();
            Field field = new Field();

            // Each field needs a Description attribute to become a column. A field whose type is a
            // class other than string, Bitmap or a byte array gets its own table, built recursively, and this
            // table holds only a long column named Description + "ID" pointing at it. A nested table
            // that exists already, as for a second field of the same type, is linked as it is.
            typeof(T).GetFields().ToList().ForEach(fi =>
            {
                Object[] attrs = fi.GetCustomAttributes(true);
                if (attrs.Length > 0)
                {
                    String name = fi.GetDescription();
                    Type type = HLP.GetType(fi);
                    if (CheckType(type))
                    {                        
                        // The recursive call opens and closes the same database file itself, so
                        // this handle is closed first and reopened after the nested table has been
                        // appended.
                        Object nested = typeof(HLP).GetMethod("GetTableName").MakeGenericMethod(type).Invoke(null, null);
                        Boolean exists = access.db.TableDefs.Cast<TableDef>().Any(t => t.Name.Equals(nested));
                        access.db.Close();
                        MethodInfo mi = typeof(EACCESS).GetMethod("CreateDefinition");
                        MethodInfo gmi = mi.MakeGenericMethod(type);
                        if (!exists) gmi.Invoke(null, new object[] { access });
                        access.db = access.engine.OpenDatabase(access.Path + @"\" + access.Name + ".mdb", Missing.Value, Missing.Value, Missing.Value);
                        field = table.CreateField(fi.GetDescription() + "ID", DataTypeEnum.dbLong);
                        fields.Add(field);
                        field = new Field();
                    }
                    else
                    {
                        if (type == typeof(int) || type.IsEnum)
                        {
                            field = table.CreateField(fi.GetDescription(), DataTypeEnum.dbLong);

                            // A second attribute marks the key field: 16 is DAO's auto-increment
                            // flag and 1 its fixed-size flag, so that column is filled by the
                            // engine.
                            if (attrs.Length > 1)
                                field.Attributes = 1 | 16;
                        }
                        if (type == typeof(string))
                            field = table.CreateField(fi.GetDescription(), DataTypeEnum.dbText);
                        if (type == typeof(DateTime))
                            field = table.CreateField(fi.GetDescription(), DataTypeEnum.dbDate);
                        if (type == typeof(bool))
                            field = table.CreateField(fi.GetDescription(), DataTypeEnum.dbBoolean);
                        if (type == typeof(float))
                            field = table.CreateField(fi.GetDescription(), DataTypeEnum.dbSingle);
                        if (type == typeof(Bitmap))
                            field = table.CreateField(fi.GetDescription(), DataTypeEnum.dbLongBinary);
                        if (type == typeof(Byte[]))
                            field = table.CreateField(fi.GetDescription(), DataTypeEnum.dbLongBinary);


                        // Only Nullable<T> fields may be left empty. Every other column is
                        // Required, so inserting null into it fails in the engine.
                        if (fi.FieldType.IsGenericType && fi.FieldType.GetGenericTypeDefinition() == typeof(Nullable<>))
                            field.Required = false;
                        else
                            field.Required = true;

                        // If the type matched none of the checks above, the Field added here is a
                        // fresh empty one.
                        fields.Add(field);
                        field = new Field();
                    }
                }
            });

            // Columns are appended in reverse of field declaration order.
            fields.Reverse();
            fields.ForEach(f => table.Fields.Append(f));

            access.db.TableDefs.Append(table);
            access.db.Close();
        }
        #endregion

        #region DmlSql
        #region Insert
        public static void Add<T>(this ACCESS access, List<T> list)
        {
            list.ForEach(item => EACCESS.Add(access, item));
        }

        /// <summary>Genera una query di INSERT a partire da una classe.
        /// La generazione é in base agli attributi delle proprietá della classe.</summary>
        /// <typeparam name="T"></typeparam>
        public static void Add<T>(this ACCESS access, T item)
        {
            StringBuilder query = new StringBuilder("INSERT INTO [");
            query.Append(HLP.GetTableName<T>());
            query.Append("] (");

            List<FieldInfo> Fields = item.GetType().GetFields().ToList();

            // Inserisco tutte le proprietá nella query di insert
            Fields.ForEach(fi =>
            {
                Object[] attrs = fi.GetCustomAttributes(true);
                // Only fields with exactly one attribute are written. The auto-increment key
                // carries two, so the engine assigns it.
                if (attrs.Length > 0 && attrs.Length < 2)
                {
                    String name = ((System.ComponentModel.DescriptionAttribute)attrs[0]).Description;
                    Type type = HLP.GetType(fi);

                    if (CheckType(type))
                        query.Append("[" + name + "ID],");
                    else
                        query.Append("[" + name + "],");
                }
            });
            // Turns the trailing comma into the VALUES opener, e.g. "INSERT INTO [T] ([A],[B],"
            // becomes "INSERT INTO [T] ([A],[B]) VALUES (".
            query.Replace(",", ") VALUES (", query.Length - 1, 1);

            // Genero i relativi values
            Object value = null;
            StringBuilder values = new StringBuilder();
            // Nested objects are inserted first so their new IDs are set before GetIDValue reads
            // them below. Only described fields that hold an object are inserted; an empty one is
            // linked as null.
            Fields.ForEach(fi =>
            {
                Type type = HLP.GetType(fi);
                if (CheckType(type) && fi.GetCustomAttributes(true).Length > 0 && fi.GetValue(item) != null)
                {
                    // The overload is chosen by its parameter names; the List overload names its
                    // second parameter "list", so only the single-item version matches.
                    MethodInfo mi = typeof(EACCESS).GetMethods().First(m => m.Name == "Add" && m.GetParameters()[0].Name == "access" && m.GetParameters()[1].Name == "item");
                    MethodInfo gmi = mi.MakeGenericMethod(type);
                    gmi.Invoke(null, new object[] { access, fi.GetValue(item) });
                }
            });

            Fields.ForEach(fi =>
            {
                Object[] attrs = fi.GetCustomAttributes(true);
                if (attrs.Length > 0 && attrs.Length < 2)
                {
                    Type type = HLP.GetType(fi);

                    if (CheckType(type) && fi.GetValue(item) != null)
                        value = fi.GetValue(item).GetIDValue();
                    else
                        value = fi.GetValue(item).ACCESSValue();

                    values.Append(value + ",");
                }
            });
            // Closes the value list, e.g. "1,'x'," becomes "1,'x')".
            values.Replace(",", ")", values.Length - 1, 1);

            // Esecuzione
            access.OpenEngine();
            try
            {
                access.db.Execute(query + values.ToString(), Missing.Value);
                // The new key is taken as the highest ID in the table, which assumes no other
                // insert into it runs in between.
                Recordset ret = access.db.OpenRecordset("SELECT MAX(ID) FROM [" + HLP.GetTableName<T>() + "]", RecordsetTypeEnum.dbOpenDynaset, 0, LockTypeEnum.dbOptimistic);
                Int32 id = Int32.Parse(ret.Fields[0].Value.ToString());
                HLP.SetIDValue(item, id);
                access.db.Close();
            }
            catch { access.db.Close(); throw; }
        }

        /// <summary>Genera una query di INSERT a partire da una classe.
        /// La query generata contiene il riferimento ad un record padre.
        /// Il record padre é una classe che serializza una tabella del database.</summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="P"></typeparam>
        public static void AddChild<T, P>(this ACCESS access, T item, P parent)
        {
            // Copies the parent's ID into the child's ParentID before the column list is built, so
            // it is inserted with the row. Both types must have public fields with exactly these
            // names.
            item.GetType().GetField("ParentID").SetValue(item, parent.GetType().GetField("ID").GetValue(parent));
            StringBuilder query = new StringBuilder("INSERT INTO [");
            query.Append(HLP.GetTableName<T>());
            query.Append("] (");

            List<FieldInfo> Fields = item.GetType().GetFields().ToList();

            // Inserisco tutte le proprietá nella query di insert
            Fields.ForEach(fi =>
            {
                Object[] attrs = fi.GetCustomAttributes(true);
                if (attrs.Length > 0 && attrs.Length < 2)
                {
                    String name = ((System.ComponentModel.DescriptionAttribute)attrs[0]).Description;
                    Type type = HLP.GetType(fi);

                    if (CheckType(type))
                        query.Append("[" + name + "ID],");
                    else
                        query.Append("[" + name + "],");
                }
            });
            query.Replace(",", ") VALUES (", query.Length - 1, 1);

            // Genero i relativi values
            Object value = null;
            StringBuilder values = new StringBuilder();
            Fields.ForEach(fi =>
            {
                Type type = HLP.GetType(fi);
                if (CheckType(type) && fi.GetCustomAttributes(true).Length > 0 && fi.GetValue(item) != null)
                {
                    MethodInfo mi = typeof(EACCESS).GetMethods().First(m => m.Name == "Add" && m.GetParameters()[0].Name == "access" && m.GetParameters()[1].Name == "item");
                    MethodInfo gmi = mi.MakeGenericMethod(type);
                    gmi.Invoke(null, new object[] { access, fi.GetValue(item) });
                }
            });

            Fields.ForEach(fi =>
            {
                Object[] attrs = fi.GetCustomAttributes(true);
                if (attrs.Length > 0 && attrs.Length < 2)
                {
                    Type type = HLP.GetType(fi);

                    if (CheckType(type) && fi.GetValue(item) != null)
                        value = fi.GetValue(item).GetIDValue();
                    else
                        value = fi.GetValue(item).ACCESSValue();

                    values.Append(value + ",");
                }
            });
            values.Replace(",", ")", values.Length - 1, 1);

            // Esecuzione
            access.OpenEngine();
            try
            {
                access.db.Execute(query + values.ToString(), Missing.Value);
                Recordset ret = access.db.OpenRecordset("SELECT MAX(ID) FROM [" + HLP.GetTableName<T>() + "]", RecordsetTypeEnum.dbOpenDynaset, 0, LockTypeEnum.dbOptimistic);
                Int32 id = Int32.Parse(ret.Fields[0].Value.ToString());
                HLP.SetIDValue(item, id);
                access.db.Close();
            }
            catch { access.db.Close(); throw; }

        }
        #endregion

        #region Query
        /// <summary>
        /// Formats a value as an Access SQL literal. null becomes the keyword null. Strings are
        /// quoted, with inner quotes doubled, so O'Neil becomes 'O''Neil'. Enums become their
        /// integer value. Dates become quoted as year-month-day and time, whatever the culture.
        /// </summary>
        private static Object ACCESSValue(this Object source)
        {
            if (source == null)
                return "null";
            Type type = source.GetType();
            if (type == typeof(Int32))
                return source.ToString();
            if (type == typeof(String))
                return "'" + source.ToString().Replace("'", "''") + "'";
            if (type.IsEnum)
                return HLP.Parse(source, typeof(Int32)).ToString();
            if (type == typeof(DateTime))
                return "'" + ((DateTime)source).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
            if (type == typeof(Boolean))
                return source.ToString();
            // Every digit that the float holds, with a dot separator whatever the culture.
            if (type == typeof(float))
                return ((float)source).ToString("R", CultureInfo.InvariantCulture);
            // Images are stored as PNG bytes written as a hex literal, "0x" followed by two digits
            // per byte; byte arrays as they are.
            if (type == typeof(Bitmap))
            {
                MemoryStream ms = new MemoryStream();
                ((Bitmap)source).Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                return "0x" + BitConverter.ToString(ms.ToArray()).Replace("-", "");
            }
            if (type == typeof(Byte[]))
                return "0x" + BitConverter.ToString((Byte[])source).Replace("-", "");
            return source.ToString();

        }        

        /// <summary>Genera una query di Select a partire da una classe.
        /// La generazione é in base alla Descrizione degli attributi della classe.
        /// Se la classe ha una proprietá non base, viene eseguita una query non complessa. E' possibile effettuare piú query di select per piú oggetti linkati.</summary>
        /// <typeparam name="T"></typeparam>
        public static List<T> SelectAll<T>(this ACCESS access)
        {
            return access.Select<T>("SELECT * FROM [" + HLP.GetTableName<T>() + "] ORDER BY ID");
        }

        /// <summary>
        /// filter must carry its own operator, as in "ID=", because the value is appended directly
        /// after it.
        /// </summary>
        public static List<T> SelectWhere<T>(this ACCESS access, Object filter, Object value)
        {
            return access.Select<T>(string.Format("SELECT * FROM [{0}] WHERE {1} {2}", HLP.GetTableName<T>(), filter, value.ACCESSValue()));
        }

        public static T SelectSingleWhere<T>(this ACCESS access, Object filter, Object value)
        {
            var result = access.Select<T>(string.Format("SELECT * FROM [{0}] WHERE {1} {2}", HLP.GetTableName<T>(), filter, value.ACCESSValue()));
            // Throws when nothing matches. When there are several matches, only the first is
            // returned.
            return result[0];
        }

        public static List<C> SelectChilds<C, P>(this ACCESS access, P parent)
        {
            return access.Select<C>("SELECT * FROM [" + HLP.GetTableName<C>() + "] WHERE ParentID=" + parent.GetType().GetField("ID").GetValue(parent) + " ORDER BY ID");
        }
        #endregion

        #region Meta
        /// <summary>
        /// Opens the engine but does not close it here.
        /// </summary>
        private static List<T> Select<T>(this ACCESS access, String query)
        {
            access.OpenEngine();
            Recordset ret = access.db.OpenRecordset(query, RecordsetTypeEnum.dbOpenDynaset, 0, LockTypeEnum.dbOptimistic);
            return access.Select<T>(GetDataTable<T>(ret));
        }
        public static List<T> Select<T>(this ACCESS access, DataTable dt)
        {
            List<T> objects = new List<T>();
            dt.AsEnumerable().ToList().ForEach(row =>
            {
                T item = Activator.CreateInstance<T>();
                SelectValues(access, item, row);
                objects.Add(item);
            });
            return objects;
        }
        /// <summary>
        /// Fills each described field of value from the row by its Description. Nullable fields are
        /// parsed to their underlying type.
        /// </summary>
        public static void SelectValues(this ACCESS access, Object value, DataRow row)
        {
            value.GetType().GetFields().ToList().ForEach(fi =>
            {

            Object[] attrs = fi.GetCustomAttributes(true);
            if (attrs.Length > 0)
            {
                String name = fi.GetDescription();

                if (fi.FieldType.IsGenericType && fi.FieldType.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    fi.SetValue(value, HLP.Parse(row[name], Nullable.GetUnderlyingType(fi.FieldType)));
                }
                else
                {
                    // A nested object is loaded with a further query on its own table, using the
                    // Description + "ID" column of this row, or stays null where that is empty. Each
                    // such field costs one extra round trip per row.
                    if (CheckType(fi.FieldType))
                    {
                        // subselect
                        String identifier = ((System.ComponentModel.DescriptionAttribute)fi.GetCustomAttributes(true)[0]).Description + "ID";
                        Object v = row[identifier];
                        MethodInfo mi = typeof(EACCESS).GetMethod("SelectSingleWhere");
                        MethodInfo gmi = mi.MakeGenericMethod(fi.FieldType);
                        Object result = v is DBNull ? null : gmi.Invoke(access, new object[] { access, "ID=", v });
                        fi.SetValue(value, result);
                    }
                    else
                        fi.SetValue(value, HLP.Parse(row[name], fi.FieldType));
                }
            }
            });
        }
        /// <summary>
        /// GetRows is called with a growing count of 1, 2, 3 and so on until EOF, e.g. 6 records
        /// arrive as chunks of 1, 2 and 3. Each chunk is indexed [field, record], so the loops
        /// below transpose it into one object[] per record.
        /// </summary>
        private static DataTable GetDataTable<T>(Recordset ret)
        {
            List<Object[,]> chunks = new List<Object[,]>();
            int i = 0, j = 0;
            while (!ret.EOF)
                chunks.Add((Object[,])ret.GetRows(i = i + 1));

            var rows = new List<object[]>();
            chunks.ForEach(chunk =>
            {
                for (j = 0; j < chunk.GetLength(1); j++)
                {
                    var row = new List<object>();
                    for (i = 0; i < chunk.GetLength(0); i++)
                    {
                        row.Add(chunk[i, j]);

                    }
                    rows.Add(row.ToArray());
                }
            });

            var dt = new DataTable();
            // Column types come from T's fields through RetrieveType, so every result column must
            // match a field description or contain "ID".
            for (j = 0; j < ret.Fields.Count; ++j)
            {
                var type = RetrieveType<T>(ret.Fields[j].Name);
                dt.Columns.Add(new DataColumn(ret.Fields[j].Name, type));
            }

            rows.ForEach(r => dt.Rows.Add(r));
            return dt;
        }

        /// <summary>Genera una query di Update a partire da una classe.
        /// La generazione é in base agli attributi delle proprietá della classe.</summary>
        /// <typeparam name="T"></typeparam>
        public static void Update<T>(this ACCESS access, List<T> list)
        {
            list.ForEach(item => EACCESS.Update(access, item));
        }
        public static void Update<T>(this ACCESS access, T item)
        {
            StringBuilder query = new StringBuilder("UPDATE [");
            query.Append(HLP.GetTableName<T>());
            query.Append("] SET ");

            Object value = null;
            item.GetType().GetFields().ToList().ForEach(fi =>
            {
                Object[] attrs = fi.GetCustomAttributes(true);
                // Only single-attribute fields are set, so the key column is never assigned here.
                if (attrs.Length > 0 && attrs.Length < 2)
                {
                    Type type = HLP.GetType(fi);

                    // A nested object gets its own UPDATE by its own ID; the link column in this
                    // row is not rewritten, and an empty field is passed over.
                    if (CheckType(type))
                    {
                        if (fi.GetValue(item) == null) return;
                        MethodInfo mi = typeof(EACCESS).GetMethods().First(m => m.Name == "Update" && m.GetParameters()[1].Name == "item");
                        MethodInfo gmi = mi.MakeGenericMethod(type);
                        gmi.Invoke(access, new object[] { access, fi.GetValue(item) });
                    }
                    else
                    {
                        String name = ((System.ComponentModel.DescriptionAttribute)attrs[0]).Description;
                        query.Append("[" + name + "] = ");
                        value = fi.GetValue(item).ACCESSValue();
                        query.Append(value + ",");
                    }
                }
            });
            String filter = "WHERE [ID]=" + HLP.GetIDValue(item);
            // Swaps the trailing comma for a space before the WHERE clause.
            query.Replace(",", " ", query.Length - 1, 1);
            query.Append(filter);

            // Esecuzione
            access.OpenEngine();
            access.db.Execute(query.ToString(), Missing.Value);
            access.db.Close();
        }
        public static void UpdateBy<T>(this ACCESS access, T item, Object filterobj)
        {
            StringBuilder query = new StringBuilder("UPDATE [");
            query.Append(HLP.GetTableName<T>());
            query.Append("] SET ");

            Object value = null;
            StringBuilder filter = new StringBuilder("WHERE ");
            item.GetType().GetFields().ToList().ForEach(fi =>
            {
                Object[] attrs = fi.GetCustomAttributes(true);
                if (attrs.Length > 0 && attrs.Length < 2)
                {
                    Type type = HLP.GetType(fi);

                    if (CheckType(type))
                    {
                        if (fi.GetValue(item) == null) return;
                        MethodInfo mi = typeof(EACCESS).GetMethods().First(m => m.Name == "Update" && m.GetParameters()[1].Name == "item");
                        MethodInfo gmi = mi.MakeGenericMethod(type);
                        gmi.Invoke(access, new object[] { access, fi.GetValue(item) });
                    }
                    else
                    {
                        String name = ((System.ComponentModel.DescriptionAttribute)attrs[0]).Description;
                        query.Append("[" + name + "] = ");
                        value = fi.GetValue(item).ACCESSValue();
                        query.Append(value + ",");
                        // A column joins the WHERE clause, with AND, when its value equals filterobj.
                        if (Equals(fi.GetValue(item), filterobj))
                            filter.Append((filter.Length > "WHERE ".Length ? " AND " : "") + "[" + name + "] = " + value);
                    }
                }
            });
            query.Replace(",", " ", query.Length - 1, 1);
            query.Append(filter);

            // Esecuzione
            access.OpenEngine();
            access.db.Execute(query.ToString(), Missing.Value);
            access.db.Close();
        }
        #endregion


        #region Delete
        public static void Delete<T>(this ACCESS access, T item)
        {
            StringBuilder query = new StringBuilder("DELETE FROM [");
            query.Append(HLP.GetTableName<T>());
            query.Append("] ");

            item.GetType().GetFields().ToList().ForEach(fi =>
            {
                Object[] attrs = fi.GetCustomAttributes(true);
                if (attrs.Length > 0 && attrs.Length < 2)
                {
                    Type type = HLP.GetType(fi);

                    // Nested objects are deleted before the owning row. Their own nested objects
                    // are handled the same way through recursion; an empty field is passed over.
                    if (CheckType(type))
                    {
                        if (fi.GetValue(item) == null) return;
                        MethodInfo mi = typeof(EACCESS).GetMethods().First(m => m.Name == "Delete");
                        MethodInfo gmi = mi.MakeGenericMethod(type);
                        gmi.Invoke(access, new object[] { access, fi.GetValue(item) });
                    }
                }
            });
            String filter = "WHERE [ID]=" + HLP.GetIDValue(item);
            query.Replace(",", " ", query.Length - 1, 1);
            query.Append(filter);

            // Esecuzione
            access.OpenEngine();
            access.db.Execute(query.ToString(), Missing.Value);
            access.db.Close();
        }
        public static void Delete<T>(this ACCESS access, List<T> list)
        {
            list.ForEach(item => EACCESS.Delete(access, item));
        }
        #endregion
        #endregion
        #endregion
    }
}
