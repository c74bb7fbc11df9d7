/*
 * Opens a split archive for reading by chaining its parts into one stream. The parts are the
 * children named storage.tar.* taken in name order, so their names must sort in archive order.
 */
using System;
using System.IO;
using System.Linq;

namespace GalrozaOne.IO.FS9.Tar;

public class SplitTarReaderFileSystem9 : SplitTarFileSystem9
{
    /// <summary>
    /// Reads the archive split in the “storage.tar.*” parts of <paramref name="directoryPath"/>.
    /// </summary>
    public SplitTarReaderFileSystem9(AnyPath directoryPath, IFileSystem9? fileSystem9 = null, bool persistentCatalog = true)
        : base(OpenTarStream(directoryPath, NonNull(ref fileSystem9)), directoryPath, fileSystem9, persistentCatalog)
    {
    }

    public static Stream OpenTarStream(AnyPath directoryPath, IFileSystem9 fileSystem9)
    {
        return new ConcatenatedStream(fileSystem9.GetChildren(directoryPath).Where(p => p.Name.StartsWith("storage.tar.")).OrderBy(p => p.Name), fileSystem9);
    }
}
