namespace GalrozaOne;

/// <summary>
/// Traits of the system this process runs on.
/// </summary>
public static class SystemEnvironment
{
    /// <summary>
    /// How the local file systems compare names: without case on Windows and macOS, with case elsewhere.
    /// </summary>
    public static StringComparison FileSystemNameComparison { get; } =
        OperatingSystem.IsWindows() || OperatingSystem.IsMacOS() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
}
