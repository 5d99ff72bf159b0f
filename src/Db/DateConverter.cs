using System;


namespace Inventory.Db
{
    static class DateConverter
    {
        /// <summary>
        /// Uses 12-hour "hh" with four spaces between date and time.
        /// </summary>
        public static string DateToSipFormat(DateTime date)
        {
            return date.ToString("yyyyMMdd    hhmmss");
        }
    }
}
