using GalrozaOne.Information.Platform;

namespace GalrozaOne.Security.User;

/// <summary>
/// User profile (resolver)
/// </summary>
public static class UserProfile
{
    /// <summary>
    /// Gets the current user.
    /// </summary>
    /// <value>The current user.</value>
    public static UserProfileSummary Current => PlatformProvider.GetImplementation<IUserProfile>().CurrentUser;

    /// <summary>
    /// Gets a value indicating whether this instance is elevated.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is elevated; otherwise, <c>false</c>.
    /// </value>
    public static bool IsElevated => PlatformProvider.GetImplementation<IUserProfile>().IsElevated;

    /// <summary>
    /// Gets all.
    /// </summary>
    /// <returns></returns>
    public static IEnumerable<UserProfileSummary> GetAll() => PlatformProvider.GetImplementation<IUserProfile>().GetAll();

    /// <summary>
    /// Gets all groups.
    /// </summary>
    /// <returns></returns>
    public static IEnumerable<UserGroup> GetAllGroups() => PlatformProvider.GetImplementation<IUserProfile>().GetAllGroups();
}
