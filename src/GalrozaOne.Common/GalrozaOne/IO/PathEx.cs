namespace GalrozaOne.IO
{
    using System;
    using System.IO;
    using System.Threading;
    using GalrozaOne.Utility;
    using GalrozaOne.Security;
    
    /// <summary>
    /// Extension of System.IO.Path
    /// </summary>
    public static class PathEx
    {
        /// <summary>
        /// The separator
        /// </summary>
        private static char? separator;

        /// <summary>
        /// Gets the path separator used by the system.
        /// </summary>
        public static char Separator
        {
            get
            {
                // Computed lazily and cached; concurrent first reads may both compute it, but they
                // derive the same character, so the race is harmless.
                if (!separator.HasValue)
                {
                    // Joining two one-letter segments and stripping the trailing "b" leaves "a"
                    // plus whatever separator Path.Combine inserted, so the last character is the
                    // platform separator.
                    var combined = StringExtensions.TrimEndOnce(Path.Combine("a", "b"), "b", StringComparison.Ordinal);
                    separator = combined[combined.Length - 1];
                }
                return separator.Value;
            }
        }
        
        /// <summary>
        /// Gets the directory part of a path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public static string? GetDirectoryName(string? path)
        {
            if (path == null)
                return null;
            // Only the platform separator is searched, so on a system whose separator differs,
            // paths written with the other slash are treated as having no directory.
            var slashIndex = path.LastIndexOf(PathEx.Separator);
            // A bare file name has no directory part and yields null, not an empty string.
            if (slashIndex < 0)
                return null;
            return path.Substring(0, slashIndex);
        }

        /// <summary>
        /// Gets the file extension.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public static string? GetExtension(string? path)
        {
            if (path == null)
                return null;
            var slashIndex = path.LastIndexOf(PathEx.Separator);
            var dotIndex = path.LastIndexOf('.');
            // A dot before the last separator belongs to a directory name, not to the file, so
            // there is no extension. Example: "a.b/c" gives "" on a slash-separated system.
            if (dotIndex < slashIndex)
                return "";
            if (dotIndex < 0)
                return "";
            // The returned extension keeps its leading dot; a trailing dot gives ".".
            return path.Substring(dotIndex);
        }

        /// <summary>
        /// Gets the filename in a path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public static string? GetFileName(string? path)
        {
            if (path == null)
                return null;
            var slashIndex = path.LastIndexOf(PathEx.Separator);
            if (slashIndex < 0)
                return path;
            return path.Substring(slashIndex + 1);
        }

        /// <summary>
        /// Gets the filename without extension.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public static string? GetFileNameWithoutExtension(string? path)
        {
            if (path == null)
                return null;
            // Safe to assert non-null: the null path was already handled, and GetFileName only
            // returns null for a null input.
            var fileName = GetFileName(path)!;
            var dotIndex = fileName.LastIndexOf('.');
            if (dotIndex < 0)
                return fileName;
            return fileName.Substring(0, dotIndex);
        }

        /// <summary>
        /// Combines the specified paths
        /// </summary>
        /// <param name="path1">The path1.</param>
        /// <param name="path2">The path2.</param>
        /// <returns></returns>
        public static string Combine(string path1, string path2)
        {
            if (string.IsNullOrEmpty(path1))
                return path2;
            if (string.IsNullOrEmpty(path2))
                return path1;
            // A second part starting with the separator is treated as rooted and replaces the
            // first, matching Path.Combine.
            if (path2[0] == PathEx.Separator)
                return path2;
            // Adds a separator only when the first part lacks one, so "a" + "b" and "a/" + "b"
            // both give "a/b".
            if (!path1.EndsWith(PathEx.Separator.ToString()))
                return path1 + PathEx.Separator + path2;
            return path1 + path2;
        }

        /// <summary>
        /// Combines the specified paths
        /// </summary>
        /// <param name="path1">The path1.</param>
        /// <param name="path2">The path2.</param>
        /// <param name="path3">The path3.</param>
        /// <returns></returns>
        public static string Combine(string path1, string path2, string path3) => PathEx.Combine(PathEx.Combine(path1, path2), path3);

        /// <summary>
        /// Gets the temporary path.
        /// </summary>
        /// <returns></returns>
        public static string GetTempPath() => Path.GetTempPath();

        /// <summary>
        /// Different from the .NET Path.GetTempFileName
        /// </summary>
        /// <param name="baseName">The base name.</param>
        /// <returns></returns>
        public static string GetTempFileName(string baseName)
        {
            var tempDir = Path.GetTempPath();
            // Retries until the name is free as both file and directory. Only the name is
            // produced; no file is created, so another process can still take it before it is
            // used.
            while (true)
            {
                var now = Time.Now.DateTimeUtc;
                // The date, a process-wide counter and a random number together make collisions
                // unlikely across threads and processes. The counter is padded to ten digits and
                // the random part to six, for example "20240101-0000000001-004213-name.galroza.tmp".
                var result = $"{now:yyyyMMdd}-{Interlocked.Increment(ref TempFileUniqueId):D10}-{RandomGenerator.GenerateInt(0, 1000000):D6}-{baseName}.galroza.tmp";
                var fullPath = Path.Combine(tempDir, result);
                if (File.Exists(fullPath))
                    continue;
                if (Directory.Exists(fullPath))
                    continue;
                return fullPath;
            }
        }

        /// <summary>
        /// Temporary file unique identifier
        /// </summary>
        private static long TempFileUniqueId;

    }
}
