/*
 * Declares the record classes the example stores. Address and User derive from SQLBase and Task
 * derives from SQLChild, and each class and public field carries a Description name. The form
 * fills and reads these records through field paths such as "Name" or "Address.Street".
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;

using System.Drawing.Imaging;

using DAL;


namespace WPFBusiness
{
    public enum Countries { None, Spain, UK, USA };

    [Description("Addresses")]
    public class Address : SQLBase
    {
        [Description("Street")]
        public string Street;
        [Description("Number")]
        public int Number;

        public Address() { Street = string.Empty; Number = 0; }
    }

    [Description("Users")]
    public class User : SQLBase
    {
        [Description("Name")]
        public string Name;
        [Description("Age")]
        public int? Age;
        [Description("Birth")]
        public DateTime Birth;
        [Description("Country")]
        public Countries Country;
        [Description("Address")]
        public Address Address;
        [Description("Active")]
        public bool Active;
        [Description("Salary")]
        public float Salary;
        [Description("Photo")]
        public Bitmap Photo;

        public User()
        {
            Name = string.Empty;
            Birth = new DateTime(1900, 1, 1);
            Age = -1;
            Country = Countries.None;
            // A 1x1 bitmap keeps Photo non-null, so SetfromMapping gives the image control a
            // picture instead of clearing it.
            Photo = new Bitmap(1, 1);

            // Address starts non-null so that the nested paths Address.Street and Address.Number
            // have an object to read and write.
            Address = new WPFBusiness.Address();
        }
    }

    [Description("Tasks")]
    public class Task : SQLChild
    {
        [Description("Description")]
        public string Description;

        public Task()
        {
            Description = string.Empty;
            this.ID = -1;
            ParentID = -1;
        }
    }
}
