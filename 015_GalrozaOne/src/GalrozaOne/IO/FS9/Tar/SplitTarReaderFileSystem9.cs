using System;
using System.IO;
using System.Linq;

namespace GalrozaOne.IO.FS9.Tar;

public class SplitTarReaderFileSystem9 : SplitTarFileSystem9
{
    public static Stream OpenTarStream(AnyPath directoryPath, IFileSystem9 fileSystem9)
    {
        // Parts are read in name order, so part names must sort in write order.
        return new SortedEntryFileSystem(fileSystem9.GetChildren(directoryPath).Where(p => p.Name.StartsWith("storage.tar.")).OrderBy(p => p.Name), fileSystem9);
    }
}
