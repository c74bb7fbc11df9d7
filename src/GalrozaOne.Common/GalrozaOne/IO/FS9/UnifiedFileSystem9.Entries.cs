using GalrozaOne.Aspect;
using GalrozaOne.IO.FS9.Component;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Log;
using GalrozaOne.Reflection;
using GalrozaOne.Utility;
using JetBrains.Annotations;
using Newtonsoft.Json;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace GalrozaOne.IO.FS9
{
    public partial class UnifiedFileSystem9 : IFileSystem9, IComponentSystem9
    {
        #region Context manual handling
        /// <summary>
        /// Parses the specified path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="prefetchEntry">if set to <c>true</c> [prefetch entry].</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        public EntryPath TryParse(AnyPath path, bool prefetchEntry = false, TransactionSource? transactionSource = null, IdentitySource? identitySource = null) =>
            ParseEntryPath(path, prefetchEntry, transactionSource, identitySource) ??
            ParseThroughComponents(path, prefetchEntry, transactionSource, identitySource);

        /// <summary>
        /// Turns a path that already is an EntryPath into its prefetched form. It returns null for
        /// any other path kind, and also when no component is found, so TryParse then falls through
        /// to ParseThroughComponents.
        /// </summary>
        private EntryPath? ParseEntryPath(AnyPath path, bool prefetchEntry, TransactionSource? transactionSource, IdentitySource? identitySource)
        {
            var entryPath = path.AsEntryPath();
            if (entryPath == null)
                return null;
            if (!prefetchEntry)
                return entryPath;
            // A type derived from EntryPath is returned as it is. Only a plain EntryPath is parsed
            // again by its component.
            if (entryPath.GetType().IsSubclassOf(typeof(EntryPath)))
                return entryPath;
            return GetComponentSystem(entryPath, null, null, LookupMode.Component)?.TryParse(entryPath, true, transactionSource, identitySource);
        }

        /// <summary>
        /// Tries the component that last parsed a path, then every component in order. The one that
        /// succeeds is moved to the front, so a run of paths from the same component mostly hits on
        /// the first try.
        /// </summary>
        private EntryPath? ParseThroughComponents(AnyPath path, bool prefetchEntry, TransactionSource? transactionSource, IdentitySource? identitySource)
        {
            // The last successful component is tried before the lock is taken. Only when it fails
            // does the ordered scan below run.
            var entryPath = fallbackComponentSystem?.TryParse(path, prefetchEntry, transactionSource, identitySource);
            if (entryPath != null)
                return entryPath;

            lock (orderedComponents)
            {
                // The order is rebuilt from componentSystems only when the counts differ.
                // Rebuilding drops the move-to-front ordering.
                if (orderedComponents.Count != componentSystems.Count)
                    orderedComponents.SetRange(componentSystems);

                // go through buffer components, we try to keep the one valid
                // if it succeeds, it goes up to top
                for (var i = 0; i < orderedComponents.Count; i++)
                {
                    var defaultComponentSystem = orderedComponents[i];
                    // The first parse is done without prefetch. The costlier prefetching parse
                    // runs only after the component says it supports the parsed path.
                    var parsedPath = defaultComponentSystem.TryParse(path, false, transactionSource, identitySource);
                    if (parsedPath != null)
                    {
                        if (prefetchEntry)
                        {
                            // A component that can parse the path but does not support it is
                            // skipped, so a later component still gets a chance.
                            if (!FileSystem9Extensions.IsPathSupported(defaultComponentSystem, parsedPath))
                                continue;
                            parsedPath = defaultComponentSystem.TryParse(parsedPath, true, transactionSource, identitySource);
                        }

                        // The prefetching parse may still return null. The loop then moves on to
                        // the next component.
                        if (parsedPath != null)
                        {
                            fallbackComponentSystem = defaultComponentSystem;
                            // Moves the winner to the front. For example, with order [A, B, C] and
                            // C succeeding at i = 2, the order becomes [C, A, B].
                            if (i > 0)
                            {
                                orderedComponents.Remove(defaultComponentSystem);
                                orderedComponents.Insert(0, defaultComponentSystem);
                            }

                            return parsedPath;
                        }
                    }
                }
            }

            // Reached when no component parses the path, so TryParse returns null.
            return null;
        }

        /// <summary>
        /// Determines whether [the path can be created].
        /// </summary>
        /// <param name="path">The path.</param>
        public bool CanCreate(AnyPath path)
        {
            // False when the resolved component does not expose IFileSystem9.
            var (componentSystem, p) = ResolveComponentAndPath(path, null, LookupMode.FileSystem);
            return ServiceProviderUtility.AsService<IFileSystem9>(componentSystem)?.CanCreate(p) ?? false;
        }
        #endregion

        #region IFileSystem9
        /// <summary>
        /// Creates the specified path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="version">The version.</param>
        /// <param name="access">The access.</param>
        /// <param name="type">The type.</param>
        /// <param name="attributes">The attributes.</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        /// <param name="length">The length.</param>
        /// <param name="previousVersion">The previous version.</param>
        public EntryStream Create(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Write, EntryVersionType type = EntryVersionType.File, EntryVersionAttributes attributes = EntryVersionAttributes.None, TransactionSource? transactionSource = null, IdentitySource? identitySource = null, ulong? length = null, EntryVersionInformation? previousVersion = null)
        {
            // Throws a protocol-not-supported exception when the component has no IFileSystem9
            // service or returns no stream.
            var (componentSystem, p) = ResolveComponentAndPath(path, null, LookupMode.FileSystem);
            var entryStream = ServiceProviderUtility.AsService<IFileSystem9>(componentSystem)?.Create(p, version, access, type, attributes, transactionSource, identitySource, length, previousVersion);
            if (entryStream == null)
                throw CreateProtocolNotSupportedException(p);
            return entryStream;
        }

        /// <summary>
        /// Opens the specified path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="version">The version.</param>
        /// <param name="access">The access.</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        public EntryStream Open(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        {
            // Unlike Create, the requested version takes part in resolving the component.
            var (componentSystem, p) = ResolveComponentAndPath(path, version, LookupMode.FileSystem);
            var entryStream = ServiceProviderUtility.AsService<IFileSystem9>(componentSystem)?.Open(p, version, access, transactionSource, identitySource);
            if (entryStream == null)
                throw CreateProtocolNotSupportedException(p);
            return entryStream;
        }

        /// <summary>
        /// Resolves the component systems handling a path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="readWrite">The access.</param>
        /// <param name="mode">The lookup mode.</param>
        /// <exception cref="GalrozaOne.IO.FS9.Exceptions.FileSystem9EntryNotFoundException"></exception>
        private ImmutableArray<ComponentHolder> ResolveTargets(EntryPath path, EntryAccess readWrite, LookupMode mode)
        {
            // Throws FileSystem9EntryNotFoundException when no component matches the path. With
            // WithoutComponents set, only components that are also IFileSystem9 count.
            var componentSystems = CollectComponentMatches(path, mode, null);

            // The whole WithoutComponents mask must be present for the filter to apply.
            if ((readWrite & EntryAccess.WithoutComponents) == EntryAccess.WithoutComponents)
                componentSystems = componentSystems.Where(cs => cs.ComponentSystem is IFileSystem9).ToImmutableArray();
            if (componentSystems.Length == 0)
                // nobody have this path
                throw new GalrozaOne.IO.FS9.Exceptions.FileSystem9EntryNotFoundException("Unhandled path", path, null);

            return componentSystems;
        }

        /// <summary>
        /// Lazy: func runs once per holder on each enumeration. Every holder's ComponentSystem is
        /// assumed non-null.
        /// </summary>
        private static IEnumerable<T> SelectFromComponents<T>(IEnumerable<ComponentHolder> componentSystems, Func<IComponentSystem9, T> func)
        {
            foreach (var cs in componentSystems)
                yield return func(cs.ComponentSystem!);
        }

        /// <summary>
        /// Tags the exception with Data["Regular"] = true and returns the same instance, so it can
        /// be used directly in a throw.
        /// </summary>
        private static TException MarkRegularException<TException>(TException exception) where TException : Exception
        {
            exception.Data["Regular"] = true;
            return exception;
        }
        #endregion

        #region IChildrenComponentSystem
        /// <summary>
        /// With WithoutComponents only fileSystems are listed, otherwise all componentSystems.
        /// Children of all sources are concatenated without removing duplicates.
        /// </summary>
        private IEnumerable<EntryPath> EnumerateEntryPaths(EntryPath path,
            TransactionSource? transactionSource, IdentitySource? identitySource, EntryAccess readWrite)
        {
            if ((readWrite & EntryAccess.WithoutComponents) == EntryAccess.WithoutComponents)
                return fileSystems.SelectMany(fileSystem => SafeGetChildren(fileSystem, path, transactionSource, identitySource));

            return componentSystems.SelectMany(componentSystem => SafeGetChildren(componentSystem, path, transactionSource, identitySource));
        }

        /// <summary>
        /// A component that does not support listing, or cannot be reached, contributes no children
        /// instead of stopping the whole listing. Other exceptions propagate.
        /// </summary>
        private static IEnumerable<EntryPath> SafeGetChildren(IComponentSystem9 componentSystem, EntryPath path, TransactionSource? transactionSource, IdentitySource? identitySource)
        {
            try
            {
                // Read() is called inside the try so that its failures are caught here as well.
                var children = componentSystem.GetChildren(path, EntryAccess.Read, transactionSource, identitySource)
                    .Read();
                return children;
            }
            catch (NotSupportedException)
            {
            }
            catch (FileSystem9ConnectionException)
            {
            }

            return Array.Empty<EntryPath>();
        }
        #endregion

        #region IComponentSystem9
        /// <summary>
        /// Enumerates drives.
        /// </summary>
        private IEnumerable<EntryPath> EnumerateAllPaths(TransactionSource? transactionSource, IdentitySource? identitySource)
        {
            return EnumerateAbsolutePaths(transactionSource, identitySource)
                .Select(entryPath => entryPath.GetRoot());
        }

        /// <summary>
        /// Enumerates sub-folders.
        /// </summary>
        private IEnumerable<EntryPath> EnumerateAbsolutePaths(TransactionSource? transactionSource, IdentitySource? identitySource)
        {
            var entryPath = EntryPath.Absolute();
            // Paths are deduplicated with Distinct. Unlike SafeGetChildren, an exception from any
            // component propagates to the caller.
            return componentSystems.SelectMany(cs => cs.GetChildren(entryPath, EntryAccess.Read, transactionSource, identitySource)).Distinct();
        }

        /// <summary>
        /// Gets the versions.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="access">The access.</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        public ImmutableArray<EntryVersionInformation>? GetVersions(AnyPath path, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null,
            IdentitySource? identitySource = null)
        {
            var entryPath = ParseEntryPath(path);
            // An absolute path shorter than 2 gets an empty version list without consulting any
            // component.
            if (entryPath is { IsAbsolute: true, Length: < 2 })
                return GetRootVersions(entryPath);

            // Throws FileSystem9EntryNotFoundException when no component stores the path.
            var entryStoredComponents = ResolveTargets(entryPath, EntryAccess.Read, LookupMode.Component);

            // For an absolute path of length 2 the merge starts from an empty list, so the result
            // is never null. The deleted marker can then apply from the first holder. Deeper paths
            // start from null and stay null if every component returns null.
            IEnumerable<EntryVersionInformation>? results =
                entryPath is { IsAbsolute: true, Length: 2 } ? Array.Empty<EntryVersionInformation>() : null;
            // Holders are merged in order. On equal LastWriteTimeUtc the version from the earlier
            // holder wins.
            var mergedVersions = entryStoredComponents.Aggregate(results, (current, holder) =>
                GetVersionsOfComponent(entryPath, current, holder, access, transactionSource, identitySource));

            return mergedVersions?.ToImmutableArray();
        }

        [CanBeNull]
        private static IEnumerable<EntryVersionInformation>? GetVersionsOfComponent(EntryPath entryPath, IEnumerable<EntryVersionInformation>? current, ComponentHolder holder,
            EntryAccess access, TransactionSource? transactionSource, IdentitySource? identitySource)
        {
            // A component that returns no versions, while something has already been accumulated
            // and the holder carries VersionInformation, adds a single Deleted entry at that
            // version.
            var componentVersions = holder.ComponentSystem?.GetVersions(entryPath, access, transactionSource, identitySource);
            if (componentVersions == null)
                if (current != null && holder.VersionInformation != null)
                    componentVersions = ImmutableArray.Create(new EntryVersionInformation(holder.VersionInformation.Version, null, null, null, EntryVersionType.File, EntryVersionAttributes.None, EntryState.Deleted, null, EntryVersionInformationAttributes.None));

            var merged = MergeVersions(current, componentVersions);
            if (merged == null)
                return null;

            // When IsVirtual() is true, the whole merged list is marked NestedContainer,
            // including versions from earlier holders.
            if (!holder.IsVirtual())
                return merged;

            return ApplyNestedContainerAttribute(merged, EntryVersionInformationAttributes.NestedContainer);
        }

        /// <summary>
        /// Copies every version with its attributes replaced by the given value, not combined with
        /// it. Evaluated lazily.
        /// </summary>
        private static IEnumerable<EntryVersionInformation> ApplyNestedContainerAttribute(IEnumerable<EntryVersionInformation> versionInformations,
            EntryVersionInformationAttributes attributes)
        {
            return versionInformations
                .Select(evi => new EntryVersionInformation(evi.Version, evi.Size, evi.CreationTimeUtc, evi.LastWriteTimeUtc, evi.Type,
                    evi.Attributes, evi.State, evi.InternalName, attributes));
        }

        /// <summary>
        /// Null on either side returns the other side unchanged. Otherwise the first list is kept
        /// whole, and the second adds only versions whose LastWriteTimeUtc is not already in the
        /// first. For example, {t1, t2} merged with {t2, t3} gives t1, t2, t3, with t2 taken from
        /// the first list.
        /// </summary>
        private static IEnumerable<EntryVersionInformation>? MergeVersions(IEnumerable<EntryVersionInformation>? firstVersions, IEnumerable<EntryVersionInformation>? secondVersions)
        {
            if (firstVersions == null)
                return secondVersions;
            if (secondVersions == null)
                return firstVersions;
            var firstVersionList = firstVersions.ToList();
            // Null timestamps are compared as values too: a null in the first list drops every
            // null-timestamp entry of the second.
            var existingLastWriteTime =
                new HashSet<DateTime?>(firstVersionList.Select(vi => vi.LastWriteTimeUtc));

            return firstVersionList.Concat(secondVersions
                .Where(version => !existingLastWriteTime.Contains(version.LastWriteTimeUtc)));
        }

        /// <summary>
        /// Gets the files in a subcollection.
        /// </summary>
        /// <param name="path">The path.</param>
        public IEnumerable<EntryPath> GetComponentFiles(AnyPath path)
        {
            var (cs, entryPath) = ResolveComponentAndPath(path, null, LookupMode.Component);
            // A path that no component resolves yields an empty sequence.
            if (cs == null)
                return Array.Empty<EntryPath>();
            return ServiceProviderUtility.AsService<IFileComponentSystem9>(cs)?.GetComponentFiles(entryPath) ?? Array.Empty<EntryPath>();
        }

        /// <summary>
        /// Indicate if the file will remain locally.
        /// </summary>
        /// <param name="path">The path to be decoded.</param>
        /// <returns><c>true</c> if the file be local only, <c>false</c> otherwise</returns>
        public bool IsLocalReplicationOnly(AnyPath path)
        {
            var (cs, entryPath) = ResolveComponentAndPath(path, null, LookupMode.Component);
            // False when the path is unresolved or the component has no IFileComponentSystem9.
            return cs != null && ServiceProviderUtility.AsService<IFileComponentSystem9>(cs)?.IsLocalReplicationOnly(entryPath) == true;
        }

        /// <summary>
        /// Checks if the component has the upload checkpoint already reached for production version for this path, or
        /// if has no idea of the concept of checkpoint.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>Indicating whether the path is ready for production usage, but also it could be <c>true</c> if the component doesn't support the concept of checkpoint.</returns>
        public bool HasProductionCheckpoint(AnyPath path)
        {
            var (cs, entryPath) = ResolveComponentAndPath(path, null, LookupMode.Component);
            // False when the path is unresolved or the component has no IFileComponentSystem9. A
            // true result therefore always comes from the component itself.
            return cs != null && ServiceProviderUtility.AsService<IFileComponentSystem9>(cs)?.HasProductionCheckpoint(entryPath) == true;
        }
        #endregion
        #region IFileSystem9
        /// <summary>
        /// Empty for lengths 0 and 1, null otherwise. GetVersions calls it only with a length below
        /// 2.
        /// </summary>
        private static ImmutableArray<EntryVersionInformation>? GetRootVersions(EntryPath path) =>
            path.Length <= 1 ? ImmutableArray<EntryVersionInformation>.Empty : null;

        /// <summary>
        /// Gets the forks.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="version">The version.</param>
        /// <param name="access">The access.</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        public IEnumerable<EntryForkInformation> GetForks(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        {
            var (componentSystem, p) = ResolveComponentAndPath(path, null, LookupMode.FileSystem);
            var entryStream = ServiceProviderUtility.AsService<IFileSystem9>(componentSystem)?.GetForks(p, version, access, transactionSource, identitySource);
            // Throws when the component has no IFileSystem9 service or returns no forks.
            if (entryStream == null)
                throw CreateProtocolNotSupportedException(p);
            return entryStream;
        }

        /// <summary>
        /// Creates an alternate stream.
        /// </summary>
        /// <param name="entryStream">Original stream</param>
        /// <param name="entryFork">The entry fork.</param>
        /// <param name="access">The access.</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        /// <param name="length">The length.</param>
        /// <param name="previousVersion">The previous version.</param>
        public EntryStream CreateFork(EntryStream entryStream, EntryForkID entryFork, EntryAccess access = EntryAccess.Write, TransactionSource? transactionSource = null, IdentitySource? identitySource = null, ulong? length = null, EntryVersionInformation? previousVersion = null)
        {
            // The component is chosen from the stream's own path and the fork id, not from a
            // separate path argument.
            var fileSystem = GetFileSystemForPath(entryStream.EntryPath, null, entryFork, LookupMode.FileSystem);
            return fileSystem.CreateFork(entryStream, entryFork, access, transactionSource, identitySource, length, previousVersion);
        }

        /// <summary>
        /// Opens the fork.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="entryFork">The entry fork.</param>
        /// <param name="version">The version.</param>
        /// <param name="access">The access.</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        public EntryStream OpenFork(AnyPath path, EntryForkID entryFork, DateTime? version = null, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        {
            var (componentSystem, p) = ResolveComponentAndPath(path, version, LookupMode.FileSystem);
            var entryStream = ServiceProviderUtility.AsService<IFileSystem9>(componentSystem)?.OpenFork((path.EntryStream, p), entryFork, version, access, transactionSource, identitySource);
            if (entryStream == null)
                throw CreateProtocolNotSupportedException(p);
            return entryStream;
        }
        #endregion
        #region ICopyFileSystem
        /// <summary>
        /// Moves the specified file.
        /// </summary>
        /// <param name="sourcePath">The source path.</param>
        /// <param name="targetPath">The target path.</param>
        /// <param name="options">The options.</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        public bool TryMove(AnyPath sourcePath, AnyPath targetPath,
            EntryMoveOptions options = EntryMoveOptions.None,
            TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        {
            var (sourceComponent, sourceEntryPath) = ResolveComponentAndPath(sourcePath, null, LookupMode.FileSystem);
            var (targetComponent, targetEntryPath) = ResolveComponentAndPath(targetPath, null, LookupMode.FileSystem);
            // Moves are only attempted within one component. Paths on different components give
            // false without throwing.
            if (sourceComponent != targetComponent)
                return false;
            return sourceComponent.IfService<ICopyFileSystem9, bool>(cs => cs.TryMove(sourceEntryPath, targetEntryPath, options, transactionSource, identitySource));
        }

        /// <summary>
        /// Moves the specified file system.
        /// </summary>
        /// <param name="sourcePath">The source path.</param>
        /// <param name="targetFileSystem">The target file system.</param>
        /// <param name="targetPath">The target path.</param>
        /// <param name="options">The options.</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        public bool TryMoveTo(AnyPath sourcePath, IFileSystem9 targetFileSystem, AnyPath targetPath,
            EntryMoveOptions options = EntryMoveOptions.None,
            TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        {
            var (cs, sourceEntryPath) = ResolveComponentAndPath(sourcePath, null, LookupMode.FileSystem);
            // False when the source is unresolved or its component has no ICopyFileSystem9.
            return cs != null && ServiceProviderUtility.AsService<ICopyFileSystem9>(cs)?.TryMoveTo(sourceEntryPath, targetFileSystem, targetPath, options, transactionSource, identitySource) == true;
        }

        /// <summary>
        /// Moves from.
        /// </summary>
        /// <param name="sourceFileSystem">The source file system.</param>
        /// <param name="sourcePath">The source path.</param>
        /// <param name="targetPath">The target path.</param>
        /// <param name="options">The options.</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        public bool TryMoveFrom(IFileSystem9 sourceFileSystem, AnyPath sourcePath, AnyPath targetPath, EntryMoveOptions options = EntryMoveOptions.None, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        {
            // Only the target is resolved here. The source path is handed to the component exactly
            // as given.
            var (cs, targetEntryPath) = ResolveComponentAndPath(targetPath, null, LookupMode.FileSystem);
            return cs != null && ServiceProviderUtility.AsService<ICopyFileSystem9>(cs)?.TryMoveFrom(sourceFileSystem, sourcePath, targetEntryPath, options, transactionSource, identitySource) == true;
        }

        /// <summary>
        /// Attempts to copy file along with version information.
        /// </summary>
        /// <param name="sourcePath">The source path.</param>
        /// <param name="sourceVersions">The source versions.(optional)</param>
        /// <param name="targetPath">The target path.</param>
        /// <param name="options">The options.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        public bool TryCopy(AnyPath sourcePath, DateTime?[]? sourceVersions, AnyPath targetPath,
            EntryCopyOptions options = EntryCopyOptions.None,
            FileSystem9CopyCallback? callback = null,
            TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        {
            var (sourceComponent, sourceEntryPath) = ResolveComponentAndPath(sourcePath, null, LookupMode.FileSystem);
            var (targetComponent, targetEntryPath) = ResolveComponentAndPath(targetPath, null, LookupMode.FileSystem);
            // As with TryMove, copying across components is not attempted and gives false.
            if (sourceComponent != targetComponent)
                return false;
            return sourceComponent.IfService<ICopyFileSystem9, bool>(cs => cs.TryCopy(sourceEntryPath, sourceVersions, targetEntryPath, options, callback, transactionSource, identitySource));
        }
        #endregion
    }
}
