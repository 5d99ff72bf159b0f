/*
 * Opens the shared reader off the calling thread and reports the outcome once through a callback.
 * Run starts a fresh BackgroundWorker on each call. Its work step opens the reader only if it is
 * not open yet, and counts an already open reader as success. The completion handler then passes
 * that boolean to the callback.
 */
using System.ComponentModel;

namespace Inventory
{
    internal class BWIsReaderOpen
    {
        private IsReaderOpenCallback _isReaderOpenCallback = null;
        private object locker = new object();

        public BWIsReaderOpen(IsReaderOpenCallback callback)
        {
            _isReaderOpenCallback = callback;
        }

        public void Run()
        {
            lock (locker)
            {
                BackgroundWorker bWorker = new BackgroundWorker();
                bWorker.DoWork += new DoWorkEventHandler(worker_DoWork);
                bWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                bWorker.RunWorkerAsync();
            }
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            lock (locker)
            {
                _isReaderOpenCallback((bool)e.Result);
            }
        }

        /// <summary>
        /// Any exception while checking or opening the reader becomes false, so the callback always
        /// gets a bool.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (!App.Reader.IsReaderOpen)
                {
                    e.Result = App.Reader.OpenReader();
                }
                else
                {
                    e.Result = true;
                }
            }
            catch
            {
                e.Result = false;
            }
        }
    }
}
