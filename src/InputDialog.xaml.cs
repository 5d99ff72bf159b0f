/*
 * Modal text prompt owned by the main window: it shows a caption, focuses the text box on load and
 * hands the typed text back through Value.
 */
using System;
using System.Windows;

namespace Inventory
{
    /// <summary>
    /// Логика взаимодействия для InputDialog.xaml
    /// </summary>
    public partial class InputDialog : Window
    {
        public string Value { get; set; }

        public InputDialog(string caption)
        {
            Owner = Application.Current.MainWindow;
            InitializeComponent();

            InputCaption.Text = caption;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus is set once the window is loaded, so the user can type immediately.
            text.Focusable = true;
            text.Focus();
        }

        private void Button_Click(object sender, EventArgs e)
        {
            Value = text.Text;
            this.DialogResult = true;
        }

        private void Button_Click_1(object sender, EventArgs e)
        {
            Value = null;
            this.DialogResult = false;
        }

        /// <summary>
        /// Return accepts and Escape cancels, mirroring the two buttons; setting DialogResult
        /// closes the dialog, so ShowDialog returns true with Value filled or false with Value
        /// null.
        /// </summary>
        private void text_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                Value = text.Text;
                this.DialogResult = true;
            }

            if (e.Key == System.Windows.Input.Key.Escape)
            {
                Value = null;
                this.DialogResult = false;
            }
        }
    }
}
