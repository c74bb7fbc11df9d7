namespace GalrozaOne.IO.FS9;

using Security;

/// <summary>
/// Write atomicity at once
/// </summary>
public interface IAtomicFileSystem
{
    /// <summary>
    /// Determines whether this instance can write at once the specified path.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>
    ///   <c>true</c> if this instance can write at once the specified path; otherwise, <c>false</c>.
    /// </returns>
    /// <remarks>Only overwriting an existing entry is supported, although not even checked</remarks>
    bool CanWriteAtOnce(AnyPath path);
    /// <summary>
    /// Writes new entry at once.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="access"></param>
    /// <param name="writeNewContent">Callback: write new content</param>
    /// <param name="identitySource">The identity source.</param>
    void WriteAtOnce(AnyPath path, EntryAccess access, Action<Stream> writeNewContent,
        IdentitySource? identitySource);
}
