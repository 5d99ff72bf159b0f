/*
 * Looks up one value of an ini file by reading the whole file again on every Read call,
 * remembering the section header passed last.
 */
using System;
using System.IO;

namespace Inventory.Lib
{
    /// <summary>
    /// Reads "key=value" lines under "[section]" headers of an ini file.
    /// </summary>
    public class IniFile
    {
        private readonly string path;

        public IniFile(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// A missing file, section or key gives "".
        /// </summary>
        public string Read(string key, string section)
        {
            if (!File.Exists(path))
                return "";

            var current = "";
            // The first matching line wins, so a later duplicate key in the same section is never
            // seen.
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // A header such as "[ Reader ]" becomes "Reader"; a line with only one of the
                    // brackets is not a header.
                    current = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }

                // eq > 0 skips lines with no '=' or with '=' first; names compare ignoring case,
                // so " interval = 5 " under [reader] answers Read("Interval", "Reader") with "5".
                var eq = line.IndexOf('=');
                if (eq > 0 && string.Equals(current, section, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(eq + 1).Trim();
                }
            }
            return "";
        }
    }
}
