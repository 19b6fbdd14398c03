/*
 * Copies values between WPF controls and record objects by reflection. Each ControlBind pairs a
 * control, one of its dependency properties and a field path. GetfromMapping creates a new record
 * and writes each control's value into it through SetValue. SetfromMapping reads fields through
 * GetValue and pushes them into the controls, and ClearFormMapping empties the controls. Pictures
 * move between Bitmap and BitmapImage as PNG streams, and each binding runs inside its own try, so
 * one failure does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Windows.Controls;
using System.Reflection;
using System.Windows.Media.Imaging;
using Drawing = System.Drawing;

using Helpers;

namespace WPFHelper
{
    public static class WPFH
    {
        /// <summary>
        /// The bitmap is saved as PNG into a memory stream, and that stream, read from its start,
        /// becomes the image source. The stream stays open, because AsBitmap later reads
        /// StreamSource back.
        /// </summary>
        public static BitmapImage AsBitmapImage(this Drawing.Bitmap bmp)
        {
            System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
            bmp.Save(memoryStream, Drawing.Imaging.ImageFormat.Png);
            memoryStream.Position = 0;
            BitmapImage result = new BitmapImage();
            result.BeginInit();
            result.StreamSource = memoryStream;
            result.EndInit();
            return result;
        }

        /// <summary>
        /// This only works for images made by AsBitmapImage. Any other image source leaves
        /// StreamSource null. The stream is read again from its start.
        /// </summary>
        public static Drawing.Bitmap AsBitmap(this BitmapImage bi) { bi.StreamSource.Position = 0; return new Drawing.Bitmap(bi.StreamSource); }

        public static void CustomAdd(this List<ControlBind> list, object obj, DependencyProperty dp, string value)
        {
            list.Add(new ControlBind() { ctl = obj, prt = dp, val = value });
        }

        public static void SetValue<T>(this T item, string valname, object value)
        {
            FieldInfo fi = null;
            FieldInfo nestedField = null;
            string[] split = valname.Split('.');
            object nested = null;
            if (split.Length < 2)
            {
                // GetField looks up a public field on the runtime type. An unknown name leaves fi
                // null and the next line throws, which the mapping methods catch.
                fi = item.GetType().GetField(split[split.Length - 1]);
                fi.SetValue(item, Helpers.HLP.Parse(value, Helpers.HLP.GetRealType(fi.FieldType)));
            }
            else for (int i = 0; i < split.Length - 1; i++)
                {
                    // The loop reads only split[0] and the last part. For "Address.Street" it
                    // fetches the Address object from item, looks up Street on the Address field's
                    // declared type, and sets the parsed value on that object, so the record's own
                    // Address instance is changed in place.
                    fi = item.GetType().GetField(split[0]);
                    nested = fi.GetValue(item);
                    nestedField = fi.FieldType.GetField(split[split.Length - 1]);
                    nestedField.SetValue(nested, Helpers.HLP.Parse(value, Helpers.HLP.GetRealType(nestedField.FieldType)));
                }
        }

        public static object GetValue<T>(this T item, string valname)
        {
            FieldInfo fi = null;
            FieldInfo nestedField = null;
            object nested = null;
            string[] split = valname.Split('.');
            if (split.Length < 2)
            {
                fi = item.GetType().GetField(split[split.Length - 1]);
                // Unlike SetValue, a missing single field gives null here instead of an exception.
                return (fi != null) ? fi.GetValue(item): null;
            }
            else for (int i = 0; i < split.Length - 1; i++)
                {
                    fi = item.GetType().GetField(split[0]);
                    nested = fi.GetValue(item);
                    nestedField = fi.FieldType.GetField(split[split.Length - 1]);
                }
            return nestedField.GetValue(nested);
        }

        public static T GetfromMapping<T>(this List<ControlBind> mapping)
        {
            // CreateInstance needs a parameterless constructor, so every field the loop fails to
            // set keeps that constructor's value. For User, if writing Age throws, Age stays -1.
            T ret = Activator.CreateInstance<T>();
            mapping.ForEach(cb =>
            {
                try
                {
                    object value = null;
                    // Image bindings are recognised by the property type's name and cast to Image.
                    // Any other control must be a Control; otherwise the cast gives null, the call
                    // throws, and the binding is skipped.
                    if (cb.prt.PropertyType.Name == "ImageSource")
                        value = ((cb.ctl as Image).GetValue(cb.prt) as BitmapImage).AsBitmap();
                    else
                        value = (cb.ctl as Control).GetValue(cb.prt);
                    ret.SetValue(cb.val, value);
                }
                catch { }
            });
            return ret;
        }

        /// <summary>
        /// Pushes item's field values into the controls. Each value is converted to the dependency
        /// property's type, and a null picture empties its image. Any binding that fails is left
        /// as it was.
        /// </summary>
        public static void SetfromMapping<T>(this List<ControlBind> mapping, T item)
        {
            mapping.ForEach(cb =>
            {
                try
                {
                    Type target = HLP.GetRealType(cb.prt.PropertyType);
                    object val = item.GetValue(cb.val);

                    if (cb.prt.PropertyType.Name == "ImageSource")
                        (cb.ctl as Image).SetValue(cb.prt, val == null ? null : (val as Drawing.Bitmap).AsBitmapImage());
                    else
                        (cb.ctl as Control).SetValue(cb.prt, HLP.Parse(val, target));
                }
                catch { }
            });
        }

        public static void ClearFormMapping<T>(this List<ControlBind> mapping)
        {
            mapping.ForEach(cb =>
            {
                try
                {
                    Type target = HLP.GetRealType(cb.prt.PropertyType);
                    // Strings are emptied and images set to null. Any other property gets a fresh
                    // instance of its type, which for a nullable type such as IsChecked's bool? is
                    // null.
                    if (cb.prt.PropertyType == typeof(string))
                        (cb.ctl as Control).SetValue(cb.prt, string.Empty);
                    else if (cb.prt.PropertyType.Name == "ImageSource")
                        (cb.ctl as Image).SetValue(cb.prt, null);
                    else (cb.ctl as Control).SetValue(cb.prt, Activator.CreateInstance(cb.prt.PropertyType));
                }
                catch { }
            });
        }
    }

    /// <summary>
    /// One form binding: ctl is the control, prt is the dependency property read or written on it,
    /// and val is the field path in the record, such as "Address.Street".
    /// </summary>
    public class ControlBind
    {
        public object ctl;
        public DependencyProperty prt;
        public string val;
    }
}
