/*
 * Base for tar file systems over split archives. The catalog lives in the directory only when
 * persistentCatalog is set, and the backing file system is disposed after the archive.
 */
using System.IO;

namespace GalrozaOne.IO.FS9.Tar;

public abstract class SplitTarFileSystem9 : TarFileSystem9
{
    private readonly IFileSystem9 fileSystem9;

    protected SplitTarFileSystem9(Stream tarStream, AnyPath directoryPath, IFileSystem9? fileSystem9 = default, bool persistentCatalog = true)
        : base(tarStream, persistentCatalog ? NonNull(ref fileSystem9).TryParse(directoryPath) : null, "storage", TarFileSystemFlags.None, true)
    {
        this.fileSystem9 = NonNull(ref fileSystem9);
    }

    /// <summary>
    /// Replaces a null argument with the local file system and writes it back to the caller's
    /// variable, so later uses get that instance.
    /// </summary>
    protected static IFileSystem9 NonNull(ref IFileSystem9? fileSystem9) => fileSystem9 ??= UnifiedFileSystem9.Local;

    protected override void LightDispose(bool disposing)
    {
        base.LightDispose(disposing);
        fileSystem9?.Dispose();
    }
}
