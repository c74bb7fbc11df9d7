/*
 * Assembles unified file systems from component systems and routes per-path calls to the component
 * that owns the path's protocol. Static helpers scan assemblies for concrete IComponentSystem9
 * classes, instantiate each through its parameterless constructor and register its protocols, with
 * optional filtering by a selector. CreateSnapshot builds a new unified system: components that
 * hold some of the requested paths create snapshots, and every other component is replaced by a
 * fresh instance of the same type. Other members either resolve one component for a path and call
 * its optional service, or broadcast a call to every file system offering that service.
 */
using GalrozaOne.Aspect;
using GalrozaOne.Collections;
using GalrozaOne.Http;
using GalrozaOne.Information.Platform;
using GalrozaOne.IO.FS9.Cache;
using GalrozaOne.IO.FS9.Component;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Log;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Reflection;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Utility;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using static GalrozaOne.Reflection.ServiceProviderUtility;

namespace GalrozaOne.IO.FS9;

/// <summary>
/// A unified access to filesystems
/// </summary>
public partial class UnifiedFileSystem9 : IFileSystem9, ICredentialFileSystem9, INetworkingFileSystem9,
    IProxyFileSystem9,
    ISpecialDirectoriesFileSystem9, ITransactionFileSystem9, IDriveFileSystem9, IDisplayInformationFileSystem9,
    IHostDiscoveryFileSystem9,
    IPurgeFileSystem9, IAuditFileSystem9, INotifyFileSystem9, IAttributesFileSystem9,
    IVersionFileSystem9, ICacheFileSystem9, ICopyFileSystem9,
    IOwnerFileSystem9, IBatchFileSystem9, INameFileSystem9, IFileComponentSystem9, ISnapshotComponentSystem9,
    IApiKeysFileSystem, IChangeBlockFileSystem9, IFragmentFileSystem9,
    IResilientChangeTrackingFileSystem, IChildrenComponentSystem, IAtomicFileSystem
{
    public IComponentSystem9 CreateSnapshot(IEnumerable<AnyPath> paths, EntryPath targetPath, SnapshotComponentSystemPrepareComponent prepareComponent, out List<EntryPath> pathsNotFound)
    {
        // The snapshot system starts empty and is filled only through the RegisterProtocols calls
        // below, then configured at the end.
        var unifiedFileSystem = UnifiedFileSystem9.Create();

        Log9Utility.WriteFormat(Event9.PersistentLog, Log9Level.Default, $"_componentSystemsBySnapshotProtocol count={componentSystemsBySnapshotProtocol.Count}");
        foreach (var protocolComponent in componentSystemsBySnapshotProtocol)
            Log9Utility.WriteFormat(Event9.PersistentLog, Log9Level.Debug, $"protocol={protocolComponent.Key}");

        // Paths that convert to null are dropped, as are groups whose protocol has no
        // snapshot-capable component; those paths appear neither in the snapshot nor in
        // pathsNotFound. The result has a Count and is enumerated several times below.
        var componentSystemByPaths = paths
            .Select(AsEntryPath)
            .Where(a => a != null)
            .Select(a => new { Protocol = a.Protocol, FS = FindByProtocolIfSupports<ISnapshotComponentSystem9>(a.Protocol), Path = a})
            .GroupBy(a => a.FS, a => a.Path)
            .Where(a => a.Key != null)
            .Read();
        // Components are compared by identity, so two distinct instances of the same type stay
        // separate even if their Equals says otherwise.
        var comparer = new ReferenceEqualityComparer<IComponentSystem9>();
        // Components that received no paths; the set also collapses a component registered several
        // times into one entry.
        var remainingDrivers = new HashSet<IComponentSystem9>(componentSystems.Except(componentSystemByPaths.Select(a => a.Key), comparer), comparer);

        pathsNotFound = new List<EntryPath>();
        Log9Utility.WriteFormat(Event9.PersistentLog, Log9Level.Default, $"componentSystemByPaths count={componentSystemByPaths.Count}");

        foreach (var componentPaths in componentSystemByPaths)
            Log9Utility.WriteFormat(Event9.PersistentLog, Log9Level.Debug, $"paths= {string.Join(", ", componentPaths.Select(a => a.ToString()))}");

        foreach (var componentSystemByPath in componentSystemByPaths)
        {
            // Grouping already required snapshot support, so this check only unwraps the service;
            // the body runs for every group.
            if (componentSystemByPath.Key.AsService<ISnapshotComponentSystem9>() is {} snapshotComponentSystem9)
            {
                // Each component snapshots only its own group of paths, and the missing paths it
                // reports are gathered into the single output list.
                var componentSystem9 = snapshotComponentSystem9.CreateSnapshot(componentSystemByPath.Select(a => (AnyPath)a), targetPath, prepareComponent, out var notFoundByComponent);
                pathsNotFound.AddRange(notFoundByComponent);
                // register the new protocols
                unifiedFileSystem.RegisterProtocols(componentSystem9);
            }
        }
        // Components without requested paths are re-created from their type with no state carried
        // over, so the snapshot system still answers their protocols.
        remainingDrivers
            .Select(CreateComponentOfSameType)
            .ForEach(a => unifiedFileSystem.RegisterProtocols(a));
        // The snapshot system receives the same credentials, proxy settings and API key provider
        // as this instance.
        return unifiedFileSystem.Configure(credentialsSet, proxyConfiguration, apiKeyProvider);
    }

    /// <summary>
    /// Sets the API keys getter
    /// </summary>
    /// <param name="getApiKey">The get API key.</param>
    public void SetApiKeys(Func<string, string> getApiKey)
    {
        // Stored before the loop so that later configuration, such as the one CreateSnapshot
        // performs, passes the same getter on.
        apiKeyProvider = getApiKey;
        // Pushes the getter to the file systems already present; only those exposing
        // IApiKeysFileSystem receive it.
        foreach (var apiKeysFileSystem in fileSystems.OfService<IApiKeysFileSystem>())
            apiKeysFileSystem.SetApiKeys(getApiKey);
    }

    public (DateTime? LastWriteTime, string? Checksum) GetReferenceVersion(EntryPath sourcePath)
    {
        // Required lookup mode is passed here, unlike the Optional mode of the atomic-write
        // methods.
        var (serviceProvider, servicePath) = ResolveComponentAndPath(sourcePath, null, LookupMode.Required);
        // A component without change-block support yields default, i.e. (null, null), rather than
        // an exception.
        if (serviceProvider.AsService<IChangeBlockFileSystem9>() is not { } changeBlockFileSystem)
            return default;
        return changeBlockFileSystem.GetReferenceVersion(servicePath);
    }

    /// <inheritdoc />
    public void SetReferenceVersion(EntryPath path, DateTime version)
    {
        // Broadcast to every change-block file system with the path unchanged, unlike
        // GetReferenceVersion, which resolves one component and a component-relative path.
        foreach (var fs in fileSystems.OfService<IChangeBlockFileSystem9>())
            fs.SetReferenceVersion(path, version);
    }

    /// <inheritdoc />
    public int WriteFragmentSize
    {
        // The first read asks the single fragment file system and caches its answer; Single throws
        // when there are zero or several. Once set or cached, the components are no longer
        // consulted.
        get { return fragmentSizeCache ??= fileSystems.OfService<IFragmentFileSystem9>().Single().WriteFragmentSize; }
        set { fragmentSizeCache = value; }
    }

    public void CheckComponent(EntryPath sourcePath, bool? value)
    {
        // Resolution is required, but a component without resilient change tracking makes the call
        // a no-op.
        var (service, servicePath) = ResolveComponentAndPath(sourcePath, null, LookupMode.Required);
        if (service.AsService<IResilientChangeTrackingFileSystem>() is not { } filesystem)
            return;
        filesystem.CheckComponent(servicePath, value);
    }

    /// <summary>
    /// Creates the protocol exception.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    private static Exception CreateProtocolNotSupportedException(EntryPath path) => new FileSystem9PathNotSupported($"Protocol {path.Protocol} is not supported", path);

    /// <summary>
    /// Regroups a set of (path -> [entryinfo]) as (path -> [entryinfo][])
    /// </summary>
    /// <param name="pathGroupedEntryInformations">The path grouped entry informations.</param>
    /// <returns></returns>
    private IEnumerable<(EntryPath Source, ImmutableArray<EntryVersionInformation> Version)> MergeVersionArrays(IEnumerable<(EntryPath Path, ImmutableArray<EntryVersionInformation> Version)> pathGroupedEntryInformations) =>
        pathGroupedEntryInformations.GroupBy(a => a.Path).Select(a => (a.Key, MergeVersionArrays(a.Select(a => a.Version))));

    /// <summary>
    /// Regroups a set of (entry) as (array of entry_info)
    /// </summary>
    /// <param name="entryInformationArrays">The entry information arrays.</param>
    /// <returns></returns>
    private static ImmutableArray<EntryVersionInformation> MergeVersionArrays(IEnumerable<ImmutableArray<EntryVersionInformation>> entryInformationArrays) =>
        ImmutableCollectionsMarshal.AsImmutableArray(entryInformationArrays.SelectMany(a => a).GroupBy(a => a.LastWriteTimeUtc).Select(a => a.ElementAt(0)).ToArray());

    /// <summary>
    /// Gets children and versions
    /// </summary>
    /// <param name="fs">The fs.</param>
    /// <param name="parent">The parent.</param>
    /// <param name="access">The access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    private static IEnumerable<(EntryPath Path, ImmutableArray<EntryVersionInformation> Versions)> GetChildrenWithVersions(IComponentSystem9 fs, EntryPath parent, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource)
    {
        // A native children-and-versions service is preferred; otherwise the emulation below
        // issues one GetVersions call per child.
        var children = fs.AsService<IChildrenComponentSystem>();
        if (children != null)
            return children.GetChildrenAndVersions(parent, access, transactionSource, identitySource);
        // prepare an IChildrenComponentSystem9 emulator
        return fs.GetChildren(parent, access, transactionSource, identitySource)
            .Select(a => (Path: a, Versions: fs.GetVersions(a, access, transactionSource, identitySource)))
            .Where(a => a.Versions != null)!
            .Select(c => (c.Path, c.Versions.Value));
    }

    /// <inheritdoc />
    public bool CanWriteAtOnce(AnyPath path)
    {
        // With Optional lookup the component may be null; any missing step makes the answer false.
        var (service, servicePath) = ResolveComponentAndPath(path, null, LookupMode.Optional);
        return service?.AsService<IAtomicFileSystem>()?.CanWriteAtOnce(servicePath) ?? false;
    }

    /// <inheritdoc />
    public void WriteAtOnce(AnyPath path, EntryAccess access, Action<Stream> writeNewContent, IdentitySource identitySource)
    {
        var (service, servicePath) = ResolveComponentAndPath(path, null, LookupMode.Optional);
        // When no component resolves or it lacks atomic support, nothing is written and no
        // exception is raised; CanWriteAtOnce reports that case beforehand.
        service?.AsService<IAtomicFileSystem>()?.WriteAtOnce(servicePath, access, writeNewContent, identitySource);
    }

    #region Static side

    /// <summary>
    /// Gets the local.
    /// </summary>
    public static IFileSystem9 Local => defaultInstance.Value;

    /// <summary>
    /// Loads the external FS9s 
    /// </summary>
    /// <remarks>
    /// FS9s are GalrozaOne.XXFileSystem.dll
    /// </remarks>
    private static void EnsureComponentsLoaded()
    {
        // Double-checked locking: this unlocked read skips the lock after the first load, and the
        // re-check inside the lock stops two threads from both loading.
        if (assembliesLoaded)
            return;
        lock (loadLock)
        {
            if (assembliesLoaded)
                return;
            try
            {
                // Failures are logged instead of thrown, and the flag below is still set, so
                // loading is attempted once per process even if it fails.
                LoadExternalAssemblies();
            }
            catch (Exception e)
            {
                Log9.WriteFailure($"Can’t load external filesystems: {e}");
            }

            assembliesLoaded = true;
        }
    }

    /// <summary>
    /// Loads FS9 assemblies
    /// </summary>
    private static void LoadExternalAssemblies()
    {
        // Location can be empty, for example for an assembly loaded from memory; then there is no
        // directory to scan and nothing is loaded.
        var executingAssemblyLocation = Assembly.GetExecutingAssembly().Location;
        if (executingAssemblyLocation.IsNullOrEmpty())
            return;
        // Only files named GalrozaOne.*FileSystem.dll next to this assembly are considered.
        var fs9Files = Directory.GetFiles(Path.GetDirectoryName(executingAssemblyLocation), "GalrozaOne.*FileSystem.dll");
        foreach (var path in fs9Files)
        {
            Log9.WriteDebug($"Loading {Path.GetFileName(path)} as UnifiedFileSystem component");
            try
            {
                // Loading only brings the assembly into the process; registration happens
                // separately through RegisterAssemblyComponents. A file that fails is logged and
                // the loop moves on.
                Assembly.LoadFrom(path);
            }
            catch (Exception e)
            {
                Log9.WriteFailure($"Can’t load filesystem assembly {Path.GetFileName(path)}: {e}");
            }
        }
    }

    /// <summary>
    /// Registers FS9s in specific assembly
    /// </summary>
    /// <param name="fs9">The FS.</param>
    /// <param name="assembly">The assembly.</param>
    /// <param name="selector">The selector.</param>
    private static void RegisterAssemblyComponents(UnifiedFileSystem9 fs9, Assembly assembly, Func<IComponentSystem9, bool> selector)
    {
        // Every concrete component type is instantiated before the selector runs, because the
        // selector judges an instance, not a type.
        foreach (var fileSystem9Type in GetAssemblyTypes(assembly))
        {
            var componentSystem9 = CreateComponent(fileSystem9Type);
            // Types whose construction fails, and instances that declare no protocols, are
            // skipped.
            if (componentSystem9?.SupportedProtocols == null)
                continue;
            // A null selector accepts every component.
            if (selector != null && !selector(componentSystem9))
                continue;
            fs9.RegisterProtocols(componentSystem9);
        }
    }

    /// <summary>
    /// Creates the component system.
    /// </summary>
    /// <param name="type">The type.</param>
    /// <returns></returns>
    private static IComponentSystem9 CreateComponent(Type type)
    {
        try
        {
            // Requires a public parameterless constructor; its absence gives
            // MissingMethodException. An exception thrown inside the constructor is not among the
            // caught types and propagates wrapped in TargetInvocationException.
            return (IComponentSystem9)Activator.CreateInstance(type);
        }
        catch (MissingMethodException e)
        {
            Log9.WriteError($"Error while creating FS9 {type.Name}: {e}");
        }
        catch (MethodAccessException e)
        {
            Log9.WriteError($"Error while creating FS9 {type.Name}: {e}");
        }

        // Null tells RegisterAssemblyComponents to skip this type.
        return null;
    }

    /// <summary>
    /// Gets the component system types.
    /// </summary>
    /// <param name="assembly">The assembly.</param>
    /// <returns></returns>
    private static IEnumerable<Type> GetAssemblyTypes(Assembly assembly)
    {
        // The cache key is the full display name, so two loads of an assembly with the same
        // identity share one cached type list.
        var key = assembly.GetName().ToString();
        if (!assemblyTypesCache.TryGetValue(key, out var types))
        {
            // Type discovery runs at most once per key, apart from races on the first lookup.
            types = GetLoadableTypes(assembly).Read();
            assemblyTypesCache[key] = types;
        }
        return types;
    }

    /// <summary>
    /// FS9 types of an assembly
    /// </summary>
    /// <param name="assembly">The assembly.</param>
    /// <returns>Implementation of an FS9</returns>
    private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
    {
        try
        {
            // EnumerateAssemblyTypes is an iterator, so GetTypes runs only when it is enumerated;
            // Read forces that inside this try so its exceptions are caught here.
            return EnumerateAssemblyTypes(assembly).Read();
        }
        catch (ReflectionTypeLoadException e)
        {
            Log9.WriteFailure($"Some types of {assembly.GetName().Name} could not be loaded: {e}");
            // Types holds null for each type that failed to load; the rest pass the same three
            // checks as EnumerateAssemblyTypes, so partly broken assemblies still contribute their
            // usable components.
            return e.Types
                .Where(t => t != null && typeof(IComponentSystem9).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract)
                .ToArray();
        }
        catch (FileLoadException)
        {
            // nothing here
        }

        // A file load failure makes the whole assembly contribute no components.
        return Type.EmptyTypes;
    }

    /// <summary>
    /// FS9 types of an assembly
    /// </summary>
    /// <param name="assembly">The assembly.</param>
    /// <returns>Implementation of an FS9</returns>
    private static IEnumerable<Type> EnumerateAssemblyTypes(Assembly assembly)
    {
        // Interfaces and abstract classes that implement IComponentSystem9 are excluded because
        // Activator cannot instantiate them.
        foreach (var type in assembly.GetTypes())
        {
            if (!typeof(IComponentSystem9).IsAssignableFrom(type)) continue;
            if (!type.IsClass) continue;
            if (type.IsAbstract) continue;
            yield return type;
        }
    }

    /// <summary>
    /// Creates the remaining.
    /// </summary>
    /// <param name="a">A.</param>
    /// <returns></returns>
    private static IComponentSystem9 CreateComponentOfSameType(IComponentSystem9 componentSystem) => CreateComponent(componentSystem.GetType());

    #endregion

    /// <summary>
    /// Creates a runtime FS9 (i.e. one that can use custom registered FS9s)
    /// </summary>
    /// <returns></returns>
    public static UnifiedFileSystem9 Create() => new UnifiedFileSystem9(true);

    /// <summary>
    /// Creates the local.
    /// </summary>
    /// <param name="credentials">The credentials.</param>
    /// <param name="proxyConfiguration">The proxy configuration.</param>
    /// <param name="getApiKey">The get API key.</param>
    /// <param name="selector">The selector.</param>
    /// <returns></returns>
    public static UnifiedFileSystem9 CreateLocal(ICredentialsSet credentials = null, ProxyConfiguration proxyConfiguration = null, Func<string, string> getApiKey = null, Func<IComponentSystem9, bool> selector = null) =>
        Create().LoadLocal(selector).Configure(credentials, proxyConfiguration, getApiKey);

    /// <summary>
    /// Creates the unified.
    /// </summary>
    /// <param name="credentials">The credentials.</param>
    /// <param name="proxyConfiguration">The proxy configuration.</param>
    /// <param name="getApiKey">The get API key.</param>
    /// <param name="selector">The selector.</param>
    /// <returns></returns>
    public static UnifiedFileSystem9 CreateUnified(ICredentialsSet credentials = null, ProxyConfiguration proxyConfiguration = null, Func<string, string> getApiKey = null, Func<IComponentSystem9, bool> selector = null) =>
        Create().LoadUnified(selector).Configure(credentials, proxyConfiguration, getApiKey);


    /// <summary>
    /// Loads the local FS9s.
    /// </summary>
    /// <param name="selector">The selector.</param>
    /// <returns></returns>
    public UnifiedFileSystem9 LoadLocal(Func<IComponentSystem9, bool> selector = null)
    {
        // Every common assembly reported by the platform provider is scanned, and the selector
        // filters components exactly as in RegisterAssemblyComponents. Returning this lets
        // CreateLocal chain Configure after loading.
        foreach (var assembly in PlatformProvider.GetCommonAssemblies())
            RegisterAssemblyComponents(this, assembly, selector);
        return this;
    }
}
