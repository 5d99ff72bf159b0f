using System;
using System.ComponentModel;

namespace Inventory.Converters
{
    public static class EnumGetDescription
    {
        public static string GetDescription(this Enum enumObj)
        {
            // Only the first attribute is used, and it is assumed to be a DescriptionAttribute.
            var attrs = enumObj.GetType().GetField(enumObj.ToString()).GetCustomAttributes(false);
            if (attrs.Length == 0)
            {
                return enumObj.ToString();
            }
            var test = attrs[0] as DescriptionAttribute;
            return test.Description;
        }
    }
}
