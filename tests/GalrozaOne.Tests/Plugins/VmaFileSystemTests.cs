using System;
using System.Buffers.Binary;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using GalrozaOne.IO.FS9;
using Xunit;

namespace GalrozaOne.Tests.Plugins;

public class VmaFileSystemTests : IDisposable
{
    /// <summary>
    /// Every test instance gets its own temporary folder, and Dispose deletes it with its contents.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory("galroza-vma-").FullName;

    public void Dispose() => Directory.Delete(folder, true);

    // A VMA archive as Proxmox writes it (version 1, big endian): one configuration file and one 128 KiB disk
    // whose second cluster holds a single non-zero 4 KiB block.
    private static byte[] MakeArchive(byte[] config, byte[] block)
    {
        var uuid = Guid.NewGuid();
        var blobs = new MemoryStream();
        // The leading zero byte means the first blob's pointer is 1 and not 0.
        blobs.WriteByte(0);
        uint AddBlob(byte[] data)
        {
            var pointer = (uint)blobs.Length;
            // Each blob is a two-byte length followed by its bytes, and the pointer returned is
            // the blob's offset within the blob area.
            blobs.Write(BitConverter.GetBytes((ushort)data.Length));
            blobs.Write(data);
            return pointer;
        }
        var configName = AddBlob(Encoding.UTF8.GetBytes("qemu-server.conf\0"));
        var configData = AddBlob(config);
        var deviceName = AddBlob(Encoding.UTF8.GetBytes("drive-scsi0\0"));

        // The blob area is copied in at offset 12288, so the header's length is 12288 plus the
        // blob area's length, the value written at offset 56.
        var header = new byte[12288 + blobs.Length];
        Encoding.ASCII.GetBytes("VMA\0").CopyTo(header, 0);
        BinaryPrimitives.WriteUInt32BigEndian(header.AsSpan(4), 1);
        uuid.TryWriteBytes(header.AsSpan(8, 16), true, out _);
        BinaryPrimitives.WriteInt64BigEndian(header.AsSpan(24), 1_700_000_000);
        BinaryPrimitives.WriteUInt32BigEndian(header.AsSpan(48), 12288);
        BinaryPrimitives.WriteUInt32BigEndian(header.AsSpan(52), (uint)blobs.Length);
        BinaryPrimitives.WriteUInt32BigEndian(header.AsSpan(56), (uint)header.Length);
        BinaryPrimitives.WriteUInt32BigEndian(header.AsSpan(2044), configName);
        BinaryPrimitives.WriteUInt32BigEndian(header.AsSpan(3068), configData);
        BinaryPrimitives.WriteUInt32BigEndian(header.AsSpan(4096 + 32), deviceName);
        BinaryPrimitives.WriteUInt64BigEndian(header.AsSpan(4096 + 32 + 8), 2 * 65536);
        blobs.ToArray().CopyTo(header, 12288);
        // The MD5 is computed while bytes 32 to 47 are still zero, then written there, so every
        // field has to be in place before this line.
        MD5.HashData(header).CopyTo(header, 32);

        // The extent carries the same uuid as the header and one 64-bit entry at offset 40 that
        // describes the stored block which follows it.
        var extent = new byte[512];
        Encoding.ASCII.GetBytes("VMAE").CopyTo(extent, 0);
        BinaryPrimitives.WriteUInt16BigEndian(extent.AsSpan(6), 1);
        uuid.TryWriteBytes(extent.AsSpan(8, 16), true, out _);
        // cluster 1 of device 1, with only its third block stored
        BinaryPrimitives.WriteUInt64BigEndian(extent.AsSpan(40), (0b100UL << 48) | (1UL << 32) | 1);
        // The archive is the header, then the extent, then the 4096 stored bytes, with no padding
        // between them.
        return header.Concat(extent).Concat(block).ToArray();
    }

    [Fact]
    public void AVmaArchiveListsItsEntriesAndReadsTheDiskWithUnstoredBlocksAsZeros()
    {
        var block = Enumerable.Range(0, 4096).Select(i => (byte)(i % 251 + 1)).ToArray();
        var path = Path.Combine(folder, "vm-100.vma");
        File.WriteAllBytes(path, MakeArchive("cores: 2\n"u8.ToArray(), block));

        using var fs = UnifiedFileSystem9.CreateUnified();
        // The vma scheme with the host localhost and the file's absolute path opens the archive
        // file itself as a folder.
        var archive = EntryPath.FromUri(new Uri("vma://localhost" + path));
        Assert.Equal(new[] { "drive-scsi0", "qemu-server.conf" }, fs.GetChildren(archive).Select(p => p.Name).OrderBy(n => n));

        using (var config = new StreamReader(fs.Open(archive / "qemu-server.conf")))
            Assert.Equal("cores: 2\n", config.ReadToEnd());

        var disk = new MemoryStream();
        using (var device = fs.Open(archive / "drive-scsi0"))
            device.CopyTo(disk);
        // The disk is 2 × 65536 = 131072 bytes; cluster 1 starts at 65536, and its third block
        // starts 2 × 4096 bytes later, at 73728, where the stored block is expected. Every other
        // byte is zero.
        var expected = new byte[2 * 65536];
        block.CopyTo(expected, 65536 + 2 * 4096);
        Assert.Equal(expected, disk.ToArray());
    }
}
