/*
 * Discovers external component types by running the executables of installed extensions, and
 * builds snapshots of the components those types own. The extension list is built lazily and
 * cached in an expiring value with a five-second lifetime. Each rebuild keeps the highest version
 * of each extension name. On the first rebuild with an updater, across all instances, it may also
 * download the "hfsql" extension if that extension is absent and a matching platform service is
 * installed. Snapshot groups components by type and hands each external group to its type. It
 * returns a cleanup action that deletes the prepare-statement files those types produced. Set
 * SetProxy and DownloadRoot before the cache is rebuilt, because the updater is only created
 * during a rebuild.
 */
using GalrozaOne.Extension;
using GalrozaOne.Information.Platform;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Component;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Log;
using GalrozaOne.MrAdvice.Advice;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Reflection;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.SystemService;
using GalrozaOne.Utility;
using JetBrains.Annotations;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace GalrozaOne.Core.External
{
    /// <summary>
    /// External component source.
    /// </summary>
    [UsedImplicitly]
    public class ExternalComponentSource : ComponentSource, IProxyFileSystem9
    {
        /// <summary>
        /// Read only when the extension list is rebuilt, so a new proxy takes effect at the next
        /// cache refresh.
        /// </summary>
        private ProxyConfiguration _proxyConfiguration;
        private Uri _downloadRoot;

        /// <summary>
        /// Acceptance checks keyed by extension name, matched without regard to case. A name
        /// missing from this table is always accepted.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, Func<bool>> ExtensionPolicies = new Dictionary<string, Func<bool>>(StringComparer.OrdinalIgnoreCase)
        {
            {"hfsql", IsHyperFileService }
        };

        /// <summary>
        /// Created on first use by GetExtensions and then reused. Its value is recomputed through
        /// GetExtensionsCore after it expires.
        /// </summary>
        private ExpiringLazy<IReadOnlyCollection<Extension.Extension>> _extensions;

        /// <summary>
        /// Static, so the download attempt happens at most once for all instances. It is set after
        /// the attempt whether or not anything was downloaded.
        /// </summary>
        private static bool _isExtensionUpdated = false;

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public override string Name { get { return "ExternalSource"; } }

        /// <summary>
        /// Gets the file system.
        /// </summary>
        /// <value>
        /// The file system.
        /// </value>
        private static IFileSystem9 FileSystem { get { return UnifiedFileSystem9.Local; } }

        /// <summary>
        /// Gets or sets the download root.
        /// </summary>
        /// <value>
        /// The download root.
        /// </value>
        public Uri DownloadRoot { get { return _downloadRoot; } set { _downloadRoot = value; } }

        /// <summary>
        /// Gets the types.
        /// </summary>
        /// <returns></returns>
        public override IList<IComponentType> GetComponentTypes(EntryPath entryPath, ICredentialsSet credentials = null)
        {
            // Each accepted extension starts its executable to list instances. Rejected extensions
            // contribute no types.
            return Extensions.SelectMany(e => GetComponentTypes(e, entryPath, credentials)).ToList();
        }

        /// <summary>
        /// Snapshots the specified components.
        /// </summary>
        /// <param name="components">The components.</param>
        /// <param name="files">The files.</param>
        /// <param name="targetPath">The target path.</param>
        /// <returns></returns>
        public override RawComponentSourceSnapshot Snapshot(IEnumerable<Component> components, IList<EntryPath> files, EntryPath targetPath, SnapshotComponentSystemPrepareComponent prepareComponent)
        {
            // Materialized so the components are enumerated once, even though both the logging
            // loop and the grouping walk them.
            components = components.Read();
            foreach (var component in components)
                Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Debug, $"Component found {component.Name}");

            var componentFiles = new Dictionary<ComponentKey, ImmutableArray<SnapshotFile>>();
            List<EntryPath> prepareStatements = new List<EntryPath>();
            // ReSharper disable once LoopCanBePartlyConvertedToQuery
            foreach (var componentPair in components.GroupBy(c => c.ComponentType))
            {
                Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Debug, $"Testing component key {componentPair.Key.Name}");
                // Groups whose type is not an ExternalComponentType are skipped, so they get no
                // files in the snapshot.
                if (componentPair.Key is not ExternalComponentType componentType)
                    continue;
                Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Debug, $"ExternalComponentType found {componentType.Name}");
                // The type returns an optional prepare-statement file path plus its per-component
                // file map.
                var prepareTuple = componentType.Snapshot(componentPair);
                if (prepareTuple.snapshotPath != null)
                    prepareStatements.Add(prepareTuple.snapshotPath);
                componentFiles.AddRange(prepareTuple.snapshot);
            }

            // Static local function, so the cleanup lambda captures only the list of paths.
            static void DeletePrepareStatements(IReadOnlyCollection<EntryPath> prepareStatements)
            {
                prepareStatements.ForEach(pf => FileSystem.TryRemove(pf, EntryAccess.Write, true));
            }

            // The returned cleanup callback removes every recorded prepare-statement file. A
            // failed removal is attempted through TryRemove rather than thrown here.
            return new RawComponentSourceSnapshot(
                componentFiles.ToImmutableDictionary(kv => kv.Key, kv => kv.Value.ToImmutableArray()), null, () => DeletePrepareStatements(prepareStatements));
        }

        private ExpiringLazy<IReadOnlyCollection<Extension.Extension>> GetExtensions()
        {
            ExpiringLazy<IReadOnlyCollection<Extension.Extension>> lazyExtensions;
            // The first call creates and stores the lazy value, and later calls return the same
            // instance.
            return _extensions ?? (lazyExtensions = _extensions = new ExpiringLazy<IReadOnlyCollection<Extension.Extension>>(GetExtensionsCore, 5.s()));
        }

        private IEnumerable<Extension.Extension> Extensions { get { return GetExtensions().Value; } }

        private IReadOnlyCollection<Extension.Extension> GetExtensionsCore()
        {
            var fs = FileSystem;
            // Downloaded extension data is cached in an "Extension" subfolder of the platform
            // cache directory.
            var cacheRoot = fs.AsService<ISpecialDirectoriesFileSystem9>().GetCacheDirectory() / "Extension";
            var extensionRoot = fs.AsService<ISpecialDirectoriesFileSystem9>().GetExtensionsDirectory();
            // Without a DownloadRoot there is no updater, and GetExtensions then skips any
            // download.
            var updater = DownloadRoot != null ? new ExtensionUpdater(_proxyConfiguration, DownloadRoot) : null;
            var extensions = ExtensionProvider.DiscoverExtensions(extensionRoot, cacheRoot, fs, updater).Read();
            return GetExtensions(extensions, extensionRoot, cacheRoot, fs, updater)
                .Read();
        }

        private static IEnumerable<IComponentType> GetComponentTypes(Extension.Extension extension, EntryPath entryPath, ICredentialsSet credentials)
        {
            // first of all, if the extension is inappropriate, stop now
            if (!IsExtensionAccepted(extension))
                return Array.Empty<IComponentType>();
            // The adapter runs the extension's executable with the extension's code page.
            // GetInformation sits outside the try, so a failure there propagates to the caller.
            var handler = new ExternalComponentSourceAdapter(null, extension.ExecutablePath, extension.CodePage).Handle<IExternalComponentSource>();
            var information = handler.GetInformation();
            try
            {
                var sw = Stopwatch.StartNew();
#pragma warning disable RS0030 // 'GetInstances' is banned in analyzed code
                var instances = handler.GetInstances();
#pragma warning restore RS0030
                // Each instance name becomes a type at entryPath / name, with a password
                // credential looked up on that same path. For example, instance "db1" under "srv"
                // gives path "srv/db1". A null result or a null instance list yields an empty
                // list.
                var r = instances?.Instances?
                            .Select(s => new ExternalComponentType(s, extension, information, entryPath / s,
                                credentials?.GetCredential<PasswordCredential>(entryPath / s))
                            as IComponentType)
                        ?? new List<IComponentType>();
                Log9.WriteDebug(sw.Elapsed, $"Components discovered");
                return r;
            }
            catch (FileSystem9EntryException)
            {
                // we found the external source some way or another but too bad it answers nothing from its API
                return new Collection<IComponentType>()
                {
                    new ExternalComponentType("hfsql", extension, information)
                };
            }
        }

        /// <inheritdoc />
        public void SetProxy(ProxyConfiguration proxyConfiguration)
        {
            _proxyConfiguration = proxyConfiguration;
        }

        private static IEnumerable<Extension.Extension> GetExtensions(IEnumerable<Extension.Extension> extensions, EntryPath extensionRoot, EntryPath cacheRoot, IFileSystem9 fs, IExtensionUpdater updater)
        {
            // Deduplicated first, so the presence check in UpdateExtensions sees one entry per
            // name.
            extensions = SelectLatestExtensions(extensions);
            // fs9 disabled
            if (updater == null)
                return extensions;
            // already done
            if (_isExtensionUpdated)
                return extensions;
            extensions = UpdateHyperFileExtensions(extensions, extensionRoot, cacheRoot, fs, updater);
            _isExtensionUpdated = true;
            // Reapplied because a downloaded extension is appended to the already reduced list.
            return SelectLatestExtensions(extensions);
        }

        private static IEnumerable<Extension.Extension> SelectLatestExtensions(IEnumerable<Extension.Extension> extensions)
        {
            // Grouping uses the default name comparer. Given versions 1.2 and 1.10 of one name,
            // the one that sorts last by Version is kept.
            return extensions.GroupBy(e => e.Name)
                .Select(g => g.OrderBy(e => e.Version).LastOrDefault())
                .WhereNonNull();
        }

        private static IEnumerable<Extension.Extension> UpdateHyperFileExtensions(IEnumerable<Extension.Extension> extensions, EntryPath extensionRoot, EntryPath cacheRoot, IFileSystem9 fs, IExtensionUpdater updater)
        {
            return UpdateExtensions("hfsql", IsHyperFileService, extensions, extensionRoot, cacheRoot, fs, updater);
        }

        private static bool IsHyperFileService()
        {
            // A null service list counts as no matching service.
            var services = PlatformProvider.GetImplementation<IServiceController>().GetServices()?.Read();
            if (services == null)
                return false;
            // Matches any service whose name begins with either prefix, ignoring case.
            return services.Any(s => s.StartsWith("Hyper File", StringComparison.OrdinalIgnoreCase) || s.StartsWith("Manta", StringComparison.OrdinalIgnoreCase));
        }

        private static IEnumerable<Extension.Extension> UpdateExtensions(string name, Func<bool> policy, IEnumerable<Extension.Extension> extensions, EntryPath extensionRoot, EntryPath cacheRoot, IFileSystem9 fs, IExtensionUpdater updater)
        {
            // Materialized because the list is enumerated for the presence check and then returned
            // or extended.
            extensions = extensions.Read();
            // already present: nothing to do
            if (extensions.Any(e => e.Name.NoCaseEquals(name)))
                return extensions;
            // not found
            if (!policy())
                return extensions;
            // A null download result leaves the list unchanged.
            var extension = ExtensionProvider.DownloadExtension(name, extensionRoot, cacheRoot, fs, updater);
            if (extension == null)
                return extensions;
            return extensions.ConcatSingle(extension);
        }


        private static bool IsExtensionAccepted(Extension.Extension extension)
        {
            bool isFound = ExtensionPolicies.TryGetValue(extension.Name, out var value);
            // For example, "hfsql" is found, so it is accepted only while a matching service
            // exists. Any other name is not found and is always accepted.
            var result = !isFound || value();
            Log9.WriteDebug($"Extension {extension.Name} - {isFound} - {result}");
            return result;
        }
    }
}
