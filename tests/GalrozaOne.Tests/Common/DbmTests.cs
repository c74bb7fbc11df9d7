/*
 * Tests the key-value stores in three ways. A reset SparrowDbm must hold nothing. MemoryCacheDbm
 * must carry a cached write into a backing file created through its factory. DefragmentDbm must
 * keep writes, deletes and listings consistent while a defragment pass runs or is abandoned.
 * DefragmentDbm takes factories for the main store, two more stores and the new main store, plus a
 * callback that installs the new main. Its Defragment event decides on each write whether a pass
 * starts.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using GalrozaOne.Dbm;
using GalrozaOne.Dbm.Sparrow;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using Xunit;

namespace GalrozaOne.Tests.Common;

public class DbmTests
{
    private static byte[] B(string s) => Encoding.UTF8.GetBytes(s);

    // a SparrowDbm lists its keys padded with zeros to the maximum key length
    private static string S(ReadOnlyMemory<byte> m) => Encoding.UTF8.GetString(m.Span).TrimEnd('\0');

    [Fact]
    public void AResetSparrowDbmHoldsNoEntry()
    {
        using var dbm = new SparrowDbm(new MemoryStream());
        dbm.Set(B("a"), B("1"));
        dbm.Reset();
        Assert.False(dbm.TryGet(B("a"), out _));
        Assert.Empty(dbm.Enumerate());
    }

    [Fact]
    public void WritesCachedInMemoryAreKeptWhenTheBackingStoreWasNeverOpened()
    {
        var folder = Directory.CreateTempSubdirectory("galroza-dbm-").FullName;
        try
        {
            var path = EntryPath.FromUnix(Path.Combine(folder, "cache.dbm"));
            // The factory is only a delegate; the test expects disposal at the end of this using
            // block to carry the cached write into the file that is reopened below.
            using (IDbm cache = new MemoryCacheDbm(() => new SparrowDbm(path, 255, 5), 10))
                cache.Set(B("a"), B("1"));
            using var reopened = new SparrowDbm(path, 255, 5);
            Assert.True(reopened.TryGet(B("a"), out var value));
            Assert.Equal("1", S(value));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void EnumeratingDuringADefragmentPassListsEachLiveKeyOnce()
    {
        var main = new SparrowDbm(new MemoryStream());
        // The Defragment handler reads this flag on each write, so setting it only around the Set
        // of c starts a pass on that write alone.
        var defragment = false;
        string[]? seen = null;
        // Declared before construction so the new-main factory lambda can call back into dbm while
        // the pass is running.
        DefragmentDbm<SparrowDbm>? dbm = null;
        dbm = new DefragmentDbm<SparrowDbm>(() => main, () => new SparrowDbm(new MemoryStream()), () => new SparrowDbm(new MemoryStream()),
            () =>
            {
                // the pass has switched writes to its logs: a write, a delete and a listing now
                dbm!.Set(B("b"), B("2"));
                dbm.Delete(B("a"));
                // Sorted so the check ignores listing order. a was deleted during the pass and c
                // was the triggering write, so the listing must be b and c, with b once even
                // though it is in both the main store and the pass's logs.
                seen = dbm.Enumerate().Select(e => S(e.Key)).OrderBy(k => k).ToArray();
                return new SparrowDbm(new MemoryStream());
            },
            (_, _, _, newMain) => main = newMain, false);
        dbm.Defragment += (_, e) => e.Defragment = defragment;
        dbm.Set(B("a"), B("1"));
        dbm.Set(B("b"), B("1"));
        defragment = true;
        dbm.Set(B("c"), B("1"));
        defragment = false;

        Assert.Equal(new[] { "b", "c" }, seen);
        // After the pass, the delete of a and the newer value of b written during it must both
        // have reached the installed store.
        Assert.False(dbm.TryGet(B("a"), out _));
        Assert.True(dbm.TryGet(B("b"), out var b));
        Assert.Equal("2", S(b));
        Assert.Equal(new[] { "b", "c" }, dbm.Enumerate().Select(e => S(e.Key)).OrderBy(k => k));
    }

    [Fact]
    public void WritesAfterADefragmentPassDroppedOnASharingViolationReachTheMainStore()
    {
        var main = new SparrowDbm(new MemoryStream());
        var defragment = false;
        var dbm = new DefragmentDbm<SparrowDbm>(() => main, () => new SparrowDbm(new MemoryStream()), () => new SparrowDbm(new MemoryStream()),
            () => throw new FileSystem9SharingViolationException("new main in use"), (_, _, _, newMain) => main = newMain, false);
        dbm.Defragment += (_, e) => e.Defragment = defragment;
        defragment = true;
        dbm.Set(B("a"), B("1"));
        defragment = false;
        // This write comes after the dropped pass and is checked directly on the original main
        // store, not through dbm.
        dbm.Set(B("b"), B("2"));

        Assert.True(main.TryGet(B("b"), out var b));
        Assert.Equal("2", S(b));
    }
}
