using GalrozaOne.AzureFileSystem.Models;
using GalrozaOne.IO.FS9;
using System.Collections.Generic;

namespace GalrozaOne.AzureFileSystem.Services
{
    /// <summary>
    /// Service to access users information
    /// </summary>
    public interface IUserService
    {
        /// <summary>
        /// Gets the user information.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <returns></returns>
        User GetUserInformation(string userId, EntryPath path);

        /// <summary>
        /// Gets all users.
        /// </summary>
        /// <returns></returns>
        IEnumerable<User> GetUsers();

        /// <summary>
        /// Gets an organization by ID.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <returns></returns>
        Organization GetOrganization(string tenantId);
    }
}
