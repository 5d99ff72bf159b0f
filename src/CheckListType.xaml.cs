/*
 * A dialog that loads a text file as either a book list or a list of places. The Tag of the
 * checked radio button picks the list type. The file's lines are read trimmed and without repeats,
 * then split into books or kept as place names. DialogResult reports whether a file was chosen.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace Inventory
{
    /// <summary>
    /// Логика взаимодействия для CheckListType.xaml
    /// </summary>
    public partial class CheckListType : Window
    {
        public ListTypes ListType { get; set; }
        public List<BookData> Books = new List<BookData>();
        public List<string> Places = new List<string>();
        
        public CheckListType()
        {
            InitializeComponent();
        }

        private void btnLoadData_Click(object sender, EventArgs e)
        {
            // Assumes some radio button is checked, since selrb.Tag is read without a null check;
            // the Tag is converted to an int and cast to ListTypes.
            var selrb = grdItems.Children.OfType<System.Windows.Controls.RadioButton>()
                        .FirstOrDefault(r => r.IsChecked.HasValue && r.IsChecked.Value);
            ListType = (ListTypes)Convert.ToInt32(selrb.Tag);
            ShowLoadDialog();
        }

        private void ShowLoadDialog()
        {
            var dlg = new OpenFileDialog();
            bool? res = dlg.ShowDialog(this);
            if(res.HasValue && res.Value)
            {
                var list = new List<string>();
                using(var sr = new StreamReader(dlg.FileName, (chbUTF8.IsChecked ?? false) ? Encoding.UTF8 : Encoding.Default))
                {
                    while(!sr.EndOfStream)
                    {
                        var line = sr.ReadLine()?.Trim();
                        // Trimming comes before the duplicate check, so "12;A" and " 12;A " count
                        // as one line, and the first occurrence keeps its position.
                        if (list.Contains(line)) continue;
                        list.Add(line);
                    }
                    list = list.Distinct().ToList();
                }

                switch(ListType)
                {
                    case ListTypes.FullList:
                    case ListTypes.SearchList:
                    case ListTypes.OrderList:
                        LoadBooksList(list);
                        break;
                    case ListTypes.PlacesList:
                        LoadBookPlaces(list);
                        break;
                }
            }
            // A cancelled file dialog closes this one with false, so the caller keeps its lists.
            DialogResult = res;
        }

        void LoadBookPlaces(List<string> places)
        {
            // Replaces the list as a whole; a blank line in the file survives here as one empty
            // string.
            Places = places;
        }

        void LoadBooksList(IEnumerable<string> books)
        {
            // Books is appended to, not cleared, so these entries add to whatever the list already
            // holds.
            foreach(var item in books)
            {
                // With a delimiter of ";" the line "12;War and Peace;B3" gives Id "12", Name "War
                // and Peace" and Place "B3". Missing fields become empty, and fields past the
                // third are ignored.
                var vals = item.Split(new string[] { App.Config.Delimiter }, StringSplitOptions.None);
                // Split always returns at least one element; a blank line has an empty id and adds
                // no book.
                if(vals.Length > 0 && vals[0] != "")
                {
                    var id = vals[0];
                    var name = vals.Length > 1 ? vals[1] : "";
                    var place = vals.Length > 2 ? vals[2] : "";
                    var bd = new BookData() { Name = name, Place = place, Id = id };
                    Books.Add(bd);
                }
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false.
            this.Close();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
