namespace GalrozaOne.Information.Platform;

/// <summary>
///     Relaunches the current process when a platform requires it
/// </summary>
public interface IPlatformLauncher
{
    /// <summary>
    ///     Relaunches the process if any of the checks requires it.
    /// </summary>
    /// <param name="result">The result of the relaunched process.</param>
    /// <param name="platformChecks">The platform checks.</param>
    /// <returns><c>true</c> if the process was relaunched; otherwise, <c>false</c>.</returns>
    bool Relaunch(out int result, params IPlatformLauncherCheck[] platformChecks);
}

/// <summary>
///     A check telling whether the process must be relaunched
/// </summary>
public interface IPlatformLauncherCheck
{
    /// <summary>
    ///     Determines whether the process must be relaunched.
    /// </summary>
    /// <param name="relaunched">if set to <c>true</c> the process is already relaunched.</param>
    /// <returns><c>true</c> if a relaunch is required; otherwise, <c>false</c>.</returns>
    bool MustRelaunch(bool relaunched);
}
