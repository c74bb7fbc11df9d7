using GalrozaOne.Diagnostic.Arguments;
using GalrozaOne.SystemService;
using GalrozaOne.Utility;
using JetBrains.Annotations;

namespace GalrozaOne.Linux.SystemService;

/// <summary>
/// Shuts the machine down with shutdown(8); backups hold no sleep lock on Linux.
/// </summary>
[UsedImplicitly]
public sealed class LinuxSystemProvider : ISystemProvider
{
    void ISystemProvider.Shutdown(TimeSpan? delay, string? message)
    {
        // shutdown -h +minutes [wall message]; 90 seconds gives "+1", no delay "+0" (at once)
        var arguments = new List<string> { "-h", $"+{(int)(delay ?? TimeSpan.Zero).TotalMinutes}" };
        if (message != null)
            arguments.Add(message);
        ProcessUtility.Run("shutdown", CommandLineArguments.FromArguments(arguments));
    }

    IDisposable? ISystemProvider.PreventHibernation() => null;
}
