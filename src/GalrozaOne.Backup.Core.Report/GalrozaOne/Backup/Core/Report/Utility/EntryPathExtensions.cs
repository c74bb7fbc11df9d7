using System.Linq;
using GalrozaOne.Information;
using GalrozaOne.Information.Platform;
using GalrozaOne.IO.FS9;

namespace GalrozaOne.Backup.Core.Report.Utility;

/// <summary>
/// Extensions to <see cref="EntryPath"/>
/// </summary>
public static class EntryPathExtensions
{
    /// <summary>
    /// Converts a path to a more readable format
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    public static string ToPureDisplay(this EntryPath entryPath) =>
        string.Join("\u00A0► ", entryPath.Parts.Select(a =>
            // This is used for HTML (mostly emails)
            // In HTML, multiple spaces are replaced by a single one...
            // Transform all spaces to NO-BREAK-SPACE
            a.Replace(' ', '\u00A0')
        ));

    /// <summary>
    /// Converts a path to the platform or simple form.
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <param name="osKernel">The operating system kernel.</param>
    /// <returns>A converted path</returns>
    public static string ToPlatformOrPureDisplay(this EntryPath entryPath, OSKernelType? osKernel = null)
        => entryPath.ToPlatform(osKernel ?? PlatformProvider.Kernel) ?? entryPath.ToPureDisplay();
}
