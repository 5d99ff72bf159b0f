using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Inventory.Converters
{
    /// <summary>
    /// Позволяет показывать Description энума вместо значения (необходимо в DataGrid)
    /// </summary>
    public class EnumToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any non-TypeUsage value, including null, shows as an empty string.
            if (!(value is TypeUsage))
            {
                return "";
            }
            // A value with no named member shows as its number.
            return StringToEnum<TypeUsage>(value.ToString()).GetDescription();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        public static T StringToEnum<T>(string name)
        {
            return (T)Enum.Parse(typeof(T), name);
        }
    }
}
