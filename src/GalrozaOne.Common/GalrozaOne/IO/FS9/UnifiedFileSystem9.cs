using GalrozaOne.Aspect;
using GalrozaOne.Events;
using GalrozaOne.IO.FS9.Component;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Log;
using GalrozaOne.MetaAssembly.Utility;
using GalrozaOne.Net.Name;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Reflection;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Time;
using GalrozaOne.Utility;
using GalrozaOne.Values;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace GalrozaOne.IO.FS9;

/// <summary>
/// Unified FS:/// File System
/// </summary>
/// <seealso cref="GalrozaOne.IO.FS9.IFileSystem9" />
[LightDispose]
public partial class UnifiedFileSystem9 : IAutoDisposable, IDisposable, IFileSystem9, IComponentSystem9, IServiceProvider, ICredentialFileSystem9,
    INetworkingFileSystem9, IProxyFileSystem9, ISpecialDirectoriesFileSystem9, ITransactionFileSystem9, IDriveFileSystem9,
    IDisplayInformationFileSystem9, IHostDiscoveryFileSystem9, IPurgeFileSystem9, IAuditFileSystem9, INotifyFileSystem9,
    IAttributesFileSystem9, IVersionFileSystem9, ICacheFileSystem9, ICopyFileSystem9, IOwnerFileSystem9, IBatchFileSystem9,
    INameFileSystem9, IFileComponentSystem9, ISnapshotComponentSystem9, IApiKeysFileSystem, IChangeBlockFileSystem9,
    IFragmentFileSystem9, IResilientChangeTrackingFileSystem, IChildrenComponentSystem, IAtomicFileSystem
{
    private readonly bool autoDisposeEnabled;

    // context systems
    private readonly IDictionary<string, IComponentSystem9> protocolComponents = new Dictionary<string, IComponentSystem9>(StringComparer.OrdinalIgnoreCase);
    private readonly IDictionary<string, IComponentSystem9> componentSystemsBySnapshotProtocol = new Dictionary<string, IComponentSystem9>(StringComparer.OrdinalIgnoreCase);
    private readonly List<IFileSystem9> fileSystems = new();

    // all component systems
    private readonly List<IComponentSystem9> componentSystems = new();
    private readonly List<INestedFileSystem> nestedFileSystems = new List<INestedFileSystem>();

    private IComponentSystem9? fallbackComponentSystem;

    private IComponentSystem9? defaultComponentSystem;

    private ISpecialDirectoriesFileSystem9? specialDirectories;

    private int? fragmentSizeCache;
    // credentials set
    private ICredentialsSet? credentialsSet;
    // proxies
    private ProxyConfiguration? proxyConfiguration;

    private Func<string, string>? apiKeyProvider;

    private readonly List<IComponentSystem9> orderedComponents = new List<IComponentSystem9>();

    /// <summary>
    /// Static and concurrent because type lists are shared by every instance and may be filled from
    /// several threads.
    /// </summary>
    private static readonly IDictionary<string, IReadOnlyCollection<Type>> assemblyTypesCache
        = new ConcurrentDictionary<string, IReadOnlyCollection<Type>>();

    /// <summary>
    /// Lazy&lt;T&gt; by default runs CreateLocal once, even under concurrent first access.
    /// </summary>
    private static readonly Lazy<IFileSystem9> defaultInstance = new Lazy<IFileSystem9>(() => CreateLocal());

    private static bool assembliesLoaded;

    private static readonly object loadLock = new object();

    private EventHandler<ComponentSystemEventArgs>? registeredComponentHandler;

    private EventHandler<NotifyFileSystem9EventArgs>? entryChangedHandler;

    private UnifiedFileSystem9(bool autoDispose)
    {
        EnsureComponentsLoaded();
        autoDisposeEnabled = autoDispose;
    }

    private IComponentSystem9? GetDefaultComponentSystem()
        => defaultComponentSystem;

    private void SetDefaultComponentSystem(IComponentSystem9 componentSystem)
    {
        defaultComponentSystem = componentSystem;
    }

    public IEnumerable<string> SupportedProtocols => this.protocolComponents.Keys;
    public IEnumerable<string> SnapshotSupportedProtocols => componentSystemsBySnapshotProtocol.Keys;

    /// <summary>
    /// Occurs when a filesystem is registered
    /// </summary>
    public event EventHandler<ComponentSystemEventArgs>? RegisteredComponent
    {
        add => EventUtility.Add(ref this.registeredComponentHandler, value);
        remove => EventUtility.Remove(ref this.registeredComponentHandler, value);
    }

    /// <summary>
    /// Lights the dispose.
    /// </summary>
    /// <param name="disposing">if set to <c>true</c> [disposing].</param>
    public void LightDispose(bool disposing)
    {
        // Without auto-dispose the registered components are left untouched.
        if (!autoDisposeEnabled)
            return;
        componentSystems.ForEach(d => d.TryDispose());
        // Nested file systems are only suppressed when they implement IDisposable.
        nestedFileSystems.OfType<IDisposable>().ForEach(d => d.TryDispose());
    }

    /// <summary>
    /// Registers the specified «nested» component system. Nested component systems are able to be nested into others,
    /// for example ZIP or FTP.
    /// </summary>
    /// <param name="componentSelector">The component selector.</param>
    /// <returns></returns>
    public UnifiedFileSystem9 Register(INestedFileSystem componentSelector)
    {
        nestedFileSystems.Add(componentSelector);
        return this;
    }

    /// <summary>
    /// Registers the component system for various protocols
    /// </summary>
    /// <param name="componentSystem">The file system.</param>
    /// <returns></returns>
    public UnifiedFileSystem9 RegisterProtocols(IComponentSystem9 componentSystem)
    {
        // just to get rid of common mistakes
        if (componentSystem.GetType().IsInstanceOfType(this))
        {
            Log9.WriteWarning($"Trying to assign self");
            return this;
        }
        var added = false;
        // added stays false when every protocol is already owned by another component. The
        // component is then not added to componentSystems and gets no notification subscription,
        // but RegisteredComponent is still raised.
        if (componentSystem.SupportedProtocols == null)
            throw new InvalidOperationException("File system must have supported protocols");
        foreach (var protocol in componentSystem.SupportedProtocols)
            if (CanRegisterProtocol(protocol, componentSystem))
            {
                added = true;
                protocolComponents[protocol] = componentSystem;
            }

        // Snapshot protocols keep the first component registered for them, regardless of type
        // relations.
        foreach (var protocol in componentSystem.SnapshotSupportedProtocols)
            // for snapshots, first is OK
            componentSystemsBySnapshotProtocol.TryAdd(protocol, componentSystem);


        return FinishRegistration(componentSystem, added);
    }

    /// <summary>
    /// Decides whether componentSystem takes over protocol. A free protocol is taken. A component
    /// of exactly the same type never replaces the existing one. A subtype replaces its base type.
    /// A base type arriving after its subtype is silently ignored. Two unrelated types keep the
    /// first registered one and log an error.
    /// </summary>
    private bool CanRegisterProtocol(string protocol, IComponentSystem9 componentSystem)
    {
        // no registered protocol: OK
        if (!protocolComponents.TryGetValue(protocol, out var fileSystem))
            return true;
        // same process: OK
        if (fileSystem.GetType() == componentSystem.GetType())
            return false;
        // if derivate: OK
        if (AreRelated(componentSystem, fileSystem))
            return true;
        // if already derivate (that is reverse order, and default): no problem
        if (!AreRelated(fileSystem, componentSystem))
            Log9.WriteError($"Unrelated component systems {fileSystem.GetType().FullName} and {componentSystem.GetType().FullName} handle same protocol {protocol}");
        return false;
    }

    private static bool AreRelated(IComponentSystem9 derived, IComponentSystem9 baseSystem)
        => baseSystem.GetType().IsAssignableFrom(derived.GetType());

    /// <summary>
    /// Registers the default component system.
    /// This is not a «unified protocol», but the general file system (file://, ftp://, etc.).
    /// However, when mounting inside a volume (a file-based data store, for example a ZIP), then
    /// I have to dereference the file path, not mount it at first level.
    /// </summary>
    /// <param name="componentSystem">The file system.</param>
    /// <returns></returns>
    /// <exception cref="System.InvalidOperationException"></exception>
    public UnifiedFileSystem9 RegisterDefault(IComponentSystem9 componentSystem)
    {
        // no self-assignment, at risk of stack overflow
        if (componentSystem.GetType().IsInstanceOfType(this))
        {
            Log9.WriteWarning($"Trying to assign self");
            return this;
        }
        // Only one default component may ever be set. A second call throws rather than replacing
        // it.
        if (GetDefaultComponentSystem() != null)
            throw new InvalidOperationException("There is already a default component system");
        SetDefaultComponentSystem(componentSystem);
        return FinishRegistration(componentSystem, true);
    }

    /// <summary>
    /// Registers a component system, adding it to whatever has been registered so far.
    /// </summary>
    /// <param name="componentSystem">The component system.</param>
    /// <param name="add">if set to <c>true</c>, add to «real» component systems</param>
    /// <returns></returns>
    private UnifiedFileSystem9 FinishRegistration(IComponentSystem9 componentSystem, bool add)
    {
        if (add)
        {
            // Reset on every added component, so nothing set up before this registration is kept.
            specialDirectories = null;
            componentSystems.Add(componentSystem);
            var lightDisposableFileSystem = componentSystem as IFileSystem9;
            if (lightDisposableFileSystem != null)
                fileSystems.Add(lightDisposableFileSystem);
            // Change notifications from each added component are forwarded through OnNotify.
            // Components registered with add set to false are never subscribed.
            var componentNotifyFileSystem9 = componentSystem.AsService<INotifyFileSystem9>();
            if (componentNotifyFileSystem9 != null)
                componentNotifyFileSystem9.EntryChanged += OnNotify;
        }
        // Raised for every registration, including components that took no protocol.
        registeredComponentHandler.Raise(this, new ComponentSystemEventArgs(componentSystem));
        return this;
    }

    /// <summary>
    /// Registers the specified assembly.
    /// Will register every <see cref="IFileSystem9"/> class in the assembly
    /// </summary>
    /// <param name="assembly">The assembly.</param>
    /// <returns></returns>
    public UnifiedFileSystem9 Register(Assembly assembly)
    {
        foreach (var registerType in assembly.SafeGetTypes())
        {
            if (registerType.IsAbstract)
                continue;
            var interfaces = registerType.GetInterfaces();
            // IFileSystem9 and ISingleProtocolFileSystem9 is not registered (only classes). Anyway we can't instantiate an interface
            if (interfaces.All(i => i != typeof(IFileSystem9) && i != typeof(ISingleProtocolFileSystem9)))
                continue;
            // Only public parameterless constructors are found, so other types are skipped.
            var constructor = registerType.GetConstructor(Type.EmptyTypes);
            // no constructor, no fun
            if (constructor == null)
                continue;
            try
            {
                var fileSystem = (IFileSystem9?)Activator.CreateInstance(registerType);
                // no protocol, no fun
                if (fileSystem?.SupportedProtocols == null)
                    continue;
                RegisterProtocols(fileSystem);
            }
            catch (MissingMethodException)
            {
            }
            catch (MethodAccessException)
            {
            }
        }
        return this;
    }

    /// <summary>
    /// Keeps entry path from <paramref name="path"/>, just in case the original is a <see cref="EntryStreamPath"/>
    /// </summary>
    /// <param name="path">Original path</param>
    /// <param name="entryPath">New entry path</param>
    /// <returns>Either entryPath or original if original is EntryStream</returns>
    private static AnyPath ToAnyPath(AnyPath path, EntryPath entryPath)
    {
        // An entry stream travels only with the original AnyPath, so replacing it with entryPath
        // would lose the stream.
        if (path.EntryStream == null)
            return entryPath;
        return path;
    }

    private (IComponentSystem9? Result, EntryPath EntryPath) ResolveComponentAndPath(AnyPath path, DateTime? versionDate, LookupMode mode)
    {
        var fileSystem9Path = ParseEntryPath(path);
        return (GetComponentSystem(fileSystem9Path, versionDate, null, mode), fileSystem9Path);
    }

    /// <summary>
    /// Gets the component system.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    /// <exception cref="System.ArgumentException"></exception>
    private EntryPath ParseEntryPath(AnyPath path)
    {
        var entryPath = ExtractEntryPath(path);
        // The lock guards the enumeration of orderedComponents while the exception data is built.
        if (entryPath == null)
            lock (orderedComponents) // only for the log below
                throw new ArgumentException("Path could not be parsed")
                {
                    Data =
                        {
                            ["Literal"] = path.LiteralPath,
                            ["Uri"] = path.Uri,
                            ["EntryPath"] = path.EntryPath,
                            ["ParsingFileSystems"] = string.Join(", ",
                                orderedComponents.Select(c => c.GetType().Name)),
                        },
                };
        return entryPath;
    }

    /// <summary>
    /// Gets the entry path from a path (being string, uri or entry path)
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>EntryPath if possible</returns>
    private EntryPath? ExtractEntryPath(AnyPath path)
    {
        // Precedence is entry path, then URI, then literal string. A path with none of them yields
        // null, and ParseEntryPath turns that into an exception.
        if (path.EntryPath != null)
            return path.EntryPath;
        if (path.Uri != null)
            return EntryPath.FromUri(path.Uri);
        if (path.LiteralPath != null)
            return TryParse(path, false, null, null);
        return null;
    }

    private IFileSystem9? GetFileSystemForPath(EntryPath path, DateTime? versionDate, EntryForkID? entryFork, LookupMode mode)
    {
        var fileSystem = GetComponentSystem(path, versionDate, entryFork, mode).AsService<IFileSystem9>();
        if (fileSystem != null)
            return fileSystem;
        // Without AwaitComponent a missing file system is reported as null. With it, an exception
        // is thrown.
        if (!mode.HasAny(LookupMode.AwaitComponent))
            return null;
        throw new FileSystem9EntryNotFoundException($"Protocol {path.Protocol} is not handled", path);
    }

    /// <summary>
    /// Gets the snapshot component system.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="mode">The lookup mode.</param>
    /// <returns></returns>
    private IComponentSystem9? GetSnapshotComponentSystem(EntryPath path, LookupMode mode)
        => FindComponentMatch(path, mode, componentSystemsBySnapshotProtocol, default, null).ComponentSystem;

    /// <summary>
    /// Gets the protocol file system.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="date">The date.</param>
    /// <param name="entryFork">The entry fork ID</param>
    /// <param name="mode">The lookup mode.</param>
    /// <returns></returns>
    private IComponentSystem9? GetComponentSystem(EntryPath path, DateTime? date, EntryForkID? entryFork, LookupMode mode)
        => FindComponentMatch(path, mode, protocolComponents, date, entryFork).ComponentSystem;

    /// <summary>
    /// Gets the component system for the specified protocol, and the version exactly corresponding to the date
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="mode">The lookup mode.</param>
    /// <param name="fileSystems">Context file systems</param>
    /// <param name="versionDate">The version.</param>
    /// <param name="entryFork">The specified entry fork</param>
    /// <returns></returns>
    private ComponentHolder? FindComponentMatch(EntryPath path, LookupMode mode, IDictionary<string, IComponentSystem9> fileSystems,
        DateTime? versionDate, EntryForkID? entryFork)
    {
        // Picks among the candidate versions by date. Undated candidates count as "now" in UTC, so
        // they sort after every past-dated one. With no requested date the newest wins. Otherwise
        // the first one dated on or after the request wins, and the newest is used when none is
        // that late. Example: candidates dated day 1, day 10 and undated; asking for day 5 gives
        // day 10, and asking for tomorrow gives the undated one.
        var minimumVersion = versionDate;
        var componentMatches = CollectComponentMatchesFrom(path, mode, fileSystems, entryFork);
        if (componentMatches.Length == 0)
            return null;
        var fallbackVersion = Time.Now.DateTimeUtc;
        var prefer = componentMatches.OrderBy(cs => cs.ComponentDate ?? fallbackVersion).Read();
        if (!minimumVersion.HasValue)
            return prefer.Last();
        return prefer.FirstOrDefault(cs => (cs.ComponentDate ?? fallbackVersion) >= minimumVersion)
            ?? prefer.Last();
    }

    private ImmutableArray<ComponentHolder> CollectComponentMatches(EntryPath path, LookupMode mode, EntryForkID? entryFork)
        => CollectComponentMatchesFrom(path, mode, protocolComponents, entryFork);

    /// <summary>
    /// Handles the component systems from string
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="mode">The lookup mode.</param>
    /// <param name="fileSystems">Context filesystems</param>
    /// <param name="entryFork">The entry fork ID.</param>
    /// <returns></returns>
    private ImmutableArray<ComponentHolder> CollectComponentMatchesFrom(EntryPath path, LookupMode mode, IDictionary<string, IComponentSystem9> fileSystems, EntryForkID? entryFork)
    {
        // no date from path here (already decoded) - calling methods should have set the date already
        var componentSystemFromPath = TrySelectSelectorMatch(path, entryFork);
        if (componentSystemFromPath != null)
            return componentSystemFromPath.Value;
        return CreateComponentMatches(path, mode, fileSystems);
    }

    private ImmutableArray<ComponentHolder> CreateComponentMatches(EntryPath path, LookupMode mode, IDictionary<string, IComponentSystem9> fileSystems)
    {
        var fileSystem9 = ResolveDefaultComponentSystem(path, mode, fileSystems);
        var fileSystem = fileSystem9 == null ? null : fileSystem9.AsService<IFileSystem9>();
        // A component that is not an IFileSystem9, or a null one, cannot hold nested stores. It is
        // returned as the only candidate, and its ComponentSystem may be null.
        if (fileSystem == null)
            return ImmutableCollectionsMarshal.AsImmutableArray(
                new[] { new ComponentHolder(fileSystem9, false, null) });
        return ImmutableCollectionsMarshal.AsImmutableArray(
            ExpandNestedMatches(new ComponentHolder(fileSystem, false, null), mode, path).ToArray());
    }

    /// <summary>
    /// Gets the protocol file system.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="mode">The lookup mode.</param>
    /// <param name="fileSystems">The file systems.</param>
    /// <returns></returns>
    /// <exception cref="FileSystem9EntryNotFoundException">Protocol {path.Protocol} is not handled</exception>
    /// <exception cref="System.InvalidOperationException">No default component system for path {path}</exception>
    private IComponentSystem9? ResolveDefaultComponentSystem(EntryPath path, LookupMode mode, IDictionary<string, IComponentSystem9> fileSystems)
    {
        // Only an absolute path with a registered protocol picks its own component. Relative paths
        // and unknown protocols both fall through to the default component.
        if (path.IsAbsolute)
            if (path.Protocol is { } protocol)
                if (fileSystems.TryGetValue(protocol, out var fileSystem))
                    return fileSystem;
        var defaultComponent = GetDefaultComponentSystem();
        // Without a default component the result depends on AwaitComponent: null, or an exception.
        // An absolute path reports the protocol as unhandled, while a relative one reports the
        // missing default.
        if (defaultComponent == null)
        {
            if (!mode.HasAny(LookupMode.AwaitComponent))
                return null;
            throw
                path.IsAbsolute
                    ? new FileSystem9EntryNotFoundException($"Protocol {QuoteProtocol(path.Protocol)} is not handled", path)
                    : new InvalidOperationException($"No default component system for path {path}");
        }
        return defaultComponent;
    }

    private static string QuoteProtocol(string? protocol)
    {
        // Quoting tells an empty protocol apart from a missing one in the message.
        if (protocol == null)
            return "(null)";
        return "“" + protocol + "”";
    }

    /// <summary>
    /// Tries to get the component system matching literal path, from a <see cref="IComponentSelector"/> service.
    /// </summary>
    /// <param name="path">fs9 path</param>
    /// <param name="entryFork">The specified entry fork ID</param>
    /// <returns>
    /// Either the component system found by a selector, or null if it cannot be found
    /// </returns>
    private ImmutableArray<ComponentHolder>? TrySelectSelectorMatch(EntryPath path, EntryForkID? entryFork)
    {
        // Selectors are tried before the protocol table, in registration order, and the first that
        // handles the path wins. Returning null rather than an empty array is what tells the
        // caller to fall back to protocol lookup.
        foreach (var selector in componentSystems.OfService<IComponentSelector>())
            if (selector.TryHandle(path, out var result, entryFork))
                return ImmutableCollectionsMarshal.AsImmutableArray(new[] { new ComponentHolder(result, false, null) });
        return null;
    }

    /// <summary>
    /// Recursive. Each version match is expanded again with the shortened path, so stores nested
    /// inside stores resolve down to the innermost one. Recursion stops when a component reports no
    /// version match, and that component is returned as is.
    /// </summary>
    private IEnumerable<ComponentHolder> ExpandNestedMatches(ComponentHolder componentSystemWithVersion, LookupMode mode, EntryPath entryPath)
    {
        // try to use an «hardcoded» file system
        var fileSystemsWithEntryPath = SelectVersionMatches(componentSystemWithVersion.ComponentSystem.AsService<IFileSystem9>(), mode, ref entryPath);
        if (!fileSystemsWithEntryPath.IsEmpty)
            return fileSystemsWithEntryPath.SelectMany(match => ExpandNestedMatches(match, mode, entryPath));
        // otherwise, just bring back the component system
        return new[] { componentSystemWithVersion };
    }

    /// <summary>
    /// Keeps only the match that leaves the shortest remaining path, so the deepest container wins.
    /// entryPath is rewritten to that remainder for the caller. When nothing is left and the caller
    /// did not ask for WantComponent, the container itself is returned instead of its versions.
    /// </summary>
    private ImmutableArray<ComponentHolder> SelectVersionMatches(IFileSystem9? componentSystem, LookupMode mode, ref EntryPath entryPath)
    {
        if (componentSystem == null)
            return ImmutableArray<ComponentHolder>.Empty;
        var versionMatches = EnumerateVersionMatches(componentSystem, entryPath)
            .OrderBy(v => v.Item2.Length)
            .Take(1)
            .ToArray();
        if (versionMatches.Length == 0)
            return ImmutableArray<ComponentHolder>.Empty;
        var components = versionMatches[0];
        entryPath = components.Item2;
        if (entryPath.Length == 0 && !mode.HasAny(LookupMode.WantComponent))
            return ImmutableCollectionsMarshal.AsImmutableArray(new[] { new ComponentHolder(componentSystem, true, null) });
        return ImmutableCollectionsMarshal.AsImmutableArray(
            components.Item1.Select(
                v =>
                    new ComponentHolder(v.ComponentSystem, true, v.VersionInformation)).ToArray());
    }

    /// <summary>
    /// Checks the connection
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="checkType">Check type</param>
    public void CheckConnection(AnyPath path, ConnectionCheckType checkType)
    {
        // An unparsable path throws ArgumentException from ResolveComponentAndPath before any
        // check is made.
        var (componentSystem, entryPath) = ResolveComponentAndPath(path, default, default);
        if (componentSystem == null)
        {
            // no component system: looks like that's the end of the day
            if (entryPath.Length != 0)
                EnsureHostExists(entryPath.Host);
            // if there is no component system then everything will cascade and it's not our job to better diagnose
            return;
        }
        componentSystem.CheckConnection(entryPath, checkType);
    }

    private void EnsureHostExists(string? host)
    {
        if (!CanResolveHost(host))
            throw new IOException($"Host {host} not found");
    }

    private bool CanResolveHost(string? host)
    {
        // IP literals are accepted without a lookup.
        if (IPAddress.TryParse(host, out _))
            return true;
        try
        {
            // not much desire to get everything honest: just wait 10s to lookup
            return DnsEx.GetHostAddresses(host!, UnitsUtility.Seconds(10)).Length != 0;
        }
        catch (SocketException)
        {
        }
        catch (Exception)
        {
            // whatever: let it flow
        }
        return false;
    }
}
