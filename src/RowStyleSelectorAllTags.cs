/*
 * Chooses row styles for the all-tags list: tags with the unknown-book name get UnknownBook,
 * others get BookOk, or BookOkPlaceError when place checking is on and the tag's place differs
 * from the current one.
 */
using System.Windows;
using System.Windows.Controls;

namespace Inventory
{
    public class RowStyleSelectorAllTags : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is TagInfo tag)
            {
                if (tag.RealName == "Неизвестная книга")
                {
                    return UnknownBook;
                }
                else
                {
                    if (App.Config.CheckPlaces && !string.IsNullOrEmpty(App.CurrentPlace))
                    {
                        if (tag.Place != App.CurrentPlace)
                        {
                            return BookOkPlaceError;
                        }
                    }

                    return BookOk;
                }
            }
            // Non-tag items get null, which leaves the control's default style.
            return null;
        }

        public System.Windows.Style BookOk { get; set; }
        public System.Windows.Style UnknownBook { get; set; }
        public System.Windows.Style BookOkPlaceError { get; set; }
    }
}
