/*
 * Builds and configures a file system that routes calls to registered component systems, and
 * forwards snapshot path queries to whichever component owns a path. LoadUnified fills the
 * component list before any routing can work, and Configure then pushes shared settings to this
 * object's own services. The snapshot methods resolve a component from the path and return null or
 * false when none applies.
 */
using GalrozaOne.Aspect;
using GalrozaOne.IO.FS9.Component;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Reflection;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;

namespace GalrozaOne.IO.FS9
{
    public partial class UnifiedFileSystem9 : IAutoDisposable, IDisposable, IFileSystem9, IComponentSystem9, IServiceProvider, ICredentialFileSystem9, INetworkingFileSystem9, IProxyFileSystem9, ISpecialDirectoriesFileSystem9, ITransactionFileSystem9, IDriveFileSystem9, IDisplayInformationFileSystem9, IHostDiscoveryFileSystem9, IPurgeFileSystem9, IAuditFileSystem9, INotifyFileSystem9, IAttributesFileSystem9, IVersionFileSystem9, ICacheFileSystem9, ICopyFileSystem9, IOwnerFileSystem9, IBatchFileSystem9, INameFileSystem9, IFileComponentSystem9, ISnapshotComponentSystem9, IApiKeysFileSystem, IChangeBlockFileSystem9, IFragmentFileSystem9, IResilientChangeTrackingFileSystem, IChildrenComponentSystem, IAtomicFileSystem
    {
        public UnifiedFileSystem9 LoadUnified(Func<IComponentSystem9, bool>? selector = null)
        {
            // Local components are registered before those found by scanning every loadable
            // assembly, and the same selector filters both.
            LoadLocal(selector);
            foreach (var assembly in AppDomain.CurrentDomain.GetLoadableAssemblies())
                RegisterAssemblyComponents(this, assembly, selector);
            return this;
        }

        /// <summary>
        /// Each non-null argument is forwarded only when the matching service is available; a null
        /// argument leaves the earlier setting as it was.
        /// </summary>
        public UnifiedFileSystem9 Configure(ICredentialsSet? credentials, ProxyConfiguration? proxyConfiguration, Func<string, string?>? getApiKey)
        {
            if (credentials != null)
                this.AsService<ICredentialFileSystem9>()?.SetCredentials(credentials);
            if (proxyConfiguration != null)
                this.AsService<IProxyFileSystem9>()?.SetProxy(proxyConfiguration);
            if (getApiKey != null)
                this.AsService<IApiKeysFileSystem>()?.SetApiKeys(getApiKey);
            return this;
        }

        public EntryPath GetSafePath(EntryPath path)
        {
            // Absolute paths with Length of 2 or less come back unchanged without any component
            // lookup, while a null path still goes through the lookup.
            if (path is not null && path.IsAbsolute && path.Length <= 2) return path;
            var target = GetSnapshotComponentSystem(path, LookupMode.Default);
            // Yields null when no component matches or the component lacks the snapshot service.
            return target?.AsService<ISnapshotComponentSystem9>()?.GetSafePath(path);
        }


        public EntryPath GetUnSafePath(EntryPath path)
        {
            if (path is not null && path.IsAbsolute && path.Length <= 2) return path;
            var target = GetSnapshotComponentSystem(path, LookupMode.Default);
            // Uses the same short-path and lookup rules as GetSafePath.
            return target?.AsService<ISnapshotComponentSystem9>()?.GetUnSafePath(path);
        }

        public bool IsCreatedDuringBackup(EntryPath path)
        {
            // Short absolute paths are never reported as created during a backup.
            if (path is not null && path.IsAbsolute && path.Length <= 2) return false;
            var target = GetSnapshotComponentSystem(path, LookupMode.Default);
            return target?.AsService<ISnapshotComponentSystem9>()?.IsCreatedDuringBackup(path) ?? false;
        }
        public IEnumerable<EntryPath>? GetChildPathsInSnapshot(EntryPath sourcePath)
        {
            // A path without a protocol is its own only child, so no component is consulted.
            if (sourcePath.Protocol is null)
                return sourcePath.ToReadOnlySingleton();
            var target = GetComponentSystem(sourcePath, null, null, LookupMode.Default);
            if (target == null)
                return null;
            return target.AsService<ISnapshotComponentSystem9>()?.GetChildPathsInSnapshot(sourcePath) ?? null;
        }
        public void AddOtherSelectionComponentsSnapshot(IEnumerable<EntryPath> allSelectionTops)
        {
            // Broadcasts to every registered component; those without the snapshot service are
            // skipped.
            componentSystems.ForEach(system => system.AsService<ISnapshotComponentSystem9>()?.AddOtherSelectionComponentsSnapshot(allSelectionTops));
        }


        private Pair4<AnyVersion, (IComponentSystem9, EntryPath)> BindVersion(AnyVersion version)
            => new Pair4<AnyVersion, (IComponentSystem9, EntryPath)>(version, ResolveComponentAndPath(version.Path, null, LookupMode.RejectIfNotFound));

        /// <summary>
        /// Only the path is parsed; versionData is ignored.
        /// </summary>
        private EntryPath ToEntryPath((AnyPath Path, byte[]? versionData) v) => ParseEntryPath(v.Path);


        public void Dispose() => this.DisposeSurrogate();
    }
}
