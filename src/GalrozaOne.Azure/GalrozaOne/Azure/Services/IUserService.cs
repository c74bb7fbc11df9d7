using System.Collections.Generic;
using GalrozaOne.Azure.Models;
using GalrozaOne.IO.FS9;

namespace GalrozaOne.Azure.Services;

/// <summary>
/// The interface for all user services.
/// </summary>
/// <seealso cref="GalrozaOne.Azure.Services.ISiteService" />
public interface IUserService
{
    /// <summary>
    /// Gets details about a user.
    /// </summary>
    /// <param name="userId">The user identifier.</param>
    /// <param name="path">The entry path.</param>
    /// <returns>The user.</returns>
    User GetUserInformation(string userId, EntryPath path);

    /// <summary>
    /// Gets all users.
    /// </summary>
    /// <returns>An enumerable collection of Users.</returns>
    IEnumerable<User> GetUsers();

    /// <summary>
    /// Gets details of the organization.
    /// </summary>
    /// <param name="tenantId">The tenant identifier.</param>
    /// <returns>An <see cref="Organization"/></returns>
    Organization GetOrganization(string tenantId);
}
