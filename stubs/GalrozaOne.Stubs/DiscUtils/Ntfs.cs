// Stand-in for the DiscUtils.Ntfs package's NtfsFileSystem and NtfsOptions (not served by a package
// registry): the type the DiscUtils plug-in tests file systems against, and the options it sets on it.
// No NTFS reader is registered with FileSystemManager in this build, so no instance of it is ever detected.
namespace DiscUtils.Ntfs
{
    public abstract class NtfsFileSystem : DiscFileSystem
    {
        protected NtfsFileSystem(NtfsOptions options) : base(options)
        {
        }

        /// <summary>The NTFS options of this file system.</summary>
        public new NtfsOptions Options => (NtfsOptions)base.Options;
    }

    /// <summary>
    /// How an NTFS file system shows its entries.
    /// </summary>
    public sealed class NtfsOptions : DiscFileSystemOptions
    {
        /// <summary>Whether entries with the hidden attribute are left out of listings.</summary>
        public bool HideHiddenFiles { get; set; } = true;

        /// <summary>Whether entries with the system attribute are left out of listings.</summary>
        public bool HideSystemFiles { get; set; } = true;
    }
}
