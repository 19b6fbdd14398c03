using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.IO;
using DAL;
using WPFBusiness;

/// <summary>A mapped class with a byte array field, in a table whose name holds a space.</summary>
[Description("Stored Files")]
public class StoredFile : SQLBase
{
    [Description("Data")]
    public byte[] Data;
}

/// <summary>A mapped class with two fields of the same nested type.</summary>
[Description("Moves")]
public class Move : SQLBase
{
    [Description("From")]
    public Address From;
    [Description("To")]
    public Address To;
}

/// <summary>The users of Window1's "Add Many" button, with photos, and a temporary folder per test.</summary>
static class Samples
{
    public static List<User> Users()
    {
        return new List<User>() {
            new User() { Name = "John", Age = 32, Country = Countries.UK, Birth = new DateTime(1965, 2, 3), Active = true, Salary = 900.31f,
                Address = new Address() { Number = 5, Street = "Brighton Ave." }, Photo = new Bitmap(4, 3) },
            new User() { Name = "Malcom", Age = null, Country = Countries.UK, Birth = new DateTime(1979, 4, 5), Active = false, Salary = 1000.32f,
                Address = new Address() { Number = 7, Street = "London Ave." }, Photo = new Bitmap(5, 6) },
            new User() { Name = "Victoria", Age = 19, Country = Countries.Spain, Birth = new DateTime(1954, 6, 7), Active = true, Salary = 1200.2f,
                Address = new Address() { Number = 24, Street = "Sea Road" }, Photo = new Bitmap(2, 2) } };
    }

    public static string Folder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "dal" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    public static void AssertSame(User expected, User actual)
    {
        Xunit.Assert.Equal(
            new object[] { expected.ID, expected.Name, expected.Age, expected.Birth, expected.Country, expected.Active, expected.Salary, expected.Address.ID, expected.Address.Street, expected.Address.Number, expected.Photo.Size },
            new object[] { actual.ID, actual.Name, actual.Age, actual.Birth, actual.Country, actual.Active, actual.Salary, actual.Address.ID, actual.Address.Street, actual.Address.Number, actual.Photo.Size });
    }
}
