using System.Diagnostics;

namespace GalrozaOne.IO.FS9;

/// <summary>
/// File system with its root directory
/// </summary>
/// <seealso cref="System.IDisposable" />
[DebuggerDisplay("Root={Root}")]
public class FileSystemRoot : IDisposable
{
    private readonly IFileSystem9 _fileSystem;
    private readonly EntryPath _root;

    public FileSystemRoot(IFileSystem9 fileSystem, EntryPath root)
    {
        _fileSystem = fileSystem;
        _root = root;
    }

    public IFileSystem9 FileSystem => _fileSystem;

    public EntryPath Root => _root;

    /// <summary>
    /// Lets a (fileSystem, root) tuple be passed wherever a FileSystemRoot is expected.
    /// </summary>
    public static implicit operator FileSystemRoot((IFileSystem9 fileSystem, EntryPath root) t)
        => new(t.fileSystem, t.root);

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose() => FileSystem?.Dispose();

    /// <summary>
    /// Deconstructs the specified file system.
    /// </summary>
    /// <param name="fileSystem">The file system.</param>
    /// <param name="root">The root.</param>
    public void Deconstruct(out IFileSystem9 fileSystem, out EntryPath root)
    {
        fileSystem = FileSystem;
        root = Root;
    }

    /// <summary>
    /// Chroots this instance.
    /// </summary>
    /// <returns></returns>
    public IFileSystem9 Chroot() => FileSystem.Chroot(Root);
}
