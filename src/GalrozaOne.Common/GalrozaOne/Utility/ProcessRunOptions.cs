namespace GalrozaOne.Utility;

/// <summary>
/// Process running options
/// </summary>
[Flags]
public enum ProcessRunOptions
{
    /// <summary>
    /// As is 
    /// </summary>
    None = default,
    /// <summary>
    /// Wait for process complete
    /// </summary>
    WaitForExit = 1,
    /// <summary>
    /// Set working directory
    /// </summary>
    SetDirectory = 1 << 1,
    /// <summary>
    /// Use shell execute
    /// </summary>
    UseShellExecute = 1 << 2,
    /// <summary>
    /// Do not redirect STD
    /// </summary>
    DoNotRedirectStd = 1 << 3,
    /// <summary>
    /// Force not using platform
    /// </summary>
    DoNotUsePlatform = 1 << 4
}
