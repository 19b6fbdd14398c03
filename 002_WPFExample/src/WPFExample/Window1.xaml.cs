using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using ACCESSDAL;
using Microsoft.Win32;
using Drawing = System.Drawing;

using WPFHelper;
using WPFBusiness;

using Settings = WPFExample.Properties.Settings;


namespace WPFExample
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        ACCESS access;
        List<ControlBind> mapping;
        List<ControlBind> taskmapping;
        /// <summary>
        /// Position in allusers that navigation, update and delete show. It is only brought back
        /// into range where a handler checks it.
        /// </summary>
        int idx = 0;
        public DependencyProperty UserName;
        /// <summary>
        /// Stays null until All or Filtered loads at least one record. Update, Delete, Next and
        /// Previous skip refreshing the form until then.
        /// </summary>
        List<User> allusers = null;
        /// <summary>
        /// How All or Filtered loaded allusers, so that Update and Delete load the same list again.
        /// </summary>
        Func<List<User>> reload;
        List<Task> tasks;

        public Window1()
        {
            InitializeComponent();

            // Filling the combo box with the enum values lets SelectedItem map straight to the
            // Country field.
            C4_Country.ItemsSource = Enum.GetValues(typeof(Countries));
            C4_Country.SelectedIndex = 0;

            mapping = new List<ControlBind>();
            mapping.CustomAdd(C1_Name, TextBox.TextProperty, "Name");
            mapping.CustomAdd(C2_Age, TextBox.TextProperty, "Age");
            mapping.CustomAdd(C3_Birth, Microsoft.Windows.Controls.DatePicker.SelectedDateProperty, "Birth");
            mapping.CustomAdd(C4_Country, Selector.SelectedItemProperty, "Country");
            mapping.CustomAdd(C5_Status, ToggleButton.IsCheckedProperty, "Active");
            mapping.CustomAdd(C6_Salary, TextBox.TextProperty, "Salary");
            mapping.CustomAdd(C7_Photo, Image.SourceProperty, "Photo");
            // Dotted paths reach into the nested Address object through WPFH.GetValue and
            // SetValue.
            mapping.CustomAdd(C8_Street, TextBox.TextProperty, "Address.Street");
            mapping.CustomAdd(C9_Number, TextBox.TextProperty, "Address.Number");
            // The ID is written into a read-only box and read back from it, so Update, Delete and
            // TaskAdd act on the record the form shows.
            mapping.CustomAdd(C10_ID, TextBox.TextProperty, "ID");

            taskmapping = new List<ControlBind>();
            taskmapping.CustomAdd(C11_Task, TextBox.TextProperty, "Description");

            access = new ACCESS(Settings.Default.FileName, Settings.Default.Path);
        }

        #region Database
        private void B_DBDelete_Click(object sender, RoutedEventArgs e) { access.DeleteDB(); }

        private void B_DBCreate_Click(object sender, RoutedEventArgs e) { access.CreateDB(); }
        #endregion
        #region Definition
        private void B_DefCreate_Click(object sender, RoutedEventArgs e)
        {
            // Both tables are created here. Task is a child of User.
            EACCESS.CreateDefinition<User>(access);
            EACCESS.CreateDefinition<Task>(access);
        }
        #endregion
        #region Save
        private void B_SAdd_Click(object sender, RoutedEventArgs e)
        {
            User user = mapping.GetfromMapping<User>();
            EACCESS.Add(access, user);
            // The form is filled again from the saved user, so it shows the ID set by Add.
            mapping.SetfromMapping(user);
        }

        private void B_SUpdate_Click(object sender, RoutedEventArgs e)
        {
            EACCESS.Update(access, mapping.GetfromMapping<User>());
            if (allusers != null)
            {
                allusers = reload();
                // The list is reloaded after the write so the form shows the stored values for the
                // current position. A record that no longer passes the filter leaves the list, so
                // idx is brought back into range as in Delete.
                if (idx > allusers.Count - 1) idx = 0;
                if (allusers.Count == 0) { allusers = null; return; }
                mapping.SetfromMapping(allusers[idx]);
                ShowTasks(allusers[idx]);
            }
        }

        private void B_SDelete_Click(object sender, RoutedEventArgs e)
        {
            EACCESS.Delete(access, mapping.GetfromMapping<User>());
            if (allusers != null)
            {
                allusers = reload();
                // Deleting the last record can leave idx past the end, so it wraps to 0. When no
                // record is left, nothing is loaded any more.
                if (idx > allusers.Count - 1) idx = 0;
                if (allusers.Count == 0) { allusers = null; return; }
                mapping.SetfromMapping(allusers[idx]);
                ShowTasks(allusers[idx]);
            }
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Fills the form with sample data. The photo is loaded from the images folder beside
            // the application.
            User test = new User()
            {
                Name = "Victoria",
                Age = 20,
                Country = Countries.Spain,
                Birth = new DateTime(1980, 1, 1),
                Active = true,
                Salary = 1200.24f,
                Address = new Address() { Number = 24, Street = "6th Avenue" },
                Photo = (Drawing.Image.FromFile(AppDomain.CurrentDomain.BaseDirectory + @"\images\example.png", true) as Drawing.Bitmap)
            };

            mapping.SetfromMapping(test);
            // The form's image holds a copy, so the file is let go.
            test.Photo.Dispose();
        }

        private void B_SAddMany_Click(object sender, RoutedEventArgs e)
        {
            List<User> users = new List<User>() {
                new User()
                {
                    Name = "John", Age = 32, Country = Countries.UK, Birth = new DateTime(1965, 2, 3), Active = true, Salary = 900.31f, 
                    Address = new Address() { Number = 5, Street = "Brighton Ave." }
                },
                new User()
                {
                    Name = "Malcom", Age = null, Country = Countries.UK, Birth = new DateTime(1979, 4, 5), Active = false, Salary = 1000.32f,
                    Address = new Address() { Number = 7, Street = "London Ave." }
                },
                new User()
                {
                    Name = "Victoria", Age = 19, Country = Countries.Spain, Birth = new DateTime(1954, 6, 7), Active = true, Salary = 1200.2f, 
                    Address = new Address() { Number = 24, Street = "Sea Road" }
                } };

            EACCESS.Add(access, users);
        }
        #endregion
        #region Navigation
        private void B_NAll_Click(object sender, RoutedEventArgs e)
        {
            reload = () => EACCESS.SelectAll<User>(access);
            allusers = reload();
            // If the new list is shorter than the old position, idx wraps to 0; an empty list
            // loads nothing.
            if (idx > allusers.Count - 1) idx = 0;
            if (allusers.Count == 0) { allusers = null; return; }
            mapping.SetfromMapping(allusers[idx]);
            ShowTasks(allusers[idx]);
        }

        private void B_NNext_Click(object sender, RoutedEventArgs e)
        {
            if (allusers != null)
            {
                // Moving past the end wraps to the first record. Previous wraps the other way.
                if (++idx > allusers.Count - 1) idx = 0;
                mapping.SetfromMapping(allusers[idx]);
                ShowTasks(allusers[idx]);
            }
        }

        private void B_NPrevious_Click(object sender, RoutedEventArgs e)
        {
            if (allusers != null)
            {
                if (--idx < 0) idx = allusers.Count - 1;
                mapping.SetfromMapping(allusers[idx]);
                ShowTasks(allusers[idx]);
            }
        }

        #endregion

        private void B_MBrowse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            if (dlg.ShowDialog() == true)
                using (Drawing.Image image = Drawing.Image.FromFile(dlg.FileName))
                    C7_Photo.Source = (image as Drawing.Bitmap).AsBitmapImage();
        }

        private void B_TaskAdd_Click(object sender, RoutedEventArgs e)
        {
            User user = mapping.GetfromMapping<User>();
            // A task is only added for a user that has been stored, meaning it has a positive ID.
            // The task list is refreshed either way.
            if (user.ID > 0)
            {
                Task instask = taskmapping.GetfromMapping<Task>();
                EACCESS.AddChild(access, instask, user);
            }
            ShowTasks(user);
        }

        void ShowTasks(User user)
        {
            TaskList.Items.Clear();
            // The task list is replaced, not appended to, each time a user is shown.
            tasks = EACCESS.SelectChilds<Task, User>(access, user);
            tasks.ForEach(t => TaskList.Items.Add(t.Description));
        }

        private void BClear_Click(object sender, RoutedEventArgs e)
        {
            mapping.ClearFormMapping<User>();
        }

        private void B_NFiltered_Click(object sender, RoutedEventArgs e)
        {
            // The list now holds only records whose Name is not "Victoria". Next and Previous then
            // move through this filtered list, and Update and Delete load it again.
            reload = () => EACCESS.SelectWhere<User>(access, "Name <>", "Victoria");
            allusers = reload();
            if (idx > allusers.Count - 1) idx = 0;
            if (allusers.Count == 0) { allusers = null; return; }
            mapping.SetfromMapping(allusers[idx]);
            ShowTasks(allusers[idx]);
        }
    }
}
