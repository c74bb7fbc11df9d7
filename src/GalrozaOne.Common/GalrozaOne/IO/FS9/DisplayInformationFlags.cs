namespace GalrozaOne.IO.FS9;

using System.Globalization;
using Security;

/// <summary>
/// What display information is asked for: a volume's own information, or the information aggregated over the targets
/// under a host.
/// </summary>
[Flags]
public enum DisplayInformationFlags
{
    None = 0,
    VolumeInformation = 1 << 0,
    AggregateTargets = 1 << 1,
}

/// <summary>
/// The <see cref="DisplayInformationFlags"/> form of <see cref="IDisplayInformationFileSystem9.GetDisplayInformation"/>.
/// </summary>
public static class DisplayInformationFileSystem9Extensions
{
    /// <summary>
    /// Gets display information for the path, with the default icon size; the file systems give the same information
    /// for every flag.
    /// </summary>
    public static EntryDisplayInformation GetDisplayInformation(this IDisplayInformationFileSystem9 fileSystem, AnyPath path,
        DisplayInformationFlags flags, IdentitySource? identitySource = null, IEnumerable<CultureInfo>? cultureInfos = null)
        => fileSystem.GetDisplayInformation(path, 16, identitySource, cultureInfos);
}
