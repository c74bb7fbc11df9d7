/*
 * Tests three Log9 behaviours. A writer registered through Log9WriterScope receives only entries
 * at or above its minimum level. The call context is captured from inside a constructor.
 * ReclassifyLog9Level lowers an error to a warning when the call goes through an interface
 * wrapper.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using GalrozaOne.Log;
using GalrozaOne.MrAdvice.Advice;
using Xunit;

namespace GalrozaOne.Tests.Common;

public class Log9Tests
{
    /// <summary>
    /// Records every batch it is given under a lock on the list. MinimumLevel is only reported to
    /// the logging side, because Write itself filters nothing.
    /// </summary>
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
        // The formatted message, with its argument filled in, is stored under the empty-string key
        // of Values.
        Assert.Contains("disk backup is full", entry.Values[string.Empty].ToString());
    }

    private sealed class LoggingConstructor
    {
        public readonly Log9CallContext? Context;

        /// <summary>
        /// NoInlining keeps the constructor as its own frame, so the captured context names .ctor
        /// rather than the test method that called it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LoggingConstructor() => Context = Log9CallContext.FromCurrentContext();
    }

    [Fact]
    public void ALogCallFromAConstructorNamesTheConstructorAndItsClass()
    {
        var context = new LoggingConstructor().Context;

        Assert.NotNull(context);
        Assert.Equal(".ctor", context!.MethodName);
        Assert.Equal(typeof(LoggingConstructor).FullName, context.ClassName);
    }

    public interface IErrorWriter
    {
        void WriteError();
    }

    private sealed class ErrorWriter : IErrorWriter
    {
        public void WriteError() => Log9.WriteError("not a failure");
    }

    [Fact]
    public void AnErrorLoggedUnderReclassifyLog9LevelIsWrittenAsAWarning()
    {
        var writer = new CollectingWriter(Log9Level.Information);
        using (Log9WriterScope.Create(writer))
            new ReclassifyLog9Level().Handle<IErrorWriter>(new ErrorWriter(), null).WriteError();

        Assert.Equal(Log9Level.Warning, Assert.Single(writer.Entries).Level);
    }
}
