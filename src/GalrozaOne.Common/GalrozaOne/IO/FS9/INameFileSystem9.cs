namespace GalrozaOne.IO.FS9;

using JetBrains.Annotations;

/// <summary>
/// File system with naming rules
/// </summary>
public interface INameFileSystem9
{
    /// <summary>
    /// Gets an entry name that can be created in the given folder.
    /// </summary>
    /// <param name="parentFolderPath">The parent folder path.</param>
    /// <param name="rawEntryName">Raw name of the entry.</param>
    /// <returns></returns>
    [CanBeNull]
    string? GetCreatableEntryName(AnyPath parentFolderPath, string rawEntryName);

    /// <summary>
    /// Gets a path that can be created.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    [CanBeNull]
    EntryPath? GetCreatablePath(EntryPath path);

    /// <summary>
    /// Gets the path with correct case.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    EntryPath GetCorrectPathCase(EntryPath path);

    /// <summary>
    /// Gets the maximum length of a path.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    int GetMaximumPathLength(AnyPath path);

    /// <summary>
    /// Compares two names in the given parent.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <param name="aName">First name.</param>
    /// <param name="bName">Second name.</param>
    /// <returns></returns>
    int CompareNames(AnyPath parent, string aName, string bName);

    /// <summary>
    /// Gets the hash code of a name in the given parent.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <param name="name">The name.</param>
    /// <returns></returns>
    int GetNameHashCode(AnyPath parent, string name);
}
