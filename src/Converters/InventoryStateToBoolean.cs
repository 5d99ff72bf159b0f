/*
 * Returns true when the bound MainWindow.InventoryState equals the TrueState set on the converter,
 * so separate instances can each test a different state.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using static Inventory.MainWindow;

namespace Inventory.Converters
{
    public class InventoryStateToBoolean : IValueConverter
    {
        public InventoryState TrueState { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (InventoryState)value == TrueState;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
