using System;
using System.Linq;
using GalrozaOne.Information.CodeName;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Aspect;
using GalrozaOne.Linux.IO.FS9.Native;
using GalrozaOne.Unix.IO.FS9;
using Mono.Unix.Native;

namespace GalrozaOne.Linux.IO.FS9
{
    [FileSystem9ExceptionWrapper]
    public class LinuxFileSystem9 : PosixFileSystem9, ISpecialDirectoriesFileSystem9
    {
        /// <summary>
        /// Tells whether we use syscalls or not.
        /// </summary>
        private static bool? useSyscalls;

        /// <summary>The system wide directory</summary>
        private static EntryPath systemWideDirectory;

        /// <summary>The temp directory</summary>
        private readonly EntryPath tempDirectory;

        /// <summary>The fast temp directory</summary>
        private readonly EntryPath fastTempDirectory;

        /// <summary>The configuration directory</summary>
        private readonly EntryPath configurationDirectory;

        /// <summary>
        /// Initializes a new instance of the <see cref="LinuxFileSystem9"/> class.
        /// </summary>
        public LinuxFileSystem9()
        {
            // The process temp directory (TMPDIR or /tmp); the RAM disk /dev/shm where there is one;
            // /etc for root, the user's configuration directory otherwise (as GetSystemWideDirectory).
            tempDirectory = EntryPath.FromUnix(System.IO.Path.GetTempPath());
            fastTempDirectory = System.IO.Directory.Exists("/dev/shm") ? EntryPath.FromUnix("/dev/shm") : tempDirectory;
            configurationDirectory = IsRunAsRoot()
                ? EntryPath.FromUnix("/etc")
                : EntryPath.FromUnix(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME")
                                     ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config"));
        }

        /// <inheritdoc />
        protected override PosixEntry ToPosixEntry(int dirfd, PosixEntry parentEntry, string d_name, byte d_type)
        {
            // The probe outcome is static, so every instance follows whichever path the first
            // successful probe chose for the rest of the process.
            if (useSyscalls.HasValue)
            {
                if (useSyscalls.Value)
                    return ToPosixEntry(dirfd, parentEntry, d_name);
                return base.ToPosixEntry(dirfd, parentEntry, d_name, d_type);
            }

            // This is reached until one probe has settled the choice. Concurrent first calls may
            // each probe, and the last write to useSyscalls stands.
            return ProbeToPosixEntry(dirfd, parentEntry, d_name, d_type);
        }

        /// <summary>
        /// Converts using syscall if available, and remembers whether it is.
        /// </summary>
        private PosixEntry ProbeToPosixEntry(int dirfd, PosixEntry parentEntry, string d_name, byte d_type)
        {
            PosixEntry posixEntry;
            try
            {
                // The syscall path is tried first. If statx fails with an errno, ToException
                // throws here before useSyscalls is set, so the choice stays undecided and the
                // next entry probes again.
                posixEntry = ToPosixEntry(dirfd, parentEntry, d_name);
                useSyscalls = true;
            }
            catch (EntryPointNotFoundException)
            {
                // The native statx entry point is missing, so the generic conversion is used for
                // this and every later entry. The d_type from the directory listing is passed only
                // on this path.
                useSyscalls = false;
                posixEntry = base.ToPosixEntry(dirfd, parentEntry, d_name, d_type);
            }

            return posixEntry;
        }

        /// <summary>
        /// Converts from syscall.
        /// </summary>
        private static PosixEntry ToPosixEntry(int dirfd, PosixEntry parentEntry, string d_name)
        {
            // The full path is built before the call so that a failure can name the entry in the
            // thrown exception.
            var entryPath = parentEntry / d_name;
            // statx is called on d_name relative to dirfd, so dirfd must stay open until this
            // returns.
            Statx stat = default;
            // AT_SYMLINK_NOFOLLOW makes a symbolic link describe itself rather than its target.
            // Only the mode, owner, group, mtime, ctime, size and blocks fields are requested, so
            // the other Statx fields are not to be relied on.
            if (Native.Syscall.statx(dirfd, d_name, StatxFlags.AT_SYMLINK_NOFOLLOW,
                StatxMask.STATX_MODE | StatxMask.STATX_UID | StatxMask.STATX_GID | StatxMask.STATX_MTIME | StatxMask.STATX_CTIME | StatxMask.STATX_SIZE | StatxMask.STATX_BLOCKS,
                ref stat) != 0)
                throw ToException(Stdlib.GetLastError(), entryPath, null);
            return new PosixEntry(entryPath, null, null, new LinuxStat(ref stat));
        }

        /// <summary>
        /// Determines whether this program is run as root.
        /// </summary>
        private static bool IsRunAsRoot()
        {
            // The effective uid is checked, not the real one, so a setuid-root process counts as
            // root.
            return Mono.Unix.Native.Syscall.geteuid() == 0;
        }


        /// <summary>
        /// The system wide directory.<br/>
        /// <c>/var</c>
        /// </summary>
        /// <returns></returns>
        private static EntryPath GetSystemWideDirectory()
        {
            // The result is computed once and cached for the process. Whether it sits under root
            // or the user profile is decided by the effective uid at the first call, and a later
            // uid change does not move it. For example, a non-root user with profile /home/u gets
            // /home/u/.var, so logs go under /home/u/.var/log.
            return systemWideDirectory ?? (systemWideDirectory = IsRunAsRoot()
                ? EntryPath.FromUnix("/var")
                : EntryPath.FromUnix(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)) / ".var");
        }

        /// <summary>The editor relative path</summary>
        private EntryPath editorDirectory;

        /// <summary>The product relative path</summary>
        private EntryPath productDirectory;

        /// <summary>The tool relative path</summary>
        private EntryPath toolDirectory;

        /// <summary>
        /// Gets the editor relative path (as defined in <see cref="CodeNameAttribute" />).
        /// </summary>
        /// <value>The editor relative path.</value>
        public virtual EntryPath EditorRelativePath
        {
            get
            {
                // The path is built lazily from CodeNameAttribute and kept per instance.
                // Subclasses overriding this property bypass the cache.
                return editorDirectory
                       ?? (editorDirectory = EntryPath.Relative(EntryPath.GetNiceUnix(CodeNameAttribute.EditorName)));
            }
        }

        /// <summary>
        /// Gets the product relative path (as defined in <see cref="CodeNameAttribute" />).
        /// </summary>
        /// <value>The product relative path.</value>
        public virtual EntryPath ProductRelativePath
        {
            get
            {
                // Each product part becomes one path segment after GetNiceUnix, so a product with
                // two parts yields a two-level relative path.
                return productDirectory ?? (productDirectory =
                    EntryPath.Relative(CodeNameAttribute.ProductParts.Select(_ => EntryPath.GetNiceUnix(_))));
            }
        }

        /// <summary>
        /// Gets the tool relative path (as defined in <see cref="CodeNameAttribute" />).
        /// </summary>
        /// <value>The tool relative path.</value>
        public virtual EntryPath ToolRelativePath
        {
            get
            {
                // Tool parts map to nested segments the same way. This is the default suffix that
                // Concat uses for every per-tool directory.
                return toolDirectory ??
                       (toolDirectory = EntryPath.Relative(CodeNameAttribute.ToolParts.Select(_ => EntryPath.GetNiceUnix(_))));
            }
        }

        /// <summary>
        /// Concats the entry path with the tool directory.
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        /// <param name="toolRelativePath">The tool relative path.</param>
        /// <returns></returns>
        protected EntryPath Concat(EntryPath entryPath, EntryPath toolRelativePath)
        {
            // A null toolRelativePath falls back to ToolRelativePath. Passing any other relative
            // path places the folder under that path instead of the current tool.
            return entryPath / (toolRelativePath ?? ToolRelativePath);
        }

        /// <summary>
        /// Gets the log directory.
        /// </summary>
        /// <param name="toolRelativePath">The tool relative path (assumes <see cref="ToolRelativePath" /> if not specified).</param>
        /// <returns></returns>
        public virtual EntryPath GetLogDirectory(EntryPath toolRelativePath = null)
        {
            return Concat(LogDirectory(), toolRelativePath);
        }

        /// <summary>
        /// Gets the temp directory.
        /// </summary>
        /// <param name="toolRelativePath">The tool relative path (assumes <see cref="ToolRelativePath" /> if not specified).</param>
        /// <returns></returns>
        public virtual EntryPath GetTempDirectory(EntryPath toolRelativePath = null)
        {
            return Concat(TempDirectory(), toolRelativePath);
        }

        /// <summary>
        /// Gets the "fast" temp directory, which may be a RAM disk.
        /// </summary>
        /// <param name="toolRelativePath">The tool relative path (assumes <see cref="ToolRelativePath" /> if not specified).</param>
        /// <returns></returns>
        public virtual EntryPath GetFastTempDirectory(EntryPath toolRelativePath = null)
        {
            return Concat(FastTempDirectory(), toolRelativePath);
        }

        /// <summary>
        /// Gets the spool directory.
        /// </summary>
        /// <param name="toolRelativePath">The tool relative path (assumes <see cref="ToolRelativePath" /> if not specified).</param>
        /// <returns></returns>
        public virtual EntryPath GetSpoolDirectory(EntryPath toolRelativePath = null)
        {
            return Concat(SpoolDirectory(), toolRelativePath);
        }

        /// <summary>
        /// Gets the cache directory.
        /// </summary>
        /// <param name="toolRelativePath">The tool relative path (assumes <see cref="ToolRelativePath" /> if not specified).</param>
        /// <returns></returns>
        public virtual EntryPath GetCacheDirectory(EntryPath toolRelativePath = null)
        {
            return Concat(CacheDirectory(), toolRelativePath);
        }

        /// <summary>
        /// Gets the lock directory.
        /// </summary>
        /// <param name="toolRelativePath">The tool relative path (assumes <see cref="ToolRelativePath" /> if not specified).</param>
        /// <returns></returns>
        public virtual EntryPath GetLockDirectory(EntryPath toolRelativePath = null)
        {
            return Concat(LockDirectory(), toolRelativePath);
        }

        /// <summary>
        /// Gets the run directory.
        /// </summary>
        /// <param name="toolRelativePath">The tool relative path (assumes <see cref="ToolRelativePath" /> if not specified).</param>
        /// <returns></returns>
        public virtual EntryPath GetRunDirectory(EntryPath toolRelativePath = null)
        {
            return Concat(RunDirectory(), toolRelativePath);
        }

        /// <summary>
        /// Gets the configuration directory.
        /// </summary>
        /// <param name="toolRelativePath">The tool relative path (assumes <see cref="ToolRelativePath" /> if not specified).</param>
        /// <returns></returns>
        public virtual EntryPath GetConfigurationDirectory(EntryPath toolRelativePath = null)
        {
            return Concat(ConfigurationDirectory(), toolRelativePath);
        }

        /// <summary>
        /// Gets the local storage directory.
        /// </summary>
        /// <param name="toolRelativePath">The tool relative path (assumes <see cref="ToolRelativePath" /> if not specified).</param>
        /// <returns></returns>
        public virtual EntryPath GetLocalStorageDirectory(EntryPath toolRelativePath = null)
        {
            return Concat(LocalStorageDirectory(), toolRelativePath);
        }

        /// <summary>
        /// Gets the common application directory.
        /// </summary>
        /// <param name="productName">Name of the product.</param>
        /// <returns></returns>
        public virtual EntryPath GetLegacyCommonApplicationDirectory(string productName = "GalrozaOne")
        {
            // This is rooted at the platform's common application data folder, not the system-wide
            // root, and only the product name is appended, with no tool suffix.
            return EntryPath.FromUnix(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData))
                   / EntryPath.GetNiceUnix(productName);
        }

        /// <summary>
        /// Gets the extensions directory.
        /// </summary>
        /// <param name="toolRelativePath">The tool relative path (assumes <see cref="ToolRelativePath" /> if not specified).</param>
        /// <returns></returns>
        public virtual EntryPath GetExtensionsDirectory(EntryPath toolRelativePath = null)
        {
            // The result is the "extension" folder beside the application's base directory, found
            // through the parent of BaseDirectory.
            return EntryPath.FromWin32(AppDomain.CurrentDomain.BaseDirectory).GetParent() / "extension";
        }

        /// <summary>
        /// Gets the temp directory.
        /// </summary>
        /// <returns></returns>
        private EntryPath TempDirectory()
        {
            return tempDirectory;
        }

        /// <summary>
        /// Gets the fast temp directory.
        /// </summary>
        /// <returns></returns>
        private EntryPath FastTempDirectory()
        {
            return fastTempDirectory;
        }

        /// <summary>
        /// Gets the log directory.
        /// </summary>
        /// <returns></returns>
        private static EntryPath LogDirectory()
        {
            // Log, spool, cache, lock, run and lib all share the root from GetSystemWideDirectory,
            // so they move together between /var and the per-user .var.
            return GetSystemWideDirectory() / "log";
        }

        /// <summary>
        /// Gets the spool directory.
        /// </summary>
        /// <returns></returns>
        private static EntryPath SpoolDirectory()
        {
            return GetSystemWideDirectory() / "spool";
        }

        /// <summary>
        /// Gets the cache directory.
        /// </summary>
        /// <returns></returns>
        private static EntryPath CacheDirectory()
        {
            return GetSystemWideDirectory() / "cache";
        }

        /// <summary>
        /// Gets the lock directory.
        /// </summary>
        /// <returns></returns>
        private static EntryPath LockDirectory()
        {
            return GetSystemWideDirectory() / "lock";
        }

        /// <summary>
        /// Gets the run directory.
        /// </summary>
        /// <returns></returns>
        private static EntryPath RunDirectory()
        {
            return GetSystemWideDirectory() / "run";
        }

        /// <summary>
        /// Gets the configuration directory.
        /// </summary>
        /// <returns></returns>
        private EntryPath ConfigurationDirectory()
        {
            return configurationDirectory;
        }

        /// <summary>
        /// Gets the local storage directory.
        /// </summary>
        /// <returns></returns>
        private static EntryPath LocalStorageDirectory()
        {
            // Local storage maps to "lib", following the /var/lib layout rather than a folder
            // named after storage.
            return GetSystemWideDirectory() / "lib";
        }
    }
}
