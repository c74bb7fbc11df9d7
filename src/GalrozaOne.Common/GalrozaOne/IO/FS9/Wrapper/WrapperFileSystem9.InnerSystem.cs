/*
 * Exposes an inner IFileSystem9 under a different path space by forwarding file-system operations
 * to it and translating paths in both directions. An incoming AnyPath is resolved into a Wrappers
 * pair: a wrapper entry, plus a wrapper stream when one was given. Its inner path or stream goes
 * to the inner system, or to an optional service found with AsService. Entries, streams and
 * versions coming back are turned into wrapper objects through Wrap and ToWrapperEntry. Subclasses
 * define the mapping by implementing CreateWrapperEntry, Unwrap and Wrap. The class also caches a
 * path comparer and a lazily subscribed change-notification service, whose events it re-raises to
 * its own subscribers with wrapper paths.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using GalrozaOne.Aspect;
using GalrozaOne.Collections;
using GalrozaOne.Events;
using GalrozaOne.IO.FS9.Aspect;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Log;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Reflection;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Threading;
using GalrozaOne.Utility;

namespace GalrozaOne.IO.FS9.Wrapper
{
    /// <summary>
    /// Various implementation of <see cref="IFileSystem9"/>.
    /// </summary>
    [FileSystem9ExceptionWrapper]
    [LightDispose]
    public abstract partial class WrapperFileSystem9<TWrapperEntry> : IFileSystem9, ICredentialFileSystem9, INetworkingFileSystem9, IProxyFileSystem9, ISpecialDirectoriesFileSystem9,
        ITransactionFileSystem9, IDriveFileSystem9, IDisplayInformationFileSystem9, IHostDiscoveryFileSystem9, IPurgeFileSystem9, IAuditFileSystem9, INotifyFileSystem9, IAttributesFileSystem9,
        IVersionFileSystem9, ICacheFileSystem9, ICopyFileSystem9, IOwnerFileSystem9, INameFileSystem9, IBatchFileSystem9, IChangeBlockFileSystem9, IFragmentFileSystem9, IChildrenComponentSystem, ICheckFileSystem, IAtomicFileSystem, IResilientChangeTrackingFileSystem
        where TWrapperEntry:WrapperEntry
    {
        // underlying file system
        private readonly IFileSystem9 innerFileSystem;

        /// <summary>
        /// Built on first use by InnerSystemEntryPathComparer from the inner file system, then
        /// reused for the life of this instance.
        /// </summary>
        private EntryPathComparer? entryPathComparer;
        /// <summary>
        /// Becomes true after the first notification-service lookup, so a lookup that found no
        /// service is remembered and not repeated on later calls.
        /// </summary>
        private bool notifyInitialized;
        /// <summary>
        /// The inner notification service found by InnerNotifyFileSystem; stays null when the inner
        /// system offers none.
        /// </summary>
        private INotifyFileSystem9? innerNotifyFileSystem;

        /// <summary>
        /// Subscribers added through InnerSystemAddEntryChanged; NotifyFileSystemOnEntryChanged
        /// raises it with entries already converted to wrapper paths.
        /// </summary>
        private event EventHandler<NotifyFileSystem9EventArgs>? entryChanged;

        /// <summary>
        /// Gets a comparer for entries.
        /// </summary>
        [ExecutionPoint]
        private EntryPathComparer InnerSystemEntryPathComparer()
            => entryPathComparer ??= EntryPathComparer.Create(InnerFileSystem);

        /// <summary>
        /// Looks up the inner notification service once and subscribes to its EntryChanged event at
        /// that moment. Within this file it is reached only from the listen, pause, resume and stop
        /// methods. Until one of these runs, handlers added to entryChanged receive nothing.
        /// </summary>
        private INotifyFileSystem9? InnerNotifyFileSystem()
        {
            // After the first call, return the cached result, whether or not a service was found;
            // this also keeps the handler from being attached a second time.
            if (notifyInitialized)
                return innerNotifyFileSystem;

            // The flag is raised before the lookup, so a lookup that returns null still counts as
            // done.
            notifyInitialized = true;
            // The subscription below is made only when a service exists; the handler then turns
            // inner-space entries into wrapper entries before re-raising.
            var notifyFileSystem = InnerFileSystem.AsService<INotifyFileSystem9>();
            if (notifyFileSystem != null)
                notifyFileSystem.EntryChanged += NotifyFileSystemOnEntryChanged;

            // Caches the service, or null, for every later call.
            return innerNotifyFileSystem = notifyFileSystem;
        }

        /// <summary>
        /// Creates a wrapper entry.
        /// </summary>
        /// <param name="innerEntryPath">The inner entry path.</param>
        /// <param name="outerEntryPath">The outer entry path.</param>
        /// <returns>A pair of inner and wrapped entries.</returns>
        protected abstract TWrapperEntry CreateWrapperEntry(EntryPath innerEntryPath, EntryPath outerEntryPath);

        /// <summary>
        /// Wraps entry from outer space, and tries to replace with a framework-native system.
        /// </summary>
        /// <param name="entryPath">The entry.</param>
        /// <param name="transactionSource"></param>
        /// <param name="identitySource"></param>
        /// <returns>The unwrapped entry, if different from original entry.</returns>
        protected abstract EntryPath Unwrap(EntryPath entryPath, TransactionSource transactionSource, IdentitySource identitySource);

        /// <summary>
        /// Wraps an entry from the inner file system.
        /// This process does not try to convert to a more generic file system.
        /// </summary>
        /// <param name="innerEntryPath">An entry from inner file system.</param>
        /// <returns>An element of this file system.</returns>
        protected abstract EntryPath Wrap(EntryPath innerEntryPath);

        /// <summary>
        /// Explicit interface member that forwards IAutoDisposable.LightDispose to the class's
        /// LightDispose, so both entry points run the same disposal path.
        /// </summary>
        void IAutoDisposable.LightDispose(bool disposing) => LightDispose(disposing);

        /// <summary>
        /// Ensures the entry is not wrapped twice.
        /// </summary>
        /// <param name="entryPath">The possible wrapped entry.</param>
        private static void EnsureNextNotWrapper(EntryPath entryPath)
        {
            // Pattern switch with a single case; any path that is not a WrapperEntry falls through
            // without effect.
            switch (entryPath)
            {
                case WrapperEntry _:
                    // Debug.Assert is compiled only into DEBUG builds. It fails when the type
                    // parameter is exactly WrapperEntry, because then an incoming WrapperEntry
                    // should already have matched TWrapperEntry before parsing was reached.
                    Debug.Assert(typeof(TWrapperEntry) != typeof(WrapperEntry));
                    break;
            }
        }

        /// <summary>
        /// Because of Conditional("DEBUG"), calls to this method, including the string
        /// interpolation in their arguments, are removed from non-debug builds.
        /// </summary>
        [Conditional("DEBUG")]
        private static void LogWrongEntryType(WrapperEntry wrapperEntry)
        {
            Log9.WriteDebug($"Wrong WrapperEntry match: current type is {wrapperEntry.GetType().Name}, expected {typeof(TWrapperEntry).Name}");
        }

        /// <summary>
        /// Also debug-only. It compares group names instead of entry types and appends the current
        /// stack trace, so the message shows which caller passed an entry from another group.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void LogWrongEntryType(WrapperFileSystem9 wrapperFileSystem, string wrapperEntryGroup)
        {
            Log9.WriteDebug($"Wrong WrapperEntry match: file system is “{wrapperFileSystem.WrapperEntryGroup}” but this entry is “{wrapperEntryGroup}”\n{new StackTrace()}");
        }

        /// <summary>
        /// Gets the inner entry and its corresponding entry stream.
        /// </summary>
        /// <param name="entryPath">The wrapper entry path.</param>
        /// <param name="mustExist">
        /// If set to <c>true</c>, entry should exist, otherwise exception is thrown.
        /// If set to <c>false</c>, entry is not checked for existence.
        /// </param>
        /// <param name="transactionSource"></param>
        /// <param name="identitySource"></param>
        /// <returns>A wrapper entry for the entry provided.</returns>
        private Wrappers ParseWrapperEntry(EntryPath entryPath, bool mustExist, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // First maps the outer path into the inner space through the subclass's Unwrap.
            var innerEntryPath = Unwrap(entryPath, transactionSource, identitySource);

            // Then asks the inner system to parse that path. When it recognises the path, its own
            // entry object replaces the unwrapped one, so the wrapper holds the inner system's own
            // entry type.
            var nativeEntry = InnerFileSystem.TryParse(innerEntryPath, mustExist, transactionSource, identitySource);
            // When TryParse returns null, the path from Unwrap is kept as is, so this overload
            // never yields null.
            if (nativeEntry != null)
                innerEntryPath = nativeEntry;

            // No stream is available when parsing from a path, so the stream slot is null. The
            // original outer path is kept as the wrapper-side path and is not recomputed with
            // Wrap.
            return new Wrappers(null, CreateWrapperEntry(innerEntryPath, entryPath));
        }

        private Wrappers? ParseWrapperEntry(string uri, bool mustExist, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // A null literal path cannot be parsed and reports no entry, rather than throwing.
            if (uri is null)
                return null;

            // A string path is parsed by the inner system first, because there is no outer entry
            // object to unwrap.
            var nativeEntry = InnerFileSystem.TryParse(uri, mustExist, transactionSource, identitySource);
            if (nativeEntry is null)
                return null;

            // The outer path is derived from the parsed inner entry with Wrap, the reverse of the
            // EntryPath overload above.
            return new Wrappers(null, CreateWrapperEntry(nativeEntry, Wrap(nativeEntry)));
        }

        /// <summary>
        /// Unwraps the entry stream after tyring to convert to native protocol.
        /// </summary>
        /// <param name="entryStream">The wrapped entry stream.</param>
        /// <returns>The entry stream.</returns>
        private static WrapperEntryStream<TWrapperEntry> UnwrapEntryStream(EntryStream entryStream) => (WrapperEntryStream<TWrapperEntry>) entryStream;

        /// <summary>
        /// Gets an unwrapped version <see cref="EntryVersionInformation"/>, with unwrapped: path; and entry path in inner space.
        /// </summary>
        /// <returns>A neatly converted version.</returns>
        private EntryVersionInformation UnwrapVersion(EntryVersionInformation version, TWrapperEntry wrapperEntry)
            => wrapperEntry.Name == wrapperEntry.InnerEntryPath.Name
                ? version
                : TryCreateVersion(version, wrapperEntry);

        /// <summary>
        /// Handler for the inner notification service. It converts the existing and removed
        /// entries, when present, to wrapper entries and raises entryChanged with this instance as
        /// sender and the same change types.
        /// </summary>
        private void NotifyFileSystemOnEntryChanged(object? sender, NotifyFileSystem9EventArgs e)
        {
            // A null entry is passed through as null instead of being converted, because a
            // notification may carry only one of the two entries.
            var existingEntry = e.ExistingEntry == null ? default : ToWrapperEntry(e.ExistingEntry);
            var removedEntry = e.RemovedEntry == null ? default : ToWrapperEntry(e.RemovedEntry);
            EventUtility.Raise(entryChanged, this, new NotifyFileSystem9EventArgs(e.ChangeTypes, existingEntry, removedEntry));
        }

        /// <summary>
        /// Converts only the entry of a child-and-versions pair; the version array is passed on
        /// unchanged.
        /// </summary>
        private (EntryPath Entry, ImmutableArray<EntryVersionInformation> Versions) UnwrapEntry((EntryPath Entry, ImmutableArray<EntryVersionInformation> Versions) item) =>
            (ToWrapperEntry(item.Entry), item.Versions);

        /// <inheritdoc />
        public void Dispose() => global::GalrozaOne.Aspect.LightDispose.DisposeSurrogate(this);

        /// <summary>
        /// Indicates whether this entry can be created.
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        [ExecutionPoint]
        private bool InnerSystemCanCreate(AnyPath entryPath)
        {
            // Resolves the outer path to its wrapper pair, so the question is asked of the inner
            // system for the matching inner path.
            var wrapperEntryStream = GetWrapperEntry(entryPath, default, null);
            return InnerFileSystem.CanCreate(wrapperEntryStream.InnerAnyPath);
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private bool InnerSystemCanWriteAtOnce(AnyPath entryPath)
        {
            var wrapperEntryStream = GetWrapperEntry(entryPath, default, null);
            // When the inner system offers no IAtomicFileSystem, the answer is false, meaning the
            // entry cannot be written at once.
            return InnerFileSystem.AsService<IAtomicFileSystem>()?.CanWriteAtOnce(wrapperEntryStream.InnerAnyPath) ?? false;
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private FileSystemCheckReport? InnerSystemCheck(FileSystemCheckOptions options)
        {
            // Returns null, meaning no report, when the inner system cannot run checks. The
            // options are passed on unchanged because a check covers the whole system and needs no
            // path.
            var innerCheckFileSystem = InnerFileSystem.AsService<ICheckFileSystem>();
            if (innerCheckFileSystem == null)
                return null;
            return innerCheckFileSystem.Check(options);
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private void InnerSystemCheckComponent(EntryPath entry, bool? recursive)
        {
            var wrapperEntryStream = GetWrapperEntry(entry, default, null);
            // Does nothing when the inner system lacks change-tracking support; recursive is
            // passed on as given, including null.
            InnerFileSystem.AsService<IResilientChangeTrackingFileSystem>()?.CheckComponent(wrapperEntryStream.InnerEntryPath, recursive);
        }

        /// <summary>
        /// Checks the connection.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <param name="checkType"></param>
        [ExecutionPoint]
        private void InnerSystemCheckConnection(AnyPath entry, ConnectionCheckType checkType)
        {
            var wrapperEntryStream = GetWrapperEntry(entry, default, null);
            InnerFileSystem.CheckConnection(wrapperEntryStream.InnerAnyPath, checkType);
        }

        /// <summary>
        /// Commits current transactions.
        /// </summary>
        [ExecutionPoint]
        private void InnerSystemCommit(TransactionCommitOptions commitOptions, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // With no inner transaction support there is nothing to commit, so the call returns
            // quietly instead of failing.
            if (InnerFileSystem.AsService<ITransactionFileSystem9>() is not { } innerTransactionFileSystem)
                return;

            innerTransactionFileSystem.Commit(commitOptions, transactionSource, identitySource);
        }

        /// <summary>
        /// Compares two names
        /// </summary>
        [ExecutionPoint]
        private int InnerSystemCompareNames(AnyPath entry, string name1, string name2)
        {
            // The name comparison belongs to the inner system for the resolved entry. When that
            // system has no name service, or the entry does not resolve, the ordinal
            // case-insensitive comparison is used, so "Readme" and "README" compare as 0.
            if (TryGetWrapperEntry(entry, EntryAccess.Read, null, null)?.InnerEntryPath is { } innerEntryPath)
                return InnerFileSystem.AsService<INameFileSystem9>()?.CompareNames(innerEntryPath, name1, name2) ??
                       string.Compare(name1, name2, StringComparison.OrdinalIgnoreCase);
            // Reached when the entry does not resolve; uses the same fallback as the service-less
            // case.
            return string.Compare(name1, name2, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Creates the specified entry path.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="date">The date. May be <c>null</c>. If <c>null</c>, returns last version available.</param>
        /// <param name="access">The expected access.</param>
        /// <param name="versionType"></param>
        /// <param name="attributes"></param>
        /// <param name="transactionSource"></param>
        /// <param name="identitySource"></param>
        /// <param name="capacity"></param>
        /// <param name="information"></param>
        [ExecutionPoint]
        private EntryStream InnerSystemCreate(AnyPath uri, DateTime? date, EntryAccess access, EntryVersionType versionType, EntryVersionAttributes attributes, TransactionSource transactionSource, IdentitySource identitySource, ulong? capacity, EntryVersionInformation? information)
            => Create(InnerFileSystem, uri, date, access, versionType, attributes, transactionSource, identitySource, capacity, information);

        /// <summary>
        /// Takes an explicit target file system so a caller can create on another inner system
        /// while the path is still resolved by this wrapper. The stream that comes back is wrapped
        /// again.
        /// </summary>
        [ExecutionPoint]
        private EntryStream InnerSystemCreate(IFileSystem9 innerFileSystem, AnyPath uri, DateTime? date, EntryAccess access, EntryVersionType versionType, EntryVersionAttributes attributes, TransactionSource transactionSource, IdentitySource identitySource, ulong? capacity, EntryVersionInformation? information)
        {
            // The path is resolved first, without a stream, in the given transaction and identity,
            // so the inner system receives an inner-space path.
            var wrapperEntryStream = GetWrapperEntry(uri, default, transactionSource, identitySource);
            // The inner system's stream is wrapped so the caller receives a stream in wrapper
            // space that still holds the inner stream.
            return Wrap(innerFileSystem.Create(wrapperEntryStream.InnerAnyPath, date, access, versionType, attributes, transactionSource, identitySource, capacity, information));
        }

        /// <summary>
        /// Forwards to CreateFork with this wrapper's inner file system as the target.
        /// </summary>
        [ExecutionPoint]
        private EntryStream InnerSystemCreateFork(EntryStream uri, EntryForkID forkId, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource, ulong? capacity, EntryVersionInformation? information)
            => CreateFork(InnerFileSystem, uri, forkId, access, transactionSource, identitySource, capacity, information);

        /// <summary>
        /// The incoming stream is unwrapped to the inner stream before the fork is created on it,
        /// and the new fork stream is wrapped again.
        /// </summary>
        [ExecutionPoint]
        private EntryStream InnerSystemCreateFork(IFileSystem9 innerFileSystem, EntryStream uri, EntryForkID forkId, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource, ulong? capacity, EntryVersionInformation? information)
            => Wrap(innerFileSystem.CreateFork(Unwrap(uri), forkId, access, transactionSource, identitySource, capacity, information));

        /// <inheritdoc />
        [ExecutionPoint]
        private void InnerSystemDelete(AnyPath entry, DateTime? date, EntryAccess access, bool recursive, TransactionSource transactionSource, IdentitySource identitySource) => Delete(InnerFileSystem, entry, date, access, recursive, transactionSource, identitySource);

        /// <summary>
        /// Overload with an explicit target system; the entry is resolved in the caller's
        /// transaction and identity before the delete is passed on with the same flags.
        /// </summary>
        [ExecutionPoint]
        private void InnerSystemDelete(IFileSystem9 innerFileSystem, AnyPath entry, DateTime? date, EntryAccess access, bool recursive, TransactionSource transactionSource, IdentitySource identitySource)
        {
            var wrapperEntryStream = GetWrapperEntry(entry, transactionSource, identitySource);
            // date, access and recursive are passed to the inner system unchanged; only the path
            // is translated.
            innerFileSystem.Delete(wrapperEntryStream.InnerAnyPath, date, access, recursive, transactionSource, identitySource);
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private bool InnerSystemDependsOnCredential(AnyPath entry)
        {
            var wrapperEntryStream = GetWrapperEntry(entry, default, null);
            // false when either the inner system or its credential service is missing, so no
            // credential is required.
            return InnerFileSystem?.AsService<ICredentialFileSystem9>()?.DependsOnCredential(wrapperEntryStream.InnerAnyPath) ?? false;
        }

        /// <summary>
        /// Gets the version as a strange selection identifier in a batch.
        /// </summary>
        /// <param name="entry">The selection entry.</param>
        /// <returns>The batch identifier.</returns>
        [ExecutionPoint]
        private string? InnerSystemGetBatchID(AnyPath entry)
        {
            var wrapperEntryStream = GetWrapperEntry(entry, default, null);
            return InnerFileSystem.AsService<IBatchFileSystem9>()?.GetBatchID(wrapperEntryStream.InnerAnyPath);
        }

        /// <summary>
        /// Gets cache directory for entry in a file-system.
        /// </summary>
        [ExecutionPoint]
        private EntryPath? InnerSystemGetCacheDirectory(EntryPath entry)
            => ToWrapperEntry(InnerFileSystem.AsService<ISpecialDirectoriesFileSystem9>()?.GetCacheDirectory(entry));

        /// <summary>
        /// Gets all children of an entry.
        /// </summary>
        /// <param name="entry">The entry to get children from.</param>
        /// <param name="access"></param>
        /// <param name="transactionSource"></param>
        /// <param name="identitySource"></param>
        /// <returns>Children of that entry.</returns>
        [ExecutionPoint]
        private IEnumerable<EntryPath> InnerSystemGetChildren(AnyPath entry, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource) => GetChildren(InnerFileSystem, entry, access, transactionSource, identitySource);

        /// <summary>
        /// Gets all children of an entry on another file system.
        /// </summary>
        /// <param name="innerFileSystem"></param>
        /// <param name="entry">The entry to get children from.</param>
        /// <param name="access"></param>
        /// <param name="transactionSource"></param>
        /// <param name="identitySource"></param>
        /// <returns>Children of that entry.</returns>
        [ExecutionPoint]
        private IEnumerable<EntryPath> InnerSystemGetChildren(IFileSystem9 innerFileSystem, AnyPath entry, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource)
        {
            var wrapperEntryStream = GetWrapperEntry(entry, transactionSource, identitySource);
            // Children come back from the inner system as inner paths and are converted one by one
            // to wrapper entries. Select is lazy, so conversion happens as the caller enumerates.
            return innerFileSystem.GetChildren(wrapperEntryStream.InnerAnyPath, EntryAccess.Read, transactionSource, identitySource).Select(ToWrapperEntry);
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private IEnumerable<(EntryPath Entry, ImmutableArray<EntryVersionInformation> Versions)> InnerSystemGetChildrenAndVersions(AnyPath path, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource)
        {
            var wrapperEntryStream = GetWrapperEntry(path, transactionSource, identitySource);
            // Same as children listing, but each result also carries its versions; UnwrapEntry
            // converts the entry and keeps the versions untouched.
            return InnerFileSystem.AsService<IChildrenComponentSystem>().GetChildrenAndVersions(wrapperEntryStream.InnerAnyPath, EntryAccess.Read, transactionSource, identitySource).Select(UnwrapEntry);
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private ImmutableArray<(TransactionSource, IdentitySource)> InnerSystemGetCommittedTransactions()
        {
            // Falls back to an empty array when the inner system has no transaction service.
            var committedTransactions = InnerFileSystem.AsService<ITransactionFileSystem9>()?.GetCommittedTransactions() ?? ImmutableArray<(TransactionSource, IdentitySource)>.Empty;
            // The array is copied through a span into a fresh buffer, and
            // ImmutableCollectionsMarshal then wraps that buffer without a second copy; the caller
            // therefore gets an array separate from the one the inner system returned.
            var array = committedTransactions.AsSpan();
            return ImmutableCollectionsMarshal.AsImmutableArray(array.ToArray());
        }

        /// <summary>
        /// Gets configuration directory for entry in a file-system.
        /// </summary>
        [ExecutionPoint]
        private EntryPath? InnerSystemGetConfigurationDirectory(EntryPath entry)
            => ToWrapperEntry(InnerFileSystem.AsService<ISpecialDirectoriesFileSystem9>()?.GetConfigurationDirectory(entry));

        /// <inheritdoc />
        [ExecutionPoint]
        private EntryPath? InnerSystemGetCorrectPathCase(EntryPath entry)
        {
            // Yields null instead of throwing when the entry cannot be resolved.
            var wrapperEntry = TryGetWrapperEntry(entry, EntryAccess.Read, null, null)?.Entry;
            if (wrapperEntry is null)
                return null;
            // The inner system corrects the case of the inner path; without a name service the
            // inner path is kept as it is.
            var correctPathCase = InnerFileSystem?.AsService<INameFileSystem9>()?.GetCorrectPathCase(wrapperEntry.InnerEntryPath);
            if (correctPathCase is null)
                correctPathCase = wrapperEntry.InnerEntryPath;
            return correctPathCase is null ? null : ToWrapperEntry(correctPathCase);
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private string? InnerSystemGetCreatableEntryName(AnyPath entry, string name)
            => TryGetWrapperEntry(entry, EntryAccess.Read, null, null) is not { } innerEntryStream
                ? null
                : InnerFileSystem?.AsService<INameFileSystem9>()?.GetCreatableEntryName(innerEntryStream.InnerAnyPath, name);

        /// <inheritdoc />
        [ExecutionPoint]
        private EntryPath? InnerSystemGetCreatablePath(EntryPath entry)
        {
            // null when the entry does not resolve, before any inner lookup.
            var innerEntryPath = TryGetWrapperEntry(entry, EntryAccess.Read, null, null)?.Entry;
            if (innerEntryPath is null)
                return null;
            // Unlike the path-case lookup above, a missing name service or a null answer gives
            // null here, not the original path.
            var correctPath = InnerFileSystem?.AsService<INameFileSystem9>()?.GetCreatablePath(innerEntryPath.InnerEntryPath);
            if (correctPath is null)
                return null;
            return ToWrapperEntry(correctPath);
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private EntryDisplayInformation? InnerSystemGetDisplayInformation(AnyPath entry, int iconSize, IdentitySource? identitySource, IEnumerable<CultureInfo> cultures)
        {
            // Passes the caller's identity both to path resolution and to the inner display
            // service; null when that service is absent.
            var wrapperEntryStream = GetWrapperEntry(entry, default, identitySource);
            return InnerFileSystem.AsService<IDisplayInformationFileSystem9>()?.GetDisplayInformation(wrapperEntryStream.InnerAnyPath, iconSize, identitySource, cultures);
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private DriveInformation? InnerSystemGetDriveInformation(AnyPath entry, TransactionSource transactionSource, IdentitySource identitySource)
            => InnerFileSystem.AsService<IDriveFileSystem9>().GetDriveInformation(Unwrap(entry, transactionSource, identitySource), transactionSource, identitySource);

        /// <inheritdoc />
        [ExecutionPoint]
        private IEnumerable<EntryPath> InnerSystemGetDrivesBelow(AnyPath entry, TransactionSource transactionSource, IdentitySource identitySource)
        {
            var wrapperEntryStream = GetWrapperEntry(entry, transactionSource, identitySource);
            return InnerFileSystem.AsService<IDriveFileSystem9>().GetDrivesBelow(wrapperEntryStream.InnerAnyPath, transactionSource, identitySource).Select(ToWrapperEntry);
        }

        /// <summary>
        /// Gets extensions directory for entry in a file-system.
        /// </summary>
        [ExecutionPoint]
        private EntryPath? InnerSystemGetExtensionsDirectory(EntryPath entry)
            => ToWrapperEntry(InnerFileSystem.AsService<ISpecialDirectoriesFileSystem9>()?.GetExtensionsDirectory(entry));

        /// <summary>
        /// Gets fast temp directory for entry in a file-system.
        /// </summary>
        [ExecutionPoint]
        private EntryPath? InnerSystemGetFastTempDirectory(EntryPath entry)
            => ToWrapperEntry(InnerFileSystem.AsService<ISpecialDirectoriesFileSystem9>()?.GetFastTempDirectory(entry));

        /// <summary>
        /// Gets all enumerable of strings.
        /// </summary>
        /// <param name="path">The entry.</param>
        /// <param name="date">The date. May be <c>null</c>. If <c>null</c>, returns last version available.</param>
        /// <param name="access">The expected access.</param>
        /// <param name="transactionSource"></param>
        /// <param name="identitySource"></param>
        [ExecutionPoint]
        private IEnumerable<EntryForkInformation> InnerSystemGetForks(AnyPath path, DateTime? date, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource)
        {
            var wrapperEntryStream = GetWrapperEntry(path, transactionSource, identitySource);
            return InnerFileSystem.GetForks(wrapperEntryStream.InnerAnyPath, date, access, transactionSource, identitySource);
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private ImmutableArray<EntryVersionEvent>? InnerSystemGetLatestVersionEvent(AnyPath uri, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource)
        {
            try
            {
                // Resolution runs inside the try, so an entry-not-found failure during resolution
                // is reported as null, like a missing version service.
                var wrapperEntryStream = GetWrapperEntry(uri, transactionSource, identitySource);
                // The inner system must support versions; otherwise there is no event to report.
                if (InnerFileSystem.AsService<IVersionFileSystem9>() is not { } innerVersionFileSystem)
                    return null;

                return innerVersionFileSystem.GetLatestVersionEvent(wrapperEntryStream.InnerAnyPath, access, transactionSource, identitySource);
            }
            catch (FileSystem9EntryNotFoundException)
            {
                // A missing entry is treated as having no latest version event, not as an error.
                return null;
            }
        }

        /// <summary>
        /// Gets an entry from local system entry.
        /// </summary>
        /// <param name="localPath">The local path.</param>
        [ExecutionPoint]
        private EntryPath? InnerSystemGetLegacyCommonApplicationDirectory(string localPath)
            => ToWrapperEntry(InnerFileSystem.AsService<ISpecialDirectoriesFileSystem9>()?.GetLegacyCommonApplicationDirectory(localPath));

        /// <summary>
        /// Gets local storage directory for entry in a file-system.
        /// </summary>
        [ExecutionPoint]
        private EntryPath? InnerSystemGetLocalStorageDirectory(EntryPath entry)
            => ToWrapperEntry(InnerFileSystem.AsService<ISpecialDirectoriesFileSystem9>()?.GetLocalStorageDirectory(entry));

        /// <summary>
        /// Gets lock directory for entry in a file-system.
        /// </summary>
        [ExecutionPoint]
        private EntryPath? InnerSystemGetLockDirectory(EntryPath entry)
            => ToWrapperEntry(InnerFileSystem.AsService<ISpecialDirectoriesFileSystem9>()?.GetLockDirectory(entry));

        /// <summary>
        /// Gets log directory for entry in a file-system.
        /// </summary>
        [ExecutionPoint]
        private EntryPath? InnerSystemGetLogDirectory(EntryPath entry)
            => ToWrapperEntry(InnerFileSystem.AsService<ISpecialDirectoriesFileSystem9>()?.GetLogDirectory(entry));

        /// <inheritdoc />
        [ExecutionPoint]
        private int InnerSystemGetMaximumPathLength(AnyPath entry)
        {
            // Wrappers.Deconstruct yields the stream and the wrapper entry; the second value,
            // named innerEntryPath here, is the wrapper entry, and its own InnerEntryPath is read
            // on the next step.
            var (_, innerEntryPath) = GetWrapperEntry(entry, null, null);
            // int.MaxValue is returned when no inner name service can give a limit.
            return InnerFileSystem?.AsService<INameFileSystem9>()?.GetMaximumPathLength(innerEntryPath.InnerEntryPath) ?? int.MaxValue;
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private int InnerSystemGetNameHashCode(AnyPath entry, string name)
        {
            // Falls back to a case-insensitive hash when the entry cannot be resolved, matching
            // the default comparison, which ignores case.
            if (TryGetWrapperEntry(entry, EntryAccess.Read, null, null)?.InnerEntryPath is { } innerEntryPath)
                return InnerFileSystem.AsService<INameFileSystem9>()?.GetNameHashCode(innerEntryPath, name) ?? StringComparer.OrdinalIgnoreCase.GetHashCode(name);
            return StringComparer.OrdinalIgnoreCase.GetHashCode(name);
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private ICredential? InnerSystemGetNewCredential(AnyPath anyPath)
            => InnerFileSystem.AsService<ICredentialFileSystem9>() is not { } wrapperCredentialSystem
                ? null
                : wrapperCredentialSystem.GetNewCredential(anyPath);

        /// <inheritdoc />
        [ExecutionPoint]
        private object? InnerSystemGetOwner(AnyPath entry)
        {
            var innerEntryStream = GetWrapperEntry(entry, null, null);
            return InnerFileSystem.AsService<IOwnerFileSystem9>()?.GetOwner(innerEntryStream.InnerAnyPath);
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private EntryPath? InnerSystemGetOwnerDrive(AnyPath anyPath, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // The outer path is unwrapped to the inner space before the drive lookup; a null
            // answer returns null without conversion.
            EntryPath? innerEntryPath = InnerFileSystem.AsService<IDriveFileSystem9>().GetOwnerDrive(Unwrap(anyPath, transactionSource, identitySource), transactionSource, identitySource);
            if (innerEntryPath == null)
                return null;
            // Conversion back to wrapper space may throw InvalidOperationException; that case is
            // reported as no owner drive.
            try
            {
                return ToWrapperEntry(innerEntryPath);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private (DateTime? StartTimeUtc, string? Description) InnerSystemGetReferenceVersion(EntryPath entryPath)
        {
            // Returns the default tuple, both fields null, when the inner system has no
            // change-block service.
            if (InnerFileSystem.AsService<IChangeBlockFileSystem9>() is not { } innerChangeBlockFileSystem)
                return default;
            return innerChangeBlockFileSystem.GetReferenceVersion(entryPath);
        }

        /// <summary>
        /// Gets run directory for entry in a file-system.
        /// </summary>
        [ExecutionPoint]
        private EntryPath? InnerSystemGetRunDirectory(EntryPath entry)
            => ToWrapperEntry(InnerFileSystem.AsService<ISpecialDirectoriesFileSystem9>()?.GetRunDirectory(entry));

        /// <inheritdoc />
        [ExecutionPoint]
        private object? InnerSystemGetService(Type serviceType)
        {
            // A service is never offered unless this wrapper's runtime type implements the
            // interface; a type such as string gives null at once.
            if (!GetType().GetInterfaces().Contains(serviceType))
                return null;
            // If the inner system supports the service, this wrapper answers for it, because its
            // own members forward to the inner one.
            if (InnerFileSystem.AsService(serviceType) != null)
                return this;
            // Otherwise the wrapper still answers when ImplementedServices lists the type; for
            // example, ICacheFileSystem9 with no inner support and no listing gives null.
            return ImplementedServices.Contains(serviceType) ? this : null;
        }

        /// <summary>
        /// Gets spool directory for entry in a file-system.
        /// </summary>
        [ExecutionPoint]
        private EntryPath? InnerSystemGetSpoolDirectory(EntryPath entry)
            => ToWrapperEntry(InnerFileSystem.AsService<ISpecialDirectoriesFileSystem9>()?.GetSpoolDirectory(entry));

        /// <summary>
        /// Gets temp directory for entry in a file-system.
        /// </summary>
        [ExecutionPoint]
        private EntryPath? InnerSystemGetTempDirectory(EntryPath entry)
            => ToWrapperEntry(InnerFileSystem.AsService<ISpecialDirectoriesFileSystem9>()?.GetTempDirectory(entry));

        /// <inheritdoc />
        [ExecutionPoint]
        private ImmutableArray<EntryVersionInformation>? InnerSystemGetVersions(AnyPath uri, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource) => GetVersions(InnerFileSystem, uri, access, transactionSource, identitySource);

        /// <summary>
        /// Overload with an explicit target system. Versions are read from it for the resolved
        /// inner path and rebuilt for wrapper space with UnwrapVersion.
        /// </summary>
        [ExecutionPoint]
        private ImmutableArray<EntryVersionInformation>? InnerSystemGetVersions(IFileSystem9 innerFileSystem, AnyPath uri, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // The try covers resolution and the inner call, so an entry-not-found from either
            // becomes null.
            try
            {
                // An unresolvable path gives null, the same result as an entry without version
                // history.
                if (TryGetWrapperEntry(uri, EntryAccess.Read, transactionSource, identitySource) is not { } wrapperEntryStream)
                    return null;
                var versions = innerFileSystem.GetVersions(wrapperEntryStream.InnerAnyPath, access, transactionSource, identitySource);
                // A null from the inner system is passed on as null and not turned into an empty
                // array.
                if (!versions.HasValue)
                    return null;
                // Each version is rebuilt against the wrapper entry, for instance three inner
                // versions give three wrapper versions; the null filter drops any that come back
                // null.
                return ImmutableCollectionsMarshal.AsImmutableArray(versions.Value.Select(v => UnwrapVersion(v, wrapperEntryStream.Entry)).Where(v => v != null).ToArray());
            }
            catch (FileSystem9EntryNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets available volumes.
        /// </summary>
        /// <param name="transactionSource"></param>
        /// <param name="identitySource"></param>
        /// <returns>Available volumes.</returns>
        [ExecutionPoint]
        private IEnumerable<DriveInformation> InnerSystemGetVolumes(TransactionSource transactionSource, IdentitySource identitySource)
            => InnerFileSystem.AsService<IDriveFileSystem9>().GetVolumes(transactionSource, identitySource);

        /// <summary>
        /// Overload without mustExist; it passes false, so the entry is resolved without checking
        /// that it exists.
        /// </summary>
        [ExecutionPoint]
        private Wrappers InnerSystemGetWrapperEntry(AnyPath anyPath, TransactionSource transactionSource, IdentitySource identitySource) => GetWrapperEntry(anyPath, false, transactionSource, identitySource);

        /// <summary>
        /// Gets the entry from a file-system object.
        /// </summary>
        /// <param name="anyPath">The wrapper entry.</param>
        /// <param name="mustExist">
        /// If set to <c>true</c>, entry should exist, otherwise exception is thrown.
        /// If set to <c>false</c>, entry is not checked for existence.
        /// </param>
        /// <param name="transactionSource"></param>
        /// <param name="identitySource"></param>
        /// <returns>True entry.</returns>
        [ExecutionPoint]
        private Wrappers InnerSystemGetWrapperEntry(AnyPath anyPath, bool mustExist, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // When resolution yields nothing, an entry-not-found exception is thrown and marked by
            // Regular. The message shows the first of the entry path, URI or literal path that is
            // set.
            if (TryGetWrapperEntry(anyPath, mustExist, transactionSource, identitySource) is not { } result)
                throw Regular(new FileSystem9EntryNotFoundException($"Can not parse\u00A0/ find entry: {anyPath.EntryPath?? anyPath.Uri as object?? anyPath.LiteralPath}",
                        anyPath.AsEntryPath() ?? TryParse(anyPath.LiteralPath, false, null, null)!));
            // A non-null result always has its wrapper entry set, because the Wrappers constructor
            // takes it as a required argument.
            return result;
        }

        /// <summary>
        /// Determines whether this entry is allowed.
        /// </summary>
        /// <param name="entry">The concerned entry.</param>
        /// <returns>
        /// <c>true</c> if [is permitted] [the specified entry]; otherwise, <c>false</c>.
        /// </returns>
        [ExecutionPoint]
        private bool InnerSystemIsAllowed(TWrapperEntry entry) => true;

        /// <inheritdoc />
        [ExecutionPoint]
        private bool InnerSystemIsVolumeLocked(VolumeID volumeId)
            => InnerFileSystem.AsService<IDriveFileSystem9>().IsVolumeLocked(volumeId);

        /// <inheritdoc />
        [ExecutionPoint]
        private bool InnerSystemIsVolumePlugged(VolumeID volumeId)
        {
            if (InnerFileSystem.AsService<IDriveFileSystem9>() is not { } innerDriveFileSystem)
                return false;
            return innerDriveFileSystem.IsVolumePlugged(volumeId);
        }

        /// <summary>
        /// Disposes the underlying file system.
        /// </summary>
        [ExecutionPoint]
        private void InnerSystemLightDispose(bool disposing)
        {
            // Nothing is disposed when no inner system is present; otherwise the inner system is
            // disposed together with this wrapper.
            if (InnerFileSystem is not { } innerFileSystemToDispose)
                return;
            innerFileSystemToDispose.Dispose();
        }

        /// <inheritdoc/>
        [ExecutionPoint]
        private bool InnerSystemListen(AnyPath entry, bool recursive, bool includeContent)
        {
            var wrapperEntryStream = GetWrapperEntry(entry, default, null);
            // Calling InnerNotifyFileSystem here is what attaches the change handler, so listening
            // is the step that starts entryChanged events; false when no notification service
            // exists.
            return InnerNotifyFileSystem()?.Listen(wrapperEntryStream.InnerAnyPath, recursive, includeContent) ?? false;
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private string InnerSystemLoadEncryptionKey(VolumeID volumeId)
            => InnerFileSystem.AsService<IDriveFileSystem9>().LoadEncryptionKey(volumeId);

        /// <inheritdoc />
        [ExecutionPoint]
        private void InnerSystemLockVolume(VolumeID volumeId)
        {
            InnerFileSystem.AsService<IDriveFileSystem9>().LockVolume(volumeId);
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private EntryPath InnerSystemMountVolume(VolumeID volumeId, EntryPath mountPath, EntryAccess access, bool persistent)
            => InnerFileSystem.AsService<IDriveFileSystem9>().MountVolume(volumeId, mountPath, access, persistent);

        /// <inheritdoc />
        [ExecutionPoint]
        private void InnerSystemOnDataWrittenWithHandler(IOEventArgs eventArgs)
        {
            InnerFileSystem.AsService<IAuditFileSystem9>().OnDataWrittenWithHandler(eventArgs);
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private EntryStream InnerSystemOpen(AnyPath path, DateTime? date, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource)
            => Open(InnerFileSystem, path, date, access, transactionSource, identitySource);

        [ExecutionPoint]
        private EntryStream InnerSystemOpen(IFileSystem9 innerFileSystem, AnyPath path, DateTime? date, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource)
        {
            var wrapperEntryStream = GetWrapperEntry(path, transactionSource, identitySource);
            // The opened inner stream is wrapped so reads and writes go through the inner stream
            // while the caller sees wrapper paths.
            return Wrap(innerFileSystem.Open(wrapperEntryStream.InnerAnyPath, date, access, transactionSource, identitySource));
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private EntryStream InnerSystemOpenFork(AnyPath path, EntryForkID forkId, DateTime? date, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource)
        {
            var wrapperEntryStream = GetWrapperEntry(path, transactionSource, identitySource);
            return Wrap(InnerFileSystem.OpenFork(wrapperEntryStream.InnerAnyPath, forkId, date, access, transactionSource, identitySource));
        }

        /// <inheritdoc/>
        [ExecutionPoint]
        private void InnerSystemPauseListen()
        {
            // Also triggers the one-time notification lookup and subscription; with no service,
            // pausing does nothing.
            if (InnerNotifyFileSystem() is not { } innerNotifyFileSystem)
                return;
            innerNotifyFileSystem.PauseListen();
        }

        /// <inheritdoc/>
        [ExecutionPoint]
        private bool InnerSystemPending(TransactionSource transactionSource, IdentitySource identitySource)
        {
            if (InnerFileSystem.AsService<ITransactionFileSystem9>() is not { } innerTransactionFileSystem)
                return false;
            return innerTransactionFileSystem.Pending(transactionSource, identitySource);
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private void InnerSystemPlugVolume(VolumeID volumeId, bool save)
        {
            InnerFileSystem.AsService<IDriveFileSystem9>().PlugVolume(volumeId, save);
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private int InnerSystemProcessPendingPurges(DateTime? expirationTimeUtc, AbortDelegate abort, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // 0 pending purges are processed when the inner system has no purge service.
            if (InnerFileSystem.AsService<IPurgeFileSystem9>() is not { } innerPurgeFileSystem)
                return 0;
            return innerPurgeFileSystem.ProcessPendingPurges(expirationTimeUtc, abort, access, transactionSource, identitySource);
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private IEnumerable<AnyVersion>? InnerSystemPurge(IEnumerable<AnyVersion> versions, DateTime? expirationTimeUtc, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // Each wrapper version is first turned into an inner-space version, with its path
            // unwrapped and its version date kept.
            var candidateVersions = versions.Select(v => Unwrap(v, transactionSource, identitySource)).Read();
            // null when the inner system cannot purge, and in that case the conversion below is
            // skipped.
            var outerVersions = InnerFileSystem.AsService<IPurgeFileSystem9>()?.Purge(candidateVersions, expirationTimeUtc, access, transactionSource, identitySource);
            // The purged versions the inner system reports are converted back to wrapper paths for
            // the caller.
            return outerVersions?.Select(ToWrapperEntry).Read();
        }

        /// <summary>
        /// Refreshes the cache, if there is one.
        /// </summary>
        [ExecutionPoint]
        private void InnerSystemRefreshCache(AnyPath anyPath)
        {
            var wrapperEntryStream = GetWrapperEntry(anyPath, null, null);
            InnerFileSystem.AsService<ICacheFileSystem9>()?.RefreshCache(wrapperEntryStream.InnerAnyPath);
        }

        /// <summary>
        /// Wraps an exception to avoid being unwrapped later.
        /// </summary>
        /// <typeparam name="TException">Type of exception.</typeparam>
        /// <param name="exception">The exception.</param>
        /// <returns>Same exception, but marked as regular.</returns>
        [ExecutionPoint]
        private static TException InnerSystemRegular<TException>(TException exception) where TException : Exception
        {
            // Exception.Data is the instance's own dictionary, so the mark stays with the
            // exception wherever it is thrown or caught again.
            exception.Data["Regular"] = true;
            // Returning the same instance lets callers write throw Regular(new ...) in one
            // expression.
            return exception;
        }

        /// <inheritdoc/>
        [ExecutionPoint]
        private void InnerSystemResumeListen()
        {
            if (InnerNotifyFileSystem() is not { } innerNotifyFileSystem)
                return;
            innerNotifyFileSystem.ResumeListen();
        }

        /// <inheritdoc/>
        [ExecutionPoint]
        private void InnerSystemRollback(TransactionSource transactionSource, IdentitySource identitySource)
        {
            if (InnerFileSystem.AsService<ITransactionFileSystem9>() is not { } innerTransactionFileSystem)
                return;

            innerTransactionFileSystem.Rollback(transactionSource, identitySource);
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private void InnerSystemSetCacheContext(string? context)
        {
            InnerFileSystem.AsService<ICacheFileSystem9>().SetCacheContext(context);
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private void InnerSystemSetCredentials(ICredentialsSet credentialsSet)
        {
            if (InnerFileSystem.AsService<ICredentialFileSystem9>() is not { } innerCredentialFileSystem)
                return;
            innerCredentialFileSystem.SetCredentials(credentialsSet);
        }

        /// <summary>
        /// Sets the bandwidth quota.
        /// </summary>
        /// <param name="mtu">The MTU.</param>
        [ExecutionPoint]
        private void InnerSystemSetMtu(int mtu)
        {
            if (InnerFileSystem.AsService<INetworkingFileSystem9>() is not { } innerNetworkingFileSystem)
                return;
            innerNetworkingFileSystem.SetMtu(mtu);
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private void InnerSystemSetOwner(AnyPath entry, object? owner)
        {
            var innerEntryStream = GetWrapperEntry(entry, null, null);
            InnerFileSystem.AsService<IOwnerFileSystem9>()?.SetOwner(innerEntryStream.InnerAnyPath, owner);
        }

        /// <summary>
        /// Sets the local proxy configuration.
        /// </summary>
        /// <param name="proxyConfiguration"></param>
        [ExecutionPoint]
        private void InnerSystemSetProxy(ProxyConfiguration proxyConfiguration)
        {
            if (InnerFileSystem.AsService<IProxyFileSystem9>() is not { } innerProxyFileSystem)
                return;
            innerProxyFileSystem.SetProxy(proxyConfiguration);
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private void InnerSystemSetReferenceVersion(EntryPath entryPath, DateTime startTimeUtc)
        {
            if (InnerFileSystem.AsService<IChangeBlockFileSystem9>() is not { } innerChangeBlockFileSystem)
                return;
            innerChangeBlockFileSystem.SetReferenceVersion(entryPath, startTimeUtc);
        }

        /// <summary>
        /// Sets the timeouts: open, write, read and request (HTTP-only)
        /// </summary>
        /// <param name="openTimeout">The open timeout.</param>
        /// <param name="writeTimeout">The write timeout.</param>
        /// <param name="readTimeout">The read timeout.</param>
        /// <param name="requestTimeout">The request timeout.</param>
        [ExecutionPoint]
        private void InnerSystemSetTimeout(TimeSpan? openTimeout, TimeSpan? writeTimeout, TimeSpan? readTimeout,
            TimeSpan? requestTimeout)
        {
            if (InnerFileSystem.AsService<INetworkingFileSystem9>() is not { } innerNetworkingFileSystem)
                return;
            innerNetworkingFileSystem.SetTimeout(openTimeout, writeTimeout, readTimeout,
                requestTimeout);
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private void InnerSystemSetVersionAttributes(AnyPath uri, DateTime? date, EntryVersionAttributes remove, EntryVersionAttributes add, DateTime? creationTimeUtc, DateTime? lastWriteTimeUtc, TransactionSource transactionSource, IdentitySource identitySource)
        {
            var wrapperEntryStream = GetWrapperEntry(uri, transactionSource, identitySource);
            InnerFileSystem.AsService<IAttributesFileSystem9>()?.SetVersionAttributes(wrapperEntryStream.InnerAnyPath, date, remove, add, creationTimeUtc, lastWriteTimeUtc, transactionSource, identitySource);
        }

        /// <inheritdoc/>
        [ExecutionPoint]
        private bool InnerSystemStopListen(AnyPath entry)
        {
            // The path is resolved before the notification service is looked up, so resolution
            // happens even when no service exists.
            var wrapperEntryStream = GetWrapperEntry(entry, default, null);
            // This call may be the first one that subscribes the change handler; false when there
            // is no notification service.
            if (InnerNotifyFileSystem() is not { } innerNotifyFileSystem)
                return false;
            return innerNotifyFileSystem.StopListen(wrapperEntryStream.InnerAnyPath);
        }

        /// <inheritdoc/>
        [ExecutionPoint]
        private void InnerSystemStopListen()
        {
            // Stops all listening on the inner system, if it has a notification service.
            InnerNotifyFileSystem()?.StopListen();
        }

        /// <summary>
        /// Converts an inner entry to a wrapper entry.
        /// </summary>
        /// <param name="entryPath">The inner entry path.</param>
        /// <returns>The wrapper entry.</returns>
        [ExecutionPoint]
        private TWrapperEntry InnerSystemToWrapperEntry(EntryPath entryPath)
            => CreateWrapperEntry(entryPath, Wrap(entryPath));

        /// <summary>
        /// Converts an inner version to a wrapper version.
        /// </summary>
        /// <param name="version">The inner version.</param>
        /// <returns>The wrapper version.</returns>
        [ExecutionPoint]
        private AnyVersion InnerSystemToWrapperEntry(AnyVersion version)
        {
            // The version path is in the inner space and is wrapped directly.
            EntryPath wrapperEntry = ToWrapperEntry(version.Path.AsEntryPath()!);
            // Only the path changes; the version date is kept, so the result names the same
            // version in wrapper space.
            return new AnyVersion(wrapperEntry, version.Version);
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private bool InnerSystemTryCopy(AnyPath source, DateTime?[] selectedVersions, AnyPath destination, EntryCopyOptions copyOptions, FileSystem9CopyCallback copyCallback, TransactionSource transactionSource, IdentitySource identitySource)
            => throw new InvalidOperationException();

        /// <inheritdoc />
        [ExecutionPoint]
        private bool InnerSystemTryCopyFrom(IComponentSystem9 source, AnyPath sourcePath, DateTime?[] selectedVersions, AnyPath destination, EntryCopyOptions copyOptions, FileSystem9CopyCallback copyCallback, TransactionSource transactionSource, IdentitySource identitySource)
        {
            var wrapperDestination = GetWrapperEntry(destination, transactionSource, identitySource);
            return InnerFileSystem.AsService<ICopyFileSystem9>()?.TryCopyFrom(source, sourcePath, selectedVersions, wrapperDestination.InnerAnyPath, copyOptions, copyCallback, transactionSource, identitySource) ?? false;
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private bool InnerSystemTryCopyTo(AnyPath source, DateTime?[] selectedVersions, IComponentSystem9 destination, AnyPath destinationPath, EntryCopyOptions copyOptions, FileSystem9CopyCallback copyCallback, TransactionSource transactionSource, IdentitySource identitySource)
        {
            var wrapperSource = GetWrapperEntry(source, transactionSource, identitySource);
            return InnerFileSystem.AsService<ICopyFileSystem9>()?.TryCopyTo(wrapperSource.InnerAnyPath, selectedVersions, destination, destinationPath, copyOptions, copyCallback, transactionSource, identitySource) ?? false;
        }

        /// <summary>
        /// Changes the version to the one of wrapped entry.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <param name="wrapperEntry">The wrapped entry.</param>
        /// <returns>A version updated to wrapped context.</returns>
        [ExecutionPoint]
        private EntryVersionInformation InnerSystemTryCreateVersion(EntryVersionInformation version, TWrapperEntry wrapperEntry)
        {
            try
            {
                // Copies every field of the inner version and replaces the name with the inner
                // entry's name. The information attributes are reset to None instead of being
                // copied.
                return new EntryVersionInformation(
                    version.Version,
                    version.Size,
                    version.CreationTimeUtc,
                    version.LastWriteTimeUtc,
                    version.Type,
                    version.Attributes,
                    version.State,
                    wrapperEntry.InnerEntryPath.Name,
                    EntryVersionInformationAttributes.None
                    );
            }
            catch (Exception e)
            {
                // The failure is logged with the inner path, the version in sortable "s" date
                // format and this wrapper's type.
                var formattableString = $"Version {wrapperEntry.InnerEntryPath}:{version.Version:s} not found in {GetType()}: {e}";
                Log9.WriteError(formattableString);
                // A bare throw rethrows the original exception with its stack trace intact after
                // logging.
                throw;
            }
        }

        /// <summary>
        /// Tries to delete entries in a batch.
        /// </summary>
        /// <param name="entries">The entries.</param>
        /// <param name="access">The access.</param>
        /// <param name="transactionSource"></param>
        /// <param name="identitySource"></param>
        /// <returns><c>true</c> if the batch has been completed.</returns>
        [ExecutionPoint]
        private bool InnerSystemTryDelete(IEnumerable<AnyPath> entries, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // ToImmutableArray resolves every entry before the batch call, so a path that fails to
            // resolve stops the operation before anything is deleted.
            var innerEntries = entries.Select(e => GetWrapperEntry(e, transactionSource, identitySource)).ToImmutableArray();
            // false, meaning the batch was not completed, when the inner system or its batch
            // service is absent.
            return InnerFileSystem?.AsService<IBatchFileSystem9>()?.TryDelete(innerEntries.Select(_ => _.InnerAnyPath), access, transactionSource, identitySource) ?? false;
        }

        /// <summary>
        /// Overload taking an access value; it resolves with mustExist set to false.
        /// </summary>
        [ExecutionPoint]
        private Wrappers? InnerSystemTryGetWrapperEntry(AnyPath anyPath, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource)
            => TryGetWrapperEntry(anyPath, false, transactionSource, identitySource);

        /// <summary>
        /// Determines whether to parse or not.
        /// </summary>
        /// <param name="anyPath">The entry.</param>
        /// <param name="mustExist">if set to <c>true</c> [must exist].</param>
        /// <param name="transactionSource"></param>
        /// <param name="identitySource"></param>
        /// <returns></returns>
        [ExecutionPoint]
        private Wrappers? InnerSystemTryGetWrapperEntry(AnyPath anyPath, bool mustExist, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // The order matters. An open wrapper stream of this exact type is reused first with
            // its own path; if IsAllowed rejects the path, the checks continue.
            if (anyPath.EntryStream as WrapperEntryStream<TWrapperEntry> is { } wrapperEntryStream && IsAllowed(wrapperEntryStream.EntryPath))
                return new(wrapperEntryStream, wrapperEntryStream.EntryPath);
            // Next, a bare wrapper entry of this type is reused with no stream. IsAllowed may
            // reject it, for instance for a subclass that narrows which entries it accepts.
            if (anyPath.EntryPath as TWrapperEntry is { } wrapperEntry && IsAllowed(wrapperEntry))
                return new(null, wrapperEntry);
            // Only in debug builds, checks the type setup before a path that is already a wrapper
            // entry gets parsed again.
            EnsureNextNotWrapper(anyPath.EntryPath);
            // Anything else, such as a plain inner path, URI or literal string, is parsed from
            // scratch.
            return TryParseWrapperEntry(anyPath, mustExist, transactionSource, identitySource);
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private IEnumerable<IGrouping<EntryPath, EntryPath>> InnerSystemLoadDirectoriesChildren(IEnumerable<EntryPath> entries, int maximumDepth, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // All entries are resolved up front, as in batch delete, before the inner batch
            // service is asked to load their children.
            var entryPaths = entries.Select(e => GetWrapperEntry(e, transactionSource, identitySource)).ToImmutableArray();
            // Each group's key and members are converted to wrapper entries. An empty sequence is
            // returned when no batch service exists, so callers can enumerate without a null
            // check.
            return InnerFileSystem?.AsService<IBatchFileSystem9>()?.TryLoadDirectoriesChildren(entryPaths.Select(_ => _.InnerEntryPath), maximumDepth, transactionSource, identitySource)
                       .Select(_ => new EnumerableGrouping<EntryPath, EntryPath>(ToWrapperEntry(_.Key), _.Select(ToWrapperEntry))) ??
                   Array.Empty<EnumerableGrouping<EntryPath, EntryPath>>();
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private bool InnerSystemMove(AnyPath source, AnyPath destination, EntryMoveOptions moveOptions, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // Both ends are resolved in this wrapper's space, because source and destination are
            // both paths of this file system.
            var innerSourcePath = GetWrapperEntry(source, transactionSource, identitySource);
            var innerDestinationPath = GetWrapperEntry(destination, transactionSource, identitySource);
            // The move runs only when the inner system has a copy service; the inner source and
            // destination paths go to TryMove.
            return ObjectExtensions.IfService<ICopyFileSystem9, bool>(InnerFileSystem,
                copyFileSystem => copyFileSystem.TryMove(innerSourcePath.InnerAnyPath, innerDestinationPath.InnerAnyPath, moveOptions, transactionSource, identitySource));
        }

        /// <summary>
        /// Moves the entry from outside.
        /// </summary>
        /// <param name="outerFileSystem"></param>
        /// <param name="source">The source entry.</param>
        /// <param name="destination">The destination entry.</param>
        /// <param name="moveOptions"></param>
        /// <param name="transactionSource"></param>
        /// <param name="identitySource"></param>
        /// <returns>
        /// <c>true</c> if the entry has been moved successfully.
        /// </returns>
        [ExecutionPoint]
        private bool InnerSystemMoveFrom(IFileSystem9 outerFileSystem, AnyPath source, AnyPath destination, EntryMoveOptions moveOptions, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // Only the destination is translated; the source belongs to outerFileSystem and is
            // passed in its own space.
            var innerDestinationPath = GetWrapperEntry(destination, transactionSource, identitySource);
            return InnerFileSystem.AsService<ICopyFileSystem9>()
                ?.TryMoveFrom(outerFileSystem, source, innerDestinationPath.InnerAnyPath, moveOptions, transactionSource, identitySource) ?? false;
        }

        /// <summary>
        /// Moves the entry to outside.
        /// </summary>
        /// <param name="source">The source entry.</param>
        /// <param name="outerFileSystem"></param>
        /// <param name="destination">The destination entry.</param>
        /// <param name="moveOptions"></param>
        /// <param name="transactionSource"></param>
        /// <param name="identitySource"></param>
        /// <returns>
        /// <c>true</c> if the entry has been moved successfully.
        /// </returns>
        [ExecutionPoint]
        private bool InnerSystemMoveTo(AnyPath source, IFileSystem9 outerFileSystem, AnyPath destination, EntryMoveOptions moveOptions, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // Only the source is translated; the destination belongs to outerFileSystem and stays
            // as given.
            var innerSourcePath = GetWrapperEntry(source, transactionSource, identitySource);
            return InnerFileSystem.AsService<ICopyFileSystem9>()?.TryMoveTo(innerSourcePath.InnerAnyPath, outerFileSystem, destination, moveOptions, transactionSource, identitySource) ??
                   false;
        }

        /// <summary>
        /// Parses an entry into a wrapper entry.
        /// </summary>
        /// <param name="anyPath">The entry.</param>
        /// <param name="mustExist">if set to <c>true</c> [must exist].</param>
        /// <param name="transactionSource"></param>
        /// <param name="identitySource"></param>
        /// <returns></returns>
        [ExecutionPoint]
        private EntryPath? InnerSystemTryParse(AnyPath anyPath, bool mustExist, TransactionSource transactionSource, IdentitySource identitySource)
            => TryGetWrapperEntry(anyPath, mustExist, transactionSource, identitySource)?.Entry;

        /// <summary>
        /// Tries the parse wrapper entry.
        /// </summary>
        /// <param name="anyPath">The any path.</param>
        /// <param name="mustExist">if set to <c>true</c> [must exist].</param>
        /// <param name="transactionSource"></param>
        /// <param name="identitySource"></param>
        /// <returns></returns>
        [ExecutionPoint]
        private Wrappers? InnerSystemTryParseWrapperEntry(AnyPath anyPath, bool mustExist, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // A path that cannot be seen as an entry path is parsed from its literal string; that
            // route can yield null.
            if (anyPath.AsEntryPath() is not { } entryPath)
                return ParseWrapperEntry(anyPath.LiteralPath, mustExist, transactionSource, identitySource);
            // An entry path always gives a result here, because the EntryPath overload of
            // ParseWrapperEntry never returns null.
            return ParseWrapperEntry(entryPath, mustExist, transactionSource, identitySource);
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private ImmutableArray<EntryPath> InnerSystemTryPreload(IEnumerable<AnyPath> entries, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // Entries are resolved eagerly, so resolution errors surface before preloading starts.
            var innerEntries = entries.Select(entry => GetWrapperEntry(entry, transactionSource, identitySource)).ToImmutableArray();
            var preloadedEntries = InnerFileSystem?.AsService<IBatchFileSystem9>()?.TryPreload(innerEntries.Select(_ => _.InnerAnyPath), transactionSource, identitySource);
            // Without a batch service or an inner answer, the wrapper entries themselves are
            // returned in input order, as if preloading had done nothing.
            if (!preloadedEntries.HasValue)
                return ImmutableCollectionsMarshal.AsImmutableArray(innerEntries.Select(_ => (EntryPath)_.Entry).ToArray());
            // Otherwise the inner system's preloaded entries, not the requested ones, are
            // converted to wrapper entries; their number may differ from the input.
            return preloadedEntries.Value.Select(ToWrapperEntry).Cast<EntryPath>().ToImmutableArray();
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private bool InnerSystemTryWrite(IEnumerable<(AnyPath, byte[])> data, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // Each path is replaced by its inner path while its byte array is carried along
            // unchanged. All paths are resolved before anything is written.
            var innerEntries = data.Select(_ => (GetWrapperEntry(_.Item1, transactionSource, identitySource).InnerAnyPath, _.Item2)).ToImmutableArray();
            return InnerFileSystem?.AsService<IBatchFileSystem9>()?.TryWrite(innerEntries, access, transactionSource, identitySource) ?? false;
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private void InnerSystemUnlockVolume(VolumeID volumeId, string encryptionKey, bool save)
        {
            InnerFileSystem.AsService<IDriveFileSystem9>().UnlockVolume(volumeId, encryptionKey, save);
        }

        /// <summary>
        /// Unmounts the device volume and makes its contents inaccessible.
        /// </summary>
        /// <param name="volumeDevicePath">Volume Device Path</param>
        [ExecutionPoint]
        private void InnerSystemUnmountVolume(EntryPath volumeDevicePath)
        {
            InnerFileSystem.AsService<IDriveFileSystem9>().UnmountVolume(volumeDevicePath);
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private void InnerSystemUnplugVolume(VolumeID volumeId)
        {
            InnerFileSystem.AsService<IDriveFileSystem9>().UnplugVolume(volumeId);
        }

        /// <summary>
        /// Tries to unwrap any path.
        /// </summary>
        /// <param name="anyPath">The wrapper path.</param>
        /// <param name="transactionSource"></param>
        /// <param name="identitySource"></param>
        /// <returns>Unwrapped entry stream and entry path.</returns>
        [ExecutionPoint]
        private (EntryStream?, EntryPath) InnerSystemUnwrap(AnyPath anyPath, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // Returns the inner stream, which is null when the path carried no wrapper stream,
            // together with the inner path.
            var wrapperEntryStream = GetWrapperEntry(anyPath, transactionSource, identitySource);
            return (wrapperEntryStream.InnerEntryStream, wrapperEntryStream.InnerEntryPath);
        }

        /// <summary>
        /// Tries to unwrap the entry stream.
        /// </summary>
        /// <param name="wrapperEntryStream">The wrapper entry stream.</param>
        /// <returns>Unwrapped entry stream.</returns>
        [ExecutionPoint]
        private EntryStream? InnerSystemUnwrap(EntryStream wrapperEntryStream) => UnwrapEntryStream(wrapperEntryStream).InnerStream;

        /// <summary>
        /// Tries to unwrap a version.
        /// </summary>
        /// <param name="version">The wrapper version.</param>
        /// <param name="transactionSource"></param>
        /// <param name="identitySource"></param>
        /// <returns>Unwrapped version.</returns>
        [ExecutionPoint]
        private AnyVersion InnerSystemUnwrap(AnyVersion version, TransactionSource transactionSource, IdentitySource identitySource)
            => new AnyVersion(Unwrap(version.Path, transactionSource, identitySource), version.Version);

        /// <summary>
        /// Wraps an entry stream.
        /// </summary>
        /// <param name="innerEntryStream">Inner entry stream.</param>
        /// <returns>Wrapped entry stream.</returns>
        [ExecutionPoint]
        private EntryStream InnerSystemWrap(EntryStream innerEntryStream) =>
            new WrapperEntryStream<TWrapperEntry>(innerEntryStream, ToWrapperEntry(innerEntryStream.EntryPath),
                innerEntryStream.Version, innerEntryStream.ForkID, GetType());

        /// <inheritdoc />
        [ExecutionPoint]
        private void InnerSystemWriteAtOnce(AnyPath entry, EntryAccess access, Action<Stream> write, IdentitySource? identitySource)
        {
            var wrapperEntryStream = GetWrapperEntry(entry, null, null);
            InnerFileSystem.AsService<IAtomicFileSystem>().WriteAtOnce(wrapperEntryStream.InnerAnyPath, access, write, identitySource);
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private void InnerSystemAddAuditor(EventHandler<IOEventArgs> onDataRead)
        {
            // The handler is attached directly to the inner system's event, so its event arguments
            // are not translated to wrapper paths, unlike entryChanged. Nothing happens without an
            // audit service.
            ServiceProviderUtility.IfService<IAuditFileSystem9>(InnerFileSystem, auditFileSystem => auditFileSystem.DataRead += onDataRead);
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private void InnerSystemRemoveAuditor(EventHandler<IOEventArgs> onDataRead)
        {
            ServiceProviderUtility.IfService<IAuditFileSystem9>(InnerFileSystem, auditFileSystem => auditFileSystem.DataRead -= onDataRead);
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private void InnerSystemAddDataWrittenAuditor(EventHandler<IOEventArgs> onDataWritten)
        {
            // Same as the read auditor, for write events; removal below must pass the same
            // delegate instance for it to detach.
            ServiceProviderUtility.IfService<IAuditFileSystem9>(InnerFileSystem, auditFileSystem => auditFileSystem.DataWritten += onDataWritten);
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private void InnerSystemRemoveDataWrittenAuditor(EventHandler<IOEventArgs> onDataWritten)
        {
            ServiceProviderUtility.IfService<IAuditFileSystem9>(InnerFileSystem, auditFileSystem => auditFileSystem.DataWritten -= onDataWritten);
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private void InnerSystemAddEntryChanged(EventHandler<NotifyFileSystem9EventArgs> onEntryChanged)
            => entryChanged += onEntryChanged;

        /// <inheritdoc />
        [ExecutionPoint]
        private void InnerSystemRemoveEntryChanged(EventHandler<NotifyFileSystem9EventArgs> onEntryChanged)
            => entryChanged -= onEntryChanged;

        /// <inheritdoc />
        [ExecutionPoint]
        private int InnerSystemBatchSize() => InnerFileSystem.AsService<IBatchFileSystem9>()?.BatchSize ?? int.MaxValue;

        /// <inheritdoc />
        [ExecutionPoint]
        private long? InnerSystemBytesPerSecond() => InnerFileSystem.AsService<INetworkingFileSystem9>().BytesPerSecond;

        /// <inheritdoc />
        [ExecutionPoint]
        private void InnerSystemBytesPerSecond(long? bytesPerSecond)
        {
            // The setter is applied only when the inner system has a networking service; otherwise
            // the value is dropped.
            ServiceProviderUtility.IfService<INetworkingFileSystem9>(InnerFileSystem, networkingFileSystem => networkingFileSystem.BytesPerSecond = bytesPerSecond);
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private ConnectionAudit InnerSystemConnectionAudit() => InnerFileSystem.AsService<INetworkingFileSystem9>()?.ConnectionAudit ?? ConnectionAudit.Zero;

        /// <inheritdoc />
        [ExecutionPoint]
        private bool InnerSystemDiscoverHosts() => InnerFileSystem.AsService<IHostDiscoveryFileSystem9>()?.DiscoverHosts ?? false;

        /// <inheritdoc />
        [ExecutionPoint]
        private void InnerSystemDiscoverHosts(bool backgroundDiscovery)
        {
            // Sets the inner system's background-discovery flag when it supports host discovery;
            // otherwise the call has no effect.
            InnerFileSystem.IfService<IHostDiscoveryFileSystem9>(_ => _.DiscoverHosts = backgroundDiscovery);
        }

        /// <inheritdoc />
        [ExecutionPoint]
        private EntryPath? InnerSystemEditorRelativePath() => InnerFileSystem.AsService<ISpecialDirectoriesFileSystem9>()?.EditorRelativePath;

        /// <inheritdoc />
        [ExecutionPoint]
        private ImmutableArray<Type> InnerSystemImplementedServices() => ImmutableArray<Type>.Empty;

        /// <inheritdoc />
        [ExecutionPoint]
        private IFileSystem9 InnerSystemInnerFileSystem() => innerFileSystem;

        /// <inheritdoc />
        [ExecutionPoint]
        private EntryPath? InnerSystemProductRelativePath() => InnerFileSystem.AsService<ISpecialDirectoriesFileSystem9>()?.ProductRelativePath;

        /// <inheritdoc />
        [ExecutionPoint]
        private IEnumerable<string>? InnerSystemSnapshotSupportedProtocols() => InnerFileSystem.SnapshotSupportedProtocols;

        /// <inheritdoc />
        [ExecutionPoint]
        private IEnumerable<string>? InnerSystemSupportedProtocols() => InnerFileSystem.SupportedProtocols;

        /// <inheritdoc />
        [ExecutionPoint]
        private EntryPath? InnerSystemToolRelativePath() => InnerFileSystem.AsService<ISpecialDirectoriesFileSystem9>()?.ToolRelativePath;

        /// <inheritdoc />
        [ExecutionPoint]
        private int InnerSystemWriteFragmentSize() => InnerFileSystem.AsService<IFragmentFileSystem9>().WriteFragmentSize;

        /// <summary>
        /// A wrapper entry and its optional wrapper entry stream.
        /// </summary>
        protected sealed class Wrappers
        {
            /// <summary>
            /// The stream may be null when the path came without an open stream; the entry is
            /// always provided.
            /// </summary>
            public Wrappers(WrapperEntryStream<TWrapperEntry>? stream, TWrapperEntry entry)
            {
                EntryStream = stream;
                Entry = entry;
            }

            /// <summary>
            /// Gets the wrapper entry stream, if any.
            /// </summary>
            public WrapperEntryStream<TWrapperEntry>? EntryStream { get; }

            /// <summary>
            /// Gets the wrapper entry.
            /// </summary>
            public TWrapperEntry Entry { get; }

            /// <summary>
            /// Gets the wrapper path.
            /// </summary>
            public AnyPath AnyPath => new ValueTuple<EntryStream?, EntryPath>(EntryStream, Entry);

            /// <summary>
            /// Gets the path in the inner file system.
            /// </summary>
            public AnyPath InnerAnyPath => new ValueTuple<EntryStream?, EntryPath>(InnerEntryStream, InnerEntryPath);

            /// <summary>
            /// Gets the entry path in the inner file system.
            /// </summary>
            public EntryPath InnerEntryPath => Entry.InnerEntryPath;

            /// <summary>
            /// Gets the entry stream in the inner file system, if any.
            /// </summary>
            public EntryStream? InnerEntryStream => EntryStream?.InnerStream;

            /// <summary>
            /// Allows tuple-style deconstruction, for example var (stream, entry) = wrappers,
            /// giving the wrapper stream and the wrapper entry, not their inner counterparts.
            /// </summary>
            public void Deconstruct(out WrapperEntryStream<TWrapperEntry>? stream, out TWrapperEntry entry)
            {
                stream = EntryStream;
                entry = Entry;
            }
        }
    }
}
