using System.Collections.Generic;
using GalrozaOne.Azure.Models;

namespace GalrozaOne.Azure.Services;

/// <summary>
/// The interface for all Azure Active Directory Services as described by https://learn.microsoft.com/en-us/graph/api/resources/groups-concept-overview?view=graph-rest-1.0#supported-azure-ad-services.
/// This mirrors the ISiteService.
/// </summary>
/// <seealso cref="GalrozaOne.Azure.Services.ISiteService" />
public interface IGroupService
{
    /// <summary>
    /// Gets all groups.
    /// </summary>
    /// <returns>An enumerable collection of Groups.</returns>
    IEnumerable<Group> GetAllGroups();

    /// <summary>
    /// Gets the group from a name.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns>The group.</returns>
    Group GetGroupByName(string name);
}
