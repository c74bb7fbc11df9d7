/*
 * Lists and looks up SharePoint sites through the Graph client inherited from GraphService. The
 * full list merges the plain "sites" listing with a wildcard search. It is keyed by entry name and
 * cached on first use, and name lookups read from that cache. The root site and sub-sites are
 * queried afresh on every call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using GalrozaOne.AzureFileSystem.Http;
using GalrozaOne.AzureFileSystem.Models;
using GalrozaOne.IO.FS9;
using GalrozaOne.Utility;

namespace GalrozaOne.AzureFileSystem.Services;

/// <summary>
/// Graph services (sites...)
/// </summary>
public class SiteGraphService : GraphService, ISiteService
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SiteGraphService" /> class.
    /// </summary>
    /// <param name="client">The client.</param>
    public SiteGraphService(AzureHttpClient client)
        : base(client)
    {
    }

    /// <summary>
    /// Null until the first GetSitesByName call, then kept for the life of this instance, so sites
    /// created later are not seen here.
    /// </summary>
    IDictionary<string, Site>? sitesByName;

    public Site GetRootSite(EntryPath entry)
    {
        var (responseMessage, site) = Client.Get<Site>("sites/root");
        CheckError(responseMessage);
        return site;
    }

    public IEnumerable<Site> GetAllSites()
    {
        return GetSitesByName().Values;
    }

    public IDictionary<string, Site> GetSitesByName()
    {
        // Keyed by EntryName, not by Id, so the cache answers lookups by display name.
        return sitesByName ??= GetAllSitesByNameInternal().ToSafeDictionary(o => o.EntryName);
    }

    IReadOnlyCollection<Site> GetAllSitesByNameInternal()
    {
        // The safe dictionary keeps each id once if the listing returns the same id twice.
        var sites = QueryValues<Site>("sites").ToSafeDictionary(o => o.Id);
        var searchSites = GetSearchAllSites(sites);
        var allSites = sites.Values.Concat(searchSites.Values);
        // Re-keying the combined list by Id collapses a site returned by both the listing and the
        // search into one entry.
        sites = allSites.ToSafeDictionary(o => o.Id);
        return sites.Values;
    }

    Dictionary<string, Site> GetSearchAllSites(Dictionary<string, Site> sites)
    {
        // Any failure of the search query yields an empty result, so the plain listing alone still
        // makes up the site list.
        try
        {
            return QueryValues<Site>("sites?search=*.*").ToSafeDictionary(site => site.Id);
        }
        catch
        {
            return new Dictionary<string, Site>();
        }
    }

    public Site GetSiteFromName(string name)
    {
        var sites = GetAllSites();
        // Returns null when no cached site has exactly this entry name.
        return sites.FirstOrDefault(o => o.EntryName == name);
    }

    public IEnumerable<Site> GetSubSites(IAzurePath azurePath)
    {
        // The sub-site listing is addressed under the given path's resource path using the "sites"
        // spec.
        var subSitesPath = azurePath.GetResourcePath("sites");
        return QueryValues<Site>(subSitesPath).Read();
    }
}
