/*
 * Holds the process-wide state shared by the windows and workers: the loaded config, settings
 * holder, active RFID reader and current place. At startup the settings file is read into Config,
 * and Config then decides which reader implementation is built, so anything touching Reader must
 * run after Application_Startup.
 */
using System.Collections.Concurrent;
using System.Windows;
using Inventory.Db.ThreadWorker;
using Inventory.Settings;
using Inventory.Andea;
using Inventory.Db;

namespace Inventory
{
    public partial class App : Application
    {
        /// <summary>
        /// Lock taken around native reader calls, such as the DM write in WriteDmWorker, so only
        /// one thread talks to the reader at a time.
        /// </summary>
        public static object readerLocker = new object();        
        public static IDataBase Database;
        public static Config TempConfig;

        public static Config Config { get; set; } = new Config();

        public static SettingsHolder Holder;

        public static IReader Reader;
        public static string CurrentPlace = "";

        /// <summary>
        /// Read by the poll thread while the UI thread adds to it.
        /// </summary>
        public static ConcurrentDictionary<string, string> SnDms = new ConcurrentDictionary<string, string>();

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Holder = new SettingsHolder(OnLog, new FileSettings("settings.xml"));
            Config.LoadValues(Holder);

            if(Config.IsAndeaReader)
            {
                Reader = new AndeaReader(Config.Ip, Config.ReadAfi, Config.AfiOnValue, Config.AfiOffValue);
            }
            else
            {
                Reader = new AnyReader();
            }
        }

        private void OnLog(string msg)
        {
        }

        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;
        }
    }
}
