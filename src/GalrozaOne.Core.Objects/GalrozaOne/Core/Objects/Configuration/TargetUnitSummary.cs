using GalrozaOne.IO.FS9;
using System.Runtime.Serialization;

namespace GalrozaOne.Core.Objects.Configuration
{
    /// <summary>
    /// Target unit summary
    /// </summary>
    [DataContract(Name = "TargetUnitSummary")]
    public class TargetUnitSummary
    {
        /// <summary>
        /// Passing only path and label gives a unit with no limit, no random delay and every volume
        /// action off.
        /// </summary>
        public TargetUnitSummary(EntryPath path, string displayLabel, long? limit = null, int? randomDelay = null, bool relockVolume = false, bool unmountVolume = false, bool acl = false)
        {
            Path = path;
            // Null means unset and is stored as null, not turned into zero.
            Limit = limit;
            // RandomDelay is init-only, so it can only be set here or in an object initializer,
            // while the other options stay settable afterwards.
            RandomDelay = randomDelay;
            RelockVolume = relockVolume;
            UnmountVolume = unmountVolume;
            Acl = acl;
            // Stored as given, with no null or empty check.
            DisplayLabel = displayLabel;
        }

        /// <summary>
        /// Gets or sets the path.
        /// </summary>
        /// <value>The path.</value>
        [DataMember(Name = "Path")]
        public EntryPath Path { get; set; }

        /// <summary>
        /// Gets or sets the limit.
        /// </summary>
        /// <value>The limit.</value>
        [DataMember(Name = "Limit")]
        public long? Limit { get; set; }

        /// <summary>
        /// Gets or sets the random delay.
        /// </summary>
        /// <value>The random delay.</value>
        [DataMember(Name = "RandomDelay")]
        public int? RandomDelay { get; init; }

        /// <summary>
        /// Gets or sets a value indicating whether to relock volume when done.
        /// </summary>
        /// <value><c>true</c> if to relock volume when done; otherwise, <c>false</c>.</value>
        [DataMember(Name = "RelockVolume")]
        public bool RelockVolume { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to unmount volume when done.
        /// </summary>
        /// <value><c>true</c> if to unmount volume when done; otherwise, <c>false</c>.</value>
        [DataMember(Name = "UnmountVolume")]
        public bool UnmountVolume { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to send ACL audit info.
        /// </summary>
        /// <value><c>true</c> if to send ACL; otherwise, <c>false</c>.</value>
        [DataMember(Name = "Acl")]
        public bool Acl { get; set; }

        /// <summary>
        /// Gets or sets the display label.
        /// </summary>
        /// <value>The display label.</value>
        [DataMember(Name = "DisplayLabel")]
        public string DisplayLabel { get; set; }
    }
}
