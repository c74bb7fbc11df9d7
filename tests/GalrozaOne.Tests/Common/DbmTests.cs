using System;
using System.IO;
using System.Linq;
using System.Text;
using GalrozaOne.Dbm;
using GalrozaOne.Dbm.Sparrow;
using GalrozaOne.IO.FS9;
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
}
