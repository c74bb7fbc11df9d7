/*
 * Reads user and organization details through the inherited Graph client. The full user list is
 * queried once and cached, while single users and the organization are fetched on every call.
 */
using System.Collections.Generic;
using System.Linq;
using GalrozaOne.AzureFileSystem.Http;
using GalrozaOne.AzureFileSystem.Models;
using GalrozaOne.IO.FS9;
using GalrozaOne.Utility;

namespace GalrozaOne.AzureFileSystem.Services;

/// <summary>
/// Graph services (users...)
/// </summary>
public class UserGraphService : GraphService, IUserService
{
    /// <summary>
    /// Initializes a new instance of the <see cref="UserGraphService" /> class.
    /// </summary>
    /// <param name="client">The client.</param>
    public UserGraphService(AzureHttpClient client)
        : base(client)
    {
    }

    /// <summary>
    /// Null until the first GetUsers call.
    /// </summary>
    IReadOnlyCollection<User>? users;

    public User GetUserInformation(string userId, EntryPath path)
    {
        var (responseMessage, user) = Client.Get<User>($"users/{userId}");
        CheckError(responseMessage);
        return user;
    }

    public IEnumerable<User> GetUsers()
    {
        // Later calls return the same collection, so users added after the first call are not
        // listed by this instance.
        return users ??= GetUsersInternal();
    }

    IReadOnlyCollection<User> GetUsersInternal()
    {
        return QueryValues<User>("users").Read();
    }

    public Organization GetOrganization(string tenantId)
    {
        var (responseMessage, responseContent) = Client.Get<GetValuesResponseMessage<Organization>>("organization");
        CheckError(responseMessage);
        // The organization listing comes back as a values response, and only its first entry is
        // used; an empty list makes First throw.
        return responseContent.Value.First();
    }
}
