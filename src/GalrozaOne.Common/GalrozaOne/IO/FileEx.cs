using System.IO;
using GalrozaOne.Threading;

namespace GalrozaOne.IO;
/// <summary>
/// File utility for C# code
/// </summary>
public static class FileEx
{
    /// <summary>
    /// Tries to delete a file (and returns false if it could not be done).
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns><c>true</c> if deleted</returns>
    public static bool TryDelete(string path)
    {
        // Up to three attempts, each failure followed by a 100 ms pause, so a path still locked
        // after about 300 ms makes this return false.
        for (int retry = 0; retry < 3; retry++)
        {
            try
            {
                // Both checks run on the same path, so whichever kind of entry exists is removed;
                // Directory.Delete is non-recursive and throws IOException on a non-empty
                // directory, which ends in three failed attempts and false.
                if (Directory.Exists(path))
                    Directory.Delete(path);
                if (File.Exists(path))
                    File.Delete(path);
                // A path that exists as neither file nor directory also counts as deleted.
                return true;
            }
            catch (IOException) // typically, locked files
            {
                // nothing: just try later
            }
            catch (UnauthorizedAccessException) // typically, locked files
            {
                // nothing: just try later
            }
            Fiber.Sleep(100);
        }
        // Only IOException and UnauthorizedAccessException are swallowed; any other exception
        // reaches the caller on the first attempt.
        return false;
    }
    /// <summary>
    /// Determines whether specified file is locked.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>
    /// <c>true</c> if file is locked; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsLocked(string path)
    {
        try
        {
            // Opening with FileShare.None fails while any other handle is open, which is how a
            // lock is detected; the handle is released right away.
            using var _ = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None);
            return false;
        }
        catch (FileNotFoundException)
        {
            // A missing file cannot be locked. FileNotFoundException derives from IOException, so
            // this catch must stay before the general one.
            return false;
        }
        catch (IOException)
        {
            // Any other IO failure counts as locked, including a missing directory or a sharing
            // violation. UnauthorizedAccessException is not caught and reaches the caller.
            return true;
        }
    }

    /// <summary>
    /// Enumerates file and children.
    /// Equivalent of <see cref="SearchOption.AllDirectories"/> but without bugs
    /// </summary>
    /// <param name="directoryPath">The directory path.</param>
    /// <returns>yields all files</returns>
    public static IEnumerable<string> EnumerateSelfAndChildren(string directoryPath)
    {
        if (Directory.Exists(directoryPath))
        {
            // The directory itself comes first, then its files, then each subdirectory
            // depth-first; a missing or file path yields nothing.
            yield return directoryPath;
            foreach (var filePath in Directory.EnumerateFiles(directoryPath))
                yield return filePath;
            foreach (var subdirectoryPath in Directory.EnumerateDirectories(directoryPath))
                foreach (var filePath in EnumerateSelfAndChildren(subdirectoryPath))
                    yield return filePath;
        }
    }
    /// <summary>
    /// Returns path if its exists, otherwise null.
    /// </summary>
    /// <param name="path">The path.</param>
    public static string? Existing(string path)
    {
        return File.Exists(path) ? path : null;
    }
}
