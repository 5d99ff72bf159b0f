/*
 * A thread-safe blocking queue: producers add items with Push, PushArray or the + operators, and
 * consumers block in Pop or PopAll until an item arrives. Every read or change of the queue
 * happens under a lock on the queue object itself. Two manual-reset events mirror its state, one
 * signalled while items are waiting and the other while it is empty. When built with a maximum
 * length, the queue drops its oldest item to make room, so it never holds more than that many.
 * Enumerating it does not end by itself, because each step blocks in Pop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace AsyncData
{
    public class AsyncPipe<PipeType> : IEnumerable<PipeType> {

        /// <summary>
        /// The queue object also serves as the lock for every member that reads or changes it.
        /// </summary>
        private Queue<PipeType> Data = new Queue<PipeType>();
        /// <summary>
        /// Signalled while at least one item is queued; Pop and PopAll wait on it.
        /// </summary>
        private ManualResetEvent DataPresent = new ManualResetEvent(false);
        /// <summary>
        /// Starts signalled because a new pipe is empty; WaitForClear waits on it.
        /// </summary>
        private ManualResetEvent DataClear = new ManualResetEvent(true);
        /// <summary>
        /// -1 means no limit; dropping is governed by Overflow, which is true only when a limit was
        /// passed to the constructor.
        /// </summary>
        private int MaxQueueLength = -1;
        private bool Overflow;

        public AsyncPipe () {
            MaxQueueLength = -1;
            Overflow = false;
        }

        /// <summary>
        /// Example: with MaxLength 3 and a, b, c queued, pushing d dequeues a first, leaving b, c,
        /// d.
        /// </summary>
        public AsyncPipe(int MaxLength) {
            if (MaxLength <= 0)
            {
                throw new NoSenseZeroBufferError();
            }
            Overflow = true;
            MaxQueueLength = MaxLength;
        }

        /// <summary>
        /// Called only under the lock, so the two events always end up in opposite states together.
        /// </summary>
        private void SetHasData() {
            DataPresent.Set();
            DataClear.Reset();
        }

        private void SetNoData() {
            DataPresent.Reset();
            DataClear.Set();
        }

        public static AsyncPipe<PipeType> operator + (AsyncPipe<PipeType> pipe, PipeType element) {
            pipe.Push(element);
            return pipe;
        }
        public static AsyncPipe<PipeType> operator + (AsyncPipe<PipeType> pipe, IEnumerable<PipeType> elements) {
            pipe.PushArray(elements);
            return pipe;
        }

        /// <summary>
        /// Null items are ignored; for a value type the comparison with null is false, so every
        /// value is queued.
        /// </summary>
        public void Push(PipeType element) {
            if(element==null)
            {
                return;
            }

            // The length is checked before enqueueing, so after each push the count is at most
            // MaxQueueLength.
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

        /// <summary>
        /// The emptiness check uses its own enumerator, and the foreach below walks elements again
        /// from the start.
        /// </summary>
        public void PushArray(IEnumerable<PipeType> elements) {
            if(!elements.GetEnumerator().MoveNext()) // если список элементов пуст, то не делаем ничего
            {
                return;
            }

            lock (Data) {
                // The events are changed only if the second walk actually yielded an item.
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
        /// On an empty queue nothing changes, and the events keep their state.
        /// </summary>
        public void Clear()
        {
            lock (Data)
            {
                if (Data.Count > 0)
                {
                    Data.Clear();
                    SetNoData();
                }
            }
        }

        /// <summary>
        /// Loops because one Set can release several waiting consumers; one that finds the queue
        /// already emptied by another goes back to waiting. The events are switched only when the
        /// last item is taken.
        /// </summary>
        public PipeType Pop () { 
            while (true)
            {
                // ожидает ManualResetEvent "есть данные"
                DataPresent.WaitOne();

                lock (Data) {
                    // если есть данные
                    if (Data.Count > 0) {
                        // забираем элемент из очереди
                        var pop = Data.Dequeue();

                        // если очередь пуста, то делаем вид, что данных нет
                        if (Data.Count == 0)
                        {
                            //  сбрасываем ManualResetEvent "есть данные"
                            SetNoData();
                        }

                        return pop;
                    }
                }
            }
        }

        /// <summary>
        /// Returns every queued item in one array, oldest first, waiting if the queue is empty.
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

                        // возвращаем очередь данных
                        return elements;
                    }
                }
            }
        }

        /// <summary>
        /// Does not wait: on an empty queue it returns an empty array and still sets the events to
        /// the empty state.
        /// </summary>
        public PipeType[] TryPopAll() {
            lock (Data) {
                //  сбрасываем ManualResetEvent "есть данные"
                SetNoData();

                // делаем копию данных
                var elements = Data.ToArray();

                // очищаем очередь
                Data.Clear();

                // возвращаем очередь данных
                return elements;

            }
        }

        /// <summary>
        /// Returns a copy and leaves the items queued.
        /// </summary>
        public PipeType[] ToArray() {
            lock (Data)
            {
                return Data.ToArray();
            }
        }
        /// <summary>
        /// Returns at once if the queue is empty, otherwise once a consumer or Clear empties it; a
        /// Push may refill it before the caller acts.
        /// </summary>
        public void WaitForClear() {
            DataClear.WaitOne();
        }

        public int Count {
            get {
                lock (Data) {
                    return Data.Count;
                }
            }
        }

        /// <summary>
        /// Each enumerator removes the items it yields, so several enumerators share the items
        /// between them rather than each seeing all of them.
        /// </summary>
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
            private AsyncPipe<PipeType> _items;
            private PipeType current;
            public _enumerate(AsyncPipe<PipeType> pipe)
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
            /// Always returns true, so a foreach over the pipe keeps blocking in Pop for the next
            /// item and never ends on its own.
            /// </summary>
            public bool MoveNext()
            {
                current = _items.Pop();
                return true;
            }

            /// <summary>
            /// Items already yielded have been removed, so there is no start to go back to.
            /// </summary>
            public void Reset()
            {
                throw new NotSupportedException();
            }
        }
    }
}
