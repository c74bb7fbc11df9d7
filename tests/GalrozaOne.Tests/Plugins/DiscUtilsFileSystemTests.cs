/*
 * Builds disk images in memory with the DiscUtils library, an ISO and a one-partition FAT or NTFS
 * disk, and checks that the DiscUtils plug-in lists them and reads files back. The plug-in is
 * given the image as a named DiskStream, and the image's partitions appear under that name as
 * Partition1 and so on. MakeDiskImage is internal, so other tests can build the same disk.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using DiscUtils;
using DiscUtils.Fat;
using DiscUtils.Iso9660;
using DiscUtils.Ntfs;
using DiscUtils.Partitions;
using DiscUtils.Streams;
using GalrozaOne.DiscUtilsFileSystem;
using GalrozaOne.IO.FS9;
using Xunit;

namespace GalrozaOne.Tests.Plugins;

public class DiscUtilsFileSystemTests
{
    [Fact]
    public void AnIsoImageIsListedUnderItsFileNamesAndAFileInItReadBack()
    {
        // CDBuilder takes backslash-separated paths, so docs\readme.txt puts a readme.txt inside a
        // docs folder.
        var builder = new CDBuilder { VolumeIdentifier = "TEST" };
        builder.AddFile(@"docs\readme.txt", Encoding.ASCII.GetBytes("from the image"));
        builder.AddFile("top.txt", Encoding.ASCII.GetBytes("top"));
        var iso = new MemoryStream();
        builder.Build(iso);
        // Build leaves the stream at its end, so it is rewound before the plug-in reads it.
        iso.Position = 0;

        // Even an ISO without a partition table is listed with a single Partition1 under the
        // stream's name.
        using var fs = new DiscUtilsFileSystem.DiscUtilsFileSystem(null, null, new DiskStream("image", iso));
        var partition = EntryPath.Relative("image", "Partition1");
        Assert.Equal(new[] { "docs", "top.txt" }, fs.GetChildren(partition).Select(p => p.Name).Order());
        var file = Assert.Single(fs.GetChildren(partition / "docs"));
        Assert.Equal("readme.txt", file.Name);
        using var reader = new StreamReader(fs.Open(file));
        Assert.Equal("from the image", reader.ReadToEnd());
    }

    /// <summary>
    /// A disk with one partition, formatted by the file system package itself, holding a folder and several files.
    /// </summary>
    internal static MemoryStream MakeDiskImage(string fileSystem, byte[] data)
    {
        var image = new MemoryStream();
        // Ownership.None keeps the disk from disposing the image stream, so the stream stays
        // readable after this block; 32L << 20 is 32 MiB.
        using (var disk = DiscUtils.Raw.Disk.Initialize(image, Ownership.None, 32L << 20))
        {
            // The partition table spans the whole disk with one partition, so a volume index of 0
            // or a partition index of 0 picks the same area for either format.
            BiosPartitionTable.Initialize(disk, fileSystem == "NTFS" ? WellKnownPartitionType.WindowsNtfs : WellKnownPartitionType.WindowsFat);
            using DiscFileSystem fs = fileSystem == "NTFS"
                ? NtfsFileSystem.Format(VolumeManager.GetPhysicalVolumes(disk)[0], "TEST")
                : FatFileSystem.FormatPartition(disk, 0, "TEST");
            fs.CreateDirectory("docs");
            foreach (var (path, bytes) in new[] { (@"docs\data.bin", data), (@"docs\readme.txt", "in the folder"u8.ToArray()), ("top.txt", "top"u8.ToArray()) })
            {
                using var file = fs.OpenFile(path, FileMode.Create);
                file.Write(bytes);
            }
        }
        // Writing left the stream at its end; rewinding lets whoever receives it read from the
        // first sector.
        image.Position = 0;
        return image;
    }

    [Theory]
    [InlineData("FAT")]
    [InlineData("NTFS")]
    public void APartitionOfADiskImageIsListedAndAFileInItReadBack(string fileSystem)
    {
        var data = new byte[300_000];
        // A fixed seed keeps the 300,000 bytes the same on every run, and the file spans many
        // clusters, so the read-back checks more than one cluster of content.
        new Random(1).NextBytes(data);
        using var fs = new DiscUtilsFileSystem.DiscUtilsFileSystem(null, null, new DiskStream("disk", MakeDiskImage(fileSystem, data)));
        var partition = Assert.Single(fs.GetChildren(EntryPath.Relative("disk")));
        Assert.Equal("Partition1", partition.Name);
        Assert.Contains("top.txt", fs.GetChildren(partition).Select(p => p.Name));
        // The names are sorted because directory order differs between FAT and NTFS.
        Assert.Equal(new[] { "data.bin", "readme.txt" }, fs.GetChildren(partition / "docs").Select(p => p.Name).Order());
        var copy = new MemoryStream();
        using (var stream = fs.Open(partition / "docs" / "data.bin"))
            stream.CopyTo(copy);
        Assert.Equal(data, copy.ToArray());
    }
}
