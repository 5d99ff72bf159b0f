using System;


namespace Inventory.Db
{
    static class DateConverter
    {
        /// <summary>
        /// SIP2 date YYYYMMDDZZZZHHMMSS: a 24-hour HH, with four spaces between date and time.
        /// </summary>
        public static string DateToSipFormat(DateTime date)
        {
            return date.ToString("yyyyMMdd    HHmmss");
        }
    }
}
