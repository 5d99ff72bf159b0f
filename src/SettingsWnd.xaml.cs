using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Inventory
{
    /// <summary>
    /// Edits every setting that Config reads; fields tagged with a key hold that key's value.
    /// </summary>
    public partial class SettingsWnd : Window
    {
        public SettingsWnd()
        {
            InitializeComponent();

            // A pending TempConfig holds the edits saved since the start.
            var config = App.TempConfig ?? App.Config;
            var values = config.GetValuesToSave();
            foreach (var field in KeyFields())
            {
                var value = values[(string)field.Tag];
                if (field is CheckBox box) box.IsChecked = bool.Parse(value);
                else ((TextBox)field).Text = value;
            }
            chbAndea.IsChecked = config.IsAndeaReader;
            cbDmMode.SelectedIndex = (int)config.DmMode;
            cbDmTypeUsage.ItemsSource = Enum.GetValues(typeof(TypeUsage));
            cbDmTypeUsage.SelectedItem = config.DmToWrite.TypeUsage;
        }

        private IEnumerable<Control> KeyFields()
        {
            return grdSettings.Children.OfType<Control>().Where(c => c.Tag is string);
        }

        /// <summary>
        /// The edited strings are loaded through Config.LoadValues, so a bad value falls back as a
        /// bad stored one does. MainWindow writes TempConfig to settings.xml when it closes.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            foreach (var field in KeyFields())
            {
                App.Holder.Set((string)field.Tag, field is CheckBox box ? box.IsChecked.ToString() : ((TextBox)field).Text);
            }
            App.Holder.Set("ReaderType", chbAndea.IsChecked == true ? "Andea" : "");
            App.Holder.Set("DmMode", cbDmMode.SelectedIndex);
            App.Holder.Set("DmTypeUsage", Convert.ToString(cbDmTypeUsage.SelectedItem));

            var config = new Config();
            config.LoadValues(App.Holder);
            App.TempConfig = config;
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
