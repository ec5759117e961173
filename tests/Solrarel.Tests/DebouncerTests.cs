using System;
using System.Threading;
using solrarel;
using Xunit;

namespace Solrarel.Tests
{
    /// <summary>Go Live's debouncer, which holds starts back for a while after a reset.</summary>
    public class DebouncerTests
    {
        [Fact]
        public void ADelayHoldsEveryCallBackUntilItHasPassed()
        {
            var debouncer = new Debouncer(TimeSpan.FromSeconds(5));
            debouncer.EnableAfter(TimeSpan.FromMilliseconds(300));

            Assert.False(debouncer.IsReady());
            Assert.False(debouncer.IsReady());
            Thread.Sleep(400);
            Assert.True(debouncer.IsReady());
        }
    }
}
