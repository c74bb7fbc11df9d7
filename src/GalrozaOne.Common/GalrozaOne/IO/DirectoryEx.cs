/*
 * Sets the process's current directory, either to the entry assembly's folder or to the folder
 * named by the "_pwd" environment variable, and deletes directories with retries.
 */
using System.Reflection;
using GalrozaOne.Threading;
using GalrozaOne.Utility;

namespace GalrozaOne.IO
{
    public static class DirectoryEx
    {
        public static void SetCurrentDirectoryFromAssembly()
            => Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetEntryAssembly()!.Location)!);

        public static void SetCurrentDirectoryFromUserEnvironment()
        {
            var pwd = Environment.GetEnvironmentVariable("_pwd")!;
            // When "_pwd" is unset or empty, the current directory is left unchanged.
            if (pwd.IsNullOrEmpty())
                return;
            Directory.SetCurrentDirectory(pwd);
        }

        public static bool TryDelete(string path, bool recurse)
        {
            // Three attempts. Each one that throws IOException or UnauthorizedAccessException is
            // followed by Fiber.Sleep(100).
            for (var counter = 0; counter < 3; counter++)
            {
                try
                {
                    if (Directory.Exists(path))
                        Directory.Delete(path, recurse);
                    // A path that does not exist also counts as success.
                    return true;
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
                Fiber.Sleep(100);
            }
            // Reached only after all three attempts failed.
            return false;
        }
    }
}
