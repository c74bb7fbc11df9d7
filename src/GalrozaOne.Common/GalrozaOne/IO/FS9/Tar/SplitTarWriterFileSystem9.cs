using System.IO;
using GalrozaOne.IO.FS9.Catalog;
using GalrozaOne.Utility;

namespace GalrozaOne.IO.FS9.Tar;

public class SplitTarWriterFileSystem9 : SplitTarFileSystem9
{
    /// <summary>
    /// Opens a splitting (the backing file is split in 1G chunks) tar stream
    /// </summary>
    /// <summary>
    /// Writes an archive split in parts of 1 GiB named “storage.tar.*” in <paramref name="directoryPath"/>.
    /// </summary>
    public SplitTarWriterFileSystem9(AnyPath directoryPath, IFileSystem9? fileSystem9 = null, bool buffered = true, bool persistentCatalog = true)
        : base(OpenTarStream(directoryPath, NonNull(ref fileSystem9), buffered), directoryPath, fileSystem9, persistentCatalog)
    {
    }

    private static Stream OpenTarStream(AnyPath directoryPath, IFileSystem9 fileSystem9, bool buffered)
    {
        // Each part holds at most 1 GiB, named with the "storage.tar." prefix that the reader
        // expects.
        Stream sink1G = new BlockFileStream(directoryPath, "storage.tar.", UnitsUtility.GiB(1), fileSystem9);
        // Optional 64 MiB buffer in front of the split sink.
        return buffered ? new BufferedStream(sink1G, UnitsUtility.MiB(64)) : sink1G;
    }

    /// <summary>
    /// Always rebuild catalog from scratch, since it'll be empty anyway
    /// </summary>
    /// <param name="catalog">The catalog.</param>
    /// <returns>
    /// Last read position
    /// </returns>
    protected override int LoadCatalog(IEntryCatalog<CatalogTarEntry> catalog) => 0;
}
