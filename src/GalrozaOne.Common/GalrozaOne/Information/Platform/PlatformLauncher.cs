using GalrozaOne.Log;
using GalrozaOne.Utility;
using JetBrains.Annotations;

namespace GalrozaOne.Information.Platform;

/// <summary>
/// Default launcher
/// </summary>
/// <seealso cref="GalrozaOne.Information.Platform.IPlatformLauncher" />
[UsedImplicitly]
#pragma warning disable CA1416
public class PlatformLauncher : IPlatformLauncher
{
    /// <summary>
    /// Relaunches the specified additional arguments.
    /// </summary>
    /// <param name="result">The result.</param>
    /// <param name="platformChecks">Conditions for relaunch</param>
    /// <returns></returns>
    public virtual bool Relaunch(out int result, params IPlatformLauncherCheck[] platformChecks)
    {
        // Any non-empty value marks this process as the relaunched child.
        var relaunched = !Environment.GetEnvironmentVariable("GalrozaOneRelaunched").IsNullOrEmpty();

        // MustRelaunch is called before the ||, so every check runs even after one has asked for a
        // relaunch.
        if (!platformChecks.Aggregate(false, (a, b) => b.MustRelaunch(relaunched) || a))
        {
            result = 0;
            return false;
        }

        // A child whose checks still demand a relaunch stops here instead of spawning without end.
        if (relaunched)
            throw new InvalidOperationException("Can not relaunch twice");

        // Set before starting the child so it inherits the marker.
        Environment.SetEnvironmentVariable("GalrozaOneRelaunched", "1");

        Log9.WriteDebug($"Launching self as sub-process: path={Environment.ProcessPath} command={Environment.CommandLine}");
        // The first argument is the main assembly: an app host of that name takes only the arguments after it,
        // while a host such as dotnet needs it to load the assembly again.
        var arguments = Environment.GetCommandLineArgs();
        var appHost = Path.ChangeExtension(arguments[0], null) == Path.ChangeExtension(Environment.ProcessPath, null);
        var process = System.Diagnostics.Process.Start(Environment.ProcessPath!, appHost ? arguments.Skip(1) : arguments);
        // The parent blocks until the child exits and reports the child's exit code.
        process!.WaitForExit();
        result = process.ExitCode;
        return true;
    }
}
