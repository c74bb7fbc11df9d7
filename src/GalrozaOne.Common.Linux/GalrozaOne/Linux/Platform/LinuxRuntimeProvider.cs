using GalrozaOne.Unix.Platform;
using JetBrains.Annotations;

namespace GalrozaOne.Linux.Platform;

/// <summary>
/// Runtime provider of Linux: the dotnet host found, else the one of the Microsoft packages.
/// </summary>
[UsedImplicitly]
public sealed class LinuxRuntimeProvider : UnixRuntimeProvider
{
    public override string GetDotNetPath(bool asSubProcess = false) => WhichDotNet() ?? Existing("/usr/share/dotnet/dotnet") ?? "/usr/lib/dotnet/dotnet";
}
