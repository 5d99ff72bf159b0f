/*
 * Runs a background thread that drains a queue of serial-number and DM pairs and writes each DM to
 * a tag through the native RFID library, raising DmWrited on success. Callers push commands into
 * DmWriteCommands after Start; failed writes are requeued, so a command stays in circulation until
 * its write succeeds.
 */
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Inventory.Db.ThreadWorker;
using AsyncData;
using System.Collections.Generic;

namespace Inventory
{
    class WriteDmWorker
    {
        /// <summary>
        /// Native write call; the code treats a return value of 1 as success.
        /// </summary>
        [DllImport("EasyBook_Rfid.dll", EntryPoint = "RfidDM15WritePtr")]
        public static extern int RfidDM15WritePtr(StringBuilder uid, StringBuilder dm, int readerNo = 1);

        public delegate void WriteDmEventHandler(string sn);

        public event WriteDmEventHandler DmWrited;

        public AsyncPipe<KeyValuePair<string, Dm>> DmWriteCommands = new AsyncPipe<KeyValuePair<string, Dm>>();

        private Thread dmThread = null;

        private void OnDmWrited(string sn)
        {
            // Raised on the worker thread, so UI subscribers have to marshal back to the
            // dispatcher.
            DmWrited?.Invoke(sn);
        }

        public WriteDmWorker Start()
        {
            dmThread = new Thread(ThreadWorks)
            {
                IsBackground = true
            };

            // Start creates a fresh pipe before launching the thread, so commands must be pushed
            // after Start returns.
            DmWriteCommands = new AsyncPipe<KeyValuePair<string, Dm>>();

            dmThread.Start();

            return this;
        }

        public void Stop()
        {
            try
            {
                dmThread?.Abort();
            }
            catch
            {
                
            }
            
        }

        private bool WriteDm(string sn, Dm dm)
        {
            try
            {
                // A null result from SetValuesToWrite makes the write fail, so the command is
                // requeued.
                var expectedDm = DmWork.SetValuesToWrite(dm);
                if (expectedDm != null)
                {
                    // When the computed DM equals the current one, nothing is written and the
                    // command counts as done.
                    if (expectedDm == dm)
                        return true;

                    lock (App.readerLocker)
                    {
                        var sbSn = new StringBuilder(sn);
                        // The DM goes to the native call as a semicolon-separated string of usage
                        // type number, complect number, complect count, id, country and ISIL, in
                        // that order.
                        var sbDm = new StringBuilder((int)expectedDm.TypeUsage + ";" + expectedDm.ComplectNo + ";" +
                                                     expectedDm.ComplectCount + ";" + expectedDm.Id + ";" +
                                                     expectedDm.Country + ";" + expectedDm.Isil);

                        return RfidDM15WritePtr(sbSn, sbDm) == 1;
                    }
                }
                return false;

            }
            catch
            {
                // Any exception also counts as failure, so the command is retried.
                return false;
            }
        }

        private void ThreadWorks()
        {
            foreach (var dmCommand in DmWriteCommands)
            {
                // Failed writes go back into the pipe and are tried again 200 ms later.
                if (WriteDm(dmCommand.Key, dmCommand.Value))
                    OnDmWrited(dmCommand.Key);
                else
                {
                    Thread.Sleep(200);
                    DmWriteCommands.Push(dmCommand);
                }
            }
        }
    }
}
