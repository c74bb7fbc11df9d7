using GalrozaOne.AzureFileSystem.Models;
using GalrozaOne.IO.FS9;
using System.Collections.Generic;

namespace GalrozaOne.AzureFileSystem.Services
{
    /// <summary>
    /// Reads sites: the root site for an entry, all sites, sites keyed by name, and the sub-sites
    /// of a path.
    /// </summary>
    public interface ISiteService
    {
        /// <summary>
        /// Gets the specified site information.
        /// </summary>
        /// <returns></returns>
        Site GetRootSite(EntryPath entry);

        /// <summary>
        /// Gets all sites.
        /// </summary>
        /// <returns></returns>
        IEnumerable<Site> GetAllSites();

        /// <summary>
        /// Gets all site names.
        /// </summary>
        /// <returns></returns>
        IDictionary<string, Site> GetSitesByName();

        /// <summary>
        /// Gets the site from its name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        Site GetSiteFromName(string name);

        /// <summary>
        /// Gets sub-sites.
        /// </summary>
        /// <returns></returns>
        IEnumerable<Site> GetSubSites(IAzurePath azurePath);
    }
}
