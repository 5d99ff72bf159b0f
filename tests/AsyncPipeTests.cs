using System;
using System.Threading.Tasks;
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
            var pop = Task.Run(() => pipe.Pop());

            Assert.False(pop.Wait(200));
            pipe.Push("tag");
            Assert.True(pop.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal("tag", pop.Result);
        }

        [Fact]
        public void BoundedPipeDropsItsOldestItem()
        {
            var pipe = new AsyncPipe<string>(2);
            pipe.Push("a");
            pipe.Push("b");
            pipe.Push("c");

            Assert.Equal(new[] { "b", "c" }, pipe.TryPopAll());
        }
    }
}
