/*
 * Modal message box that binds its text by using itself as DataContext; OK sets DialogResult true,
 * which closes the window.
 */
using System;
using System.Windows;

namespace Inventory
{
    /// <summary>
    /// Логика взаимодействия для Message.xaml
    /// </summary>
    public partial class Message : Window
    {
        public string Msg { get; set; }
        public Message(string msg)
        {
            InitializeComponent();
            this.Msg = msg;
            this.DataContext = this;
        }

        private void btnOk_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
