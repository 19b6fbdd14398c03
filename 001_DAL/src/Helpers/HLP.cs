/*
 * Converts raw values to target types and reads or writes object fields by reflection. Parse turns
 * null and DBNull into null and byte arrays into images. The ID helpers use a public field named
 * "ID". The description helpers read DescriptionAttribute text from fields and types.
 */
using System;
using System.Reflection;
using System.ComponentModel;

namespace Helpers
{
    public static class HLP 
    {
       

        /// <summary>
        /// Any exception during conversion gives null. Example: "12" with typeof(int) goes through
        /// Convert.ChangeType and gives 12.
        /// </summary>
        public static object Parse(this object value, Type type)
        {

            if (value == null) return null;
            if (value.GetType() == typeof (System.DBNull)) return null;
            try
            {
                if (!type.IsEnum && type != typeof(System.Drawing.Bitmap)) return Convert.ChangeType(value, type);
                // Recuepro image da bdd
                if (type == typeof(System.Drawing.Bitmap) && value.GetType() != typeof(System.Drawing.Bitmap))
                {
                    // A value that is not a byte array makes the stream constructor throw, so the
                    // result is null. The stream is kept open because an image from FromStream
                    // needs it for its lifetime.
                    System.IO.MemoryStream ms = new System.IO.MemoryStream(value as byte[]);
                    return System.Drawing.Image.FromStream(ms);
                }

                // Enum targets and values that are already Bitmaps come back unchanged.
                return value;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// With several attributes, the first DescriptionAttribute is used; ID has Category and
        /// Description and gives "ID". A lone attribute is cast directly, so it must be a
        /// Description. A field with none throws.
        /// </summary>
        public static string GetDescription(this FieldInfo fi)
        {
            object[] att = fi.GetCustomAttributes(true);
            string returnDescription = string.Empty;
            if (att.Length > 1)
            {
                object[] description = fi.GetCustomAttributes(typeof(DescriptionAttribute), true);
                returnDescription = ((DescriptionAttribute)description[0]).Description;
            }
            else returnDescription = ((DescriptionAttribute)att[0]).Description;

            return returnDescription;

        }

        /// <summary>
        /// The field must be an int, or the cast throws.
        /// </summary>
        public static int GetIDValue<T>(this T item)
        {
            return (int)item.GetType().GetField("ID").GetValue(item);
        }

        public static Type GetType(FieldInfo fi)
        {
            // Same unwrapping as GetRealType, but starting from a field: int? becomes int.
            if (fi.FieldType.IsGenericType && fi.FieldType.GetGenericTypeDefinition() == typeof(Nullable<>))
                return Nullable.GetUnderlyingType(fi.FieldType);
            else
                return fi.FieldType;
        
        }

        public static Type GetRealType(this Type ti)
        {
            if (ti.IsGenericType && ti.GetGenericTypeDefinition() == typeof(Nullable<>))
                return Nullable.GetUnderlyingType(ti);
            else
                return ti;
            
        }

        public static void SetIDValue<T>(this T item, int value)
        {
           item.GetType().GetField("ID").SetValue(item, value);
        }

        public static string GetTableName<T>()
        {
            // T's first own attribute must be a DescriptionAttribute, or the cast or index throws.
            return ((DescriptionAttribute)typeof (T).GetCustomAttributes(false)[0]).Description;
        }
    }
}
