/*
 * Covers three runtime behaviours. A swap cache must forget a removed key even after the key was
 * swapped out and set again. A batch queue's Pushed event must already see the pushed item.
 * Waiting on an event with a null timeout must block until the event is set.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GalrozaOne.Cache;
using GalrozaOne.Collections;
using GalrozaOne.IO.FS9;
using GalrozaOne.Utility;
using Xunit;

namespace GalrozaOne.Tests.Common;

public class CollectionsTests
{
    [Fact]
    public void AKeySwappedOutSetAgainAndRemovedIsGoneFromTheSwapCache()
    {
        // a memory level of one entry swaps its oldest entry out to the backup
        using var cache = new SwapMemoryCache<string, string>(new MemoryCache<string, string>(1), new MemoryCache<string, string>());
        cache.Set("a", "old");
        cache.Set("b", "x");
        // With a memory level of one, setting b moved the first value of a into the backup level,
        // so a now has a newer copy on top. Remove must clear a from wherever it lives, or the old
        // copy in the backup could still be found.
        cache.Set("a", "new");
        cache.Remove("a");
        Assert.False(cache.TryGet("a", out _));
    }

    [Fact]
    public void APushedHandlerThatPullsGetsTheItemJustPushed()
    {
        // A new GUID in the relative path gives each run its own queue storage.
        using var queue = new BatchQueue9<int>(EntryPath.Relative("galroza-batch-queue-test", Guid.NewGuid().ToString("N")));
        var pulled = new List<int>();
        // The handler pulls from inside the event, so the item must already be pullable when
        // Pushed fires.
        queue.Pushed += (_, _) =>
        {
            if (queue.TryPull(out var item))
                pulled.Add(item);
        };
        queue.Push(7);
        Assert.Equal([7], pulled);
    }

    [Fact]
    public void WaitingOnAnEventWithNoTimeoutLastsUntilTheEventIsSet()
    {
        using var signal = new ManualResetEventSlim(false);
        TimeSpan? noTimeout = null;
        var setter = Task.Run(() =>
        {
            Thread.Sleep(200);
            signal.Set();
        });
        // A null TimeSpan means no limit, so Wait returns only after the setter task sets the
        // signal about 200 ms later.
        signal.Wait(noTimeout);
        Assert.True(signal.IsSet);
        setter.Wait();
    }
}
