// The tokens of a TDS reply of the SQL Server stand-in, as Mono's SqlClient reads them.
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace SqlServer
{
    public class Reply
    {
        readonly MemoryStream buffer = new MemoryStream();
        readonly BinaryWriter writer;

        public Reply() { writer = new BinaryWriter(buffer); }

        public byte[] ToArray() { return buffer.ToArray(); }

        public Reply Bytes(params byte[] bytes) { writer.Write(bytes); return this; }

        public Reply UInt16(int value) { writer.Write((ushort)value); return this; }

        /// <summary>A string with its length in characters as one byte, or as two when wide.</summary>
        Reply Text(string text, bool wide = false)
        {
            if (wide) writer.Write((ushort)text.Length); else writer.Write((byte)text.Length);
            writer.Write(Encoding.Unicode.GetBytes(text));
            return this;
        }

        /// <summary>True once a result set has been written since the last DONE.</summary>
        public bool HasResult { get; private set; }

        /// <summary>SqlClient takes the count as rows affected only when the command is not a SELECT (0xC1).</summary>
        public Reply Done(ushort status, long count, bool select = false)
        {
            writer.Write((byte)0xFD);
            writer.Write(status);
            writer.Write((ushort)(select ? 0xC1 : 0));
            writer.Write(count);
            HasResult = false;
            return this;
        }

        public Reply Error(int number, string message)
        {
            writer.Write((byte)0xAA);
            writer.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + 18 + 1 + 4));
            writer.Write(number);
            Bytes(1, 16).Text(message, true).Text("SqlServer").Text("");
            writer.Write(1);
            return this;
        }

        public Reply Columns(string[] names, string[] kinds)
        {
            HasResult = true;
            writer.Write((byte)0x81);
            writer.Write((ushort)names.Length);
            for (int i = 0; i < names.Length; i++)
            {
                writer.Write(0);
                writer.Write((ushort)0x0009);
                switch (kinds[i])
                {
                    case "int": Bytes(0x26, 4); break;
                    case "bit": Bytes(0x68, 1); break;
                    case "float": Bytes(0x6D, 8); break;
                    case "date": Bytes(0x28); break;
                    case "varbinary": Bytes(0xA5, 0xFF, 0xFF); break;
                    // Every other kind, text included, is sent as one nvarchar type with a fixed
                    // maximum length, whatever length the column was declared with.
                    default: Bytes(0xE7).UInt16(8000).Bytes(0x09, 0x04, 0xD0, 0x00, 0x34); break;
                }
                Text(names[i]);
            }
            return this;
        }

        public Reply Row(object[] values, string[] kinds)
        {
            writer.Write((byte)0xD1);
            for (int i = 0; i < values.Length; i++)
            {
                object value = values[i];
                bool isNull = value is DBNull;
                switch (kinds[i])
                {
                    case "int": if (isNull) Bytes(0); else { Bytes(4); writer.Write(Convert.ToInt32(value)); } break;
                    case "bit": if (isNull) Bytes(0); else Bytes(1, (byte)(Convert.ToBoolean(value) ? 1 : 0)); break;
                    case "float": if (isNull) Bytes(0); else { Bytes(8); writer.Write(Convert.ToDouble(value)); } break;
                    case "date":
                        if (isNull) Bytes(0);
                        else
                        {
                            int days = (Convert.ToDateTime(value, CultureInfo.InvariantCulture) - DateTime.MinValue).Days;
                            Bytes(3, (byte)days, (byte)(days >> 8), (byte)(days >> 16));
                        }
                        break;
                    case "varbinary":
                        if (isNull) { writer.Write(ulong.MaxValue); break; }
                        byte[] bytes = (byte[])value;
                        writer.Write((ulong)bytes.Length);
                        if (bytes.Length > 0) { writer.Write(bytes.Length); writer.Write(bytes); }
                        writer.Write(0);
                        break;
                    default:
                        if (isNull) UInt16(0xFFFF);
                        else
                        {
                            byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                            UInt16(text.Length).Bytes(text);
                        }
                        break;
                }
            }
            return this;
        }
    }
}
