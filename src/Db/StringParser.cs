/*
 * Extracts one field value from a pipe-separated message by its id.
 */
using System;


namespace Inventory.Db
{
    static class StringParser
    {
        public static string GetField(string data, string fieldId, int fieldLen = 0)
        {
            fieldId = "|" + fieldId;
            // "|" plus the id is tried first; if it is absent, the first bare occurrence anywhere
            // is used.
            int index = data.IndexOf(fieldId, StringComparison.Ordinal);

            if (index < 0)
            {
                fieldId = fieldId.Remove(0, 1);
                index = data.IndexOf(fieldId, StringComparison.Ordinal);

            }
            if (index < 0)
                return "";

            index += fieldId.Length;
            int endOfword;

            var rest = data.Substring(index);

            // Without fieldLen the value runs to the next '|', so "|AJTitle|AQ" gives "Title";
            // with no '|' after it the result is "". With fieldLen, exactly that many characters
            // are returned, or "" if fewer remain.
            if (fieldLen > 0)
                endOfword = rest.Length >= fieldLen ? fieldLen : -1;
            else
                endOfword = rest.IndexOf('|');
            if (endOfword >= 0)
                return rest.Substring(0, fieldLen == 0 ? endOfword : fieldLen);
            return "";
        }
    }
}
