using JetBrains.Annotations;
using GalrozaOne.Unix.Platform;

/// <summary>
/// Uses the dotnet found on PATH, falling back to the default macOS install location; the session
/// flag is ignored.
/// </summary>
[UsedImplicitly]
// ReSharper disable once UnusedType.Global
sealed class DefaultDotNetRuntimeProvider : GalrozaOne.Unix.Platform.UnixRuntimeProvider
{
    /// <summary>
    /// Gets the .NET path.
    /// </summary>
    /// <param name="session">if set to <c>true</c> [session].</param>
    /// <returns></returns>
    public override string GetDotNetPath(bool session = false) => WhichDotNet() ?? "/usr/local/share/dotnet/dotnet";
}
