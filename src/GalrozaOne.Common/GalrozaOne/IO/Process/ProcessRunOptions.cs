using System;

namespace GalrozaOne.IO.Process;

/// <summary>
///     Options to run a process
/// </summary>
[Flags]
public enum ProcessRunOptions
{
    /// <summary>
    ///     None
    /// </summary>
    None = 0,

    /// <summary>
    ///     Wait for the process to exit
    /// </summary>
    WaitForExit = 1,

    /// <summary>
    ///     Set the working directory
    /// </summary>
    SetDirectory = 2,

    /// <summary>
    ///     Use shell execute
    /// </summary>
    UseShellExecute = 4,

    /// <summary>
    ///     Do not redirect standard streams
    /// </summary>
    DoNotRedirectStd = 8,

    /// <summary>
    ///     Do not use the platform
    /// </summary>
    DoNotUsePlatform = 16,

    /// <summary>
    /// Output on standard error is a failure: Run throws with it.
    /// </summary>
    ThrowOnStandardError = 32,

    /// <summary>
    /// The command needs root: when the process is not root, it runs through sudo.
    /// </summary>
    WithRoot = 64
}

/// <summary>
///     Callback receiving standard output
/// </summary>
/// <param name="stdOut">The standard output.</param>
public delegate void ProcessUtilityStdOutCallback(string stdOut);
