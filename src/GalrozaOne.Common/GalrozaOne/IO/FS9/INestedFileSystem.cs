namespace GalrozaOne.IO.FS9;

using System.Collections.Immutable;
using JetBrains.Annotations;

/// <summary>
/// localPath is passed by ref, so TryHandle may replace the caller's path. outerFileSystem9 may be
/// null.
/// </summary>
public interface INestedFileSystem
{
    /// <summary>
    /// Attempts to handle specified entry path at given file system.
    /// </summary>
    /// <param name="outerFileSystem9">The outer file system9, that contains localPath.</param>
    /// <param name="localPath">The local path.</param>
    /// <returns>Attributes for file, or null if not handled</returns>
    [CanBeNull]
    ImmutableArray<VersionComponent>? TryHandle(IFileSystem9? outerFileSystem9, ref EntryPath localPath);
}
