using System;
using System.Diagnostics;
using System.Reflection;
using GalrozaOne.Cache;
using GalrozaOne.Diagnostic.Arguments;
using GalrozaOne.IO.Process;
using GalrozaOne.MetaAssembly.One;
using GalrozaOne.Serialization;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using GalrozaOne.MetaAssembly.Utility;
using GalrozaOne.Utility;

// ReSharper disable BitwiseOperatorOnEnumWithoutFlags
// ReSharper disable StringLiteralTypo

namespace GalrozaOne.Information.Platform;

/// <summary>
/// Provides general information about platform, implementation, etc.
/// </summary>
public static class PlatformProvider
{
    /// <summary>
    /// List of assemblies
    /// </summary>
    private static ImmutableArray<Assembly>? _platformAssemblyList;

    /// <summary>
    /// OS kernel/distribution tuple
    /// </summary>
    private static (OSKernelType Kernel, OSDistributionType Distribution)? _platform;

    /// <summary>
    /// Is in design mode
    /// </summary>
    private static bool? _isDesignMode;

    /// <summary>
    /// The current container
    /// </summary>
    private static ContainerType? _containerType;

    /// <summary>
    /// Is VS test environment
    /// </summary>
    private static bool? _vsTestEnvironment;

    /// <summary>
    /// Is NUnit test environment
    /// </summary>
    private static bool? _nunitTestEnvironment;

    /// <summary>
    /// Whether to log debug/diagnostic messages
    /// </summary>
    private static bool IsLogging => !Environment.GetEnvironmentVariable("LOG9DEBUG").IsNullOrEmpty();

    /// <summary>
    /// Gets the platform assembly list.
    /// </summary>
    /// <returns></returns>
    internal static IReadOnlyList<Assembly> GetCommonAssemblies()
    {
        // ReSharper disable once ConvertToLambdaExpression
        return _platformAssemblyList ??= EnumeratePlatformAssemblyList();
    }

    /// <summary>
    /// Gets the platform assembly list.
    /// </summary>
    private static ImmutableArray<Assembly> EnumeratePlatformAssemblyList()
    {
        // Standard ports are registered before any platform module loads.
        DefaultPortRegistry.RegisterStandardPorts();
        var assemblyList = GetChainAssemblies(Assembly.GetExecutingAssembly()).ToImmutableArray();
        foreach (var assembly in assemblyList)
            if (IsLogging)
                Console.WriteLine($"Common platform assembly: {assembly.GetName()}");
        return assemblyList;
    }

    /// <summary>
    /// Gets the platform chain assemblies.
    /// </summary>
    /// <param name="assembly">The assembly.</param>
    private static IEnumerable<Assembly> GetChainAssemblies(Assembly assembly)
    {
        // Probe order is distribution, then kernel, then Unix for Linux, Unix or macOS kernels, with the
        // calling assembly last; implementation lookup takes the first assembly in this order that
        // has a match, so a distribution module overrides kernel and Unix modules, which override
        // the base assembly.
        foreach (var platformInterface in GetPlatformInterfaceAssemblies())
        {
            if (GetPlatformAssembly(assembly, platformInterface.ToString()) is { } platformAssembly)
                yield return platformAssembly;
        }
        // The calling assembly is always yielded last, as the fallback for every interface.
        yield return assembly;
    }

    /// <summary>
    /// In DEBUG mode, if trace is enabled, assembly load events are traced.
    /// </summary>
    /// <param name="assembly">The assembly.</param>
    [Conditional(@"DEBUG")]
    private static void AssemblyTraceAssemblyLoad(Assembly assembly)
    {
        Console.WriteLine($"Loaded Platform assembly {assembly.GetName()}");
    }

    /// <summary>
    /// Gets the platform interface assemblies
    /// </summary>
    private static IEnumerable<object> GetPlatformInterfaceAssemblies()
    {
        // The Default distribution has no module of its own and is not probed.
        if (Distribution != OSDistributionType.Default)
            yield return Distribution;
        yield return Kernel;
        if (Kernel is OSKernelType.Linux or OSKernelType.Unix or OSKernelType.MacOS)
            yield return OSKernelType.Unix;
    }

    /// <summary>
    /// Gets the platform assembly.
    /// </summary>
    private static Assembly? GetPlatformAssembly(Assembly assembly, string suffix)
    {
        // The name is cloned so that changing it leaves the executing assembly's own name
        // untouched; for example "GalrozaOne.Common" with suffix "Debian" becomes
        // "GalrozaOne.Common.Debian", keeping version and culture.
        var assemblyName = (AssemblyName)assembly.GetName().Clone();
        assemblyName.Name = assemblyName.Name + "." + suffix;
        Assembly? result = null;
        try
        {
            // Lookup order is: already loaded in the domain, exact name and version, then name
            // without version; the first non-null result wins.
            result = FindAssembly(assemblyName) ?? Load(assemblyName) ?? LoadFile(assemblyName) ?? FindAlternateAssembly(assemblyName);
            // Only compiled in DEBUG builds, where it may replace the result with a file found
            // next to the executing assembly or in sibling debug output folders.
            AssertAssemblyLoad(ref result, assemblyName);
        }
        catch (FileNotFoundException)
        {
            // do nothing, result is null
        }

        // A missing platform module is not an error: the probe chain simply skips it.
        if (result == null && IsLogging)
            Console.WriteLine($"Assembly {assemblyName} was not loaded");
        return result;
    }

    /// <summary>
    /// Loads identity too strict assemblies
    /// </summary>
    /// <param name="assemblyName">Name of the assembly.</param>
    /// <returns></returns>
    private static Assembly? Load(AssemblyName assemblyName)
    {
        try
        {
            var assembly = Assembly.Load(assemblyName);
            AssemblyTraceAssemblyLoad(assembly);
            return assembly;
        }
        catch (FileNotFoundException)
        {
        }
        catch (Exception ex)
        {
            if (IsLogging)
                Console.WriteLine($"Can’t load assembly {assemblyName}: {ex.ToDisplayString()}");
        }

        return null;
    }

    /// <summary>
    /// Loads relaxed identity assemblies
    /// </summary>
    /// <param name="assemblyName">Name of the assembly.</param>
    /// <returns></returns>
    private static Assembly? LoadFile(AssemblyName assemblyName)
    {
        var strictAssemblyName = (AssemblyName)assemblyName.Clone();
        // Clearing the version lets a module built with a different version still load when the
        // exact match failed.
        strictAssemblyName.Version = null;
        try
        {
            var assembly = Assembly.Load(strictAssemblyName);
            AssemblyTraceAssemblyLoad(assembly);
            return assembly;
        }
        catch (FileLoadException fileLoadException)
        {
            if (IsLogging)
                Console.WriteLine($"Can’t load assembly {strictAssemblyName}: {fileLoadException.ToDisplayString()}");
        }
        catch (FileNotFoundException)
        {
        }

        return null;
    }

    /// <summary>
    /// Finds the assembly.
    /// </summary>
    /// <param name="assemblyName">Name of the assembly.</param>
    /// <returns></returns>
    private static Assembly? FindAssembly(AssemblyName assemblyName)
    {
        return AppDomain.CurrentDomain
            .GetLoadableAssemblies()
            .Where(a => AssemblyName.ReferenceMatchesDefinition(a.GetName(), assemblyName)).Read().FirstOrDefault();
    }

    private static Assembly? FindAlternateAssembly(AssemblyName argName)
    {
        // Platform modules are not in the application's dependencies: they are loaded from the
        // folder of this assembly, by file name.
        var folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        if (folder.IsNullOrEmpty())
            return null;
        var path = Path.Combine(folder!, argName.Name + ".dll");
        if (!File.Exists(path))
            return null;
        var assembly = Assembly.LoadFrom(path);
        AssemblyTraceAssemblyLoad(assembly);
        return assembly;
    }

    /// <summary>
    /// Asserts the load was successful and if not, tries to load another file (for DEBUG)
    /// </summary>
    /// <param name="assembly">The assembly.</param>
    /// <param name="assemblyName">Name of the assembly.</param>
    [Conditional("DEBUG")]
    private static void AssertAssemblyLoad(ref Assembly? assembly, AssemblyName assemblyName)
    {
        try
        {
            var assemblyLocation = Assembly.GetExecutingAssembly().Location;
            Console.WriteLine(assemblyLocation);
            var fileNameWithoutExt = assemblyName.Name;
            var folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var debugDllFolder = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(folder)))!, "GalrozaOne.Common.Win32", "bin", "Debug");
            var filesystemDebugDllFolder = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(folder)))!, "GalrozaOne.Filesystem.Win", "bin", "Debug");

            var altLocation = FirstExisting(
                              Path.Combine(folder!, fileNameWithoutExt + ".dll"),
                              Path.Combine(folder!, fileNameWithoutExt + ".exe"),
                              Path.Combine(debugDllFolder, fileNameWithoutExt + ".dll"),
                              Path.Combine(debugDllFolder, fileNameWithoutExt + ".exe"),
                              Path.Combine(filesystemDebugDllFolder, fileNameWithoutExt + ".dll"),
                              Path.Combine(filesystemDebugDllFolder, fileNameWithoutExt + ".exe"))
                ;
            if (altLocation == null)
                throw new FileNotFoundException(assemblyName.ToString());
            Console.WriteLine($"(Platform) Loading {assemblyName}");
            assembly = Assembly.LoadFile(altLocation);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Returns the file if exists
    /// </summary>
    /// <param name="files">The files.</param>
    /// <returns></returns>
    private static string? FirstExisting(params string[] files)
    {
        return files.FirstOrDefault(File.Exists);
    }

    /// <summary>
    /// Gets the platform.
    /// </summary>
    /// <returns></returns>
    /// <exception cref="NotSupportedException">Thrown when the distribution is not supported</exception>
    private static (OSKernelType, OSDistributionType) GetPlatform()
    {
        Dictionary<string, string>? osRelease = null;
        try
        {
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Win32S:
                case PlatformID.Win32Windows:
                case PlatformID.Win32NT:
                case PlatformID.WinCE:
                    return (OSKernelType.Win32, OSDistributionType.Default);
                case PlatformID.MacOSX:
                    return (OSKernelType.MacOS, OSDistributionType.Default);
                case PlatformID.Unix:
                    // Checks run from most to least specific: a marker file, the os-release NAME,
                    // then uname output and vendor files, then the package manager; the first
                    // match wins, so reordering changes the result on hosts matching several
                    // rules.
                    if (File.Exists(@"/usr/local/etc/galroza.one/backup/machine-id"))
                        return (OSKernelType.Linux, OSDistributionType.Cloud2Cloud);
                    // The os-release file is parsed at most once here; the dictionary is passed by
                    // reference and reused by the following checks.
                    if (IsOsRelease("debian", ref osRelease))
                        return (OSKernelType.Linux, OSDistributionType.Debian);
                    if (IsOsRelease("ubuntu", ref osRelease))
                        return (OSKernelType.Linux, OSDistributionType.Ubuntu);
                    if (IsOsRelease("fedora", ref osRelease))
                        return (OSKernelType.Linux, OSDistributionType.Rpm);
                    if (IsOsRelease("suse", ref osRelease))
                        return (OSKernelType.Linux, OSDistributionType.Rpm);
                    if (IsCommandAvailable("darwin", "uname", "-s"))
                        return (OSKernelType.MacOS, OSDistributionType.Default);
                    if (File.Exists(@"/proc/syno_platform"))
                        return (OSKernelType.Linux, OSDistributionType.Dsm);
                    if (IsCommandAvailable("qnap", "uname", "-r") || File.Exists(@"/var/qnapddns.conf"))
                        return (OSKernelType.Linux, OSDistributionType.Qts);
                    // The os-release file alone only proves a Linux host; the installed package
                    // tool then picks deb or rpm, and Debian-style wins when both are present.
                    if (File.Exists(@"/etc/os-release") && IsWhichCommandAvailableIs("dpkg"))
                        return (OSKernelType.Linux, OSDistributionType.Deb);
                    if (File.Exists(@"/etc/os-release") && IsWhichCommandAvailableIs("rpm"))
                        return (OSKernelType.Linux, OSDistributionType.Rpm);
                    if (File.Exists(@"/etc/os-release"))
                        return (OSKernelType.Linux, OSDistributionType.Default);
                    // A Unix host with none of these markers is rejected rather than guessed.
                    throw new NotSupportedException(@"Unknown Unix platform");
                case PlatformID.Xbox:
                default:
                    throw new NotSupportedException($"Unknown platform {Environment.OSVersion.Platform}");
            }
        }
        catch (Exception ex)
        {
            // Every detection failure is written to the console before being rethrown, since it
            // surfaces through the lazily computed platform properties.
            Console.WriteLine(ex.ToDisplayString());
            throw;
        }
    }

    /// <summary>
    /// Determines whether a command is available? using which command
    /// </summary>
    /// <param name="command">The command.</param>
    /// <returns>
    ///   <c>true</c> if a command is found; otherwise, <c>false</c>.
    /// </returns>
    private static bool IsWhichCommandAvailableIs(string command)
    {
        return ProcessUtility.Run(@"which", (CommandLineArguments)command, null, ProcessRunOptions.WaitForExit | ProcessRunOptions.DoNotUsePlatform).Item1 == 0;
    }

    /// <summary>
    /// Determines whether a search string is found with a command
    /// </summary>
    /// <param name="search">The search string.</param>
    /// <param name="command">The command.</param>
    /// <param name="arguments">The arguments.</param>
    /// <returns>
    ///   <c>true</c> if [is command available] [the specified search]; otherwise, <c>false</c>.
    /// </returns>
    private static bool IsCommandAvailable(string search, string command, string arguments)
    {
        var (exitCode, result) = ProcessUtility.Run(command, (CommandLineArguments)arguments, null, ProcessRunOptions.WaitForExit | ProcessRunOptions.DoNotUsePlatform);
        // A non-zero exit code counts as no match even if the output contains the search text; the
        // comparison ignores case.
        return exitCode == 0 && result.Contains(search, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Determines whether OS release matches a search string.
    /// </summary>
    /// <param name="search">The search string.</param>
    /// <param name="dictionary">The dictionary (optional).</param>
    /// <returns>
    ///   <c>true</c> if [is os release] [the specified search]; otherwise, <c>false</c>.
    /// </returns>
    private static bool IsOsRelease(string search, ref Dictionary<string, string>? dictionary)
    {
        if (dictionary == null)
        {
            var osrFile = @"/etc/os-release";
            if (!File.Exists(osrFile))
                return false;
            using var osrStream = File.OpenRead(osrFile);
            dictionary = Serializer.CreateIni().Deserialize<Dictionary<string, string>>(osrStream);
        }

        // A file without a NAME key matches nothing, and the remaining checks go on to other
        // markers.
        if (!dictionary.TryGetValue("NAME", out var name))
            return false;

        return name.Contains(search, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Gets the platform version.
    /// </summary>
    /// <returns></returns>
    private static (OSKernelType, OSDistributionType)? GetBrowserPlatform()
    {
        // Under WebAssembly the runtime reports Unix, which is mapped to the WebAssembly
        // distribution.
        return (OSKernelType.Browser, Environment.OSVersion.Platform == PlatformID.Unix ? OSDistributionType.WebAssembly : OSDistributionType.Default);
    }

    /// <summary>
    /// Sets the platform.
    /// </summary>
    public static void SetBlazor()
    {
        // This must run before anything reads Kernel or Distribution, since the detected platform
        // is cached on first use and never recomputed.
        _platform = GetBrowserPlatform();
    }

    /// <summary>
    /// Determines whether we are in design mode.
    /// </summary>
    private static bool IsInDesignMode()
    {
        // Process names are compared in lower case, so the case labels below must stay lower case.
        string currentProcessName = Process.GetCurrentProcess().ProcessName.ToLower();
        switch (currentProcessName)
        {
            // these two seem to be the Visual Studio main processes, and therefore, we are in design mode
            case "devenv":
            case "xdesproc":
            // Blend (the WPF IDE), we are also in design mode
            // ReSharper disable CommentTypo
            case "blend":
            // WPFSurface is the VS "viewing process". We're in design mode, too.
            // Note that these names are determined by what Visual Studio tells us and shall stay in lower case only
            // ReSharper restore CommentTypo
            case "wpfsurface":
            case "wpfsurface.exe":
                return true;
            // ReSharper disable once RedundantJumpStatement
            default:
                return false;
        }
    }

    /// <summary>
    /// Gets the current platform
    /// </summary>
    private static (OSKernelType Kernel, OSDistributionType Distribution) Platform => _platform ??= GetPlatform();

    /// <summary>
    /// Gets the kernel type.
    /// </summary>
    public static OSKernelType Kernel => Platform.Kernel;

    /// <summary>
    /// Gets the distribution flavor.
    /// </summary>
    /// <value>
    /// The flavor.
    /// </value>
    public static OSDistributionType Distribution => Platform.Distribution;

    /// <summary>
    /// Gets the JIT type.
    /// </summary>
    /// <value>The <see cref="JitType"/>.</value>
    public static JitType JitType => GetRuntimeInformationProvider().JitType;

    /// <summary>
    /// Gets the version of .NET runtime
    /// </summary>
    public static Version RuntimeVersion => GetRuntimeInformationProvider().RuntimeVersion;

    /// <summary>
    /// Gets a value indicating whether we are in design mode.
    /// </summary>
    public static bool IsDesignMode => _isDesignMode ??= IsInDesignMode();

    /// <summary>
    /// Gets the current container
    /// </summary>
    public static ContainerType ContainerType => _containerType ??= GetContainerType();

    /// <summary>
    /// Gets the type of the container.
    /// </summary>
    private static ContainerType GetContainerType()
    {
        // Docker is checked before Podman, so a host with both marker files reports Docker.
        if (File.Exists(@"/.dockerenv"))
            return ContainerType.Docker;
        if (File.Exists(@"/.containerenv"))
            return ContainerType.Podman;
        return ContainerType.None;
    }

    /// <summary>
    /// Gets the runtime information provider.
    /// </summary>
    private static IRuntimeInformationProvider GetRuntimeInformationProvider()
    {
        return GetImplementation<IRuntimeInformationProvider>();
    }

    /// <summary>
    /// Creates the factory, with defaults assemblies.
    /// </summary>
    public static OneFactory CreateFactory()
    {
        var factory = new OneFactory();
        factory.Register(GetCommonAssemblies());
        return factory;
    }

    /// <summary>
    /// Implementation cache.
    /// </summary>
    private static readonly ICache<Type, ExpiringCacheEntry> PlatformImplementationCache = CacheFactory.AsThreadSafe(new MemoryCache<Type, ExpiringCacheEntry>(true, null));

    /// <summary>
    /// Implementations list cache.
    /// </summary>
    private static readonly ICache<Type, IReadOnlyList<(Assembly assembly, IReadOnlyList<Type> types)>> ImplementationsCache = CacheFactory.AsThreadSafe(new MemoryCache<Type, IReadOnlyList<(Assembly assembly, IReadOnlyList<Type> types)>>(true, null));

    /// <summary>
    /// Gets the implementation of TInterface interface, corresponding to the platform.
    /// </summary>
    public static TInterface GetImplementation<TInterface>()
    {
        var interfaceType = typeof(TInterface);
        var platformInstance = GetImplementationEntry(interfaceType);
        switch (platformInstance.GetMetadata())
        {
            case ImplementationStatus.Found:
                return (TInterface)platformInstance.GetPayload()!;
            case ImplementationStatus.NotFound:
                throw new NotImplementedException(
                    $"No implementation of “{interfaceType.FullName}” was found (searched in {string.Join(@", ", GetCommonAssemblies().Select(a => a.GetName()))})");
            case ImplementationStatus.AmbiguousMatch:
                throw new NotImplementedException(
                    @"Too many implementations of “" + interfaceType.FullName + @"” were found");
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Gets the platform instance.
    /// </summary>
    internal static ExpiringCacheEntry GetImplementationEntry(Type interfaceType)
    {
        // ReSharper disable once InconsistentlySynchronizedField
        return PlatformImplementationCache.Get(interfaceType, GetImplementationLazyInternal);
    }

    /// <summary>
    /// Gets the implementation list of TInterface interface, corresponding to the platform.
    /// </summary>
    private static ExpiringCacheEntry GetImplementationLazyInternal(Type interfaceType)
    {
        // Only the first assembly with any matching class is kept, so several matches inside that
        // one assembly are ambiguous, while matches spread across assemblies resolve to the most
        // specific one.
        var loadableImplementations = GetImplementationsInternal(interfaceType).Take(1).ToImmutableArray();

        if (loadableImplementations.Length == 0)
        {
            var notFound = new ExpiringCacheEntry();
            // Negative results expire after one minute so that an implementation registered or
            // loaded later can still be found; a found entry is given no expiry here.
            notFound.SetExpiry(DateTimeOffset.Now + 1.Minutes());
            notFound.SetMetadata(ImplementationStatus.NotFound);
            return notFound;
        }
        if (loadableImplementations[0].Item2.Count > 1)
        {
            var ambiguous = new ExpiringCacheEntry();
            ambiguous.SetExpiry(DateTimeOffset.Now + 1.Minutes());
            ambiguous.SetMetadata(ImplementationStatus.AmbiguousMatch);
            return ambiguous;
        }
        var found = new ExpiringCacheEntry();
        // The instance is created once per interface and then shared from the cache, so
        // implementations need a public parameterless constructor and must tolerate use from
        // several threads.
        found.SetPayload(Activator.CreateInstance(loadableImplementations[0].Item2[0]));
        found.SetMetadata(ImplementationStatus.Found);
        return found;
    }

    /// <summary>
    /// Gets the implementation list of TInterface interface, corresponding to the platform.
    /// </summary>
    public static IEnumerable<Type> GetImplementations<TInterface>()
    {
        return GetImplementationsInternal(typeof(TInterface)).SelectMany(a => a.Item2);
    }

    /// <summary>
    /// Gets the implementations internal.
    /// </summary>
    private static IReadOnlyList<(Assembly assembly, IReadOnlyList<Type> types)> GetImplementationsInternal(Type interfaceType)
    {
        return ImplementationsCache.Get(interfaceType, GetImplementationsInternalUncached);
    }

    /// <summary>
    /// Gets the uncached implementations of a type.
    /// </summary>
    private static IReadOnlyList<(Assembly assembly, IReadOnlyList<Type> types)> GetImplementationsInternalUncached(Type interfaceType)
    {
        // Assemblies without any matching class are dropped, so the result lists only contributing
        // assemblies, in probe order.
        return GetCommonAssemblies().Select<Assembly, (Assembly assembly, IReadOnlyList<Type> types)>(a => (a, GetImplementationsInternal(interfaceType, a)
                .List()))
            .Where(r => r.Item2.Count > 0).List();
    }

    /// <summary>
    /// Gets the implementations internal.
    /// </summary>
    private static IEnumerable<Type> GetImplementationsInternal(Type interfaceType, Assembly assembly)
    {
        try
        {
            // Only concrete classes count; the interface may be implemented directly or through a
            // base type.
            return assembly.SafeGetTypes().Where(t => t.IsClass).Where(t => !t.IsAbstract)
                .Where(a => TypeUtility.GetAllInterfaces(a).Contains(interfaceType));
        }
        catch (Exception ex)
        {
            // The failing assembly name is attached to the exception to show which module broke
            // type scanning.
            ex.Data[@"Assembly"] = assembly.GetName().ToString();
            throw;
        }
    }

    /// <summary>
    /// Sets the implementation.
    /// </summary>
    /// <param name="implementation">The implementation.</param>
    public static void SetImplementation<TInterface>(TInterface implementation)
    {
        var platformInstance = new ExpiringCacheEntry();
        platformInstance.SetPayload(implementation);
        platformInstance.SetMetadata(ImplementationStatus.Found);
        // An explicit implementation replaces any cached entry, found or not, and is marked as
        // found, like entries built by the lookup.
        PlatformImplementationCache.Set(typeof(TInterface), platformInstance);
    }

    /// <summary>
    /// Determines whether the current process has the domain that starts with the specified name.
    /// </summary>
    /// <param name="domainName">Name of the domain.</param>
    /// <returns><c>true</c> if it has, <c>false</c> otherwise</returns>
    private static bool HasDomain(string domainName)
    {
        // The match is by prefix of the full name, so any assembly whose name starts with the
        // given text counts.
        return AppDomain.CurrentDomain.GetLoadableAssemblies().Any(a => a.FullName.StartsWith(domainName));
    }

    /// <summary>
    /// Determines whether this is Visual Studio test session.
    /// </summary>
    public static bool VSTestEnvironment => _vsTestEnvironment ??= HasDomain("Microsoft.VisualStudio.QualityTools.UnitTestFramework");

    /// <summary>
    /// Determines whether this is NUnit test session.
    /// </summary>
    public static bool NUnitTestEnvironment => _nunitTestEnvironment ??= HasDomain("nunit.framework");

    /// <summary>
    /// Determines whether this is a test environment.
    /// </summary>
    public static bool TestEnvironment => VSTestEnvironment || NUnitTestEnvironment;
}
