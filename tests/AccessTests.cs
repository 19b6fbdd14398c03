/*
 * Runs the ACCESS and EACCESS calls against an Access database file in a fresh temporary folder
 * for each test, which Dispose deletes again. Each test creates the database and its tables
 * through Define before any insert or select. It then adds, reads, updates or deletes Users and
 * Tasks and compares what is read back with the in-memory objects through Samples.AssertSame. The
 * last test needs no database and checks only the form-value helpers on User.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using ACCESSDAL;
using WPFBusiness;
using WPFHelper;
using Xunit;

/// <summary>The Access calls, made as Window1 makes them, on the DAO stand-in.</summary>
public class AccessTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own folder and database
    /// file, and Dispose removes them with everything inside.
    /// </summary>
    readonly string folder = Samples.Folder();
    readonly ACCESS access;

    public AccessTests() { access = new ACCESS("Business", folder); }

    public void Dispose() { Directory.Delete(folder, true); }

    /// <summary>
    /// The selects on Address in the next test show that defining User also makes its Address
    /// table.
    /// </summary>
    void Define()
    {
        access.CreateDB();
        EACCESS.CreateDefinition<User>(access);
        EACCESS.CreateDefinition<Task>(access);
    }

    /// <summary>
    /// Returns the same User objects that were inserted, so the IDs that Add sets on them can be
    /// compared with what is read back.
    /// </summary>
    List<User> AddMany()
    {
        Define();
        List<User> users = Samples.Users();
        EACCESS.Add(access, users);
        return users;
    }

    [Fact]
    public void CreateAndDropTheDatabaseFile()
    {
        string file = Path.Combine(folder, "Business.mdb");
        // CreateDB reports 1 when it makes the file and 0 when the file already exists; DeleteDB
        // likewise gives 1 and then 0.
        Assert.Equal(1, access.CreateDB());
        Assert.True(File.Exists(file));
        Assert.True(access.DataBaseExists());
        Assert.Equal(0, access.CreateDB());
        Assert.Equal(1, access.DeleteDB());
        Assert.False(File.Exists(file));
        Assert.False(access.DataBaseExists());
        Assert.Equal(0, access.DeleteDB());
    }

    [Fact]
    public void CreateDefinitionMakesEachTableAndDeleteTableDropsOne()
    {
        Define();
        Assert.Empty(EACCESS.SelectAll<User>(access));
        Assert.Empty(EACCESS.SelectAll<Address>(access));
        Assert.Empty(EACCESS.SelectAll<Task>(access));
        access.DeleteTable<Task>();
        // Once the table is dropped, a select on it throws instead of returning an empty list.
        Assert.ThrowsAny<Exception>(() => EACCESS.SelectAll<Task>(access));
        Assert.Empty(EACCESS.SelectAll<User>(access));
        EACCESS.CreateDefinition<Move>(access);
        Assert.Empty(EACCESS.SelectAll<Move>(access));
    }

    [Fact]
    public void AddSetsTheNewKeysOnTheObjectAndItsAddress()
    {
        Define();
        User user = Samples.Users()[2];
        EACCESS.Add(access, user);
        // Keys start at 1 in each table, and the user's Address row gets its own key, here also 1.
        Assert.Equal(1, user.ID);
        Assert.Equal(1, user.Address.ID);
        List<User> users = Samples.Users();
        EACCESS.Add(access, users);
        // The list overload keeps counting on from the single insert: the three users get 2, 3 and
        // 4, and their addresses match.
        Assert.Equal(new[] { 2, 3, 4 }, users.Select(u => u.ID));
        Assert.Equal(new[] { 2, 3, 4 }, users.Select(u => u.Address.ID));
    }

    [Fact]
    public void AFailedInsertIsReportedAndSetsNoKey()
    {
        Define();
        User user = Samples.Users()[0];
        user.Name = null;
        // A null Name makes the insert fail; the exception reaches the caller and the ID stays at
        // -1.
        Assert.ThrowsAny<Exception>(() => EACCESS.Add(access, user));
        Assert.Equal(-1, user.ID);
        Assert.ThrowsAny<Exception>(() => EACCESS.AddChild(access, new Task() { Description = null }, Samples.Users()[0]));
        Assert.Empty(EACCESS.SelectAll<Task>(access));
    }

    [Fact]
    public void ValuesKeepTheirTimeAndDecimalsUnderACommaCulture()
    {
        Define();
        User user = Samples.Users()[0];
        user.Birth = new DateTime(1965, 2, 3, 10, 30, 15);
        user.Salary = 10.125f;
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        // de-DE writes decimals with a comma, so this checks that a time with seconds and a
        // three-decimal salary survive the round trip under that culture; the finally restores the
        // thread's culture for later tests.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            EACCESS.Add(access, user);
            Samples.AssertSame(user, EACCESS.SelectSingleWhere<User>(access, "ID=", user.ID));
        }
        finally { Thread.CurrentThread.CurrentCulture = culture; }
    }

    [Fact]
    public void NullAddressesAndByteArraysAreStoredInTheirOwnRow()
    {
        Define();
        User user = Samples.Users()[0];
        user.Address = null;
        EACCESS.Add(access, user);
        Assert.Equal(1, user.ID);
        // A user without an address is read back with a null Address, and the Update and Delete
        // below must accept it too.
        Assert.Null(EACCESS.SelectSingleWhere<User>(access, "ID=", 1).Address);
        EACCESS.Update(access, user);
        EACCESS.Delete(access, user);
        Assert.Empty(EACCESS.SelectAll<User>(access));

        // StoredFile's table name holds a space, and its byte array must come back byte for byte.
        EACCESS.CreateDefinition<StoredFile>(access);
        StoredFile file = new StoredFile() { Data = new byte[] { 1, 2, 3 } };
        EACCESS.Add(access, file);
        Assert.Equal(1, file.ID);
        Assert.Equal(new byte[] { 1, 2, 3 }, EACCESS.SelectAll<StoredFile>(access)[0].Data);
    }

    [Fact]
    public void SelectsBringTheStoredUsersBack()
    {
        List<User> users = AddMany();
        List<User> all = EACCESS.SelectAll<User>(access);
        Assert.Equal(3, all.Count);
        for (int i = 0; i < 3; i++) Samples.AssertSame(users[i], all[i]);
        Assert.Null(all[1].Age);
        Assert.Equal(new[] { "John", "Malcom" }, EACCESS.SelectWhere<User>(access, "Name <>", "Victoria").Select(u => u.Name));
        Samples.AssertSame(users[1], EACCESS.SelectSingleWhere<User>(access, "ID=", users[1].ID));
    }

    [Fact]
    public void TasksAreListedForTheirOwnUserInTheOrderAdded()
    {
        List<User> users = AddMany();
        foreach (string description in new[] { "call", "write", "meet" })
            EACCESS.AddChild(access, new Task() { Description = description }, description == "write" ? users[0] : users[2]);
        List<Task> tasks = EACCESS.SelectChilds<Task, User>(access, users[2]);
        Assert.Equal(new[] { "call", "meet" }, tasks.Select(t => t.Description));
        Assert.All(tasks, t => Assert.Equal(users[2].ID, t.ParentID));
        Assert.Equal(new[] { 1, 3 }, tasks.Select(t => t.ID));
    }

    [Fact]
    public void UpdatesStoreTheChangedFields()
    {
        List<User> users = AddMany();
        users[0].Name = "Jack O'Neil";
        users[0].Age = null;
        users[0].Address.Street = "Main St.";
        users[0].Photo = new System.Drawing.Bitmap(7, 7);
        EACCESS.Update(access, users[0]);
        users[1].Salary = 10.5f;
        users[2].Country = Countries.USA;
        EACCESS.Update(access, users.Skip(1).ToList());
        List<User> all = EACCESS.SelectAll<User>(access);
        for (int i = 0; i < 3; i++) Samples.AssertSame(users[i], all[i]);

        users[2].Active = false;
        // UpdateBy with a name picks the row whose field equals that value, here Name.
        EACCESS.UpdateBy(access, users[2], "Victoria");
        Assert.False(EACCESS.SelectSingleWhere<User>(access, "ID=", users[2].ID).Active);
    }

    [Fact]
    public void UpdateByFiltersOnTheFieldsEqualToTheValue()
    {
        Define();
        List<User> users = Samples.Users();
        users[0].Age = 2; // the hash code of Country UK too
        EACCESS.Add(access, users);
        users[0].Salary = 7.5f;
        EACCESS.UpdateBy(access, users[0], 2);
        users[1].Salary = 8.5f;
        EACCESS.UpdateBy(access, users[1], "Malcom"); // Age is null
        List<User> all = EACCESS.SelectAll<User>(access);
        // After both calls each stored row must still equal its own user, with only that user's
        // new salary.
        for (int i = 0; i < 3; i++) Samples.AssertSame(users[i], all[i]);
    }

    [Fact]
    public void DeleteRemovesTheUserAndItsAddress()
    {
        List<User> users = AddMany();
        EACCESS.Delete(access, users[1]);
        // Keys are not renumbered after a delete: the remaining users and addresses keep 1 and 3.
        Assert.Equal(new[] { 1, 3 }, EACCESS.SelectAll<User>(access).Select(u => u.ID));
        Assert.Equal(new[] { 1, 3 }, EACCESS.SelectAll<Address>(access).Select(a => a.ID));
        EACCESS.Delete(access, new List<User> { users[0], users[2] });
        Assert.Empty(EACCESS.SelectAll<User>(access));
        Assert.Empty(EACCESS.SelectAll<Address>(access));
    }

    [Fact]
    public void FormValuesMapOntoPlainAndDottedFields()
    {
        User user = new User();
        // SetValue parses the text into the field's type, and a dotted name reaches a field of the
        // nested Address.
        user.SetValue("Age", "24");
        user.SetValue("Address.Street", "6th Avenue");
        user.SetValue("Address.Number", "24");
        Assert.Equal(24, user.Age);
        Assert.Equal("6th Avenue", user.GetValue("Address.Street"));
        Assert.Equal(24, user.GetValue("Address.Number"));
        Assert.Equal(24, user.GetValue("Age"));
        // An empty string clears the nullable field, and GetValue gives null for a name that
        // matches no field.
        user.SetValue("Age", "");
        Assert.Null(user.Age);
        Assert.Null(user.GetValue("Unknown"));
    }
}
