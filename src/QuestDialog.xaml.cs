/*
 * Yes/no confirmation dialog owned by the main window: the two buttons, Return and Escape each set
 * DialogResult and close, so ShowDialog returns true for confirm and false for cancel.
 */
using System;
using System.Windows;

namespace Inventory
{
    /// <summary>
    /// Логика взаимодействия для QuestDialog.xaml
    /// </summary>
    public partial class QuestDialog : Window
    {
        public QuestDialog(string caption, string message)
        {
            Owner = Application.Current.MainWindow;
            InitializeComponent();

            QuestMessage.Text = message;
            QuestCaption.Text = caption;
        }

        private void Button_Click(object sender, EventArgs e)
        {
            this.DialogResult = true;
            Close();
        }

        private void Button_Click_1(object sender, EventArgs e)
        {
            this.DialogResult = false;
            Close();
        }

        /// <summary>
        /// PreviewKeyUp on the window sees the keys before child controls handle them, so Return
        /// confirms even while a button has focus.
        /// </summary>
        private void Window_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                DialogResult = false;
                Close();
            }
            if (e.Key == System.Windows.Input.Key.Return)
            {
                DialogResult = true;
                Close();
            }
        }
    }
}
