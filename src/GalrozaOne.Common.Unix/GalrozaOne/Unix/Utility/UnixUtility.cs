using GalrozaOne.Diagnostic.Arguments;
using GalrozaOne.IO;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.Process;

namespace GalrozaOne.Unix.Utility
{
    /// <summary>
    /// Extensions for Unix-like systems
    /// </summary>
    public static class UnixUtility
    {
        /// <summary>
        /// Returns a program path, considering the PATH
        /// </summary>
        public static string Which(string binaryName)
        {
            // Runs the external which command, so the result depends on the PATH of the process
            // started, and each call starts a new process.
            string output = ProcessUtility.Run("which", new CommandLineArguments(binaryName)).Out;
            if (output.IsNullOrEmpty())
                return null;
            // Trimming drops the trailing newline that which prints after the path.
            return output.Trim();
        }

        /// <summary>
        /// Returns the path with symbolic links resolved.
        /// </summary>
        /// <param name="entryPath">The path.</param>
        /// <returns>A new path, containing actual path. Never containing symlinks.</returns>
        public static EntryPath RealPath(this EntryPath entryPath)
        {
            string part = null;
            // Resolution always starts from the root, so the result is absolute even when the
            // input path is not.
            var entryPart = EntryPath.Absolute();
            foreach (var slip in entryPath.Parts)
            {
                part = slip;
                // Each prefix is resolved before the next part is appended, so a link in a parent
                // directory is followed before its children are looked up.
                entryPart = (entryPart / part).ResolveSymlink();
            }
            return entryPart;
        }

        /// <summary>
        /// Resolves symlinks in given path.
        /// If path does not exists, unchanged entry path is returned.
        /// </summary>
        /// <param name="entryPath">The entry path.</param>
        /// <returns>This entry with symlink potentially resolved.</returns>
        public static EntryPath ResolveSymlink(this EntryPath entryPath)
        {
            try
            {
                var unixPath = entryPath.ToUnix();
                // The file lookup is tried first; the directory lookup runs only when it finds no
                // link target. Passing true follows chains of links to the final target.
                var fileSystemInfo = File.ResolveLinkTarget(unixPath, true) ?? Directory.ResolveLinkTarget(unixPath, true);
                // A path that is not a link comes back unchanged.
                return fileSystemInfo == null ? entryPath : EntryPath.FromUnix(fileSystemInfo.FullName);
            }
            catch (IOException)
            {
                // if any error (such as not exists), unchanged entry path
                return entryPath;
            }
        }
    }
}
