/*
 * Runs a delegate on every item pushed into its public pipe, using a fixed set of background
 * threads started in the constructor. Each thread enumerates the same pipe, so each item goes to
 * only one thread. After each item, a thread waits while the processor is paused and then sleeps
 * for the given period.
 */
using System.Collections.Generic;
using System.Threading;

namespace AsyncData
{
    public class AsyncProcessor<PipeType> {
        public readonly AsyncPipe<PipeType> pipe = new AsyncPipe<PipeType>();
        public delegate void Drop(PipeType el);

        private List<Thread> threads = new List<Thread>();

        /// <summary>
        /// Reset by PauseWhenCan. Threads check it only after finishing an item, so a pause takes
        /// hold between items.
        /// </summary>
        private ManualResetEvent IsNoPauseAll = new ManualResetEvent(true);

        private int waittime;

        private Drop Proc;

        public AsyncProcessor(Drop OnProc, int Threads, int SleepPeriod) {
            Proc = OnProc;
            waittime = SleepPeriod;
            PrepareThreads(Threads, DoProcDrop);
        }

        public void PauseWhenCan() {IsNoPauseAll.Reset();}
        public void ResumeAll() { IsNoPauseAll.Set(); }
        /// <summary>
        /// Aborts every worker, ignoring any exception this raises, and then empties the queue
        /// without waiting.
        /// </summary>
        public void ForceStopClear()
        {
            foreach(var th in threads)
            {
                try    // безопасно прерываем все выполняющиеся задачи
                {
                    th.Abort();
                }
                catch
                {

                }
            }

            pipe.TryPopAll();   // очищаем очередь

        }


        private void PrepareThreads(int Threads, ThreadStart Proc) {
            // Each thread name combines the delegate's text, the item type and the thread's index.
            string thisClassName = "AsyncProcessor(" + Proc.ToString() + ")<" + typeof(PipeType).ToString() + "> №";
            for (int i = 0; i < Threads; i++) {
                Thread th = new Thread(Proc) { Name = thisClassName + i.ToString(), IsBackground = true };
                threads.Add(th);
                th.Start();
            }
        }

        private void DoProcDrop()
        {
            foreach (var el in pipe)
            {
                Proc(el);
                IsNoPauseAll.WaitOne();
                Thread.Sleep(waittime);
            }
        }
    }
}
