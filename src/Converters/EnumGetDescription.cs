using System;
using System.ComponentModel;

namespace Inventory.Converters
{
    public static class EnumGetDescription
    {
        public static string GetDescription(this Enum enumObj)
        {
            // A value with no named member or no DescriptionAttribute shows as its name or number.
            var attrs = enumObj.GetType().GetField(enumObj.ToString())?.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attrs == null || attrs.Length == 0)
            {
                return enumObj.ToString();
            }
            var attribute = attrs[0] as DescriptionAttribute;
            return attribute.Description;
        }
    }
}
