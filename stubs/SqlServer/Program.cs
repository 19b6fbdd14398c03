// Stand-in for SQL Server, which can't be had here: a small TDS server on 127.0.0.1 that the SqlClient of
// Mono talks to unchanged. It answers the SQL that SLQDAL.SQL and DAL.DB send and runs it on SQLite
// through Mono.Data.Sqlite, one SQLite file per database, with its catalog of databases in master.db.
// Usage: mono SqlServer.exe <port> <data folder>
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServer
{
    public static class Program
    {
        public static string Catalog;

        public static void Main(string[] args)
        {
            Directory.CreateDirectory(args[1]);
            Catalog = Path.GetFullPath(Path.Combine(args[1], "master.db"));
            using (SqliteConnection master = new SqliteConnection("Data Source=" + Catalog))
            using (SqliteCommand command = new SqliteCommand("CREATE TABLE IF NOT EXISTS sysdatabases (name TEXT PRIMARY KEY COLLATE NOCASE, filename TEXT)", master))
            {
                master.Open();
                command.ExecuteNonQuery();
            }

            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
            }
        }

        /// <summary>The file of a database by its name, or null when the catalog holds none.</summary>
        public static string FileOf(string name)
        {
            using (SqliteConnection master = Open(null))
            using (SqliteCommand command = new SqliteCommand("SELECT filename FROM sys.sysdatabases WHERE name = @name", master))
            {
                command.Parameters.AddWithValue("@name", name);
                return command.ExecuteScalar() as string;
            }
        }

        /// <summary>A connection to a database file, or to an empty one for master, with the catalog attached as sys.</summary>
        public static SqliteConnection Open(string file)
        {
            SqliteConnection connection = new SqliteConnection("Data Source=" + (file ?? ":memory:") + ";Default Timeout=10");
            connection.Open();
            using (SqliteCommand attach = new SqliteCommand("ATTACH DATABASE @file AS sys", connection))
            {
                attach.Parameters.AddWithValue("@file", Catalog);
                attach.ExecuteNonQuery();
            }
            return connection;
        }
    }
}
