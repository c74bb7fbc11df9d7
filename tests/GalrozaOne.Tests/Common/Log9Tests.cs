using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Log;
using Xunit;

namespace GalrozaOne.Tests.Common;

public class Log9Tests
{
    private sealed class CollectingWriter(Log9Level minimumLevel) : ILog9Writer
    {
        public readonly List<Log9Entry> Entries = new();
        public Log9Level MinimumLevel => minimumLevel;
        public void Write(IEnumerable<Log9Entry> entries) { lock (Entries) Entries.AddRange(entries); }
        public void Flush() { }
        public void Dispose() { }
    }

    [Fact]
    public void AWarningReachesTheScopeWriterAndDebugBelowItsLevelDoesNot()
    {
        var writer = new CollectingWriter(Log9Level.Information);
        using (Log9WriterScope.Create(writer))
        {
            Log9.WriteWarning("disk {0} is full", "backup");
            Log9.WriteDebug("not shown");
        }

        var entry = Assert.Single(writer.Entries);
        Assert.Equal(Log9Level.Warning, entry.Level);
        Assert.Contains("disk backup is full", entry.Values[string.Empty].ToString());
    }
}
