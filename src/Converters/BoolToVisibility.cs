/*
 * Turns a bool into Visible when it equals VisibleValue and Collapsed otherwise, so setting
 * VisibleValue to false inverts it. Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Inventory.Converters
{
    public class BoolToVisibility : IValueConverter
    {
        public bool VisibleValue { get; set; } = true;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value == VisibleValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
