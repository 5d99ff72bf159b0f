/*
 * Picks a row style for tags in the main list: tags already read by the main window are marked
 * found, or found in the wrong place when place checking is on, and the rest are marked not found.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Inventory
{
    public class RowStyleSelector : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is TagInfo tag)
            {
                // A tag counts as read when any entry in MainWindow.ReadedTags has the same Id;
                // this is a linear scan for each row.
                if ((Application.Current.MainWindow as MainWindow).ReadedTags.Any(i => i.Id == tag.Id))
                {
                    // The place mismatch applies only with CheckPlaces on and a current place
                    // chosen; an empty CurrentPlace skips the check.
                    if(App.Config.CheckPlaces && !string.IsNullOrEmpty(App.CurrentPlace))
                    {
                        if (tag.Place != App.CurrentPlace)
                        {
                            return FindedPlaceError;
                        }
                    }

                    return Finded;
                }
                else
                {
                    return NotFinded;
                }
            }
            return NotItem;
        }

        public System.Windows.Style Finded { get; set; }
        public System.Windows.Style NotFinded { get; set; }
        public System.Windows.Style NotItem { get; set; }
        public System.Windows.Style FindedPlaceError { get; set; }
    }

}
