/*
 * Turns FileSystemWatcher events on paths of a backing file system into EntryChanged events.
 * Listen registers one watcher per path while holding the watchers lock. Each watcher event is
 * either raised at once on the watcher's thread or, when notify was asked, pushed to a queue that
 * a single sender fiber drains. StartSender wakes that fiber through a signal, and the shared
 * state field decides whether events are dropped, queued without sending, or sent. PauseListen,
 * ResumeListen and StopListen only change that state and the queue, while StopListen with a path
 * removes one watcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using GalrozaOne.Aspect;
using GalrozaOne.Collections;
using GalrozaOne.Events;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Log;
using GalrozaOne.Threading;
using GalrozaOne.Utility;
using IODriveInfo = System.IO.DriveInfo;
using IODriveType = System.IO.DriveType;
using IODirectoryInfo = System.IO.DirectoryInfo;
using IOFile = System.IO.File;
using IOFileNotFoundException = System.IO.FileNotFoundException;
using IOFileSystemEventArgs = System.IO.FileSystemEventArgs;
using IOFileSystemEventHandler = System.IO.FileSystemEventHandler;
using IOFileSystemInfo = System.IO.FileSystemInfo;
using IOFileSystemWatcher = System.IO.FileSystemWatcher;
using FileStream = System.IO.Stream;
using IOPath = System.IO.Path;
using IORenamedEventArgs = System.IO.RenamedEventArgs;
using IORenamedEventHandler = System.IO.RenamedEventHandler;
using FileShare = System.IO.FileShare;
using FileMode = System.IO.FileMode;
using NotifyFilters = System.IO.NotifyFilters;
using WatcherChangeTypes = System.IO.WatcherChangeTypes;

namespace GalrozaOne.IO.FS9;

/// <summary>
/// Notify filesystem based on file system watchers
/// </summary>
[LightDispose]
public partial class StandardNotifyFileSystem9 : INotifyFileSystem9, IAutoDisposable, IDisposable
{
    /// <summary>
    /// Raised with the backing file system as sender; Send logs any exception a handler throws, so
    /// it never reaches the watcher or the sender fiber.
    /// </summary>
    public event EventHandler<NotifyFileSystem9EventArgs>? EntryChanged;

    /// <summary>
    /// Registered watchers keyed by the parsed path; the dictionary is also the lock for
    /// registration, removal and disposal.
    /// </summary>
    private readonly IDictionary<EntryPath, IOFileSystemWatcher> watchers = new Dictionary<EntryPath, IOFileSystemWatcher>();

    private readonly IFileSystem9 backingFileSystem;
    /// <summary>
    /// Created on first use, under a relative path made unique per instance by a new GUID, so an
    /// instance that never queues never creates a queue.
    /// </summary>
    private readonly Lazy<Queue9<FileChange>> lazyQueue;

    private readonly object queueLock = new();

    /// <summary>
    /// Guards the one-time creation of senderFiber.
    /// </summary>
    private readonly object senderLock = new();

    /// <summary>
    /// Single fiber that drains the queue; created by the first StartSender call and interrupted on
    /// dispose. senderSignal wakes it.
    /// </summary>
    private Fiber? senderFiber;
    private readonly ManualResetEventSlim senderSignal = new(false);

    /// <summary>
    /// Running sends queued changes, ToBePaused keeps queuing without sending, and NotRunning drops
    /// new watcher events.
    /// </summary>
    private ListenState state = ListenState.Running;
    /// <summary>
    /// Turns an entry path into the path string given to FileSystemWatcher; defaults to the
    /// platform form.
    /// </summary>
    private readonly Func<EntryPath, string> toLiteral;
    private EntryPathComparer? comparer;

    private Queue9<FileChange> GetQueue() => lazyQueue.Value;

    /// <summary>
    /// Built from the backing file system on first use and then reused.
    /// </summary>
    private EntryPathComparer GetComparer() => comparer ??= EntryPathComparer.Create(backingFileSystem);

    public StandardNotifyFileSystem9(IFileSystem9 backingFileSystem, Func<EntryPath, string>? toLiteral = null)
    {
        this.backingFileSystem = backingFileSystem;
        lazyQueue = new Lazy<Queue9<FileChange>>(() => new Queue9<FileChange>(EntryPath.Relative(EntryPath.GetNice("Notify"), Guid.NewGuid().ToString("N")), 1000, null, TimeSpan.FromDays(7)));
        this.toLiteral = toLiteral ?? (p => p.ToPlatform());
    }

    /// <summary>
    /// Watchers are disabled before disposal so they start no new events; the queue is disposed
    /// only if it was ever created, so disposal does not build it.
    /// </summary>
    void IAutoDisposable.LightDispose(bool disposing)
    {
        lock (watchers)
        {
            watchers.Values.ForEach(w =>
            {
                w.EnableRaisingEvents = false;
                w.Dispose();
            });
            watchers.Clear();
        }
        senderFiber?.Interrupt();
        senderSignal.Dispose();
        if (lazyQueue.IsValueCreated)
        {
            GetQueue().SafeDispose();
        }
    }

    bool INotifyFileSystem9.Listen(AnyPath path, bool subTree, bool notify)
    {
        return Watch(path, subTree, notify);
    }

    /// <summary>
    /// Returns false without registering when the path is already covered. Example: after watching
    /// /a with subTree, watching /a/c returns false; after watching /a without subTree, /a/c gets
    /// its own watcher.
    /// </summary>
    private bool Watch(AnyPath path, bool subTree, bool notify)
    {
        var entryPath = ParsePath(path);
        lock (watchers)
        {
            // check there is no registered path for actual path
            if (watchers.Any(p => IsWatched(p, entryPath)))
            {
                return false;
            }
            // No value means the entry does not exist; an empty version list still counts as a
            // directory below.
            var versions = backingFileSystem.GetLatestVersions(entryPath, EntryAccess.Read);
            if (!versions.HasValue)
            {
                throw new FileSystem9EntryNotFoundException("Can't watch a non existing entry", entryPath);
            }
            var latestVersion = versions.Value.FirstOrDefault();
            IOFileSystemWatcher watcher;
            var isDirectory = latestVersion == null || latestVersion.IsDirectory;
            // A directory is watched directly, while a file is watched through its parent with its
            // name as filter, so /a/b.txt gives a watcher on /a filtered to b.txt.
            if (isDirectory)
            {
                watcher = new IOFileSystemWatcher(toLiteral(entryPath));
            }
            else
            {
                watcher = new IOFileSystemWatcher(toLiteral(entryPath.GetParent()), entryPath.Name);
            }
            watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite;
            // Subtree watching applies only to directories, so a file watcher matches only its
            // exact path in IsWatched.
            watcher.IncludeSubdirectories = isDirectory && subTree;
            watcher.EnableRaisingEvents = true;
            // get events to go to client thread
            var fiber = Fiber.Current;
            // Changed and Created report only the current path, Deleted only the removed one, and
            // Renamed both.
            watcher.Changed += (s, e) => OnWatcherEvent(e.ChangeType, e.FullPath, null, fiber, notify);
            watcher.Created += (s, e) => OnWatcherEvent(e.ChangeType, e.FullPath, null, fiber, notify);
            watcher.Deleted += (s, e) => OnWatcherEvent(e.ChangeType, null, e.FullPath, fiber, notify);
            watcher.Renamed += (s, e) => OnWatcherEvent(e.ChangeType, e.FullPath, e.OldFullPath, fiber, notify);
            watchers[entryPath] = watcher;
            return true;
        }
    }

    /// <summary>
    /// The first call runs CloneContext on the passed fiber and starts the sender. Every call, the
    /// first included, sets the signal, which also wakes an idle sender.
    /// </summary>
    private void StartSender(Fiber fiber)
    {
        lock (senderLock)
        {
            if (senderFiber == null)
            {
                fiber.CloneContext(Fiber.Current);
                Log9.WriteDebug("Creating StandardNotifyFileSystem9.Sender");
                senderFiber = Fiber.Start("StandardNotifyFileSystem9.Sender", RunSender);
            }
            senderSignal.Set();
        }
    }

    private EntryPath ParsePath(AnyPath path)
    {
        // A null result means the path is not valid for the backing file system.
        var entryPath = backingFileSystem.TryParse(path);
        if (entryPath == null)
        {
            throw new FileSystem9Exception("Invalid path provided", (EntryPath?)null, Event9.FilesystemFileErrorTechnical);
        }
        return entryPath;
    }

    private void OnWatcherEvent(WatcherChangeTypes changeType, string? existingPath, string? removedPath, Fiber fiber, bool notify)
    {
        // After StopListen, watcher events are discarded rather than queued.
        if (state == ListenState.NotRunning)
        {
            return;
        }
        Log9.WriteDebug($"OnFilesystemWatcherEvent: {changeType} existing={existingPath} removed={removedPath}");
        var change = new FileChange
        {
            Type = changeType,
            ExistingPath = existingPath,
            RemovedPath = removedPath
        };
        // Queued changes are sent by the sender fiber; in the ToBePaused state they stay queued
        // until ResumeListen. Without notify the change is raised at once on the watcher's thread.
        if (notify)
        {
            GetQueue().Push(change);
            if (state == ListenState.Running)
            {
                StartSender(fiber);
            }
            return;
        }
        Send(change);
    }

    private void RunSender()
    {
        const string message = "Starting StandardNotifyFileSystem9.Sender";
        global::GalrozaOne.Log.Log9.WriteDebug(message);
        while (true)
        {
            // Blocks until StartSender signals; the signal is reset before the queue is drained, so
            // a change queued meanwhile signals again.
            senderSignal?.Wait();
            senderSignal?.Reset();
            SendPending();
        }
    }

    private void SendPending()
    {
        while (true)
        {
            // Draining stops as soon as the state leaves Running or the queue is empty, leaving
            // any remaining changes for the next signal or ResumeListen.
            switch (state)
            {
                case ListenState.Running:
                    var change = PullChange();
                    if (change != null)
                    {
                        Send(change);
                        continue;
                    }
                    break;
            }
            break;
        }
    }

    private void Send(FileChange change)
    {
        // Paths that the backing file system cannot parse are passed on as null.
        var existing = change.ExistingPath != null ? backingFileSystem.TryParse(change.ExistingPath) : null;
        var removed = change.RemovedPath != null ? backingFileSystem.TryParse(change.RemovedPath) : null;
        var fileSystem9EventArgs = new NotifyFileSystem9EventArgs(change.Type, existing, removed);
        try
        {
            Log9.WriteDebug($"Notify Filesystem: {change.Type} +{change.ExistingPath} -{change.RemovedPath}");
            EventUtility.Raise(EntryChanged, backingFileSystem, fileSystem9EventArgs);
        }
        catch (Exception ex)
        {
            // Logging instead of rethrowing keeps one failing handler from ending the sender loop.
            Log9.WriteError($"Error while sending event: {ex}");
        }
    }

    private FileChange? PullChange()
    {
        // Yields null when the queue is empty, which ends SendPending.
        GetQueue().TryPull(out var change);
        return change;
    }


    private bool IsWatched(KeyValuePair<EntryPath, IOFileSystemWatcher> watcher /* registered filesystem watcher */, EntryPath path /* path to be watched */)
    {
        // A registered path covers the new one when it is equal to it, or when it is an ancestor
        // whose watcher includes subdirectories.
        if (GetComparer().IsAncestorOf(watcher.Key, path) && watcher.Value.IncludeSubdirectories)
        {
            return true;
        }
        if (GetComparer().Equals(watcher.Key, path))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only an exact registered path is removed; a path covered by an ancestor's watcher returns
    /// false.
    /// </summary>
    public bool StopListen(AnyPath anyPath)
    {
        var fs9EntryPath = ParsePath(anyPath);
        lock (watchers)
        {
            if (!watchers.TryGetValue(fs9EntryPath, out var watcher))
            {
                return false;
            }
            watcher.EnableRaisingEvents = false;
            watcher.Dispose();
            return watchers.Remove(fs9EntryPath);
        }
    }

    /// <summary>
    /// Watchers stay registered; new events are dropped and pending queued changes are discarded.
    /// ResumeListen sets Running again.
    /// </summary>
    public void StopListen()
    {
        state = ListenState.NotRunning;
        lock (this.queueLock)
        {
            GetQueue().Clear();
        }
    }

    /// <summary>
    /// Changes keep being queued, but the sender stops after the change it is currently sending.
    /// </summary>
    public void PauseListen()
    {
        state = ListenState.ToBePaused;
    }

    public void ResumeListen()
    {
        state = ListenState.Running;
        // Restarts sending only when changes were queued while paused.
        lock (queueLock)
        {
            if (!GetQueue().IsEmpty())
            {
                StartSender(Fiber.Current);
            }
        }
    }


    public void Dispose()
    {
        LightDispose.DisposeSurrogate(this);
    }

    /// <summary>
    /// Data contract for entries stored in the queue; null paths are left out of the serialized
    /// form.
    /// </summary>
    [DataContract(Name = "FileChange")]
    private sealed class FileChange
    {
        [DataMember(Name = "Type")]
        public WatcherChangeTypes Type;

        [DataMember(Name = "Existing", EmitDefaultValue = false)]
        public string? ExistingPath;

        [DataMember(Name = "Removed", EmitDefaultValue = false)]
        public string? RemovedPath;
    }
}
