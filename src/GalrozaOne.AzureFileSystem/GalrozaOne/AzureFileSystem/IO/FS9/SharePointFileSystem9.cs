using GalrozaOne.AzureFileSystem.Models;
using GalrozaOne.AzureFileSystem.Services;
using GalrozaOne.Cache;
using GalrozaOne.Collections;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.Localization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalrozaOne.AzureFileSystem.IO.FS9
{
    /// <summary>
    /// SharePoint file system.
    /// Org is in the path
    /// </summary>
    public class SharePointFileSystem9 : OneDriveFileSystem9
    {
        private readonly IEnumerable<string> _supportedProtocols = new[] { "sharepoint" };

        private readonly IGroupService _groupService;
        private readonly ISiteService _siteService;

        private readonly ICache<ServiceKey, GroupGraphService> _cachedGroupService = new MemoryCache<ServiceKey, GroupGraphService>(true);
        private readonly ICache<ServiceKey, SiteGraphService> _cachedSiteService = new MemoryCache<ServiceKey, SiteGraphService>(true);
        /// <summary>
        /// Drive identifiers are keyed by account, resource type, group or site identifier and
        /// drive name, because the same drive name, such as a default library, recurs under every
        /// group and site.
        /// </summary>
        private ICache<(ServiceKey serviceKey, string resourceType, string secondKey, string driveName), string> _cachedDriveResources = new MemoryCache<(ServiceKey serviceKey, string resourceType, string secondKey, string driveName), string>(true);

        public SharePointFileSystem9()
        { }

        public SharePointFileSystem9(IDriveService driveService, IGroupService groupService, ISiteService siteService) : base(driveService)
        {
            _groupService = groupService;
            _siteService = siteService;
        }

        /// <summary>
        /// Gets the supported protocols (e.g. http, or eventually file.)
        /// </summary>
        /// <value>
        /// The supported protocols.
        /// </value>
        public override IEnumerable<string> SupportedProtocols => _supportedProtocols;

        /// <summary>
        /// Gets the group service.
        /// </summary>
        protected IGroupService GroupService(ServiceKey entry)
        {
            // An injected service takes precedence over the per-account cache, so with constructor
            // injection the same instance serves every account.
            return _groupService ??
                _cachedGroupService.Get(entry, o => new GroupGraphService(GetClient(o)));
        }

        /// <summary>
        /// Gets the site service.
        /// </summary>
        protected ISiteService SiteService(ServiceKey entry)
        {
            // Same rule as for groups: the injected instance wins, otherwise one Graph service is
            // built and kept per account key.
            return _siteService ??
                _cachedSiteService.Get(entry, o => new SiteGraphService(GetClient(o)));
        }

        /// <summary>
        /// Gets the root-level children of specified root path.
        /// </summary>
        /// <returns></returns>
        protected override IEnumerable<OneDriveEntry> GetChildren(EntryPath entryPath)
        {
            // Path layout by length: 2 is the account root, 3 is the resource type ("groups" or
            // "sites"), 4 is a group or site, 5 and deeper are a drive and the items inside it.
            switch (entryPath.Length)
            {
                // Paths shorter than two parts sit above the protocol-specific tree and cannot be
                // listed here; anything at depth five or more is inside a document library and is
                // delegated to the drive listing.
                case < 2:
                    throw Regular(new NotSupportedException());
                case 2:
                    return GetResourceTypes(entryPath);
                case 3:
                    return GetResources(entryPath);
                case 4:
                    return GetDrives(entryPath);
                default:
                    return GetDriveChildren(entryPath);
            }
        }

        /// <summary>
        /// Gets the resources.
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        private IEnumerable<OneDriveEntry> GetResources(EntryPath entryPath)
        {
            // Unknown resource types list as empty rather than throwing, unlike display
            // information and path conversion.
            return entryPath[2] switch
            {
                "groups" => GetGroups(entryPath),
                "sites" => GetSites(entryPath),
                _ => Array.Empty<OneDriveEntry>(),
            };
        }

        /// <summary>
        /// Gets the groups.
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        /// <returns></returns>
        private IEnumerable<OneDriveEntry> GetGroups(EntryPath entryPath)
        {
            return GroupService(entryPath).GetAllGroups().Select(o => GetOneDriveEntry(entryPath, o));
        }

        /// <summary>
        /// Gets the sites.
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        /// <returns></returns>
        private IEnumerable<OneDriveEntry> GetSites(EntryPath entryPath)
        {
            // Sites are listed from the name-keyed dictionary, so when two sites share a name only
            // one of them appears.
            return from site in SiteService(entryPath).GetSitesByName().Values
                   select GetOneDriveEntry(entryPath, site);
        }

        /// <summary>
        /// Gets the drive resource types: groups and sites.
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        /// <returns></returns>
        private static IEnumerable<OneDriveEntry> GetResourceTypes(EntryPath entryPath)
        {
            // The two resource type folders are fixed and need no service call.
            yield return GetOneDriveEntry(entryPath, "groups");
            yield return GetOneDriveEntry(entryPath, "sites");
        }

        /// <summary>
        /// Gets the drives for a given site or group.
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        /// <returns></returns>
        private IEnumerable<OneDriveEntry> GetDrives(EntryPath entryPath)
        {
            // The path is built without the item part; at depth four it identifies the group or
            // site whose libraries are listed.
            var azurePath = AsAzurePath(entryPath, false);
            return from drive in DriveService(entryPath).GetDrives(azurePath)
                   let resourceEntryPath = entryPath / drive.EntryName
                   select new OneDriveEntry(
                       null,
                       resourceEntryPath,
                       drive.Type,
                       drive.Attributes,
                       null,
                       0L,
                       null,
                       ConvertToAzurePath(resourceEntryPath),
                       null
                       );
        }

        private IEnumerable<OneDriveEntry> GetDriveChildren(EntryPath entryPath)
        {
            // A path whose resource type is neither "groups" nor "sites" makes
            // GetResourceByEntryPath throw InvalidOperationException while the drive is resolved,
            // and such a path lists as an empty folder rather than failing.
            try
            {
                var azurePath = AsAzurePath(entryPath, false);
                // Child entries reuse the drive part of the resolved path, so every item carries
                // the drive identifier directly and later operations do not resolve the drive by
                // name again.
                return from driveItem in DriveService(azurePath).GetDriveItemChildren(azurePath)
                       select GetOneDriveEntry(entryPath, azurePath.DrivePart, driveItem);
            }
            catch (InvalidOperationException)
            {
                return Array.Empty<OneDriveEntry>();
            }
        }

        /// <summary>
        /// Gets the display information for component streams.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="preferredIconSize">Preferred size of the icon.</param>
        /// <param name="identitySource">The identity source.</param>
        /// <param name="cultureInfos">The culture infos.</param>
        /// <returns></returns>
        public override EntryDisplayInformation GetDisplayInformation(AnyPath path, int preferredIconSize = 16,
            IdentitySource? identitySource = null, IEnumerable<System.Globalization.CultureInfo>? cultureInfos = null)
        {
            var entryPath = TryParse(path);
            // Depths 3 and 4 are the virtual levels this class adds, so only those get custom
            // names and icons; drives and items keep the base display.
            return entryPath.Length switch
            {
                3 => GetResourceTypeEntryDisplayInformation(cultureInfos, entryPath),
                4 => GetResourceEntryDisplayInformation(entryPath),
                _ => base.GetDisplayInformation(path, preferredIconSize, identitySource, cultureInfos),
            };
        }

        /// <summary>
        /// Gets the resource type entry display information.
        /// </summary>
        /// <param name="cultureInfos">The culture infos.</param>
        /// <param name="entryPath">The entry path.</param>
        /// <returns></returns>
        /// <exception cref="System.NotSupportedException">Resource type not supported</exception>
        private EntryDisplayInformation GetResourceTypeEntryDisplayInformation(IEnumerable<System.Globalization.CultureInfo>? cultureInfos, EntryPath entryPath)
        {
            // The resource type folder names are localized, so the displayed label can differ from
            // the "groups" or "sites" path segment.
            return entryPath[2] switch
            {
                "groups" => new EntryDisplayInformation(
                    LocalizedResource.GetLocalizedString(() => AzureLocales.SharepointGroups, cultureInfos),
                    GetPngIcon("folder-account-outline"),
                    "image/png"),
                "sites" => new EntryDisplayInformation(
                    LocalizedResource.GetLocalizedString(() => AzureLocales.SharepointSites, cultureInfos),
                    GetPngIcon("folder-home-outline"),
                    "image/png"),
                _ => throw new NotSupportedException("Resource type not supported"),
            };
        }

        /// <summary>
        /// Gets the site or group display information.
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        /// <returns></returns>
        /// <exception cref="System.NotSupportedException">Resource type not supported</exception>
        private EntryDisplayInformation GetResourceEntryDisplayInformation(EntryPath entryPath)
        {
            return entryPath[2] switch
            {
                "groups" => GetGroupDisplayInformation(),
                "sites" => GetSiteDisplayInformation(entryPath),
                _ => throw new NotSupportedException("Resource type not supported"),
            };
        }

        /// <summary>
        /// Gets the group display information.
        /// </summary>
        /// <returns></returns>
        private EntryDisplayInformation GetGroupDisplayInformation()
        {
            // Groups supply no display name here, so the path segment is shown as it stands; only
            // sites look up a friendlier display name.
            return new EntryDisplayInformation(
                null,
                GetPngIcon("account-group"),
                "image/png"
            );
        }

        /// <summary>
        /// Gets the site display information.
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        /// <returns></returns>
        private EntryDisplayInformation? GetSiteDisplayInformation(EntryPath entryPath)
        {
            var sites = SiteService(entryPath).GetSitesByName();
            // The lookup is by path entry name; an unknown site returns null rather than throwing,
            // unlike an unknown resource type.
            if (sites.TryGetValue(entryPath.Name, out var site))
                return new EntryDisplayInformation(
                    site.DisplayName,
                    GetPngIcon("web"),
                    "image/png");
            return null;
        }

        /// <summary>
        /// Sets the credentials.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        public override void SetCredentials(GalrozaOne.Security.Credentials.Universal.ICredentialsSet credentials)
        {
            // Cached services hold clients bound to the old credentials and must be dropped before
            // the base class switches credentials; the drive identifier cache is not cleared here.
            _cachedGroupService.Clear();
            _cachedSiteService.Clear();
            base.SetCredentials(credentials);
        }

        /// <summary>
        /// Gets the depth of the drives entry path.
        /// </summary>
        /// <value>
        /// The depth of the drives entry path.
        /// </value>
        protected override int DrivesEntryPathDepth
        {
            get
            {
                // Drives appear as the fifth path segment, one level deeper than in the base
                // OneDrive layout, because the resource type and resource name come first.
                return 5;
            }
        }

        /// <summary>
        /// Converts the entry path to an Azure path.
        /// </summary>
        internal override AzurePath ConvertToAzurePath(EntryPath entryPath)
        {
            return ConvertToAzurePath(entryPath, null);
        }

        /// <summary>
        /// Gets the remote path.
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        /// <param name="driveItemId">The drive item id.</param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        private AzurePath ConvertToAzurePath(EntryPath entryPath, string? driveItemId)
        {
            return entryPath.Length switch
            {
                < 3 => throw Regular(new InvalidOperationException()),
                3 => GetResourcePath(entryPath),
                4 => GetDrivePath(entryPath),
                _ => GetDriveItemPath(entryPath, driveItemId),
            };
        }

        /// <summary>
        /// Gets the resource path.
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        private static AzurePath GetResourcePath(EntryPath entryPath)
        {
            // At depth three the drive part names only the resource type, with no group or site
            // identifier.
            return new AzurePath(entryPath.Host, entryPath.Protocol, new AzurePathResourceDrivePart(entryPath[2]));
        }

        /// <summary>
        /// Gets the drive path.
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        private AzurePath GetDrivePath(EntryPath entryPath)
        {
            // Resolving the group or site name to its identifier costs a service call at depth
            // four.
            var (resourceType, id) = GetResourceByEntryPath(entryPath);
            return new AzurePath(entryPath.Host, entryPath.Protocol, new AzurePathResourceDrivePart(resourceType, id));
        }

        /// <summary>
        /// Gets the drive item path.
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        /// <param name="driveItemId">The drive item id.</param>
        /// <returns></returns>
        private AzurePath GetDriveItemPath(EntryPath entryPath, string? driveItemId)
        {
            // A drive name that does not match exactly one drive of the group or site ends up here
            // as not found, because SingleOrDefault yields null for no match and throws for
            // several.
            var driveId = GetDriveID(entryPath) ?? throw new FileSystem9EntryNotFoundException("Can’t find drive", entryPath);
            var drivePart = new AzurePathDirectDrivePart(driveId);
            return ConvertToAzurePath(entryPath, drivePart, driveItemId);
        }

        /// <summary>
        /// Gets the drive item path.
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        /// <param name="drivePart">The drive path.</param>
        /// <param name="driveItemPart">The drive item path.</param>
        private static AzurePath ConvertToAzurePath(EntryPath entryPath, AzurePathDrivePart drivePart, string? driveItemPart)
        {
            // Item parts start after the first five path segments, so for
            // "/account/x/sites/team/Documents/a/b.txt" only "a" and "b.txt" are passed; at depth
            // five the item part is empty and denotes the drive root.
            return new AzurePath(entryPath.Host, entryPath.Protocol, drivePart, new AzurePathDriveItemPart(entryPath.Parts.Skip(5), driveItemPart));
        }

        /// <summary>
        /// Gets the identifier of the drive associated with the path.
        /// </summary>
        protected override string? GetDriveID(EntryPath entryPath)
        {
            // The resource identifier can be null when the group or site name at index 3 is not
            // found; it is still used as part of the cache key and passed on to the drive listing.
            var (resourceType, resourceId) = GetResourceByEntryPath(entryPath);
            // Index 4 is the drive name, so this overload needs a path of at least five segments.
            return GetDriveID(entryPath, resourceType, resourceId, entryPath[4]);
        }

        /// <summary>
        /// Gets the drive identifier, using the cache.
        /// </summary>
        /// <param name="serviceKey">The service key.</param>
        /// <param name="resourceType">Type of the resource.</param>
        /// <param name="secondKey">The second key.</param>
        /// <param name="driveName">Name of the drive.</param>
        /// <returns></returns>
        private string? GetDriveID(ServiceKey serviceKey, string resourceType, string secondKey, string driveName)
        {
            // A null result is cached like any other value, so a drive created after the first
            // lookup for its name stays unresolved until the cache entry is cleared or expires.
            return _cachedDriveResources.Get((serviceKey, resourceType, secondKey, driveName), o => GetDriveIDFromService(o.serviceKey, o.resourceType, o.secondKey, o.driveName));
        }

        /// <summary>
        /// Gets the drive identifier from service.
        /// </summary>
        /// <param name="serviceKey">The service key.</param>
        /// <param name="resourceType">Type of the resource.</param>
        /// <param name="secondKey">The second key.</param>
        /// <param name="driveName">Name of the drive.</param>
        /// <returns></returns>
        private string? GetDriveIDFromService(ServiceKey serviceKey, string resourceType, string secondKey, string driveName)
        {
            // This lookup runs with no host or protocol because only the resource part is needed
            // to list drives; the match uses EntryName, the same name used when building child
            // paths in GetDrives.
            return DriveService(serviceKey).GetDrives(new AzurePath(null, null, new AzurePathResourceDrivePart(resourceType, secondKey))).SingleOrDefault(o => o.EntryName == driveName)?.Id;
        }

        /// <summary>
        /// Gets the resource by entry path.
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        /// <returns></returns>
        private (string resourceType, string id) GetResourceByEntryPath(EntryPath entryPath)
        {
            // Only "groups" and "sites" are valid at index 2; any other segment throws
            // InvalidOperationException.
            return entryPath[2] switch
            {
                "groups" => (resourceType: "groups", id: GetGroupId(entryPath)),
                "sites" => (resourceType: "sites", id: GetSiteId(entryPath)),
                _ => throw new InvalidOperationException(),
            };
        }

        /// <summary>
        /// Gets the group identifier.
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        private string? GetGroupId(EntryPath entryPath)
        {
            return GroupService(entryPath).GetGroupByName(entryPath[3])?.Id;
        }

        /// <summary>
        /// Gets the site identifier.
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        private string? GetSiteId(EntryPath entryPath)
        {
            return SiteService(entryPath).GetSiteFromName(entryPath[3])?.Id;
        }

        /// <summary>
        /// Gets the component entry.
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        /// <param name="remotePath">The remote path.</param>
        /// <returns></returns>
        internal override OneDriveEntry? CreateEntryForPath(EntryPath entryPath, AzurePath remotePath)
        {
            // Depths below three are handled the same way as item paths here.
            return entryPath.Length switch
            {
                3 => GetResourceEntry(entryPath),
                4 => GetDriveEntry(entryPath),
                _ => LoadItemEntry(entryPath, remotePath),
            };
        }

        /// <summary>
        /// Gets the resource entry.
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        private OneDriveEntry? GetResourceEntry(EntryPath entryPath)
        {
            // The resource type level is not backed by a remote object and is found by listing its
            // parent.
            return TryLoadOneDriveEntryFromParent(entryPath);
        }

        /// <summary>
        /// Gets the resource.
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        private OneDriveEntry? GetDriveEntry(EntryPath entryPath)
        {
            return entryPath[2] switch
            {
                "groups" => GetGroupDriveEntry(entryPath),
                "sites" => GetSiteDriveEntry(entryPath),
                _ => throw new InvalidOperationException(),
            };
        }

        /// <summary>
        /// Gets the group drive entry.
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        private OneDriveEntry? GetGroupDriveEntry(EntryPath entryPath)
        {
            var parentPath = entryPath.GetParent();
            var group = GroupService(entryPath).GetGroupByName(entryPath.Name);
            // A missing group or site returns null, so the caller treats the path as nonexistent.
            return group == null ? null : GetOneDriveEntry(parentPath, group);
        }

        /// <summary>
        /// Gets the site drive entry.
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        private OneDriveEntry? GetSiteDriveEntry(EntryPath entryPath)
        {
            var parentPath = entryPath.GetParent();
            var site = SiteService(entryPath).GetSiteFromName(entryPath.Name);
            return site == null ? null : GetOneDriveEntry(parentPath, site);
        }

        /// <summary>
        /// Gets the one drive entry.
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        /// <param name="driveType">Type of the drive.</param>
        /// <returns></returns>
        private static OneDriveEntry GetOneDriveEntry(EntryPath entryPath, string driveType)
        {
            // No parent entry is attached; resource-level entries are created standalone.
            OneDriveEntry? parentEntry = null;
            return new OneDriveEntry(
                parentEntry,
                entryPath / driveType,
                EntryVersionType.Directory,
                EntryVersionAttributes.None,
                null,
                0L,
                null,
                new AzurePath(entryPath.Host, entryPath.Protocol),
                null
                );
        }

        /// <summary>
        /// Gets the one drive entry.
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        /// <param name="group">The group.</param>
        /// <returns></returns>
        private static OneDriveEntry GetOneDriveEntry(EntryPath entryPath, Group group)
        {
            OneDriveEntry? parentEntry = null;
            return new OneDriveEntry(
                parentEntry,
                entryPath / group.EntryName,
                EntryVersionType.Directory,
                EntryVersionAttributes.None,
                null,
                0L,
                null,
                new AzurePath(entryPath.Host, entryPath.Protocol, new AzurePathResourceDrivePart("groups", group.Id)),
                null
                );
        }

        /// <summary>
        /// Gets the one drive entry.
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        /// <param name="site">The site.</param>
        /// <returns></returns>
        private static OneDriveEntry GetOneDriveEntry(EntryPath entryPath, Site site)
        {
            OneDriveEntry? parentEntry = null;
            return new OneDriveEntry(
                parentEntry,
                entryPath / site.EntryName,
                EntryVersionType.Directory,
                EntryVersionAttributes.None,
                null,
                0L,
                null,
                new AzurePath(entryPath.Host, entryPath.Protocol, new AzurePathResourceDrivePart("sites", site.Id)),
                null
                );
        }

        /// <summary>
        /// Gets the one drive entry.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="drivePath">The drive path.</param>
        /// <param name="driveItem">The drive item.</param>
        private static OneDriveEntry GetOneDriveEntry(EntryPath parent, AzurePathDrivePart drivePath, DriveItem driveItem)
        {
            var entryPath = parent / driveItem.Name;
            return new OneDriveEntry(
                null,
                entryPath,
                driveItem.EntryType,
                driveItem.Attributes,
                driveItem.LastModifiedDateTime,
                driveItem.Size,
                driveItem.ID,
                ConvertToAzurePath(entryPath, drivePath, driveItem.ID),
                driveItem.Package?.PackageType
                );
        }

        /// <summary>
        /// Gets the component entry.
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        /// <param name="azurePath">The remote path.</param>
        /// <returns></returns>
        internal override OneDriveEntry? LoadItemEntry(EntryPath entryPath, AzurePath azurePath)
        {
            // The incoming path still locates the item by its path segments; a null result means
            // the item does not exist and is reported as a missing entry instead of an error.
            var driveItem = DriveService(azurePath).TryGetDriveItem(azurePath);
            if (driveItem == null)
                return null;
            // using driveItem to set remote path to avoid subsequent calls to Graph API
            azurePath = ConvertToAzurePath(entryPath, driveItem.ID);
            return new OneDriveEntry(
                null,
                entryPath,
                driveItem.EntryType,
                driveItem.Attributes,
                driveItem.LastModifiedDateTime,
                driveItem.Size,
                driveItem.ID,
                azurePath,
                driveItem.Package?.PackageType
                );
        }
    }
}
