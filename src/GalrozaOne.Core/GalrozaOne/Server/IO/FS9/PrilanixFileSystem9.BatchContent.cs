/*
 * Turns path strings into entry paths and resolves batches of paths in groups that share a prefix.
 * It uploads file contents per server group as in-memory tar archives and reports whether any
 * group failed. Completed and started handlers are added and removed lock-free, and bandwidth
 * limit, connection audit, protocol name and names are exposed through small accessors. A
 * hand-written iterator walks the source paths grouped per server, asks each storage server for
 * the children of those directories, and yields one grouping per child directory while logging
 * directories that never appeared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using GalrozaOne.Collections;
using GalrozaOne.IO;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Log;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.Reflection;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.Server.Objects;
using GalrozaOne.Utility;

namespace GalrozaOne.Server.IO.FS9
{
    /// <summary>
    /// File System 9 on Prilanix
    /// </summary>
    public partial class PrilanixFileSystem9
    {
        /// <summary>
        /// Gets the entry path or null if not supported.
        /// </summary>
        [ExecutionPoint]
        private EntryPath? ParseEntryPath(string specifier)
        {
            // Relative or malformed specifiers fail TryCreate, so null marks them as unsupported
            // instead of throwing.
            if (!Uri.TryCreate(specifier, UriKind.Absolute, out var uri))
                return null;
            return EntryPath.FromUri(uri);
        }

        /// <summary>
        /// Resolves the given paths to entry paths.
        /// </summary>
        [ExecutionPoint]
        private ImmutableArray<EntryPath> ResolveEntryPaths(IEnumerable<AnyPath> destinationPaths,
            TransactionSource transactionSource, IdentitySource identitySource)
        {
            // The input is enumerated once so the dictionary and the final ordering see the same
            // sequence even if the source is lazy.
            var paths = destinationPaths.ToArray();
            // ToDictionary throws when the same source path appears twice, so a duplicate input
            // aborts the whole resolution.
            var batchItems = paths.Select(p => (SourcePath: p, EntryPath: GetEntryPath(p)))
                .ToDictionary(t => t.SourcePath, t => t.EntryPath);
            // Entry paths that share their first five parts form one group.
            foreach (var group in batchItems.Values.GroupBy(
                         ns => ns[..5]))
            {
                // The storage handler runs before the keyrings handler, and both receive the
                // shared dictionary from which the results are read below.
                ProcessStorageGroup(group, batchItems);
                ProcessKeyringsGroup(group, batchItems);
            }

            // Results are read back in input order, so output index i belongs to input path i.
            var items = paths.Select(p => batchItems[p]).ToArray();
            // The array is wrapped rather than copied; items is not used afterwards, so the
            // immutable view does not change.
            return ImmutableCollectionsMarshal.AsImmutableArray(items);
        }

        /// <summary>
        /// Sets the content of the given files; returns false if any group failed.
        /// </summary>
        [ExecutionPoint]
        private bool SetFilesContent(
            IEnumerable<(AnyPath Path, byte[] Hash)> filesInformation,
            EntryAccess entryAccess, TransactionSource transactionSource,
            IdentitySource identitySource)
        {
            var success = true;
            // The selection is lazy and is enumerated once, when GroupBy runs at the start of the
            // loop.
            var entryPathInformation = filesInformation.Select(GetEntryWithData);
            var entryPathGroups = entryPathInformation.GroupBy(DelegateCache.Instance.GetNameParts);
            foreach (var entryPathGroup in entryPathGroups)
            {
                // The group's first entry supplies the host and domain that choose the operations
                // object and the account name passed to the upload.
                var entryPath = entryPathGroup.First().Item1;
                var operations = CreateOperations(entryPath.FullHost, entryPath.GetDomainPart());
                // A missing operations object fails only this group; the loop goes on with the
                // next one and the method returns false at the end.
                if (operations == null)
                {
                    success = false;
                    continue;
                }
                // Only the three caught exception types mark the group failed and continue; any
                // other exception leaves the method and skips the remaining groups.
                try
                {
                    // Zstd is offered only when the server's API level is at least
                    // Prilanix.ApiLevel.
                    var acceptZstd = PrilanixApi9Extensions.GetApiLevel(
                        ServiceProviderUtility.AsService<IPrilanixApi9>(PrilanixServiceProviderExtensions.WithServer(
                            GetApi9Client(), entryPath.FullHost))) >= Prilanix.ApiLevel;
                    // The archive is disposed at the end of each iteration, after its upload
                    // returns.
                    using var entries = CreateContentStream(
                        entryPathGroup.Select(DelegateCache.Instance.PairWithBytes), acceptZstd);
                    // The register flag is true when entryAccess contains the Register bit.
                    operations.SetFilesContent(entries, entryAccess.HasAny(EntryAccess.Register), entryPath.GetAccountName());
                }
                catch (NotSupportedException)
                {
                    success = false;
                }
                catch (InvalidOperationException)
                {
                    success = false;
                }
                catch (FileSystem9Exception)
                {
                    success = false;
                }
            }

            return success;
        }

        /// <summary>
        /// Builds the tar archive of the files' contents that the batch upload sends (uncompressed, which any
        /// server reads, whether it accepts zstd or not).
        /// </summary>
        private static Stream CreateContentStream(IEnumerable<(EntryPath Path, byte[] Data)> files, bool acceptZstd)
        {
            // The whole archive stays in memory, so its size is the sum of all file data plus tar
            // headers.
            var tarStream = new MemoryStream();
            // The writer is told to leave the stream open, so disposing it, which finishes the
            // archive, does not close the stream that is returned.
            using (var tarWriter = new System.Formats.Tar.TarWriter(tarStream, System.Formats.Tar.TarEntryFormat.Pax, true))
            {
                foreach (var (path, data) in files)
                {
                    // Entry names join the path parts with '/', so parts a, b and c become
                    // "a/b/c"; data is read from a read-only stream over the given bytes.
                    var entry = new System.Formats.Tar.PaxTarEntry(System.Formats.Tar.TarEntryType.RegularFile, string.Join("/", path.Parts))
                    {
                        DataStream = new MemoryStream(data, false),
                        ModificationTime = GalrozaOne.Time.Now.DateTimeOffset,
                    };
                    tarWriter.WriteEntry(entry);
                }
            }
            // Rewinding is needed because writing leaves the position at the end, where a reader
            // would find nothing.
            tarStream.Position = 0;
            return tarStream;
        }

        /// <summary>
        /// Adds a handler without a lock by retrying a compare-and-swap until no other thread
        /// changed the list in between.
        /// </summary>
        [ExecutionPoint]
        private void AddCompletedHandler(EventHandler<IOEventArgs> handler)
        {
            EventHandler<IOEventArgs>? previous;
            var current = completedHandlers;
            do
            {
                previous = current;
                var combined = (EventHandler<IOEventArgs>?)Delegate.Combine(previous, handler);
                // CompareExchange stores the combined list only if the field still holds previous
                // and returns what it found; a different value means a concurrent change, so the
                // loop retries from it.
                current = Interlocked.CompareExchange(ref completedHandlers, combined, previous);
            } while (current != previous);
        }

        /// <summary>
        /// Same retry scheme; Delegate.Remove returns the list unchanged when the handler is absent
        /// and null when the last handler goes.
        /// </summary>
        [ExecutionPoint]
        private void RemoveCompletedHandler(EventHandler<IOEventArgs> handler)
        {
            EventHandler<IOEventArgs>? previous;
            var current = completedHandlers;
            do
            {
                previous = current;
                var remaining = (EventHandler<IOEventArgs>?)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref completedHandlers, remaining, previous);
            } while (current != previous);
        }

        /// <summary>
        /// Started handlers are kept in the dataWritten field and are added with the same
        /// compare-and-swap retry.
        /// </summary>
        [ExecutionPoint]
        private void AddStartedHandler(EventHandler<IOEventArgs> handler)
        {
            EventHandler<IOEventArgs>? previous;
            var current = dataWritten;
            do
            {
                previous = current;
                var combined = (EventHandler<IOEventArgs>?)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref dataWritten, combined, previous);
            } while (current != previous);
        }

        [ExecutionPoint]
        private void RemoveStartedHandler(EventHandler<IOEventArgs> handler)
        {
            EventHandler<IOEventArgs>? previous;
            var current = dataWritten;
            do
            {
                previous = current;
                var remaining = (EventHandler<IOEventArgs>?)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref dataWritten, remaining, previous);
            } while (current != previous);
        }

        /// <summary>
        /// Gets the maximum batch size.
        /// </summary>
        [ExecutionPoint]
        private int GetMaximumBatchSize() => 1000;

        /// <summary>
        /// Null when no bandwidth scheduler is set.
        /// </summary>
        [ExecutionPoint]
        private long? GetMaximumBytesPerSecond() => bandwidthScheduler?.MaximumBytesPerSecond;

        [ExecutionPoint]
        private void SetMaximumBytesPerSecond(long? value)
        {
            // Null removes the scheduler; any other value replaces the current scheduler with a
            // new one, cast to int.
            if (value == null)
                bandwidthScheduler = null;
            else
                bandwidthScheduler = new BandwidthScheduler((int)value.Value, 10);
        }

        [ExecutionPoint]
        private ConnectionAudit GetConnectionAudit()
        {
            // Reading the field once keeps the null check and the use on the same client even if
            // the field is replaced meanwhile.
            var prilanixClient = client;
            return prilanixClient == null ? ConnectionAudit.Zero : prilanixClient.ConnectionAudit;
        }

        /// <summary>
        /// Gets the protocol name.
        /// </summary>
        /// <returns>The protocol name.</returns>
        [ExecutionPoint]
        private static string GetProtocolName() => "prilanix";

        /// <summary>
        /// Gets the names.
        /// </summary>
        /// <returns>The names.</returns>
        [ExecutionPoint]
        private IEnumerable<string> GetNames() => names;

        private sealed partial class ChildGroupIterator : IEnumerable<IGrouping<EntryPath, EntryPath>>,
            IEnumerator<IGrouping<EntryPath, EntryPath>>
        {
            /// <summary>
            /// 0 means not started, 1 suspended after yielding a child group, -3 walking server
            /// groups, -4 walking children, -1 finished.
            /// </summary>
            private int state;
            private IGrouping<EntryPath, EntryPath>? current;
            /// <summary>
            /// Records the thread that created the iterator.
            /// </summary>
            private int initialThreadId;
            private IEnumerable<EntryPath> sourcePaths = null!;
            public IEnumerable<EntryPath> Paths = null!;
            public PrilanixFileSystem9 FileSystem = null!;
            private int pageIndex;
            public int Limit;
            private IEnumerator<IGrouping<(string, string, string), PrilanixEntryPath>>? groupEnumerator;
            private EntryPath? currentParent;
            private int childCount;
            /// <summary>
            /// Holds source paths not yet seen as a child group key for the current server group.
            /// </summary>
            private HashSet<EntryPath>? unmatchedPaths;
            private IEnumerator<IGrouping<EntryPath, FileInformation>>? childEnumerator;

            public ChildGroupIterator(int state)
            {
                this.state = state;
                initialThreadId = Environment.CurrentManagedThreadId;
            }

            /// <summary>
            /// Resumes in the child loop when state is 1; otherwise it advances to the next storage
            /// group, fetches its children and yields the first child group.
            /// </summary>
            bool IEnumerator.MoveNext()
            {
                var completed = false;
                try
                {
                    var fileSystem = FileSystem;
                    var resumeChildren = state == 1;
                    if (state == 0)
                    {
                        state = -1;
                        // From here on, every later step reads the result of Read rather than the
                        // original sequence.
                        sourcePaths = sourcePaths.Read();
                        var groups = sourcePaths.Select(fileSystem.WrapEntry)
                            .GroupBy(DelegateCache.Instance.GetNamePartsOfDescriptor);
                        groupEnumerator = groups.GetEnumerator();
                        state = -3;
                    }
                    else if (!resumeChildren)
                    {
                        // Any other state, such as finished, ends the enumeration.
                        completed = true;
                        return false;
                    }

                    while (true)
                    {
                        if (!resumeChildren)
                        {
                            if (!groupEnumerator!.MoveNext())
                            {
                                DisposeGroups();
                                groupEnumerator = null;
                                completed = true;
                                return false;
                            }

                            var group = groupEnumerator.Current;
                            var first = group.First();
                            // Groups whose first entry is not in the storage domain are skipped.
                            if (first.GetDomainPart() != "storage")
                                continue;
                            var storageOperations = ServiceProviderUtility.AsService<IStorageOperationsPrilanixApi9>(fileSystem.CreateClientForServer(first.FullHost));
                            // A missing service or a null result skips the group; 100000 is passed
                            // along with the current page index.
                            var children = storageOperations?.GetChildrenByDirectory(
                                group.Select(DelegateCache.Instance.GetEntryPathFromDescriptor).ToArray(), pageIndex, 100000, null);
                            if (children == null)
                                continue;
                            // Child keys are appended to the first five parts of the group's first
                            // path.
                            currentParent = first[..5];
                            childCount = 0;
                            // The set starts with every source path and loses each one returned as
                            // a child key.
                            unmatchedPaths = sourcePaths.ToHashSet();
                            childEnumerator = children.GetEnumerator();
                        }

                        resumeChildren = false;
                        state = -4;
                        // For parent p and child key k the yielded key is p / k; its elements are
                        // the named children, created lazily when the consumer reads them.
                        if (childEnumerator!.MoveNext())
                        {
                            var childGroup = childEnumerator.Current;
                            var holder = new ChildPathHolder { Path = currentParent! / childGroup.Key };
                            unmatchedPaths!.Remove(holder.Path);
                            childCount++;
                            current = new EnumerableGrouping<EntryPath, EntryPath>(holder.Path,
                                childGroup.Where(DelegateCache.Instance.HasName).Select(holder.CreateEntry));
                            // State 1 makes the next call skip advancing the group and continue
                            // with the next child.
                            state = 1;
                            completed = true;
                            return true;
                        }

                        // With the children exhausted, state returns to -3 and warnings are logged
                        // for an empty result and for each source path never matched.
                        DisposeChildren();
                        childEnumerator = null;
                        if (childCount == 0)
                            Log9Utility.WriteFormat(Event9.PersistentLog, Log9Level.Warning, $"Found no children on current request");
                        foreach (var unmatchedPath in unmatchedPaths!)
                            Log9Utility.WriteFormat(Event9.PersistentLog, Log9Level.Warning, $"Directory {unmatchedPath} was not part of result batch");
                        currentParent = null;
                        unmatchedPaths = null;
                    }
                }
                finally
                {
                    // completed is set before every return, so the iterator disposes itself only
                    // when an exception escapes.
                    if (!completed)
                        ((IDisposable)this).Dispose();
                }
            }

            private void DisposeGroups()
            {
                state = -1;
                groupEnumerator?.Dispose();
            }

            private void DisposeChildren()
            {
                state = -3;
                childEnumerator?.Dispose();
            }

            IGrouping<EntryPath, EntryPath> IEnumerator<IGrouping<EntryPath, EntryPath>>.Current => current!;
        }
    }
}
