/*
 * Runs one scenario twice, first on an Access database through an ACCESS instance and then on SQL
 * Server through the static SQL class and the Add, Update and Delete calls made on the objects
 * themselves. Each run recreates the database, defines the User and Task tables, adds the two
 * users from Users and one task for the first user, and prints. It then raises the first user's
 * salary, changes the street, deletes the second user and prints again. Access links the task to
 * its user with AddChild and SelectChilds, while SQL Server links it by setting ParentID and
 * querying on it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using ACCESSDAL;
using SLQDAL;
using WPFBusiness;

namespace Example
{
    /// <summary>
    /// The library's example: the same steps on an Access database and on SQL Server, with the classes of
    /// WPFBusiness. Usage: mono Example.exe [folder]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // With no argument the files go to a data folder beside the executable; GetFullPath
            // turns a relative argument into an absolute one, which both the Access file path and
            // the printed path are built from.
            string folder = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
            Directory.CreateDirectory(folder);

            ACCESS access = new ACCESS("Example", folder);
            access.DeleteDB();
            access.CreateDB();
            access.CreateDefinition<User>();
            access.CreateDefinition<Task>();
            List<User> users = Users();
            access.Add(users);
            access.AddChild(new Task() { Description = "Call the bank" }, users[0]);
            Console.WriteLine("== Access: " + Path.Combine(folder, "Example.mdb"));
            Print(access.SelectAll<User>(), user => access.SelectChilds<Task, User>(user));
            users[0].Salary = 1500f;
            users[0].Address.Street = "Ocean Drive";
            access.Update(users[0]);
            access.Delete(users[1]);
            Print(access.SelectAll<User>(), user => access.SelectChilds<Task, User>(user));

            // CreateSQLServerDB adds the catalog to "source"; a new run starts again from the server alone.
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            ConnectionStringSettings source = config.ConnectionStrings.ConnectionStrings["source"];
            // Keeps only what comes before the catalog, e.g. "Data Source=srv;Initial
            // Catalog=Example" becomes "Data Source=srv"; a string without a catalog stays as it
            // is.
            source.ConnectionString = source.ConnectionString.Split(new[] { ";Initial Catalog=" }, StringSplitOptions.None)[0];
            config.Save(ConfigurationSaveMode.Modified);
            SQL.DeleteSQLServerDB("Example");
            SQL.CreateSQLServerDB("Example", folder);
            SQL.CreateDefinition<User>();
            SQL.CreateDefinition<Task>();
            // A fresh list, because the objects of the Access run already carry the new salary and
            // street.
            users = Users();
            users.Add();
            // Made after users.Add(), so users[0].ID is read only once the users have been added.
            new Task() { Description = "Call the bank", ParentID = users[0].ID }.Add();
            Console.WriteLine("== SQL Server: " + source.ConnectionString + ";Initial Catalog=Example");
            Print(SQL.SelectAll<User>(), user => SQL.SelectWhere<Task>("ParentID=", user.ID));
            users[0].Salary = 1500f;
            users[0].Address.Street = "Ocean Drive";
            users[0].Update();
            users[1].Delete();
            Print(SQL.SelectAll<User>(), user => SQL.SelectWhere<Task>("ParentID=", user.ID));
        }

        static List<User> Users()
        {
            return new List<User>() {
                new User() { Name = "Victoria", Age = 20, Country = Countries.Spain, Birth = new DateTime(1980, 1, 1), Active = true, Salary = 1200.24f,
                    Address = new Address() { Number = 24, Street = "6th Avenue" } },
                new User() { Name = "Malcom", Age = null, Country = Countries.UK, Birth = new DateTime(1979, 4, 5), Active = false, Salary = 1000.32f,
                    Address = new Address() { Number = 7, Street = "London Ave." } } };
        }

        static void Print(List<User> users, Func<User, List<Task>> tasks)
        {
            // A null age prints as a dash, and a user with no tasks gives a line that ends after
            // "tasks: ".
            users.ForEach(u => Console.WriteLine("{0} {1}, age {2}, born {3:yyyy-MM-dd}, {4}, {5}, salary {6:0.00}, {7} {8}, photo {9}x{10}, tasks: {11}",
                u.ID, u.Name, u.Age.HasValue ? u.Age.ToString() : "-", u.Birth, u.Country, u.Active ? "active" : "inactive", u.Salary,
                u.Address.Street, u.Address.Number, u.Photo.Width, u.Photo.Height, string.Join(", ", tasks(u).Select(t => t.Description))));
            Console.WriteLine("--");
        }
    }
}
