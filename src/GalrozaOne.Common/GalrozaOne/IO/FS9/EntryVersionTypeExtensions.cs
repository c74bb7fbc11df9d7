
namespace GalrozaOne.IO.FS9;

/// <summary>
/// Extensions to simplify type check
/// </summary>
public static class EntryVersionTypeExtensions
{
    /// <summary>
    /// Determines whether this is a symlink
    /// </summary>
    /// <param name="type">The type.</param>
    /// <returns>
    ///   <c>true</c> if this is a symlink; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsSymlink(this EntryVersionType type)
        => type == EntryVersionType.FileSymlink || type == EntryVersionType.DirectorySymlink;

    /// <summary>Determines whether the specified type is reparse.</summary>
    /// <param name="type">The type.</param>
    /// <returns>
    ///   <c>true</c> if the specified type is reparse; otherwise, <c>false</c>.</returns>
    public static bool IsReparse(this EntryVersionType type)
        => type.IsSymlink() || type == EntryVersionType.MountPoint;

    /// <summary>Determines whether the specified type is container.</summary>
    /// <param name="type">The type.</param>
    /// <returns>
    ///   <c>true</c> if the specified type is container; otherwise, <c>false</c>.</returns>
    public static bool IsContainer(this EntryVersionType type)
        => type == EntryVersionType.Directory || type == EntryVersionType.DirectorySymlink || type == EntryVersionType.MountPoint
           || type == EntryVersionType.Volume || type == EntryVersionType.Drive;

}
