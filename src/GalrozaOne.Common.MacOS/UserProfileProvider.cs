using System.Collections.Generic;
using GalrozaOne.Diagnostic.Arguments;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.Process;
using GalrozaOne.Log;
using GalrozaOne.MacOs.Foundation;
using GalrozaOne.MacOs.Utility;
using GalrozaOne.Security.User;
using GalrozaOne.Utility;
using JetBrains.Annotations;
using Mono.Unix.Native;
using System;
using System.Linq;
using System.Security.AccessControl;
using GalrozaOne.MacOs;
using System.Runtime.InteropServices;

[UsedImplicitly]
sealed class UserProfileProvider : IUserProfile
{
    private UserProfileSummary _userProfileSummary;

    /// <summary>
    /// Gets currently logged on user account
    /// </summary>
    /// <returns>User account</returns>
    public UserProfileSummary CurrentUser
    {
        get
        {
            if (_userProfileSummary == null)
            {
                var uid = (uint)Syscall.getuid();
                var uidText = uid.ToString(System.Globalization.CultureInfo.InvariantCulture);
                _userProfileSummary = GetAll().SingleOrDefault(profile => profile.UID == uidText);
            }

            return _userProfileSummary;
        }
    }

    /// <summary>
    /// Gets a value indicating whether currently we're elevated.
    /// Running a process with this information also results in no children be elevated.
    /// </summary>
    public bool IsElevated
        => Syscall.getuid() == 0;

    /// <summary>
    /// Gets all the user accounts.
    /// </summary>
    /// <returns></returns>
    public IEnumerable<UserProfileSummary> GetAll()
        => GetAllUserProfile()
            .Select(GetUserProfileSummary)
            .WhereNonNull();

    /// <summary>
    /// Gets an existing sub-directory.
    /// </summary>
    /// <param name="directory">The host directory</param>
    /// <param name="name">The sub-directory name</param>
    /// <returns>
    /// Sub directory, or null.
    /// </returns>
    static EntryPath GetSpecialPath(EntryPath directory, string name)
        => GetSpecialFolder(directory / name);

    /// <summary>
    /// Gets the special directory, if it exists.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>The path, or null when it does not exist</returns>
    static EntryPath GetSpecialFolder(EntryPath path)
    {
        if (!UnifiedFileSystem9.Local.Exists(path))
            return null;
        return path;
    }
    
    /// <inheritdoc />
    UserProfileDetails IUserProfile.GetProfileDetails(UserProfileSummary profile)
    {
        var profileDirectory = profile?.ProfileDirectory;
        if (profileDirectory == null)
            return null;

        return new UserProfileDetails(profile,
            GetSpecialPath(profileDirectory, "Documents") ?? GetSpecialPath(profileDirectory, "documents"),
            GetSpecialPath(profileDirectory, "Desktop") ?? GetSpecialPath(profileDirectory, "desktop"),
            GetSpecialPath(profileDirectory, "Pictures") ?? GetSpecialPath(profileDirectory, "pictures"));
    }
    

    /// <summary>
    /// Gets all user profiles (parses "dscl . -list /Users UniqueID")
    /// </summary>
    /// <returns>User profiles</returns>
    static IEnumerable<(string login, string uid)> GetAllUserProfile()
    {
        string output;
        
        (int rc, output) = ProcessUtility.Run("dscl", (CommandLineArguments)". -list /Users UniqueID");
        if (output == null)
        {
            Log9.WriteDebug($"dscl returned {rc}");
            yield break;
        }

        IEnumerable<string> lines = output.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries)
            .Where(s => !s.StartsWith("_"));
        foreach (var line in lines)
        {
            var split = line.Split(" ", StringSplitOptions.RemoveEmptyEntries);
            if (split.Length != 2)
                continue;
            yield return (login: split[0], uid: split[1]);
        }
    }

    /// <summary>
    /// Gets the details of a specified login account
    /// </summary>
    /// <param name="p">The login name and user ID.</param>
    /// <returns>Details of account</returns>
    static UserProfileSummary GetUserProfileSummary((string login, string uid) p)
    {
        var homeUrl = NSFileManager.DefaultManager().HomeDirectoryForUser(p.login);
        var path = homeUrl.ToEntryPath();
        Log9.WriteDebug($"Home directory for user {p.login} is {path} (parsed from {homeUrl.AbsoluteString()})?");

        var fallbackPath = EntryPath.Absolute("Users", p.login);

        var homePath = GetSpecialFolder(path) ?? GetSpecialFolder(fallbackPath);
        if (homePath == null)
        {
            Log9.WriteWarning($"Got no home directory for {p.login} ({fallbackPath} does not exist either)");
            return null;
        }
            
        var flags = default(UserProfileFlags);
        var uidNumber = long.Parse(p.uid);
        // user IDs below 500 are system users
        if (uidNumber < 500)
            flags |= UserProfileFlags.System;
        if (uidNumber <= 3)
            flags |= UserProfileFlags.WellKnown;

        return new(p.login, homePath, p.uid, p.uid, flags);
    }
    
    /// <summary>
    /// Gets all groups
    /// </summary>
    /// <returns>All groups</returns>
    public IEnumerable<UserGroup> GetAllGroups()
    {
        string output;

        (int rc, output) = ProcessUtility.Run("dscl", (CommandLineArguments)". -list /Groups PrimaryGroupID");
        if (output == null)
        {
            Log9.WriteDebug($"dscl returned {rc}");
            yield break;
        }

        IEnumerable<string> lines = output.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries)
            .Where(s => !s.StartsWith("_"));
        foreach (var line in lines)
        {
            var split = line.Split(" ", StringSplitOptions.RemoveEmptyEntries);
            if (split.Length != 2)
                continue;
            yield return new(int.Parse(split[1]), split[0]);
        }
    }
}
