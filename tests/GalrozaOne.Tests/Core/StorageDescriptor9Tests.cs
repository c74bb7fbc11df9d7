/*
 * Checks that a disk-first storage descriptor survives being written to its literal parameter and
 * parsed back.
 */
using System.Linq;
using GalrozaOne.Core.Objects.Storage;
using GalrozaOne.IO.FS9;
using Xunit;

namespace GalrozaOne.Tests.Core;

public class StorageDescriptor9Tests
{
    [Fact]
    public void ADiskFirstBackupInAFolderWithASpaceKeepsItsFolderThroughItsLiteral()
    {
        var storage = StorageDescriptor9.ForDiskFirstBackup(EntryPath.Absolute("localhost", "files", "Backup Disk"), "bob");

        var parsed = StorageDescriptor9.ParseLiteral(storage.ToLiteralParameter());

        Assert.Equal(storage.Type, parsed.Type);
        // The first two path parts are left out of the comparison, so what must survive is the
        // folder part, including "Backup Disk" with its space.
        Assert.Equal(storage.PhysicalStoragePath.Parts.Skip(2), parsed.PhysicalStoragePath.Parts.Skip(2));
    }
}
