/*
 * Runs Config against a real settings.xml in a fresh temporary directory: each test writes the
 * file it needs, loads it through SettingsHolder and FileSettings, and checks the values Config
 * takes, its defaults and its fallbacks. xUnit builds a new instance per test, so the constructor
 * and Dispose bracket every test.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Inventory;
using Inventory.Settings;
using Xunit;

namespace MileVan.Tests
{
    /// <summary>
    /// settings.xml as App loads it at the start and MainWindow saves it on close.
    /// </summary>
    public class SettingsTests : IDisposable
    {
        private readonly string oldDir = Environment.CurrentDirectory;

        public SettingsTests()
        {
            // A random name keeps runs apart; making it the current directory is what lets the
            // relative path "settings.xml" resolve inside it.
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            Environment.CurrentDirectory = dir;
        }

        public void Dispose()
        {
            // Restoring first means the directory being deleted is no longer the working
            // directory; true removes settings.xml with it.
            var dir = Environment.CurrentDirectory;
            Environment.CurrentDirectory = oldDir;
            Directory.Delete(dir, true);
        }

        private static Config Load()
        {
            var config = new Config();
            // The callback drops any message SettingsHolder passes to it.
            config.LoadValues(new SettingsHolder(msg => { }, new FileSettings("settings.xml")));
            return config;
        }

        private static void Write(string values)
        {
            // Each setting is a child element named after it inside the SettingsData root.
            File.WriteAllText("settings.xml", "<SettingsData>" + values + "</SettingsData>");
        }

        [Fact]
        public void StoredValuesAreReadAndSavedBackUnchanged()
        {
            Write("<DbIP>10.1.2.3</DbIP><DbPort>7000</DbPort><IsUseLogin>True</IsUseLogin><Encoding>utf-16</Encoding>" +
                  "<DmMode>2</DmMode><ReaderType>andea</ReaderType><Delimiter>;</Delimiter><WriteDm>True</WriteDm>" +
                  "<DmTypeUsage>Deleted</DmTypeUsage><ChangeIsil>True</ChangeIsil><AfiOnValue>7</AfiOnValue>");

            var config = Load();

            Assert.Equal("10.1.2.3", config.DbSettings.Ip);
            Assert.Equal(7000, config.DbSettings.Port);
            Assert.True(config.DbSettings.IsUseLogin);
            Assert.Equal(Encoding.Unicode, config.Enc);
            Assert.Equal(DmMode.ShortDm, config.DmMode);
            Assert.True(config.IsAndeaReader);
            Assert.Equal(";", config.Delimiter);
            Assert.True(config.WriteDm);
            Assert.Equal(TypeUsage.Deleted, config.DmToWrite.TypeUsage);
            Assert.True(config.DmToWrite.ChangeIsil);
            Assert.Equal(7, config.AfiOnValue);

            // Saving and reloading must give the same values, so nothing read above is lost or
            // changed on its way back to the file.
            var saved = config.GetValuesToSave();
            new SettingsHolder(msg => { }, new FileSettings("settings.xml")).SaveSettingToFile(saved);

            Assert.Equal(saved, Load().GetValuesToSave());
        }

        [Fact]
        public void MissingFileGivesDefaults()
        {
            // No file is written, so every value comes from the defaults.
            var config = Load();

            Assert.Equal("127.0.0.1", config.DbSettings.Ip);
            Assert.Equal(6666, config.DbSettings.Port);
            Assert.Equal(Encoding.UTF8, config.Enc);
            Assert.Equal("&&", config.Delimiter);
            Assert.True(config.OneOpenMode);
            Assert.False(config.IsOnlineMode);
            Assert.Equal(DmMode.Sn, config.DmMode);
            Assert.Equal(TypeUsage.Book, config.DmToWrite.TypeUsage);
        }

        [Fact]
        public void BadValuesFallBack()
        {
            // Each value is unparsable or out of range; an empty Delimiter stays "" rather than
            // falling back to the "&&" default.
            Write("<DbPort>abc</DbPort><Encoding>no-such-encoding</Encoding><DmTypeUsage>Nothing</DmTypeUsage>" +
                  "<IsOnlineMode>yes</IsOnlineMode><OneOpenMode>maybe</OneOpenMode><AfiOffValue>300</AfiOffValue><Delimiter></Delimiter>");

            var config = Load();

            Assert.Equal(6666, config.DbSettings.Port);
            // An unknown encoding name gives Encoding.Default, while a missing one gives UTF-8 as
            // the test above shows.
            Assert.Equal(Encoding.Default, config.Enc);
            Assert.Equal(TypeUsage.Book, config.DmToWrite.TypeUsage);
            Assert.False(config.IsOnlineMode);
            Assert.True(config.OneOpenMode);
            // 300 gives 0, not a wrapped or clipped number.
            Assert.Equal(0, config.AfiOffValue);
            Assert.Equal("", config.Delimiter);
        }

        [Fact]
        public void DoubleReadsBackOnADecimalCommaLocale()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // ru-RU writes 0.5 as "0,5", so Set and Get must agree on the number format for the
            // value to come back.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
            try
            {
                var holder = new SettingsHolder(msg => { }, new FileSettings("settings.xml"));
                holder.Set("Value", 0.5);

                Assert.Equal(0.5, holder.Get("Value", 0.0));
            }
            finally
            {
                // The culture belongs to the test thread and is put back even when an assert
                // fails.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
