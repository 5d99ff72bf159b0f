/*
 * Holds the application's settings: database connection, the Dm template to write, text encoding,
 * check and read flags, reader type, AFI byte values and a device IP. LoadValues fills every
 * member from a SettingsHolder, passing a default with each key, and GetValuesToSave turns them
 * back into string pairs under the same keys for the next load. LoadValues must run first, because
 * DbSettings, DmToWrite and Enc stay null until it does.
 */
using System.Text;
using Inventory.Settings;
using System.Collections.Generic;
using System;

namespace Inventory
{
    public class Config
    {
        public DbSettings DbSettings;
        public Encoding Enc;

        public bool IsOnlineMode { get; set; }

        public bool CheckEas { get; set; }

        public bool CheckDm { get; set; }

        public bool ReadEas { get; set; }

        public bool CheckPlaces { get; set; }

        /// <summary>
        /// True before LoadValues runs; LoadValues then replaces it with the stored value.
        /// </summary>
        public bool OneOpenMode { get; set; } = true;

        public string Delimiter { get; set; }

        public DmMode DmMode { get; set; }

        public bool PlaySound { get; set; }

        public bool WriteDm { get; set; }

        public DmData DmToWrite { get; set; }

        public bool IsAndeaReader { get; set; }

        public bool ReadAfi { get; set; }

        public byte AfiOnValue { get; set; }

        public byte AfiOffValue { get; set; }

        public string Ip { get; set; }

        public void LoadValues(SettingsHolder holder)
        {
            // Scratch targets for the TryParse calls below; getBool is reused and overwritten by
            // each flag, so its value only matters inside the expression that just set it.
            int port = 0;
            bool getBool = false;

            // Text that fails to parse falls back to the same value as the default key, so a
            // stored DbPort of "abc" still gives port 6666.
            DbSettings = new DbSettings
            {
                DbName = holder.Get<string>("DbName", ""),
                Ip = holder.Get<string>("DbIP", "127.0.0.1"),
                Port = int.TryParse(holder.Get<string>("DbPort", "6666"), out port) ? port : 6666,
                IsUseLogin = bool.TryParse(holder.Get<string>("IsUseLogin", "false"), out getBool) ? getBool : false,
                Login = holder.Get<string>("DbLogin", ""),
                Password = holder.Get<string>("DbPassword", ""),
                LocationCode = holder.Get<string>("LocationCode", "")
            };

            TypeUsage typeUsage;

            // Enum.TryParse accepts member names case-sensitively, so "book" falls back to
            // TypeUsage.Book; a numeric string such as "7" parses even if no member has that
            // value.
            DmToWrite = new DmData
            {
                Country = holder.Get<string>("DmCountry", ""),
                Isil = holder.Get<string>("DmIsil", ""),
                TypeUsage = Enum.TryParse<TypeUsage>(holder.Get<string>("DmTypeUsage", "Book"), out typeUsage) ? typeUsage : TypeUsage.Book,
                ChangeCountry = bool.TryParse(holder.Get<string>("ChangeCountry", "false"), out getBool) ? getBool : false,
                ChangeIsil = bool.TryParse(holder.Get<string>("ChangeIsil", "false"), out getBool) ? getBool : false,
                ChangeTypeUsage = bool.TryParse(holder.Get<string>("ChangeTypeUsage", "false"), out getBool) ? getBool : false
            };

            try
            {
                // GetEncoding throws for an unknown name, and the catch then uses
                // Encoding.Default.
                Enc = Encoding.GetEncoding(holder.Get<string>("Encoding", "utf-8"));
            }
            catch
            {
                Enc = Encoding.Default;
            }

            IsOnlineMode = bool.TryParse(holder.Get<string>("IsOnlineMode", "false"), out getBool) ? getBool : false;

            CheckEas = bool.TryParse(holder.Get<string>("CheckEas", "false"), out getBool) ? getBool : false;

            ReadEas = bool.TryParse(holder.Get<string>("ReadEas", "false"), out getBool) ? getBool : false;

            CheckDm = bool.TryParse(holder.Get<string>("CheckDm", "false"), out getBool) ? getBool : false;

            CheckPlaces = bool.TryParse(holder.Get<string>("CheckPlaces", "false"), out getBool) ? getBool : false;

            Delimiter = holder.Get<string>("Delimiter", "&&");

            // Unlike the flags above, these four are requested as typed values, so how bad text
            // converts depends on the holder, not on this method.
            OneOpenMode = holder.Get<bool>("OneOpenMode", true);

            PlaySound = holder.Get<bool>("PlaySound", false);

            WriteDm = holder.Get<bool>("WriteDm", false);

            // The cast does not check the number, so any int becomes a DmMode; it is saved back as
            // that int.
            DmMode = (DmMode)holder.Get<int>("DmMode", 0);

            // The comparison ignores case, so "andea" also selects the Andea reader; any other
            // reader name loads as false and is saved back as an empty string.
            IsAndeaReader = holder.Get<string>("ReaderType", "").ToUpper() == "ANDEA";

            ReadAfi = bool.TryParse(holder.Get<string>("ReadAfi", "false"), out getBool) ? getBool : false;

            // Values outside 0 to 255, such as "300" or "-1", fail to parse and become 0.
            AfiOnValue = byte.TryParse(holder.Get<string>("AfiOnValue", "0"), out byte getByte) ? getByte : (byte)0;

            AfiOffValue = byte.TryParse(holder.Get<string>("AfiOffValue", "0"), out getByte) ? getByte : (byte)0;

            Ip = holder.Get<string>("Ip", "192.168.1.8");
        }

        /// <summary>
        /// Every key here matches one read in LoadValues, and bool values are written as "True" or
        /// "False", which bool.TryParse reads back regardless of case.
        /// </summary>
        public Dictionary<string, string> GetValuesToSave()
        {
            var dictionary = new Dictionary<string, string>();
            
            try
            {
                dictionary.Add("DbName", DbSettings.DbName);
                dictionary.Add("DbIP", DbSettings.Ip);
                dictionary.Add("DbPort", DbSettings.Port.ToString());
                dictionary.Add("IsUseLogin", DbSettings.IsUseLogin.ToString());
                dictionary.Add("DbLogin", DbSettings.Login);
                dictionary.Add("DbPassword", DbSettings.Password);
                dictionary.Add("LocationCode", DbSettings.LocationCode);

                dictionary.Add("DmCountry", DmToWrite.Country);
                dictionary.Add("DmIsil", DmToWrite.Isil);
                dictionary.Add("DmTypeUsage", DmToWrite.TypeUsage.ToString());
                dictionary.Add("ChangeCountry", DmToWrite.ChangeCountry.ToString());
                dictionary.Add("ChangeIsil", DmToWrite.ChangeIsil.ToString());
                dictionary.Add("ChangeTypeUsage", DmToWrite.ChangeTypeUsage.ToString());

                dictionary.Add("Encoding", Enc.WebName);

                dictionary.Add("IsOnlineMode", IsOnlineMode.ToString());

                dictionary.Add("CheckEas", CheckEas.ToString());

                dictionary.Add("CheckDm", CheckDm.ToString());

                dictionary.Add("CheckPlaces", CheckPlaces.ToString());

                dictionary.Add("Delimiter", Delimiter);

                dictionary.Add("OneOpenMode", OneOpenMode.ToString());

                dictionary.Add("PlaySound", PlaySound.ToString());

                dictionary.Add("WriteDm", WriteDm.ToString());

                dictionary.Add("DmMode", ((int)DmMode).ToString());

                dictionary.Add("ReadEas", ReadEas.ToString());

                dictionary.Add("ReaderType", IsAndeaReader ? "Andea":"");

                dictionary.Add("ReadAfi", ReadAfi.ToString());

                dictionary.Add("AfiOnValue", AfiOnValue.ToString());

                dictionary.Add("AfiOffValue", AfiOffValue.ToString());

                dictionary.Add("Ip", Ip);

                return dictionary;
            }
            catch
            {
                // Returns the pairs added before the failure; for example, if LoadValues never
                // ran, DbSettings is null and the dictionary comes back empty.
                return dictionary;
            }
        }
    }
}
