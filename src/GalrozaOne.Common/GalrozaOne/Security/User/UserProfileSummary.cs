using System;
using System.Diagnostics;
using GalrozaOne.IO.FS9;
using GalrozaOne.Information.Platform;

namespace GalrozaOne.Security.User
{
    /// <summary>
    /// A plain simple user profile
    /// </summary>
    [Serializable]
    [DebuggerDisplay("UserProfile {Name} (flags: {Flags})")]
    public class UserProfileSummary
    {
        /// <summary>
        /// The fields are readonly and only ever assigned in the constructors, so an instance never
        /// changes after it is built and can be shared freely.
        /// </summary>
        private readonly string _name;
        private readonly EntryPath _profileDirectory;
        private readonly UserProfileFlags _flags;
        private readonly string _uid;
        private readonly string _mountKey;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserProfileSummary"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="profileDirectory">The profile directory.</param>
        /// <param name="uid">The UID.</param>
        /// <param name="mountKey">The mount key.</param>
        /// <param name="flags">The flags.</param>
        public UserProfileSummary(string name, EntryPath profileDirectory, string uid, string mountKey, UserProfileFlags flags)
        {
            _name = name;
            _profileDirectory = profileDirectory;
            _uid = uid;
            _mountKey = mountKey;
            _flags = flags;
        }

        /// <summary>
        /// Protected copy constructor
        /// </summary>
        protected UserProfileSummary(UserProfileSummary profileSummary)
        {
            // Copies through the public getters rather than the fields, so a derived source object
            // is read the same way any caller would see it.
            _name = profileSummary.Name;
            _profileDirectory = profileSummary.ProfileDirectory;
            _uid = profileSummary.UID;
            _mountKey = profileSummary.MountKey;
            _flags = profileSummary.Flags;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get { return _name; } }

        /// <summary>
        /// Gets the profile directory.
        /// </summary>
        /// <value>
        /// The profile directory.
        /// </value>
        public EntryPath ProfileDirectory { get { return _profileDirectory; } }

        /// <summary>
        /// Gets the flags.
        /// </summary>
        /// <value>
        /// The flags.
        /// </value>
        public UserProfileFlags Flags { get { return _flags; } }

        /// <summary>
        /// Gets the UID.
        /// </summary>
        /// <value>
        /// The UID.
        /// </value>
        public string UID { get { return _uid; } }

        /// <summary>
        /// Gets a key that represents the FS mount.
        /// To unmount / mount FS, tell FSMounter with this Key
        /// It is the username, in Windows, in Unix.
        /// </summary>
        public string MountKey { get { return _mountKey; } }

        /// <summary>
        /// Gets the detailed profile, including home directories.
        /// </summary>
        public UserProfileDetails GetDetails()
        {
            // Resolves the platform-specific profile implementation on each call; nothing is
            // cached here, so each call goes back to the platform.
            return PlatformProvider.GetImplementation<IUserProfile>().GetProfileDetails(this);
        }
    }
}
