/*
 * Identifies a file system component by a category ID and an ID, and also keeps a category and
 * name for display. Two components are equal when both IDs match, whatever their display names.
 */
using System.Diagnostics;

namespace GalrozaOne.IO.FS9;

[DebuggerDisplay("{Category}/{Name} ({CategoryID}/{ID})")]
public class FileSystemComponent : IEquatable<FileSystemComponent>
{
    private readonly string _category;
    private readonly string _name;
    private readonly string _categoryID;
    private readonly string _id;

    public FileSystemComponent(string category, string name, string categoryID, string id)
    {
        _category = category;
        _name = name;
        _categoryID = categoryID;
        _id = id;
    }

    public string Category => _category;

    public string Name => _name;

    public string CategoryID => _categoryID;

    public string ID => _id;

    public EntryPath DisplayPath => EntryPath.Relative(Category, Name);

    /// <summary>
    /// Path is built from the same two IDs that equality compares, while DisplayPath is built from
    /// the display names.
    /// </summary>
    public EntryPath Path => EntryPath.Relative(CategoryID, ID);

    public bool Equals(FileSystemComponent? other)
    {
        if (other == null)
            return false;
        if (CategoryID == other.CategoryID && ID == other.ID)
            return true;
        return false;
    }

    public override bool Equals(object? obj) => Equals(obj as FileSystemComponent);

    /// <summary>
    /// Hashes the two IDs that Equals compares, so equal components hash alike.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(CategoryID, ID);
}
