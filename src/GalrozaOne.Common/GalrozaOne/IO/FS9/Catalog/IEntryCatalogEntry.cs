namespace GalrozaOne.IO.FS9.Catalog;

/// <summary>
/// An entry that can be stored in an <see cref="IEntryCatalog{TEntry}"/>
/// </summary>
public interface IEntryCatalogEntry
{
    /// <summary>
    /// Gets the entry path.
    /// </summary>
    /// <value>The path.</value>
    EntryPath Path { get; }
}
