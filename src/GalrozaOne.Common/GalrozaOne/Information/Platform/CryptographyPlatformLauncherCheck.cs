using System.IO;
using System.Reflection;
using GalrozaOne.IO.Factory;
using GalrozaOne.IO.Security.Key;
using GalrozaOne.Log;
using GalrozaOne.Utility;

namespace GalrozaOne.Information.Platform;

/// <summary>
/// Checks if the system requires a relaunch.
/// </summary>
public class CryptographyPlatformLauncherCheck : IPlatformLauncherCheck
{
    /// <summary>
    /// Checks if Mac OS is properly set-up to encrypt.
    /// </summary>
    bool IPlatformLauncherCheck.MustRelaunch(bool mustSetup) =>
        PlatformProvider.Kernel == OSKernelType.MacOS && MustRelaunchMacOS();

    /// <summary>
    /// A trial AES-GCM encryption on a null stream tells whether the native crypto library loads;
    /// PlatformNotSupportedException means it does not.
    /// </summary>
    private static bool MustRelaunchMacOS()
    {
        try
        {
            using var stream =
                Stream.Null.CreateAutoEncryptionStream("AES-GCM", null, null, new byte[1024], null);
            return false;
        }
        catch (PlatformNotSupportedException)
        {
        }
        // The variable is changed only in this process, so a relaunch is needed for the loader to
        // see it.
        AddExecutablePath();
        return true;
    }

    private static void AddExecutablePath()
    {
        // Darwin requires dlls in the default search paths.
        // So we update the "DYLD_LIBRARY_PATH" enviroment variable to add the current executing path (where GalrozaOne.*.dll are)
        var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        var libraryPath = Environment.GetEnvironmentVariable("DYLD_LIBRARY_PATH");
        // Avoids a leading colon, which would add an empty entry to the search path.
        if (libraryPath.IsNullOrEmpty())
            libraryPath = path;
        else
            libraryPath = libraryPath + ":" + path;
        Environment.SetEnvironmentVariable("DYLD_LIBRARY_PATH", libraryPath);
        Log9.WriteDebug($"Adding directory {path} to DYLD_LIBRARY_PATH (now set to \"{libraryPath}\")");
    }
}
