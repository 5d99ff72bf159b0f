/*
 * Gives a grid row or column a 33-star share when the bound int is positive and zero size
 * otherwise; a value that is not an int lands in the catch and also gives zero.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Inventory.Converters
{
    public class IntToGridLength : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                return ((int)value) > 0 ? new GridLength(33, GridUnitType.Star) : new GridLength(0);
            }
            catch
            {
                return new GridLength(0);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
