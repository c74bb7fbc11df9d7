/*
 * Lists Linux users and groups by reading /etc/passwd and /etc/group line by line, and finds the
 * standard folders in a home directory. CurrentUser matches the process uid from getuid against
 * the UID strings that GetAll produces, then caches the match. Both enumerations are lazy: each
 * file opens when iteration starts and closes when it ends or is disposed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using GalrozaOne.IO.FS9;
using GalrozaOne.Security.User;

/// <summary>
/// User profile implementation for Linux
/// </summary>
internal sealed class UserProfileProvider : IUserProfile
{
    private UserProfileSummary _currentUser;

    public UserProfileSummary CurrentUser
    {
        get
        {
            if (_currentUser is null)
            {
                var uid = Mono.Unix.Native.Syscall.getuid().ToString(CultureInfo.InvariantCulture);
                // SingleOrDefault gives null if no line has this uid and throws if two lines share
                // it. A null result is not cached, so /etc/passwd is read again on the next
                // access.
                _currentUser = GetAll().SingleOrDefault(u => u.UID == uid);
            }
            return _currentUser;
        }
    }

    public bool IsElevated => Mono.Unix.Native.Syscall.getuid() == 0;

    public IEnumerable<UserProfileSummary> GetAll()
    {
        using (var streamReader = File.OpenText("/etc/passwd"))
            while (true)
            {
                var passwdEntry = streamReader.ReadLine();
                if (passwdEntry == null)
                    break;
                // Comment lines starting with "#" are skipped.
                if (passwdEntry.StartsWith("#"))
                    continue;
                var passwdParts = passwdEntry.Split(':');
                var username = passwdParts[0];
                // The passwd fields are name:password:uid:gid:gecos:home:shell, so index 2 is the
                // uid and index 5 is the home directory. An empty or short line, or a non-numeric
                // uid, throws.
                var uid = int.Parse(passwdParts[2]);
                var profileDirectory = EntryPath.FromUnix(passwdParts[5]);
                var uidString = uid.ToString(CultureInfo.InvariantCulture);
                var flags = UserProfileFlags.None;
                // For example, uid 1000 counts as a normal user, while 999 or 65534 (at least
                // 32767) is flagged System.
                if (uid < 1000 || uid >= Int16.MaxValue)
                    flags |= UserProfileFlags.System;
                // Uids 0 to 3 also get Administrator, and they are System as well because they are
                // below 1000.
                if (uid <= 3)
                    flags |= UserProfileFlags.Administrator;
                yield return new UserProfileSummary(username, profileDirectory, uidString, uidString, flags);
            }
    }

    private static EntryPath GetKnownPath(EntryPath profileDirectory, string subPath)
    {
        var final = profileDirectory/subPath;
        // This returns null when the path is missing or not readable, so the caller's ?? moves on
        // to the next spelling.
        return UnifiedFileSystem9.Local.Exists(final, EntryAccess.Read, null, null) ? final : null;
    }

    UserProfileDetails IUserProfile.GetProfileDetails(UserProfileSummary profile)
    {
        var profileDirectory = profile.ProfileDirectory;
        // The lowercase folder name is tried first, then the capitalized one. If neither exists,
        // that folder is null.
        return new UserProfileDetails(profile,
            GetKnownPath(profileDirectory, "documents") ?? GetKnownPath(profileDirectory, "Documents"),
            GetKnownPath(profileDirectory, "desktop") ?? GetKnownPath(profileDirectory, "Desktop"),
            GetKnownPath(profileDirectory, "pictures") ?? GetKnownPath(profileDirectory, "Pictures")
        );
    }

    public IEnumerable<UserGroup> GetAllGroups()
    {
        using (var streamReader = File.OpenText("/etc/group"))
            while (true)
            {
                var groupEntry = streamReader.ReadLine();
                if (groupEntry == null)
                    break;
                if (groupEntry.StartsWith("#"))
                    continue;
                var groupParts = groupEntry.Split(':');
                var name = groupParts[0];
                // The gid is at index 2 of name:password:gid:members, and a line that cannot be
                // parsed throws.
                var gid = int.Parse(groupParts[2]);
                yield return new UserGroup(gid, name);
            }
    }
}
