using GalrozaOne.Information.Platform;

namespace GalrozaOne.Unix.Platform;

/// <summary>
/// Runtime provider of Unix systems: finds the dotnet host.
/// </summary>
public abstract class UnixRuntimeProvider : RuntimeProvider
{
    /// <summary>
    /// The dotnet host running this process, else the one in DOTNET_ROOT, else the first on PATH; null if none.
    /// </summary>
    protected static string? WhichDotNet()
    {
        var processPath = Environment.ProcessPath;
        if (processPath != null && Path.GetFileName(processPath) == "dotnet")
            return processPath;
        var dotNetRoot = Environment.GetEnvironmentVariable("DOTNET_ROOT");
        if (!string.IsNullOrEmpty(dotNetRoot) && Existing(Path.Combine(dotNetRoot, "dotnet")) is { } rootDotNet)
            return rootDotNet;
        foreach (var directory in (Environment.GetEnvironmentVariable("PATH") ?? "").Split(':', StringSplitOptions.RemoveEmptyEntries))
        {
            if (Existing(Path.Combine(directory, "dotnet")) is { } dotNet)
                return dotNet;
        }
        return null;
    }
}
