namespace GalrozaOne.IO.FS9;

/// <summary>
/// File systems that support ownership transfer and .NET access rights
/// </summary>
/// <remarks>
/// It is not the cleanest way to access rights, only good when file access item is the same as the one file system uses.
/// </remarks>
public interface IOwnerFileSystem9
{
    /// <summary>
    /// Gets the owner.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    object GetOwner(AnyPath path);

    /// <summary>
    /// Sets the owner.
    /// </summary>
    /// <param name="path">The path.</param>
    ///  <param name="owner">The owner.</param>
    void SetOwner(AnyPath path, object owner);
}
