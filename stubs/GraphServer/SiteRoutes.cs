// Stand-in for the SharePoint site routes of Microsoft Graph v1.0 that the Azure FS9 plug-in calls (SiteGraphService,
// and DriveGraphService on a site's document libraries), answered from a folder on disk: <sites>/<site>/<library>/…
// is that site's document library (its subfolders and files are the library's drive items, served by the drive item
// routes of Program.cs).
using System.Net;
using System.Text.Json.Nodes;

namespace GalrozaOne.Stubs.GraphServer;

internal sealed partial class GraphServer
{
    private const string SiteDrivePrefix = "site:";

    /// <summary>
    /// The folder of the sites (given by --sites), or null when the stand-in serves none.
    /// </summary>
    public string? SitesRoot { get; init; }

    private void SiteRoute(HttpListenerRequest request, HttpListenerResponse response, string[] rest)
    {
        // sites (and sites?search=…), sites/{id}, sites/{id}/drives, sites/{id}/sites
        if (rest.Length == 0)
        {
            List(request, response, Sites().Select(SiteJson));
            return;
        }
        var site = SiteOf(rest[0]);
        switch (rest.Length > 1 ? rest[1] : null)
        {
            case null:
                Json(response, HttpStatusCode.OK, SiteJson(site));
                return;
            case "drives":
                List(request, response, Directory.GetDirectories(SitePath(site)).Order(StringComparer.Ordinal)
                    .Select(library => LibraryJson(site, Path.GetFileName(library))));
                return;
            case "sites":
                // the stand-in's sites have no sub-sites
                List(request, response, []);
                return;
        }
        Error(response, HttpStatusCode.NotFound, "invalidRequest", "Unknown route");
    }

    /// <summary>
    /// The drive that a drives/{id} route names: a site's library, or else a user's drive.
    /// </summary>
    private string DriveOf(string id)
    {
        var key = Decode(id);
        if (key.StartsWith(SiteDrivePrefix) && key.Split(':') is [_, var site, var library] && Safe(site) && Safe(library)
            && Directory.Exists(Path.Combine(SitePath(site), library)))
            return key;
        return UserOf(id);
    }

    /// <summary>
    /// The folder of a drive: a site's library, or a user's drive.
    /// </summary>
    private string DriveRoot(string drive)
        => drive.StartsWith(SiteDrivePrefix) && drive.Split(':') is [_, var site, var library]
            ? Path.Combine(SitePath(site), library)
            : Path.Combine(dataRoot, drive);

    private IEnumerable<string> Sites()
        => SitesRoot is null ? [] : Directory.GetDirectories(SitesRoot).Select(Path.GetFileName).Order(StringComparer.Ordinal)!;

    private string SiteOf(string id)
    {
        var site = Decode(id);
        if (site.StartsWith(SiteDrivePrefix) && site[SiteDrivePrefix.Length..] is var name && Safe(name) && Directory.Exists(SitePath(name)))
            return name;
        throw new KeyNotFoundException($"Site {id}");
    }

    private string SitePath(string site) => Path.Combine(SitesRoot ?? throw new DirectoryNotFoundException("No sites folder given"), site);

    private JsonObject SiteJson(string site) => new()
    {
        ["id"] = Id(SiteDrivePrefix + site),
        ["name"] = site,
        ["displayName"] = site,
        ["webUrl"] = $"https://contoso.test/sites/{Uri.EscapeDataString(site)}",
    };

    private JsonObject LibraryJson(string site, string library) => new()
    {
        ["id"] = Id($"{SiteDrivePrefix}{site}:{library}"),
        ["name"] = library,
        ["driveType"] = "documentLibrary",
    };
}
