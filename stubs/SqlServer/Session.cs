// One client connection of the SQL Server stand-in: the TDS messages that Mono's SqlClient sends, and the
// statements of SLQDAL.SQL and DAL.DB run on SQLite.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServer
{
    public class Session
    {
        const string Version = "SQL Server stand-in 1.0 on SQLite (TDS 7.4)";
        const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        const string Name = @"\[((?:[^\]]|\]\])+)\]";

        readonly TcpClient client;
        Stream stream;
        SqliteConnection db;
        string login;
        bool reset;
        object scopeIdentity;

        public Session(TcpClient client) { this.client = client; }

        public void Run()
        {
            try
            {
                using (client)
                {
                    stream = client.GetStream();
                    byte type;
                    byte[] message;
                    while ((message = Read(out type)) != null)
                    {
                        // Only prelogin, login, SQL batch and attention messages get an answer;
                        // any other message type is read and left without a reply.
                        if (type == 0x12) Send(Prelogin());
                        else if (type == 0x10) Send(Login(message));
                        else if (type == 0x01) Send(Batch(message));
                        else if (type == 0x06) Send(new Reply().Done(0x20, 0));
                    }
                }
            }
            catch (IOException) { }
            finally { if (db != null) db.Dispose(); }
        }

        /// <summary>One whole message: its packets' payloads up to the one whose status marks the end.</summary>
        byte[] Read(out byte type)
        {
            MemoryStream payload = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!Fill(header)) return null;
                if (payload.Length == 0) { type = header[0]; reset = (header[1] & 0x08) != 0; }
                byte[] data = new byte[(header[2] << 8 | header[3]) - 8];
                if (!Fill(data)) return null;
                payload.Write(data, 0, data.Length);
            } while ((header[1] & 0x01) == 0);
            return payload.ToArray();
        }

        bool Fill(byte[] buffer)
        {
            for (int done = 0, n; done < buffer.Length; done += n)
                if ((n = stream.Read(buffer, done, buffer.Length - done)) == 0) return false;
            return true;
        }

        void Send(Reply reply)
        {
            byte[] message = reply.ToArray();
            int offset = 0;
            byte id = 1;
            do
            {
                int size = Math.Min(4088, message.Length - offset);
                byte[] packet = new byte[size + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(offset + size >= message.Length ? 0x01 : 0x00);
                packet[2] = (byte)((size + 8) >> 8);
                packet[3] = (byte)(size + 8);
                packet[6] = id++;
                Array.Copy(message, offset, packet, 8, size);
                stream.Write(packet, 0, packet.Length);
                offset += size;
            } while (offset < message.Length);
        }

        /// <summary>VERSION, then ENCRYPTION = not supported, so the client stays on plain TCP.</summary>
        static Reply Prelogin()
        {
            Reply reply = new Reply();
            reply.Bytes(0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 0x02);
            return reply;
        }

        /// <summary>
        /// Only the database name is read from the login message, and the user name and password
        /// are not checked, unlike SQL Server. The reply holds only the login acknowledgement and
        /// DONE, without the environment-change tokens for the database and packet size that SQL
        /// Server sends.
        /// </summary>
        Reply Login(byte[] message)
        {
            string database = Encoding.Unicode.GetString(message, BitConverter.ToUInt16(message, 68), BitConverter.ToUInt16(message, 70) * 2);
            Reply reply = new Reply();
            login = database == "" ? "master" : database;
            if (!Use(login)) return LoginFailed(reply);
            byte[] program = Encoding.Unicode.GetBytes("SqlServer");
            reply.Bytes(0xAD).UInt16(1 + 4 + 1 + program.Length + 4).Bytes(0x01, 0x74, 0, 0, 0x04, (byte)(program.Length / 2));
            reply.Bytes(program).Bytes(1, 0, 0, 0);
            return reply.Done(0, 0);
        }

        Reply LoginFailed(Reply reply)
        {
            return reply.Error(4060, "Cannot open database \"" + login + "\" requested by the login. The login failed.").Done(0x02, 0);
        }

        bool Use(string database)
        {
            string file = null;
            if (!database.Equals("master", StringComparison.OrdinalIgnoreCase) && (file = Program.FileOf(database)) == null) return false;
            if (db != null) db.Dispose();
            db = Program.Open(file);
            return true;
        }

        /// <summary>Each statement of the batch, split at the semicolons outside quotes, answers with its DONE.</summary>
        Reply Batch(byte[] batch)
        {
            int headers = BitConverter.ToInt32(batch, 0);
            string sql = Encoding.Unicode.GetString(batch, headers, batch.Length - headers);
            List<string> statements = Regex.Matches(sql, @"(?:'(?:[^']|'')*'|\[(?:[^\]]|\]\])*\]|[^;'\[])+")
                .Cast<Match>().Select(m => m.Value.Trim()).Where(s => s != "").ToList();
            Reply reply = new Reply();
            scopeIdentity = DBNull.Value;
            // A pooled connection, when reused, goes back to the database of its login.
            if (reset && !Use(login)) return LoginFailed(reply);
            if (statements.Count == 0) return reply.Done(0, 0);
            for (int i = 0; i < statements.Count; i++)
            {
                try
                {
                    long count = Execute(statements[i], reply);
                    reply.Done((ushort)(i < statements.Count - 1 ? 0x11 : 0x10), count, reply.HasResult);
                }
                catch (Exception e)
                {
                    return reply.Error(e is SqlError ? ((SqlError)e).Number : 50000, e.Message).Done(0x02, 0);
                }
            }
            return reply;
        }

        long Execute(string statement, Reply reply)
        {
            Match m;
            // EXEC and ALTER DATABASE statements are accepted and do nothing here, while SQL
            // Server runs them.
            if (Regex.IsMatch(statement, @"^(EXEC|ALTER\s+DATABASE)\b", Options)) return 0;
            if ((m = Regex.Match(statement, @"^USE\s+" + Name + "$", Options)).Success)
            {
                if (!Use(Unquote(m))) throw new SqlError(911, "Database '" + Unquote(m) + "' does not exist.");
                return 0;
            }
            // A CREATE DATABASE without a FILENAME clause does not match here and goes to SQLite
            // as it is, whereas SQL Server would place the files in its default folder.
            if ((m = Regex.Match(statement, @"^CREATE\s+DATABASE\s+" + Name + @".*?FILENAME\s*=\s*'((?:[^']|'')*)'", Options)).Success)
                return CreateDatabase(Unquote(m), m.Groups[2].Value.Replace("''", "'").Replace('\\', '/'));
            if ((m = Regex.Match(statement, @"^DROP\s+DATABASE\s+" + Name + "$", Options)).Success)
                return DropDatabase(Unquote(m));
            if ((m = Regex.Match(statement, @"^IF\s+EXISTS\s*\(.*OBJECT_ID\(N'(?:[^']|'')*'\).*\)\s*DROP\s+TABLE\s+" + Name + "$", Options)).Success)
                statement = "DROP TABLE IF EXISTS [" + Unquote(m) + "]";
            else if (Regex.IsMatch(statement, @"^CREATE\s+TABLE\b", Options))
                statement = Columns(statement);
            else
                statement = Regex.Replace(statement, @"'(?:[^']|'')*'|\b0x([0-9A-Fa-f]+)\b", h => h.Groups[1].Success ? "X'" + h.Groups[1].Value + "'" : h.Value);
            return Run(statement, reply);
        }

        static string Unquote(Match m) { return m.Groups[1].Value.Replace("]]", "]"); }

        /// <summary>Column types become tds_ names that keep SQLite's affinity and tell the type a value goes back as.</summary>
        static string Columns(string statement)
        {
            statement = Regex.Replace(statement, @"\bint\s+PRIMARY\s+KEY\s+IDENTITY\s*\(1,1\)", "INTEGER PRIMARY KEY AUTOINCREMENT", Options);
            // The length in brackets, as in nvarchar(50), is dropped, so SQLite enforces no length
            // limit where SQL Server would.
            return Regex.Replace(statement, @"\]\s*\[?\b(nvarchar|int|date|bit|float|varbinary)\b\]?(\s*\(\w+\))?", "] tds_$1", Options);
        }

        long CreateDatabase(string name, string file)
        {
            if (Program.FileOf(name) != null) throw new SqlError(1801, "Database '" + name + "' already exists.");
            if (File.Exists(file)) throw new SqlError(5170, "Cannot create file '" + file + "' because it already exists.");
            SqliteConnection.CreateFile(file);
            using (SqliteCommand command = new SqliteCommand("INSERT INTO sys.sysdatabases (name, filename) VALUES (@name, @file)", db))
            {
                command.Parameters.AddWithValue("@name", name);
                command.Parameters.AddWithValue("@file", file);
                return command.ExecuteNonQuery();
            }
        }

        long DropDatabase(string name)
        {
            string file = Program.FileOf(name);
            if (file == null) throw new SqlError(3701, "Cannot drop the database '" + name + "', because it does not exist.");
            using (SqliteCommand command = new SqliteCommand("DELETE FROM sys.sysdatabases WHERE name = @name", db))
            {
                command.Parameters.AddWithValue("@name", name);
                command.ExecuteNonQuery();
            }
            File.Delete(file);
            return 0;
        }

        /// <summary>Runs one statement on SQLite; a result set goes back as COLMETADATA and ROW tokens.</summary>
        long Run(string statement, Reply reply)
        {
            using (SqliteCommand command = new SqliteCommand(Regex.Replace(statement, @"@@(VERSION)|(SCOPE_IDENTITY)\(\)", "@$1$2", Options), db))
            {
                command.Parameters.AddWithValue("@VERSION", Version);
                command.Parameters.AddWithValue("@SCOPE_IDENTITY", scopeIdentity);
                List<object[]> rows = new List<object[]>();
                // Kept outside the using: RecordsAffected is known once the reader is closed.
                SqliteDataReader reader = command.ExecuteReader();
                using (reader)
                {
                    string[] names = Enumerable.Range(0, reader.FieldCount).Select(i => reader.GetName(i).TrimStart('@')).ToArray();
                    string[] types = Enumerable.Range(0, reader.FieldCount).Select(i => reader.GetDataTypeName(i)).ToArray();
                    while (reader.Read()) rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => reader.GetValue(i)).ToArray());
                    if (reader.FieldCount > 0)
                    {
                        string[] kinds = types.Select((t, i) => Kind(t, rows.Select(r => r[i]).FirstOrDefault(v => !(v is DBNull)))).ToArray();
                        reply.Columns(names, kinds);
                        rows.ForEach(r => reply.Row(r, kinds));
                    }
                }
                if (Regex.IsMatch(statement, @"^INSERT\b", Options))
                    using (SqliteCommand identity = new SqliteCommand("SELECT last_insert_rowid()", db))
                        scopeIdentity = identity.ExecuteScalar();
                return reply.HasResult ? rows.Count : reader.RecordsAffected;
            }
        }

        /// <summary>The TDS type of a column: by its declared type, or for a computed column by its value.</summary>
        static string Kind(string declared, object sample)
        {
            declared = declared.ToLowerInvariant();
            if (declared.StartsWith("tds_")) return declared.Substring(4);
            // A computed column that holds only nulls, or that has no rows, is sent as int,
            // whatever type SQL Server would give it.
            if (declared == "integer" || sample == null || sample is long) return "int";
            if (sample is double) return "float";
            return sample is byte[] ? "varbinary" : "nvarchar";
        }
    }

    public class SqlError : Exception
    {
        public SqlError(int number, string message) : base(message) { Number = number; }

        public int Number { get; private set; }
    }
}
