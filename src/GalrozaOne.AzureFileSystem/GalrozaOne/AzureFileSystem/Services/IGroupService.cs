using GalrozaOne.AzureFileSystem.Models;
using System.Collections.Generic;

namespace GalrozaOne.AzureFileSystem.Services
{
    /// <summary>
    /// Service to access groups information
    /// </summary>
    public interface IGroupService
    {
        /// <summary>
        /// Gets all groups.
        /// </summary>
        /// <returns></returns>
        IEnumerable<Group> GetAllGroups();

        /// <summary>
        /// Gets the group by name.
        /// </summary>
        /// <returns></returns>
        Group GetGroupByName(string name);
    }
}
