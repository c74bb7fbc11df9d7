using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Azure.Models;
using GalrozaOne.IO.FS9;

namespace GalrozaOne.Azure.Services;

/// <summary>
/// The interface for all SharePoint Services.
/// </summary>
/// <seealso cref="GalrozaOne.Azure.Services.IUserService" />
public interface ISiteService
{
    /// <summary>
    /// Gets the root site.
    /// </summary>
    /// <returns>The search root site.</returns>
    Site GetRootSite(EntryPath entry);

    /// <summary>
    /// Gets all sites.
    /// </summary>
    /// <returns>An enumerable collection of SharePoint Sites.</returns>
    IEnumerable<Site> GetAllSites();

    /// <summary>
    /// Gets all sites by name.
    /// </summary>
    /// <returns>All sites by name.</returns>
    IDictionary<string, Site> GetSitesByName();

    /// <summary>
    /// Gets a site, its sub sites and drive from a name.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns>An enumerable collection of all the sites.</returns>
    Site GetSiteFromName(string name);

    /// <summary>
    /// Gets sub-sites under a site.
    /// </summary>
    /// <param name="azurePath">The azure path.</param>
    /// <returns>Sub sites.</returns>
    IEnumerable<Site> GetSubSites(IAzurePath azurePath);
}
