using GalrozaOne.Backup.Storage.IO.FS9;
using GalrozaOne.Core.Common.Exceptions;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Diagnostic;
using GalrozaOne.Information;
using GalrozaOne.Information.Platform;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Log;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Reflection;
using GalrozaOne.Security.Cryptography;
using GalrozaOne.Setup;
using GalrozaOne.Utility;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace GalrozaOne.Core.Update
{
    /// <summary>
    /// Download information.
    /// </summary>
    public partial class Download
    {
        /// <summary>
        /// Null is tolerated: GetFileSystem then builds the file system with a null proxy
        /// configuration.
        /// </summary>
        private readonly IProxyConfigurationProvider _proxyConfigurationProvider;
#pragma warning disable MA0069
        // base server URI
        private readonly Uri _server;
#pragma warning restore MA0069
        /// <summary>
        /// The target platform fields start from SystemInformation in the constructor and can be
        /// overridden through ForPlatform, so URLs can be built for a platform other than the local
        /// one.
        /// </summary>
        private OSKernelType _systemKernel;
        private OSDistributionType _systemDistribution;
        [CanBeNull]
        private Version _systemVersion;
        private ProcessorArchitecture _systemArchitecture;
        /// <summary>
        /// Null means detect automatically: GetIsManifest then falls back to IsWindowsManifest.
        /// </summary>
        [CanBeNull]
        private bool? _windowsManifest;
        private bool _relaunch;
        /// <summary>
        /// Null means the channel is unknown and will be read from the server on the next
        /// ProductChannel access; while it is null, GetUri adds no channel parameter.
        /// </summary>
        [CanBeNull]
        private ChannelBuild? _productChannel;
        private readonly ChannelProduct _product;
        /// <summary>
        /// When set, GetUri inserts "extension/&lt;name&gt;" after the product segment.
        /// </summary>
        [CanBeNull]
        private string _extensionName;
        /// <summary>
        /// Null means "latest in the channel"; when set, it is sent as the version query parameter,
        /// which pins every later lookup to that version.
        /// </summary>
        [CanBeNull]
        private Version _productVersion;
        /// <summary>
        /// Cached package URL; the copy constructor does not carry it over, so each derived
        /// Download resolves its own.
        /// </summary>
        [CanBeNull]
        private Uri _productUri;

        /// <summary>
        /// Gets the server.
        /// </summary>
        public Uri Server { get => new Uri(_server, "/"); }
        /// <summary>
        /// Gets the system kernel (to specify non-local-system platform).
        /// </summary>
        public OSKernelType SystemKernel { get => _systemKernel; set => _systemKernel = value; }
        /// <summary>
        /// Gets the system distribution (to specify non-local-system platform).
        /// </summary>
        public OSDistributionType SystemDistribution { get => _systemDistribution; set => _systemDistribution = value; }
        /// <summary>
        /// Gets the system version (to specify non-local-system platform).
        /// </summary>
        public Version SystemVersion { get => _systemVersion; set => _systemVersion = value; }
        /// <summary>
        /// Gets the system architecture (to specify non-local-system platform).
        /// </summary>
        public ProcessorArchitecture SystemArchitecture { get => _systemArchitecture; set => _systemArchitecture = value; }
        /// <summary>
        /// Gets or sets a value indicating whether data are to be taken from a Windows manifest.
        /// </summary>
        /// <value>
        /// <c>null</c> if the value is to be detected automatically.
        /// </value>
        public bool? WindowsManifest { get => _windowsManifest; set => _windowsManifest = value; }
        /// <summary>
        /// Gets or sets a value indicating whether the package should ask for relaunch after upgrade.
        /// </summary>
        public bool Relaunch { get => _relaunch; set => _relaunch = value; }
        /// <summary>
        /// Gets the product channel.
        /// </summary>
        public ChannelBuild ProductChannel
        {
            // The constructor always sets a channel from the server query, so the server is asked
            // only after ForVersion has cleared it.
            get => _productChannel ??= GetChannel();
        }

        /// <summary>
        /// Gets the product.
        /// </summary>
        public ChannelProduct Product
        {
            get => _product;
        }

        /// <summary>
        /// Maps each product to the first path segment on the download server; all Backup package
        /// variants share one segment and differ only by the os query parameter from GetKind.
        /// </summary>
        private string GetProductName()
        {
            string productName;
            switch (Product)
            {
                case ChannelProduct.Backup:
                case ChannelProduct.BackupWindows:
                case ChannelProduct.BackupDeb:
                case ChannelProduct.BackupRpm:
                case ChannelProduct.BackupDsm:
                case ChannelProduct.BackupQts:
                case ChannelProduct.BackupMacOS:
                    productName = "backup";
                    break;
                case ChannelProduct.Prilanix:
                    productName = "prilanix";
                    break;
                case ChannelProduct.NUI:
                    productName = "backup-ui";
                    break;
                default:
                    // Any product not listed here fails every URL lookup, because all paths start
                    // with this name.
                    throw new ArgumentOutOfRangeException("Unknown product", innerException: null);
            }
            return productName;
        }

        /// <summary>
        /// Gets the product version.
        /// </summary>
        public Version ProductVersion
        {
            // If the server has no version file or the text does not parse, the result is null and
            // ??= retries on the next access.
            get => _productVersion ??= GetVersion();
        }

        /// <summary>
        /// Gets the product URI.
        /// </summary>
        public Uri ProductUri
        {
            // A null result from GetUri is also not cached, so the server is asked again on the
            // next access.
            get => _productUri ??= GetUri();
        }

        /// <summary>
        /// Gets the permanent product URI, which, when accessed, will redirect to <see cref="ProductUri"/>.
        /// </summary>
        public Uri PermanentProductUri
        {
            get => GetReferenceUri(null);
        }

        public static Download Create([NotNull] ChannelProduct product, IProxyConfigurationProvider proxyConfigurationProvider, [NotNull] BrandingConfiguration brandingConfiguration, SystemInformation systemInformation = null)
        {
            // A null systemInformation targets the local system; the extension and manifest
            // settings start undetected and relaunch starts off.
            return new Download(brandingConfiguration.DownloadServerRoot, systemInformation ?? OSInformation.System, product, proxyConfigurationProvider, null, null, false);
        }

        public static Download Create([NotNull] ChannelProduct product, IProxyConfigurationProvider proxyConfigurationProvider, [NotNull] Uri downloadServerRoot, SystemInformation systemInformation = null)
        {
            return new Download(downloadServerRoot, systemInformation ?? OSInformation.System, product, proxyConfigurationProvider, null, null, false);
        }

        public static Download Create([NotNull] ChannelProduct product, ProxyConfiguration proxyConfiguration, [NotNull] BrandingConfiguration brandingConfiguration, SystemInformation systemInformation = null)
        {
            // Wraps a fixed ProxyConfiguration in a provider so all overloads share one
            // constructor path.
            return new Download(brandingConfiguration.DownloadServerRoot, systemInformation ?? OSInformation.System, product, new ProxyConfigurationProvider(proxyConfiguration), null, null, false);
        }

        /// <summary>
        /// Creates a download for a specific version.
        /// </summary>
        /// <param name="productVersion">The product version. <c>null</c> to download the latest one from the channel.</param>
        /// <returns></returns>
        public Download ForVersion([CanBeNull] Version productVersion)
        {
            var download = new Download(this);
            // Clearing the channel means GetUri adds no channel parameter until ProductChannel
            // asks the server, and that request includes the pinned version.
            download._productChannel = null;
            download._productVersion = productVersion;
            return download;
        }

        /// <summary>
        /// Uses version of the specified assembly.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <returns></returns>
        public Download ForVersion(System.Reflection.Assembly assembly)
        {
            return ForVersion(ProductInformation.Get(assembly).Version);
        }

        /// <summary>
        /// Creates a download for a specific channel.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <returns></returns>
        public Download ForChannel(ChannelBuild channel)
        {
            var download = new Download(this);
            // Clearing the version makes ProductVersion re-read version.txt for the new channel
            // instead of keeping a version from another channel.
            download._productChannel = channel;
            download._productVersion = null;
            return download;
        }

        /// <summary>
        /// For other product than the default
        /// </summary>
        /// <param name="extensionName">Name of the extension.</param>
        /// <returns></returns>
        public Download ForExtension(string extensionName)
        {
            var download = new Download(this);
            download._extensionName = extensionName;
            return download;
        }

        /// <summary>
        /// Updates if channel is more recent.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <returns></returns>
        public Download UpgradeChannel(ChannelBuild channel)
        {
            var download = new Download(this);
            // Keeps the current channel unless the requested one has the larger enum value; with
            // no current channel, the requested one is used.
            download._productChannel = NewChannel(_productChannel, channel);
            download._productVersion = null;
            return download;
        }

        /// <summary>
        /// Creates a download for a specific platform.
        /// </summary>
        /// <param name="kernel">The kernel.</param>
        /// <param name="distribution">The distribution.</param>
        /// <param name="systemVersion">The system version.</param>
        /// <returns></returns>
        public Download ForPlatform(OSKernelType kernel, OSDistributionType distribution = OSDistributionType.Default, Version systemVersion = null)
        {
            var download = new Download(this);
            download.SystemKernel = kernel;
            download.SystemDistribution = distribution;
            // A null systemVersion leaves the major version unknown, which for Synology (Dsm)
            // selects "dsm" rather than "dsm6".
            download.SystemVersion = systemVersion;
            return download;
        }

        /// <summary>
        /// Creates a download which uses Windows manifest.
        /// </summary>
        /// <param name="windowsManifest">if set to <c>true</c> [windows manifest].</param>
        /// <returns></returns>
        public Download WithManifest(bool windowsManifest = true)
        {
            var download = new Download(this);
            download.WindowsManifest = windowsManifest;
            return download;
        }

        /// <summary>
        /// Creates a download which will request to relaunch after installation.
        /// </summary>
        /// <param name="relaunch">if set to <c>true</c> [relaunch].</param>
        /// <returns></returns>
        public Download WithRelaunch(bool relaunch = true)
        {
            var download = new Download(this);
            download.Relaunch = relaunch;
            return download;
        }

        /// <summary>
        /// Splits SystemInformation into its platform fields so the main constructor can also serve
        /// explicit platform values.
        /// </summary>
        private Download(Uri server, SystemInformation systemInformation, ChannelProduct product, IProxyConfigurationProvider proxyConfigurationProvider,
            string extensionName, bool? windowsManifest, bool relaunch)
            : this(server, proxyConfigurationProvider, product, systemInformation.Kernel, systemInformation.Distribution, systemInformation.SystemVersion,
                systemInformation.ProcessorArchitecture, extensionName, windowsManifest, relaunch)
        {
        }

        /// <summary>
        /// Copies every setting except the cached _productUri, because a changed channel, version
        /// or platform can change the package URL.
        /// </summary>
        private Download(Download other)
        {
            _server = other._server;
            _proxyConfigurationProvider = other._proxyConfigurationProvider;
            _product = other._product;
            _systemKernel = other._systemKernel;
            _systemDistribution = other._systemDistribution;
            _systemVersion = other._systemVersion;
            _systemArchitecture = other._systemArchitecture;
            _productChannel = other._productChannel;
            _productVersion = other._productVersion;
            _extensionName = other._extensionName;
            _windowsManifest = other._windowsManifest;
            _relaunch = other._relaunch;
        }

        private Download(Uri server, IProxyConfigurationProvider proxyConfigurationProvider, ChannelProduct product,
            OSKernelType systemKernel, OSDistributionType systemDistribution, Version systemVersion, ProcessorArchitecture systemArchitecture, string extensionName, bool? windowsManifest, bool relaunch)
        {
            _server = server;
            _proxyConfigurationProvider = proxyConfigurationProvider;
            _product = product;
            SystemKernel = systemKernel;
            SystemDistribution = systemDistribution;
            SystemVersion = systemVersion;
            SystemArchitecture = systemArchitecture;
            // The starting channel comes from the root URL's query: for example, a root ending in
            // "?int" or "?channel=testing" starts on Testing, and one with no channel parameter
            // starts on Stable.
            _productChannel = GetChannel(server);
            _extensionName = extensionName;
            WindowsManifest = windowsManifest;
            Relaunch = relaunch;
        }

        /// <summary>
        /// https://www.backup-server/channel.txt
        /// </summary>
        /// <returns></returns>
        private ChannelBuild GetChannel()
        {
            try
            {
                // Only the first line of the channel file is used; it is parsed with the same
                // aliases as the query, so unknown text becomes Stable.
                return ParseChannel(ReadProductInfoText(GetReferenceUri("channel")));
            }
            catch (FileSystem9EntryNotFoundException)
            {
                // A missing channel file is treated as Unstable, unlike a missing or unknown value
                // in a query, which gives Stable.
                return ChannelBuild.Unstable;
            }
        }

        /// <summary>
        /// https://www.backup-server/version.txt
        /// </summary>
        /// <returns></returns>
        private Version GetVersion()
        {
            try
            {
                // The TryParse result is ignored, so unparsable text yields null, as a missing
                // file does.
                Version.TryParse(ReadProductInfoText(GetReferenceUri("version")), out var version);
                return version;
            }
            catch (FileSystem9EntryNotFoundException)
            {
            }
            return null;
        }

        /// <summary>
        /// https://www.backup-server/url.txt
        /// </summary>
        /// <returns></returns>
        private Uri GetUri()
        {
            // Unlike GetChannel and GetVersion, a missing url file is not caught here, so the
            // file-system exception reaches the caller; unparsable text gives null.
            Uri.TryCreate(ReadProductInfoText(GetReferenceUri("url")), UriKind.Absolute, out var uri);
            return uri;
        }

        private IFileSystem9 GetFileSystem()
        {
            // A new file system is created on each call and the callers dispose it, so no
            // connection state is shared between lookups.
            return StorageFileSystem9Factory.CreateFileSystem9(null, _proxyConfigurationProvider?.ProxyConfiguration);
        }

        private string ReadProductInfoText(Uri uri)
        {
            using (var fileSystem = GetFileSystem())
            {
                return ReadProductInfoText(uri, fileSystem);
            }
        }

        /// <summary>
        /// Only the first line is returned, so these files carry their value on line one; an empty
        /// file yields null.
        /// </summary>
        private static string ReadProductInfoText(Uri uri, IFileSystem9 fileSystem)
        {
            using (var reader = new StreamReader(fileSystem.Open(uri)))
            {
                return reader.ReadLine();
            }
        }

        private Uri GetReferenceUri(string name)
        {
            return GetUri(GetProductName(), name, null);
        }

        /// <summary>
        /// Example: product "backup", no extension, name "url", kind "deb", channel Stable, no
        /// version gives &lt;root&gt;/backup/url?os=deb&amp;channel=stable.
        /// </summary>
        private Uri GetUri(string productName, string name, string architecture)
        {
            var path = EntryPath.FromUri(Server) / productName;
            if (_extensionName != null)
            {
                path /= "extension";
                path /= _extensionName;
            }
            // A null name ends the path at the product or extension segment, which gives the
            // permanent product URI.
            if (name != null)
                path /= name;
            var kind = GetKind();
            var uriQuery = "os=" + kind;
            // Only dependency lookups pass an architecture; surrounding quotes are stripped before
            // it is added to the query.
            if (architecture != null)
                uriQuery = uriQuery + "&arch=" + architecture.TrimQuotes();
            // The nullable's ToString gives the enum member name, which is lowercased, e.g.
            // Testing becomes "testing".
            if (_productChannel.HasValue)
                uriQuery = uriQuery + "&channel=" + _productChannel.ToString().ToLower();
            if (_productVersion != null)
                uriQuery += $"&version={_productVersion}";
            // The query is set as a whole on the builder, so any query in the root is not carried
            // over.
            var builder = new UriBuilder(path.Uri)
            {
                Query = uriQuery
            };
            return builder.Uri;
        }

        /// <summary>
        /// Relies on the order of the ChannelBuild values; ties and lower values keep the current
        /// channel.
        /// </summary>
        private static ChannelBuild NewChannel(ChannelBuild? productChannel, ChannelBuild channel)
        {
            if (!productChannel.HasValue)
                return channel;
            if (channel > productChannel.Value)
                return channel;
            return productChannel.Value;
        }

        private static ChannelBuild GetChannel(Uri downloadUri)
        {
            return GetChannel(downloadUri.Query);
        }

        private static ChannelBuild GetChannel(string query)
        {
            // The dev and int flags override any explicit channel parameter; dev is checked first,
            // so a query with both gives Unstable.
            if (query.HasUriQueryParameter("dev", true))
                return ChannelBuild.Unstable;
            if (query.HasUriQueryParameter("int", true))
                return ChannelBuild.Testing;
            // Takes the first of the c, channel, r and release parameters that is present, e.g.
            // "?r=dev" gives Unstable; if none is present, ParseChannel gets null and returns
            // Stable.
            var productChannel = query.GetUriQueryParameter("c", false) ?? query.GetUriQueryParameter("channel", false) ?? query.GetUriQueryParameter("r", false) ?? query.GetUriQueryParameter("release", false);
            return ParseChannel(productChannel);
        }

        private static ChannelBuild ParseChannel(string channel)
        {
            // Comparison ignores case, and null and any unlisted value fall to Stable.
            switch (channel?.ToLower())
            {
                case "9":
                case "dev":
                case "unstable":
                    return ChannelBuild.Unstable;

                case "int":
                case "testing":
                    return ChannelBuild.Testing;

                default:
                    return ChannelBuild.Stable;
            }
        }

        /// <summary>
        /// Gets the kind.
        /// </summary>
        /// <returns></returns>
        private string GetKind()
        {
            // Chooses the os query value: Windows-based products depend on the manifest setting,
            // other packaged products have a fixed kind, and the plain Backup product falls
            // through to the target platform.
            switch (Product)
            {
                case ChannelProduct.NUI:
                    return GetIsManifest() ? "windows.manifest" : "win32";

                case ChannelProduct.BackupWindows:
                    return GetIsManifest() ? "windows.manifest" : "win32";

                case ChannelProduct.BackupDeb:
                    return "deb";

                case ChannelProduct.BackupRpm:
                    return "rpm";

                case ChannelProduct.BackupDsm:
                    return "dsm";

                case ChannelProduct.BackupQts:
                    return "qts";

                case ChannelProduct.BackupMacOS:
                    return "macOS";
                case ChannelProduct.Prilanix:
                    // Prilanix is always requested as a Debian package, whatever the target
                    // platform.
                    return "deb";
            }
            return GetOSKind();
        }

        private bool GetIsManifest()
        {
            // An explicit WithManifest value wins; otherwise the running process is checked.
            return _windowsManifest ?? IsWindowsManifest();
        }

        /// <summary>
        /// Determines whether current process uses Windows manifest.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the current process uses windows manifest; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsWindowsManifest()
        {
            // Checks the running platform, not SystemKernel, so a Download targeting Windows from
            // another OS reports no manifest unless one is set explicitly.
            if (PlatformProvider.Kernel != OSKernelType.Win32)
                return false;
            // The manifest install is recognized by a manifest.json file next to the entry
            // assembly.
            return File.Exists(Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), "manifest.json"));
        }

        private string GetOSKind()
        {
            var kernel = SystemKernel;
            // Distribution is checked before kernel, so a Linux target with a known package type
            // never reaches the kernel or setup-provider fallbacks.
            var distribution = SystemDistribution.AsPackage();
            var majorVersion = SystemVersion?.Major;
            var isManifest = GetIsManifest();
            switch (distribution)
            {
                case OSDistributionType.Dsm:
                    // The lifted comparison is false for a null version, so an unknown DSM version
                    // gives "dsm"; version 6.2 gives "dsm6" and 7.0 gives "dsm".
                    if (majorVersion < 7)
                        return "dsm6";
                    return "dsm";

                case OSDistributionType.Deb:
                    return "deb";

                case OSDistributionType.Rpm:
                    return "rpm";

                case OSDistributionType.Qts:
                    return "qts";
            }
            switch (kernel)
            {
                case OSKernelType.Win32:
                    if (isManifest)
                        return "windows.manifest";
                    return "win32";
                case OSKernelType.MacOS:
                    return "macOS";
            }
            // Platforms not matched above take their os name from the platform's setup provider.
            return GetOSName();
        }
        private static string GetOSName()
        {
            return PlatformProvider.GetImplementation<ISetupProvider>().UpdateOS;
        }

        /// <summary>
        /// Starts an update.
        /// </summary>
        public UpdateStartInfo StartUpdate()
        {
#pragma warning disable CA1416
            // upgrades go to the subfolder "packages"
            var fileSystem = UnifiedFileSystem9.Local;
            // Packages are kept under a "packages" subfolder of the local storage directory.
            var directory = fileSystem.AsService<ISpecialDirectoriesFileSystem9>().GetLocalStorageDirectory() / "packages";
            // clean-up, every file older than seven days
            fileSystem.RemoveOldChildren(directory, UnitsUtility.days(7));

            // Dependencies are all downloaded before the setup file, because DownloadUpdate
            // materializes them first.
            var (setupPath, dependencies) = DownloadUpdate(fileSystem, directory);

#pragma warning restore CA1416
            var setupProvider = PlatformProvider.GetImplementation<ISetupProvider>();
            var setupOptions = GetSetupOptions(setupProvider);
            // ProductVersion may make a server request here if no version was pinned, and it can
            // be null when the server has none.
            return setupProvider.StartUpdate(setupPath, Product, ProductVersion, setupOptions, dependencies);
        }

        /// <summary>
        /// Combines independent flags: a manifest install, a current-user setup from the provider,
        /// and a relaunch request.
        /// </summary>
        private SetupOptions GetSetupOptions(ISetupProvider setupProvider)
        {
            var options = SetupOptions.None;
            if (GetIsManifest())
                options |= SetupOptions.Manifest;
            if (setupProvider.CurrentUser)
                options |= SetupOptions.CurrentUser;
            if (Relaunch)
                options |= SetupOptions.Relaunch;
            return options;
        }

        /// <summary>
        /// Gets remote setup file.
        /// </summary>
        /// <returns></returns>
        public (EntryPath path, System.Collections.Generic.IEnumerable<EntryPath> dependencies) DownloadUpdate(IFileSystem9 localFileSystem, EntryPath directory)
        {
            // get dependencies
            var dependencies = GetDependencies(localFileSystem, directory).ToImmutableArray();
            // get setup
            using (var fileSystem = GetFileSystem())
            {
                // Reading ProductUri may itself make a server request to the url file, which
                // happens outside the try below.
                var productUri = EntryPath.FromUri(ProductUri);
                try
                {
                    // The local file name is the last segment of the package URL, so repeat
                    // downloads of the same package overwrite one file.
                    var setupPath = directory / productUri.Name;
                    using (var stream = localFileSystem.Create(setupPath, null, EntryAccess.Write | EntryAccess.Overwrite))
                    {
                        using (var source = fileSystem.Open(productUri))
                        {
                            source.Copy(stream);
                        }
                    }
                    return (setupPath, dependencies);
                }
                catch (FileSystem9EntryNotFoundException e)
                {
                    // Only a missing remote entry is wrapped, with the package URI; other I/O
                    // errors go to the caller unchanged.
                    throw new UpdateException("E0183", productUri.LiteralUri, e);
                }
            }
        }

        // this sub class exists because it (C# 7.2) doesn't know how to do the tuple assignment with yield
        private IEnumerable<EntryPath> GetDependencies(IFileSystem9 localFileSystem, EntryPath directory)
        {
            //https://www.backup-server/setup-file-name-0.1.2.exe.dependencies
            using (var fileSystem = GetFileSystem())
            {
                var dependenciesExtensions = GetRequiredDependencies(fileSystem);
                // get each dependency
                foreach (var dependencyExtension in dependenciesExtensions)
                {
                    Log9.Write($"Required dependency: {dependencyExtension}");
                    var dependency = GetDependency(localFileSystem, directory, dependencyExtension);
                    // Dependencies that are already satisfied, not handled, or failed come back as
                    // null and are left out of the result.
                    if (dependency == null)
                        continue;
                    yield return dependency;
                }
            }
        }

        /// <summary>
        /// Handles only entries named "dotnet" followed by a major version; any other entry is
        /// logged and skipped.
        /// </summary>
        private EntryPath GetDependency(IFileSystem9 localFileSystem, EntryPath localDirectory, string required)
        {
            try
            {
                using (var fileSystem = GetFileSystem())
                {
                    // this is not a product update, but a SDK one (i.e. dotnet runtime): string join will not work
                    const string dotnet = "dotnet";
                    if (required.StartsWith(dotnet))
                    {
                        // Example: "dotnet8" parses to 8; text that is not an integer throws, and
                        // the catch-all turns that into a skipped dependency.
                        var version = int.Parse(required.Substring(dotnet.Length));
                        var runtimeInformationProvider = PlatformProvider.GetImplementation<IRuntimeInformationProvider>();
                        if (runtimeInformationProvider.DotNetRuntimeVersion.Version.Major == version)
                        {
                            Log9.Write($"… version major {version} already running");
                            return null;
                        }
                        // A second check looks for an installed runtime of the same kind as the
                        // running one with the required major version.
                        if (Runtime.GetDotNetRuntimeVersions().Any(_ => _.Runtime == runtimeInformationProvider.DotNetRuntimeVersion.Runtime && _.Version.Major == version))
                        {
                            Log9.Write($"… version {runtimeInformationProvider.DotNetRuntimeVersion} already installed");
                            return null;
                        }
                        Log9.Write($"Downloading dependency {required}");
                        // The runtime is looked up as a stable, unpinned, non-manifest download
                        // under its own top-level name, e.g.
                        // <root>/dotnet8/url?os=win32&arch=...&channel=stable on Windows.
                        var download = WithManifest(false).ForChannel(ChannelBuild.Stable).ForVersion((Version)null).ForExtension(null);
                        // Uses the platform name when one is available, and otherwise the local
                        // processor architecture name.
                        var uri = download.GetUri(required, "url", OSInformation.PlatformName ?? OSInformation.System.LocalProcessorArchitecture.ToString());
                        Log9.Write($"URI={uri}");
                        // The url file holds the absolute URI of the runtime package, which is
                        // then fetched directly.
                        var remotePath = EntryPath.FromUri(new Uri(fileSystem.ReadText(uri)));
                        var localPath = localDirectory / remotePath.Name;
                        Log9.Write($"path={localPath}");
                        using (var destination = localFileSystem.Create(localPath, null, EntryAccess.Write | EntryAccess.Overwrite))
                        {
                            using (var source = fileSystem.Open(remotePath))
                                source.Copy(destination);
                        }
                        return localPath;
                    }
                    Log9.Write($"… no dotnet");
                }
            }
#pragma warning disable CA1031 // Do not catch general exception types
            catch
            {
            }
#pragma warning restore CA1031 // Do not catch general exception types
            // well, let's say it's not fatal
            return null;
        }

        private ImmutableArray<string> GetRequiredDependencies(IFileSystem9 fileSystem)
        {
            // this file contain all dependencies for the .exe to run
            var dependenciesUri = GetReferenceUri("dependencies");
            try
            {
                // Each line is one dependency name; the array is wrapped without a copy.
                return ImmutableCollectionsMarshal.AsImmutableArray(fileSystem.ReadText(dependenciesUri).SplitLines().ToArray());
            }
            catch (FileSystem9EntryNotFoundException)
            {
            }
            // A missing list means the product has no dependencies.
            return ImmutableArray<string>.Empty;
        }

        /// <summary>
        /// Determines whether update can be done depending on current version.
        /// </summary>
        public static bool CanUpdate(Version productVersion)
        {
#pragma warning disable CA1416
            // Checks the running platform, not a Download's target; Windows and macOS are decided
            // by kernel before any distribution check.
            switch (PlatformProvider.Kernel)
            {
                case OSKernelType.Win32:
                    return productVersion.Build >= 15519;
                case OSKernelType.MacOS:
                    return true;
            }

            // Other systems are judged by package type, each with its own minimum build, e.g. a
            // Debian build 17006 gives false and 17007 gives true.
            switch (PlatformProvider.Distribution.AsPackage())
            {
                case OSDistributionType.Deb:
                    return productVersion.Build >= 17007;
                case OSDistributionType.Rpm:
                    return productVersion.Build >= 18821;
                case OSDistributionType.Dsm:
                    return productVersion.Build >= 16301;
                case OSDistributionType.Qts:
                    return productVersion.Build >= 17007;
            }
            // Platforms with no matching kernel or package type cannot update.
            return false;
#pragma warning restore CA1416
        }
    }
}
