/*
 * Gathers memory and thread figures from the process and the GC through the Collect event, whose
 * handlers each add lines to a shared args object. GetAudit raises the event on demand and returns
 * every line. Setting CollectDelay starts a repeating fiber that raises the same event and logs
 * all lines, but only when at least one line is flagged as an error.
 */
using System;
using System.Diagnostics;
using System.Linq;
using GalrozaOne.Events;
using GalrozaOne.Log;
using GalrozaOne.Memory;
using GalrozaOne.Threading;
using GalrozaOne.Utility;
using JetBrains.Annotations;

/// <summary>
/// Audit provider for the memory
/// </summary>
internal sealed class MemoryAuditProvider : IMemoryAuditProvider, IDisposable
{
    private TimeSpan? _collectDelay;
    private IDisposable? _collectionMonitor;

    [UsedImplicitly]
    public MemoryAuditProvider()
    {
        // Three collectors are attached at construction; further handlers can subscribe to
        // Collect.
        Collect += CollectWorkingSet;
        Collect += CollectGcMemory;
        Collect += CollectProcessThreads;
    }

    TimeSpan? IMemoryAuditProvider.CollectDelay
    {
        get => _collectDelay;
        // Setting a new delay disposes the previous monitor first, so only one periodic collection
        // runs; null stops it.
        set
        {
            _collectDelay = value;
            _collectionMonitor?.Dispose();
            _collectionMonitor = null;
            if (_collectDelay != null)
                _collectionMonitor = Fiber.StartEvery(() =>
                {
                    var args = new MemoryCollectEventArgs();
                    try
                    {
                        // Exceptions from handlers are swallowed, and lines added before the
                        // exception are still reported.
                        EventUtility.Raise(Collect, this, args);
                    }
                    catch
                    {
                        // ignored
                    }

                    if (args.GetLines().Count > 0)
                    {
                        if (args.GetLines().Any(a => a.IsError))
                        {
                            // Type names are padded to the longest one so the logged counts line
                            // up.
                            var maxType = args.GetLines().Max(a => a.Type.Length);
                            foreach (var auditLine in args.GetLines())
                                Log9.Write(Log9Level.Error, $"Memory audit {auditLine.Type.PadRight(maxType)}: {auditLine.Count:##,0} {auditLine.Unit ?? ""} !");
                        }
                    }
                }, _collectDelay.Value, nameof(MemoryAuditProvider), true);
        }
    }


    public event EventHandler<MemoryCollectEventArgs>? Collect;

    void IDisposable.Dispose()
    {
        _collectionMonitor?.Dispose();
    }

    private static void CollectProcessThreads(object? sender, MemoryCollectEventArgs args)
    {
        var threads = Process.GetCurrentProcess().Threads;
        args.AddLine("Thread.Count", threads.Count);
    }

    private static void CollectFibers(object? sender, MemoryCollectEventArgs args)
    {
        var fibers = Fiber.Fibers;
        args.AddLine("Fibers.Count", fibers.Count);
        foreach (var grouping in fibers.GroupBy(f => f.GroupName))
        {
            args.AddLine("Fiber: " + grouping.Key, grouping.Count());
        }
    }

    private static void CollectGcMemory(object? sender, MemoryCollectEventArgs args)
    {
        var gcTotalMemory = GC.GetTotalMemory(false);
        // Shifting right by 10 converts bytes to kB. Example: 3,221,225,472 bytes gives 3,145,728
        // kB and is flagged as an error because it exceeds 1 GiB.
        args.AddLine("GC.Memory", gcTotalMemory >> 10, "kB", gcTotalMemory > UnitsUtility.GiB(1));
    }

    private static void CollectWorkingSet(object? sender, MemoryCollectEventArgs args)
    {
        var p = Process.GetCurrentProcess();
        args.AddLine("Process.WorkingSet", p.WorkingSet64 >> 10, "kB", p.WorkingSet64 > UnitsUtility.GiB(1));
        // Peak and virtual figures carry no error flag, so only the current working set and the GC
        // memory can trigger logging.
        args.AddLine("Process.WorkingSet (peak)", p.PeakWorkingSet64 >> 10, "kB");
        args.AddLine("Process.VirtualMemory", p.VirtualMemorySize64 >> 10, "kB");
        args.AddLine("Process.VirtualMemory (peak)", p.PeakVirtualMemorySize64 >> 10, "kB");
    }

    public MemoryAuditLine[] GetAudit()
    {
        var args = new MemoryCollectEventArgs();
        try
        {
            EventUtility.Raise(Collect, this, args);
        }
        catch
        {
            // ignored
        }
        return args.GetLines().ToArray();
    }
}
