/*
 * Maps "sharepoint" paths onto groups, sites, their drives and the items in those drives, reusing
 * the OneDrive file system it derives from. The third path part picks "groups" or "sites", the
 * fourth names one group or site, the fifth names a drive, and any further parts walk items inside
 * that drive. GetChildren, LoadEntry, GetDisplayInformation and GetAzurePath all branch on path
 * length. Paths of five or more parts become drive-ID-based Azure paths: the group or site ID is
 * resolved first, then the drive ID by name. Group services, site services and resolved drive IDs
 * are cached per service key, unless services are injected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using GalrozaOne.Azure.Models;
using GalrozaOne.Azure.Services;
using GalrozaOne.Cache;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Localization;

namespace GalrozaOne.Azure.IO.FS9
{
    /// <summary>
    /// Sharepoint File system
    /// </summary>
    /// <seealso cref="OneDriveFileSystem9" />
    public class SharePointFileSystem9 : OneDriveFileSystem9
    {
        /// <summary>
        /// The supported protocols
        /// </summary>
        private readonly IEnumerable<string> _supportedProtocols = new[] { "sharepoint" };

        /// <summary>
        /// The group service
        /// </summary>
        private readonly IGroupService _groupService;
        /// <summary>
        /// The site service
        /// </summary>
        private readonly ISiteService _siteService;

        /// <summary>
        /// The group services
        /// </summary>
        private readonly ICache<ServiceKey, GroupGraphService> _groupServices = new MemoryCache<ServiceKey, GroupGraphService>(true);
        /// <summary>
        /// The site services
        /// </summary>
        private readonly ICache<ServiceKey, SiteGraphService> _siteServices = new MemoryCache<ServiceKey, SiteGraphService>(true);

        /// <summary>
        /// The drive IDs
        /// </summary>
        private ICache<(ServiceKey, string, string, string), string> _driveIDs =
            new MemoryCache<(ServiceKey, string, string, string), string>(true);

        /// <summary>
        /// Initializes a new instance of the <see cref="SharePointFileSystem9"/> class.
        /// </summary>
        public SharePointFileSystem9()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SharePointFileSystem9"/> class.
        /// </summary>
        /// <param name="driveService">The drive service.</param>
        /// <param name="groupService">The group service.</param>
        /// <param name="siteService">The site service.</param>
        public SharePointFileSystem9(IDriveService driveService, IGroupService groupService, ISiteService siteService)
            : base(driveService)
        {
            // When these are non-null, GroupService and SiteService return them for every key and
            // never create per-key services.
            _groupService = groupService;
            _siteService = siteService;
        }

        /// <summary>
        /// Gets the supported protocols.
        /// </summary>
        /// <value>
        /// The supported protocols.
        /// </value>
        public override IEnumerable<string> SupportedProtocols => _supportedProtocols;

        /// <summary>
        /// Gets the graph service.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <returns></returns>
        [DebuggerStepThrough]
        protected IGroupService GroupService(ServiceKey entry) => _groupService ?? _groupServices.Get(entry, GetGroupService);

        /// <summary>
        /// Gets the graph service.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <returns></returns>
        [DebuggerStepThrough]
        protected ISiteService SiteService(ServiceKey entry) => _siteService ?? _siteServices.Get(entry, GetSiteService);

        /// <summary>
        /// Gets the children.
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        /// <returns></returns>
        /// <exception cref="System.NotSupportedException"></exception>
        protected override IEnumerable<OneDriveEntry> GetChildren(EntryPath entryPath)
        {
            // Path length picks the listing level: length 2 lists the two fixed category folders,
            // 3 lists groups or sites, 4 lists the drives of one group or site, and anything
            // longer lists items inside a drive.
            switch (entryPath.Length)
            {
                // Paths shorter than two parts have no level to list here.
                case < 2:
                    throw Regular<NotSupportedException>(new NotSupportedException());
                case 2:
                    return GetAzureChildren3(entryPath);
                case 3:
                    return GetAzureChildren2(entryPath);
                case 4:
                    return GetAzureChildren4(entryPath);
                default:
                    return GetAzureChildren(entryPath);
            }
        }

        private IEnumerable<OneDriveEntry> GetAzureChildren2(EntryPath entryPath)
        {
            // Only "groups" and "sites" have contents at this level; any other third part yields
            // an empty listing rather than an error.
            return entryPath[2] switch
            {
                "groups" => GetAzureChildren2Groups(entryPath),
                "sites" => GetAzureChildren2Sites(entryPath),
                _ => Array.Empty<OneDriveEntry>(),
            };
        }

        private IEnumerable<OneDriveEntry> GetAzureChildren2Groups(EntryPath entryPath)
        {
            // Each group becomes a device-attributed entry whose Azure path carries the group ID,
            // as built in CreateGroupEntry.
            var groups = GroupService(entryPath).GetAllGroups();
            return groups.Select(g => CreateGroupEntry(entryPath, g));
        }

        private IEnumerable<OneDriveEntry> GetAzureChildren2Sites(EntryPath entryPath)
        {
            // GetSitesByName returns a name-keyed dictionary; only its values are listed, so entry
            // names come from each site's EntryName rather than from the keys.
            var sites = SiteService(entryPath).GetSitesByName();
            return sites.Values.Select(s => CreateSharePointEntry(entryPath, s));
        }

        /// <summary>
        /// Yields the two category folders without any service call, so listing this level never
        /// needs credentials.
        /// </summary>
        static IEnumerable<OneDriveEntry> GetAzureChildren3(EntryPath entryPath)
        {
            yield return CreateEntry(entryPath, "groups");
            yield return CreateEntry(entryPath, "sites");
        }

        private IEnumerable<OneDriveEntry> GetAzureChildren4(EntryPath entryPath)
        {
            // At length 4 this resolves to the typed root from GetTypedRootPath, which holds the
            // group or site ID that GetDrives needs.
            var azurePath = AsAzurePath(entryPath, false);
            var drives = DriveService(entryPath).GetDrives(azurePath);
            return drives.Select(CreateChild);

            OneDriveEntry CreateChild(Drive d)
            {
                // The child path has five parts, so ToAzurePath on it goes through GetDriveID and
                // looks the drive up by name via the drive ID cache.
                var p = entryPath / d.EntryName;
                return new OneDriveEntry(null, p, d.Attributes, null, 0, null, ToAzurePath(p), null, 1);
            }
        }

        private IEnumerable<OneDriveEntry> GetAzureChildren(EntryPath entryPath)
        {
            // The drive part of this resolved path is handed to every child, so their Azure paths
            // reuse the same drive without another lookup.
            var azurePath = AsAzurePath(entryPath, false);
            var driveItems = DriveService(azurePath).GetDriveItemChildren(azurePath);
            return driveItems.Select(driveItem => CreateEntry(entryPath, azurePath.DrivePart, driveItem));
        }

        /// <summary>
        /// Gets the display information.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="preferredIconSize">Size of the preferred icon.</param>
        /// <param name="identitySource">The identity source.</param>
        /// <param name="cultureInfos">The culture infos.</param>
        /// <returns></returns>
        public override EntryDisplayInformation GetDisplayInformation(AnyPath path, int preferredIconSize = 16, GalrozaOne.IO.FS9.Security.IdentitySource identitySource = null, IEnumerable<CultureInfo> cultureInfos = null)
        {
            // Only lengths 3 and 4 get SharePoint-specific display data; every other length,
            // including paths inside drives, goes to the base implementation.
            var parsedPath = TryParse(path);
            return parsedPath.Length switch
            {
                3 => GetSpecialFolderDisplayInformation(cultureInfos, parsedPath),
                4 => GetSpecialFileDisplayInformation(parsedPath),
                _ => base.GetDisplayInformation(path, preferredIconSize, identitySource, cultureInfos),
            };
        }

        /// <summary>
        /// Category folders show a localized name chosen from the requested cultures and a fixed
        /// PNG icon; any third part other than "groups" or "sites" throws NotSupportedException.
        /// </summary>
        private EntryDisplayInformation GetSpecialFolderDisplayInformation(IEnumerable<CultureInfo> cultureInfos, EntryPath entryPath) => entryPath[2] switch
        {
            "groups" => new EntryDisplayInformation(LocalizedResource.GetLocalizedString(() => AzureLocales.SharepointGroups, cultureInfos), GetPngIcon("folder-account-outline"), "image/png"),
            "sites" => new EntryDisplayInformation(LocalizedResource.GetLocalizedString(() => AzureLocales.SharepointSites, cultureInfos), GetPngIcon("folder-home-outline"), "image/png"),
            _ => throw new NotSupportedException("Resource type not supported"),
        };

        /// <summary>
        /// At length 4 the entry is one group or one site; groups get only an icon, while sites
        /// also get their display name.
        /// </summary>
        private EntryDisplayInformation GetSpecialFileDisplayInformation(EntryPath entryPath) => entryPath[2] switch
        {
            "groups" => GetGroupsDisplayInformation(),
            "sites" => GetSitesDisplayInformation(entryPath),
            _ => throw new NotSupportedException("Resource type not supported"),
        };

        /// <summary>
        /// Passes no display name, only the group icon.
        /// </summary>
        private EntryDisplayInformation GetGroupsDisplayInformation()
            => new EntryDisplayInformation(null, GetPngIcon("account-group"), "image/png");

        private EntryDisplayInformation GetSitesDisplayInformation(EntryPath entryPath)
        {
            // The last path part is looked up as a dictionary key; a name that is not found
            // returns null instead of throwing.
            var sites = SiteService(entryPath).GetSitesByName();
            if (sites.TryGetValue(entryPath.Name, out var site))
                return new EntryDisplayInformation(site.DisplayName, GetPngIcon("web"), "image/png");
            return null;
        }

        /// <summary>
        /// Sets the credentials.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        public override void SetCredentials(GalrozaOne.Security.Credentials.Universal.ICredentialsSet credentials)
        {
            // The cached per-key group and site services are dropped before the base call, so
            // later calls create new ones through GetGroupService and GetSiteService.
            _groupServices.Clear();
            _siteServices.Clear();
            base.SetCredentials(credentials);
        }

        /// <summary>
        /// Gets the drives entry path depth.
        /// </summary>
        /// <value>
        /// The drives entry path depth.
        /// </value>
        protected override int DrivesEntryPathDepth => 5;

        internal override AzureItemPath ToAzurePath(EntryPath entryPath)
        {
            // A null item ID means deeper paths are addressed by their parts alone.
            return GetAzurePath(entryPath, null);
        }

        /// <summary>
        /// Length 3 addresses only the category, length 4 the group or site by ID, and length 5 or
        /// more a drive by its resolved drive ID; lengths up to 2 throw because they have no drive
        /// root.
        /// </summary>
        private AzureItemPath GetAzurePath(EntryPath entryPath, string itemID) => entryPath.Length switch
        {
            <= 2 => throw Regular<InvalidOperationException>(new InvalidOperationException()),
            3 => GetRootPath(entryPath),
            4 => GetTypedRootPath(entryPath),
            _ => GetAnyDriveDefinedAzurePath(entryPath, itemID),
        };

        private AzureItemPath GetRootPath(EntryPath entryPath)
        {
            // The drive part holds just the category name, with no group or site ID.
            return new AzureItemPath(entryPath.Host, entryPath.Protocol, new DrivePart(entryPath[2], null, null), null);
        }

        private AzureItemPath GetTypedRootPath(EntryPath entryPath)
        {
            // Calls the group or site service to turn the name in part [3] into an ID.
            var (rootName, rootValue) = GetRootComponents(entryPath);
            return new AzureItemPath(entryPath.Host, entryPath.Protocol, new DrivePart(rootName, rootValue, null), null);
        }

        private AzureItemPath GetAnyDriveDefinedAzurePath(EntryPath entryPath, string itemID)
        {
            var driveId = GetDriveID(entryPath);
            // A drive name that matches no drive surfaces as a not-found entry rather than a null
            // path.
            if (driveId == null)
                throw new FileSystem9EntryNotFoundException("Can’t find drive", entryPath);
            var drivePart = new DirectDrivePart(driveId);
            return GetDefinedAzurePath(entryPath, drivePart, itemID);
        }

        private static AzureItemPath GetDefinedAzurePath(EntryPath entryPath, AzurePathDrivePart drivePart, string itemID)
        {
            // The first five parts, through the drive name, are already captured by the drive
            // part, so only the rest form the item path; e.g. parts [p0, p1, sites, Team,
            // Documents, Reports, q1.xlsx] give the item path [Reports, q1.xlsx].
            return new AzureItemPath(entryPath.Host, entryPath.Protocol, drivePart, new ItemPath(entryPath.Parts.Skip(5), itemID));
        }

        /// <summary>
        /// Gets the drive ID.
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        /// <returns></returns>
        protected override string GetDriveID(EntryPath entryPath)
        {
            // Resolving the root first means an unknown group or site gives a null root value,
            // which then becomes part of the cache key.
            var (rootName, rootValue) = GetRootComponents(entryPath);
            // Part [4] is the drive name, not an ID.
            var parentDriveID = entryPath[4];
            return GetCachedDriveID(entryPath, rootName, rootValue, parentDriveID);
        }

        private string GetCachedDriveID(ServiceKey serviceKey, string rootName, string rootValue, string parentDriveID)
        {
            // The key combines service key, category, group or site ID and drive name, so the same
            // drive name under different roots or credentials resolves separately; on a miss the
            // tuple overload of GetDriveID computes the value.
            return _driveIDs.Get((serviceKey, rootName, rootValue, parentDriveID), GetDriveID);
        }

        private string GetDriveID(ServiceKey driveService, string rootName, string rootValue, string driveName)
        {
            // Host and protocol are left null; only the drive part identifies whose drives are
            // listed.
            var drives = DriveService(driveService).GetDrives(
                new AzureItemPath(null, null, new DrivePart(rootName, rootValue, null), null));
            // SingleOrDefault gives null when no drive has that name and throws if more than one
            // does.
            var drive = drives.SingleOrDefault(d => d.EntryName == driveName);
            return drive?.Id;
        }

        /// <summary>
        /// Returns the category with the ID of the group or site named by part [3]; e.g. parts [p0,
        /// p1, sites, Team] give ("sites", Team's site ID), and any other category throws.
        /// </summary>
        private (string Name, string Value) GetRootComponents(EntryPath entryPath) => entryPath[2] switch
        {
            "groups" => new("groups", GetGroupId(entryPath)),
            "sites" => new("sites", GetSiteId(entryPath)),
            _ => throw new InvalidOperationException(),
        };

        private string GetGroupId(EntryPath entryPath)
        {
            var group = GroupService(entryPath).GetGroupByName(entryPath[3]);
            // Null when no group has that name.
            return group?.Id;
        }

        private string GetSiteId(EntryPath entryPath)
        {
            var site = SiteService(entryPath).GetSiteFromName(entryPath[3]);
            // Null when no site has that name.
            return site?.Id;
        }

        /// <summary>
        /// Length 3 loads the category entry from its parent listing, length 4 asks the group or
        /// site service directly, and every other length queries the drive item.
        /// </summary>
        internal override OneDriveEntry LoadEntry(EntryPath entryPath, AzureItemPath azurePath) => entryPath.Length switch
        {
            3 => GetRootEntry(entryPath),
            4 => GetTypedRootEntry(entryPath),
            _ => LoadDriveItemEntry(entryPath, azurePath),
        };

        private OneDriveEntry GetRootEntry(EntryPath entryPath) => TryLoadOneDriveEntryFromParent(entryPath);

        private OneDriveEntry GetTypedRootEntry(EntryPath entryPath)
        {
            return entryPath[2] switch
            {
                "groups" => GetGroupEntry(entryPath),
                "sites" => GetSiteEntry(entryPath),
                _ => throw new InvalidOperationException(),
            };
        }

        private OneDriveEntry GetSiteEntry(EntryPath entryPath)
        {
            // The entry is built against the parent because CreateSharePointEntry appends the
            // site's EntryName, so the resulting path ends with that name rather than the
            // requested one.
            var folder = entryPath.GetParent();
            var site = SiteService(entryPath).GetSiteFromName(entryPath.Name);
            return site == null ? null : CreateSharePointEntry(folder, site);
        }

        private OneDriveEntry GetGroupEntry(EntryPath entryPath)
        {
            // The group entry is built against the parent because CreateGroupEntry appends the
            // group's EntryName.
            var folder = entryPath.GetParent();
            var group = GroupService(entryPath).GetGroupByName(entryPath.Name);
            return group == null ? null : CreateGroupEntry(folder, group);
        }

        /// <summary>
        /// Category folder entries carry an Azure path with host and protocol but no drive part.
        /// </summary>
        private static OneDriveEntry CreateEntry(EntryPath entryPath, string name)
        {
            return new OneDriveEntry(null,
                                     entryPath / name,
                                     FileAttributes.Device,
                                     null,
                                     0, null,
                                     new AzureItemPath(entryPath.Host, entryPath.Protocol, null, null),
                                     null,
                                     1);
        }

        /// <summary>
        /// The drive part carries "groups" and the group ID, the same form GetTypedRootPath builds
        /// for a length-4 path.
        /// </summary>
        private static OneDriveEntry CreateGroupEntry(EntryPath entryPath, Group group)
        {
            return new OneDriveEntry(null,
                                     entryPath / group.EntryName,
                                     FileAttributes.Device,
                                     null,
                                     0, null,
                                     new AzureItemPath(entryPath.Host, entryPath.Protocol, new DrivePart("groups", group.Id, null), null),
                                     null,
                                     1);
        }

        /// <summary>
        /// The drive part carries "sites" and the site ID, the same form GetTypedRootPath builds
        /// for a length-4 path.
        /// </summary>
        private static OneDriveEntry CreateSharePointEntry(EntryPath entryPath, Site site)
        {
            return new OneDriveEntry(null,
                                     entryPath / site.EntryName,
                                     FileAttributes.Device,
                                     null,
                                     0, null,
                                     new AzureItemPath(entryPath.Host, entryPath.Protocol, new DrivePart("sites", site.Id, null), null),
                                     null,
                                     1);
        }

        /// <summary>
        /// Each child's Azure path combines the shared drive part with its own item ID and the
        /// parts after the drive name.
        /// </summary>
        private static OneDriveEntry CreateEntry(EntryPath entryPath, AzurePathDrivePart drivePart, DriveItem driveItem)
        {
            var p = entryPath / driveItem.Name;
            return new OneDriveEntry((object)entryPath as OneDriveEntry, p,
                                     driveItem.Attributes,
                                     driveItem.LastModifiedDateTime,
                                     driveItem.Size,
                                     driveItem.ID,
                                     GetDefinedAzurePath(p, drivePart, driveItem.ID),
                                     driveItem.Package?.PackageType,
                                     1);
        }

        internal override OneDriveEntry LoadDriveItemEntry(EntryPath entryPath, AzureItemPath azurePath)
        {
            var driveItem = DriveService(azurePath).TryGetDriveItem(azurePath);
            // A missing item yields a null entry rather than an exception.
            if (driveItem == null)
                return null;
            // Rebuilds the Azure path with the item's ID so the entry is addressed by ID as well
            // as by parts; this goes through GetAzurePath again, resolving the drive ID through
            // its cache.
            azurePath = GetAzurePath(entryPath, driveItem.ID);
            return new OneDriveEntry(null, entryPath, driveItem.Attributes,
                                     driveItem.LastModifiedDateTime,
                                     driveItem.Size, driveItem.ID, azurePath,
                                     driveItem.Package?.PackageType,
                                     1);
        }

        /// <summary>
        /// Gets the group service.
        /// </summary>
        /// <param name="serviceKey">The service key.</param>
        /// <returns></returns>
        private GroupGraphService GetGroupService(ServiceKey serviceKey)
        {
            // Called by the group service cache on a miss, building the service from the base
            // class client for that key.
            return new GroupGraphService(GetClient(serviceKey));
        }

        /// <summary>
        /// Gets the site service.
        /// </summary>
        /// <param name="serviceKey">The service key.</param>
        /// <returns></returns>
        private SiteGraphService GetSiteService(ServiceKey serviceKey)
        {
            // Called by the site service cache on a miss, building the service from the base class
            // client for that key.
            return new SiteGraphService(GetClient(serviceKey));
        }

        /// <summary>
        /// Gives the drive ID cache a single-argument factory by unpacking the tuple key into the
        /// four-argument lookup.
        /// </summary>
        private string GetDriveID((ServiceKey, string, string, string) key)
        {
            var (serviceKey, rootName, rootValue, parentDriveID) = key;
            return GetDriveID(serviceKey, rootName, rootValue, parentDriveID);
        }
    }
}
