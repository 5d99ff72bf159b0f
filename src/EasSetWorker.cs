using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using AsyncData;

namespace Inventory
{
    class EasSetWorker
    {
        public delegate void SetEasEventHandler(string sn);

        /// <summary>
        /// Срабатывает при внесении Eas для SN в RFID-метку
        /// </summary>
        public event SetEasEventHandler EasSetted;
        private void OnEasSetted(string sn)
        {
            EasSetted?.Invoke(sn);
        }
        
        private Thread easThread;

        public AsyncPipe<string> EasCommands = new AsyncPipe<string>();

        /// <summary>
        /// Записывает в RFID-метку команду Eas
        /// </summary>
        [DllImport("EasyBook_Rfid.dll")]
        public static extern int RfidEASSetPtr(StringBuilder uid, byte value, int readerNo = 1);

        public EasSetWorker()
        {

        }

        /// <summary>
        /// Запустить этот воркер и возвратить его
        /// </summary>
        public EasSetWorker Start()
        {
            // The background thread does not keep the process alive when the application closes.
            easThread = new Thread(ThreadWorks) { IsBackground = true };
            // A fresh pipe is created on each start, so any commands pushed before this point are
            // dropped.
            EasCommands = new AsyncPipe<string>();
            easThread.Start();

            return this;
        }

        public void Stop()
        {
            try
            {
                easThread?.Abort();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Установить бит Eas для SN. Если Rfid-метка не связана - возвращает false.
        /// </summary>
        private bool SetEas(string sn)
        {
            try
            {
                // The lock keeps this call from overlapping with other code that uses the reader
                // through App.readerLocker.
                lock (App.readerLocker)
                {
                    // The value 1 is passed as the EAS byte, and only a return of 1 counts as
                    // success.
                    return RfidEASSetPtr(new StringBuilder(sn), 1, 1) == 1;
                }
            }
            catch
            {
                return false;
            }
        }

        private void ThreadWorks()
        {
            foreach(var command in EasCommands)
            {
                if (SetEas(command))
                {
                    OnEasSetted(command);
                }
                else
                {
                    // A failed serial number goes back into the pipe and is retried with no limit,
                    // 200 ms apart, for as long as the thread runs.
                    Thread.Sleep(200);
                    EasCommands.Push(command);
                }
            }
        }
    }
}
