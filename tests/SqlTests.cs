/*
 * Runs the SQL Server calls of SQL and DB against a server process that one shared fixture starts
 * under mono on a free loopback port and stops after the class's tests. Each test points the
 * config's "source" connection string at that server, creates a database with a new name and
 * defines the User and Task tables. It then uses Add, Update, UpdateBy and Delete on users and on
 * lists of users, and reads rows back with SQL's selects. CreateSQLServerDB rewrites "source" with
 * a catalog, so every test resets it first.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DAL;
using SLQDAL;
using WPFBusiness;
using Xunit;

/// <summary>Starts the SQL Server stand-in on a free port of 127.0.0.1, its data in a temporary folder.</summary>
public class SqlServerFixture : IDisposable
{
    public readonly string Folder = Samples.Folder();
    public readonly string Source;
    readonly Process server;

    public SqlServerFixture()
    {
        // Port 0 lets the system pick a free port; the listener is stopped at once so the server
        // process can bind the same number.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlServer.exe");
        // The executable path and the data folder are quoted so that paths with spaces stay single
        // arguments.
        server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port + " \"" + Path.Combine(Folder, "data") + "\"")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true
        });
        // Reading one line blocks until the server prints, which is taken as the sign that it is
        // ready; the text itself is not used.
        server.StandardOutput.ReadLine();
        // No catalog is named here; CreateSQLServerDB appends one, as the first test asserts.
        Source = "Data Source=127.0.0.1," + port + ";User ID=sa;Password=sa";
    }

    /// <summary>Sets "source" the way SQL.CreateSQLServerDB changes it.</summary>
    public static void SetSource(string connectionString)
    {
        Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        // Removing and then adding replaces any earlier entry, and Save writes it to the
        // executable's config file, which GetSource reopens.
        config.ConnectionStrings.ConnectionStrings.Remove("source");
        config.ConnectionStrings.ConnectionStrings.Add(new ConnectionStringSettings("source", connectionString));
        config.Save(ConfigurationSaveMode.Modified);
    }

    public static string GetSource()
    {
        return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).ConnectionStrings.ConnectionStrings["source"].ConnectionString;
    }

    public void Dispose()
    {
        // The process is stopped and awaited before the folder is deleted, since its data files
        // lie in that folder.
        server.Kill();
        server.WaitForExit();
        Directory.Delete(Folder, true);
    }
}

/// <summary>The SQL Server calls through SQL and DB, on the stand-in.</summary>
public class SqlTests : IClassFixture<SqlServerFixture>
{
    /// <summary>
    /// Static because xUnit makes a new instance for each test; the count gives each test a
    /// database name of its own.
    /// </summary>
    static int databases;
    readonly SqlServerFixture server;

    public SqlTests(SqlServerFixture server) { this.server = server; }

    List<User> Define(bool addMany = true)
    {
        // The source is reset first because the previous CreateSQLServerDB left a catalog in it.
        SqlServerFixture.SetSource(server.Source);
        SQL.CreateSQLServerDB("Shop" + ++databases, server.Folder);
        SQL.CreateDefinition<User>();
        SQL.CreateDefinition<Task>();
        List<User> users = Samples.Users();
        // This Add takes no arguments and inserts every user into the database; it is not
        // List<T>.Add.
        if (addMany) users.Add();
        return users;
    }

    [Fact]
    public void CreateAndDropTheDatabase()
    {
        SqlServerFixture.SetSource(server.Source);
        // 1 means created; a second call on an existing name gives 0, and the data file is named
        // after the database with Data.mdf.
        Assert.Equal(1, SQL.CreateSQLServerDB("Business", server.Folder));
        Assert.Equal(server.Source + ";Initial Catalog=Business;", SqlServerFixture.GetSource());
        Assert.True(SQL.DataBaseExists("Business"));
        Assert.False(SQL.DataBaseExists("Other"));
        Assert.Equal(0, SQL.CreateSQLServerDB("Business", server.Folder));
        Assert.True(File.Exists(Path.Combine(server.Folder, "BusinessData.mdf")));
        Assert.Equal(1, SQL.DeleteSQLServerDB("Business"));
        // After the drop the source still names the dropped catalog, so the check throws until the
        // source is reset.
        Assert.ThrowsAny<Exception>(() => SQL.DataBaseExists("Business"));
        SqlServerFixture.SetSource(server.Source);
        Assert.False(SQL.DataBaseExists("Business"));
        Assert.False(File.Exists(Path.Combine(server.Folder, "BusinessData.mdf")));
        Assert.Equal(0, SQL.DeleteSQLServerDB("Business"));
    }

    [Fact]
    public void CreateDefinitionMakesEachTableAndDeleteTableDropsOne()
    {
        Define(false);
        Assert.Empty(SQL.SelectAll<User>());
        Assert.Empty(SQL.SelectAll<Address>());
        Assert.Empty(SQL.SelectAll<Task>());
        SQL.DeleteTable<Task>();
        Assert.ThrowsAny<Exception>(() => SQL.SelectAll<Task>());
        Assert.Empty(SQL.SelectAll<User>());
        SQL.CreateDefinition<StoredFile>();
        Assert.Empty(SQL.SelectAll<StoredFile>());
        SQL.DeleteTable<StoredFile>();
        Assert.ThrowsAny<Exception>(() => SQL.SelectAll<StoredFile>());
    }

    [Fact]
    public void AddSetsTheNewKeysOnTheObjectAndItsAddress()
    {
        List<User> users = Define(false);
        users[2].Add();
        Assert.Equal(1, users[2].ID);
        Assert.Equal(1, users[2].Address.ID);
        // ToList makes a new list of the same User objects, so the keys it sets show in users.
        users.Take(2).ToList().Add();
        Assert.Equal(new[] { 2, 3 }, users.Take(2).Select(u => u.ID));
        Assert.Equal(new[] { 2, 3 }, users.Take(2).Select(u => u.Address.ID));
    }

    [Fact]
    public void ValuesKeepTheirDecimalsAndDatesUnderACommaCulture()
    {
        List<User> users = Define(false);
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            users[0].Salary = 10.125f;
            users[0].Add();
            // Under de-DE the comma decimal separator must not change the stored salary or dates.
            Samples.AssertSame(users[0], SQL.SelectSingleWhere<User>("ID=", users[0].ID));
        }
        finally { Thread.CurrentThread.CurrentCulture = culture; }
    }

    [Fact]
    public void NullAddressesAndByteArraysAreStoredInTheirOwnRow()
    {
        List<User> users = Define(false);
        users[0].Address = null;
        users[0].Add();
        Assert.Equal(1, users[0].ID);
        // The null Address is read back as null, and the Update and Delete below must accept it.
        Assert.Null(SQL.SelectSingleWhere<User>("ID=", 1).Address);
        users[0].Update();
        users[0].Delete();
        Assert.Empty(SQL.SelectAll<User>());

        SQL.CreateDefinition<StoredFile>();
        new StoredFile() { Data = new byte[] { 1, 2, 3 } }.Add();
        Assert.Equal(new byte[] { 1, 2, 3 }, SQL.SelectAll<StoredFile>()[0].Data);
    }

    [Fact]
    public void SelectsBringTheStoredUsersBack()
    {
        List<User> users = Define();
        List<User> all = SQL.SelectAll<User>();
        Assert.Equal(3, all.Count);
        for (int i = 0; i < 3; i++) Samples.AssertSame(users[i], all[i]);
        Assert.Null(all[1].Age);
        Assert.Equal(new[] { "John", "Malcom" }, SQL.SelectWhere<User>("Name <>", "Victoria").Select(u => u.Name));
        Samples.AssertSame(users[1], SQL.SelectSingleWhere<User>("ID=", users[1].ID));
    }

    [Fact]
    public void UpdatesStoreTheChangedFields()
    {
        List<User> users = Define();
        users[0].Name = "Jack O'Neil";
        users[0].Age = null;
        users[0].Active = false;
        users[0].Address.Street = "Main St.";
        users[0].Photo = new System.Drawing.Bitmap(7, 7);
        users[0].Update();
        users[2].Salary = 10.5f;
        // UpdateBy with a name matches the row whose Name equals it.
        users[2].UpdateBy("Victoria");
        List<User> all = SQL.SelectAll<User>();
        for (int i = 0; i < 3; i++) Samples.AssertSame(users[i], all[i]);
    }

    [Fact]
    public void UpdateByFiltersOnTheFieldsEqualToTheValue()
    {
        List<User> users = Define(false);
        users[0].Age = 2; // the hash code of Country UK too
        users.Add();
        users[0].Salary = 7.5f;
        // Each user's row may take only that user's new salary, as the loop below checks.
        users[0].UpdateBy(2);
        users[1].Salary = 8.5f;
        users[1].UpdateBy("Malcom"); // Age is null
        List<User> all = SQL.SelectAll<User>();
        for (int i = 0; i < 3; i++) Samples.AssertSame(users[i], all[i]);
    }

    [Fact]
    public void DeleteRemovesTheUserAndItsAddress()
    {
        List<User> users = Define();
        users[1].Delete();
        // Keys are not renumbered: the user and address with key 2 go, while 1 and 3 stay.
        Assert.Equal(new[] { 1, 3 }, SQL.SelectAll<User>().Select(u => u.ID));
        Assert.Equal(new[] { 1, 3 }, SQL.SelectAll<Address>().Select(a => a.ID));
    }

    [Fact]
    public void BadStatementsFailTheWayEachDbCallSays()
    {
        Define(false);
        // Execute reports failure as false, ExecuteResult as -1, and Select by throwing.
        Assert.True(DB.Execute("DELETE FROM [Users]"));
        Assert.False(DB.Execute("DELETE FROM [Nothing]"));
        Assert.Equal(-1, DB.ExecuteResult("INSERT INTO [Nothing] ([A]) VALUES (1)"));
        Assert.ThrowsAny<Exception>(() => DB.Select("SELECT * FROM [Nothing]"));
    }
}
