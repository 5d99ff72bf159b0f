/*
 * A blocking queue like AsyncPipe that also counts items handed out but not yet reported as done.
 * Pop, PopAll and TryPopAll add the number of items they return to that count. The consumer lowers
 * the count with ProcessedOne or zeroes it with ProcessedAll. A third manual-reset event is set
 * whenever the count is assigned zero and reset when the count is nonzero or new items are pushed.
 * WaitForProcessed therefore lets a producer wait until everything pushed and taken has been
 * handled. Every change to the count happens under the lock on the queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace AsyncData
{
    public class AsyncProcessablePipe<PipeType> : IEnumerable<PipeType> {

        private Queue<PipeType> Data = new Queue<PipeType>();
        private ManualResetEvent DataPresent = new ManualResetEvent(false);
        private ManualResetEvent DataClear = new ManualResetEvent(true);
        /// <summary>
        /// Starts signalled because nothing has been pushed or taken yet.
        /// </summary>
        private ManualResetEvent DataProcessed = new ManualResetEvent(true);
        private int ProcessCount;
        /// <summary>
        /// Every assignment through this property, including ++, -- and +=, updates the event: zero
        /// sets it, any other value, negative included, resets it. Example: from 2, two
        /// ProcessedOne calls give 1 (reset) and then 0 (set).
        /// </summary>
        private int waitProcessItems
        {
            set { 
                ProcessCount = value;
                if (ProcessCount == 0)
                {
                    DataProcessed.Set();
                }
                else
                {
                    DataProcessed.Reset();
                }
            }
            get { return ProcessCount; }
        }
        private int MaxQueueLength = -1;
        private bool Overflow;

        public AsyncProcessablePipe () {
            MaxQueueLength = -1;
            Overflow = false;
        }

        public AsyncProcessablePipe(int MaxLength) {
            if (MaxLength <= 0)
            {
                throw new NoSenseZeroBufferError();
            }
            Overflow = true;
            MaxQueueLength = MaxLength;
        }

        /// <summary>
        /// Pushing also resets the processed event, so WaitForProcessed waits for new items as
        /// well, even while the count is zero.
        /// </summary>
        private void SetHasData() {
            DataPresent.Set();
            DataClear.Reset();
            DataProcessed.Reset();
        }

        /// <summary>
        /// Leaves the processed event alone, since it follows the count and not the queue.
        /// </summary>
        private void SetNoData() {
            DataPresent.Reset();
            DataClear.Set();
        }

        public static AsyncProcessablePipe<PipeType> operator + (AsyncProcessablePipe<PipeType> pipe, PipeType element) {
            pipe.Push(element);
            return pipe;
        }
        public static AsyncProcessablePipe<PipeType> operator + (AsyncProcessablePipe<PipeType> pipe, IEnumerable<PipeType> elements) {
            pipe.PushArray(elements);
            return pipe;
        }
        
        public void Clear() {
            lock (Data)
            {
                if (Data.Count > 0)
                {
                    Data.Clear();
                    SetNoData();
                    // The dropped items were never taken, so with nothing taken there is no work
                    // left to wait for.
                    if (waitProcessItems == 0) DataProcessed.Set();
                } 
            }
        }

        public void Push(PipeType element) {
            if(element==null)
            {
                return;
            }

            lock (Data) {
                if(Overflow)
                if (Data.Count >= MaxQueueLength)
                {
                    Data.Dequeue();
                }

                // просто добавляем элемент в очередь
                Data.Enqueue(element);

                // можно считывать данные
                // удаляем ManualResetEvent "нет данных"
                SetHasData();
            }
        }

        public void PushArray(IEnumerable<PipeType> elements) {
            if(!elements.GetEnumerator().MoveNext()) // если список элементов пуст, то не делаем ничего
            {
                return;
            }

            lock (Data) {
                bool hasNewData = false;
                foreach (var el in elements)
                {
                    hasNewData = true;

                    if (Overflow)
                        if (Data.Count >= MaxQueueLength)
                        {
                            Data.Dequeue();
                        }

                    // просто добавляем элемент в очередь
                    Data.Enqueue(el);
                }

                if (hasNewData)
                {
                    // можно считывать данные
                    // удаляем ManualResetEvent "нет данных"
                    SetHasData();
                }
            }
        }

        /// <summary>
        /// Raises the count before returning, so each item from here must later be matched by
        /// ProcessedOne or ProcessedAll. Checking for exactly one item before dequeuing marks the
        /// queue empty when this call takes its last item.
        /// </summary>
        public PipeType Pop () { 
            while (true)
            {
                // ожидает ManualResetEvent "есть данные"
                DataPresent.WaitOne();

                lock (Data) {
                    // если есть данные
                    if (Data.Count > 0) {
                        // делаем вид, что будем трудиться
                        waitProcessItems++;

                        // если данных в очереди всего 1 и мы его сейчас считаем
                        // то делаем вид, что данных уже нет 
                        if (Data.Count == 1)
                        {
                            SetNoData();
                        }

                        // возвращаем элемент из очереди
                        return Data.Dequeue();
                    }
                }
            }
        }

        /// <summary>
        /// Adds the array length to the count, so the caller owes that many ProcessedOne calls or
        /// one ProcessedAll.
        /// </summary>
        public PipeType[] PopAll() {
            while (true) {
                // ожидает ManualResetEvent "есть данные"
                DataPresent.WaitOne();

                lock (Data)
                {
                    // если есть данные
                    if (Data.Count > 0)
                    {
                        //  сбрасываем ManualResetEvent "есть данные"
                        SetNoData();

                        // делаем копию данных
                        var elements = Data.ToArray();

                        // очищаем очередь
                        Data.Clear();

                        // делаем вид, что будем трудиться
                        waitProcessItems += elements.Length;

                        // возвращаем очередь данных
                        return elements;
                    }
                }
            }
        }

        /// <summary>
        /// Does not wait; on an empty queue it adds zero, and the setter then sets the processed
        /// event if the count is already zero.
        /// </summary>
        public PipeType[] TryPopAll() {
            lock (Data) {
                    //  сбрасываем ManualResetEvent "есть данные"
                    SetNoData();

                    // делаем копию данных
                    var elements = Data.ToArray();

                    // очищаем очередь
                    Data.Clear();

                    // делаем вид, что будем трудиться
                    waitProcessItems += elements.Length;

                    // возвращаем очередь данных
                    return elements;

            }
        }

        public PipeType[] ToArray() {
            lock (Data)
            {
                return Data.ToArray();
            }
        }


        /// <summary>
        /// The count has no lower bound, so more calls than items taken drive it negative, which
        /// keeps the processed event reset.
        /// </summary>
        public void ProcessedOne() {
            lock (Data) {
                waitProcessItems--;
            }
        }

        /// <summary>
        /// Drops every outstanding item from the count at once and sets the processed event.
        /// </summary>
        public void ProcessedAll() {
            lock (Data)
            {
                waitProcessItems = 0;
            }
        }

        public void WaitForClear() {
            DataClear.WaitOne();
        }
        /// <summary>
        /// Returns at once on a pipe that has never been pushed to, because the event starts set.
        /// </summary>
        public void WaitForProcessed()
        {
            DataProcessed.WaitOne();
        }

        public int Count {
            get {
                lock (Data) {
                    return Data.Count;
                }
            }
        }

        public IEnumerator<PipeType> GetEnumerator()
        {
            return new _enumerate(this);
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        class _enumerate : IEnumerator<PipeType>
        {
            private AsyncProcessablePipe<PipeType> _items;
            private PipeType current;
            /// <summary>
            /// False only before the first MoveNext, so the first call has no previous item to
            /// report.
            /// </summary>
            private bool HasCurrent;
            public _enumerate(AsyncProcessablePipe<PipeType> pipe)
            {
                _items = pipe;
            }

            public PipeType Current
            {
                get
                {
                    return current;
                }
            }

            public void Dispose()
            {
                // ignore!
            }

            object IEnumerator.Current
            {
                get
                {
                    return current;
                }
            }

            /// <summary>
            /// Reports the previous item as done just before fetching the next, so the item in a
            /// foreach body counts as processed when the loop asks for another. The last item taken
            /// stays counted, since MoveNext never returns false and Dispose does nothing.
            /// </summary>
            public bool MoveNext()
            {
                if (HasCurrent)
                {
                    _items.ProcessedOne();
                }

                HasCurrent = true;
                current = _items.Pop();
                return true;
            }

            public void Reset()
            {
                throw new NotSupportedException();
            }
        }
    }
}
