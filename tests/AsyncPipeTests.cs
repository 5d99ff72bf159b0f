/*
 * Checks AsyncPipe and AsyncProcessablePipe from outside: first-in first-out order, a Pop that
 * blocks until a Push, a bounded pipe dropping its oldest item, and a Clear that leaves nothing to
 * wait for.
 */
using System;
using System.Threading;
using AsyncData;
using Xunit;

namespace MileVan.Tests
{
    /// <summary>
    /// The pipe that carries the commands of the DB, DM and EAS threads.
    /// </summary>
    public class AsyncPipeTests
    {
        [Fact]
        public void ItemsComeOutInOrder()
        {
            var pipe = new AsyncPipe<string>();
            pipe.Push("a");
            pipe.Push("b");
            pipe.Push("c");

            Assert.Equal("a", pipe.Pop());
            Assert.Equal(new[] { "b", "c" }, pipe.PopAll());
        }

        [Fact]
        public void PopWaitsForAPush()
        {
            var pipe = new AsyncPipe<string>();
            string popped = null;
            // As a background thread it cannot keep the test process alive if Pop never returns.
            var reader = new Thread(() => popped = pipe.Pop()) { IsBackground = true };
            reader.Start();

            // Join returning false after 200 ms shows Pop is still blocked on the empty pipe.
            Assert.False(reader.Join(200));
            pipe.Push("tag");
            Assert.True(reader.Join(TimeSpan.FromSeconds(10)));
            Assert.Equal("tag", popped);
        }

        [Fact]
        public void BoundedPipeDropsItsOldestItem()
        {
            var pipe = new AsyncPipe<string>(2);
            pipe.Push("a");
            pipe.Push("b");
            // With capacity 2 this third Push pushes "a" out.
            pipe.Push("c");

            Assert.Equal(new[] { "b", "c" }, pipe.TryPopAll());
        }

        [Fact]
        public void ClearedProcessablePipeHasNothingToWaitFor()
        {
            var pipe = new AsyncProcessablePipe<string>();
            pipe.Push("a");
            pipe.Clear();

            // WaitForProcessed must return after Clear; the ten-second Join keeps a hang from
            // blocking the run for ever.
            var waiter = new Thread(pipe.WaitForProcessed) { IsBackground = true };
            waiter.Start();
            Assert.True(waiter.Join(TimeSpan.FromSeconds(10)));
        }
    }
}
