using System.Collections.Generic;
using System.Linq;
using GalrozaOne.AzureFileSystem.Http;
using GalrozaOne.AzureFileSystem.Models;
using GalrozaOne.Utility;

namespace GalrozaOne.AzureFileSystem.Services
{
    /// <summary>
    /// Service that interact with groups
    /// </summary>
    public class GroupGraphService : GraphService, IGroupService
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GroupGraphService" /> class.
        /// </summary>
        /// <param name="client">The client.</param>
        public GroupGraphService(AzureHttpClient client)
            : base(client)
        {
        }

        /// <summary>
        /// Gets all groups.
        /// </summary>
        /// <returns>
        /// All groups.
        /// </returns>
        public IEnumerable<Group> GetAllGroups() => _allGroups ??= ReadAllGroups();

        /// <summary>
        /// Filled on first use by GetAllGroups and never refreshed, so groups created later are not
        /// seen; concurrent first calls may each read the full list.
        /// </summary>
        IReadOnlyCollection<Group> _allGroups;

        /// <summary>
        /// Reads all groups.
        /// </summary>
        /// <returns></returns>
        private IReadOnlyCollection<Group> ReadAllGroups()
            => QueryValues<Group>("groups").Read().ToArray();

        /// <summary>
        /// Gets the group by its name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public Group GetGroupByName(string name)
            => GetAllGroups().FirstOrDefault(group => group.EntryName == name);
    }
}
