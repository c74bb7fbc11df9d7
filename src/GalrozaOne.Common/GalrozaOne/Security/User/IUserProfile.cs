using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Timers;
using GalrozaOne.Information.Platform;
using Timer = System.Timers.Timer;

// ReSharper disable once StringLiteralTypo
namespace GalrozaOne.Security.User;

/// <summary>
///     Panel to get user list
/// </summary>
[PlatformImplementation]
public interface IUserProfile
{
    /// <summary>
    ///     Gets the current user profile.
    /// </summary>
    /// <value>The current user.</value>
    UserProfileSummary CurrentUser { get; }

    /// <summary>
    ///     Gets a value indicating whether this user profile is elevated (e.g. Administrators group on Windows).
    /// </summary>
    /// <value><c>true</c> if elevated; otherwise, <c>false</c>.</value>
    bool IsElevated { get; }

    /// <summary>
    ///     Gets all the profiles.
    /// </summary>
    /// <returns></returns>
    IEnumerable<UserProfileSummary> GetAll();

    /// <summary>
    ///     Gets the profile details.
    /// </summary>
    /// <param name="profileSummary">The profile summary.</param>
    /// <returns></returns>
    UserProfileDetails GetProfileDetails(UserProfileSummary profileSummary);

    /// <summary>
    /// Gets all available groups
    /// </summary>
    /// <returns>Groups</returns>
    IEnumerable<UserGroup> GetAllGroups();
}

/// <summary>
///     Flags describing a user profile.
/// </summary>
[Flags]
public enum UserProfileFlags
{
    /// <summary>
    ///     No flag.
    /// </summary>
    None = 0,

    /// <summary>
    ///     The profile is roaming.
    /// </summary>
    Roaming = 1,

    /// <summary>
    ///     The profile is well-known (e.g. LOCAL SYSTEM)
    /// </summary>
    WellKnown = 2,

    /// <summary>
    ///     The profile is a system account.
    /// </summary>
    System = 4,

    /// <summary>
    ///     The profile is an administrator account.
    /// </summary>
    Administrator = 8
}
