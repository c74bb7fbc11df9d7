using System.Buffers.Binary;
using System.Collections.Immutable;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace GalrozaOne.Proxmox.IO.FS9.Vma;

/// <summary>
/// A Proxmox VMA archive (Proxmox's published VMA format, version 1; all numbers big endian): a header with the
/// configuration files and the device table, then extents of up to 59 clusters (64 KiB) of device data, where only the
/// non-zero 4 KiB blocks of a cluster are stored.
/// </summary>
public sealed class VmaArchive : IDisposable
{
    public const int BlockSize = 4096;
    public const int ClusterSize = 16 * BlockSize;
    private const int MinimumHeaderSize = 12288;
    private const int ExtentHeaderSize = 512;
    private const int BlocksPerExtent = 59;
    private const int MaxConfigs = 256;
    private const int MaxDevices = 256;

    private readonly Stream _stream;
    private readonly bool _ownsStream;
    private readonly Dictionary<string, byte[]> _configurations = new();
    private readonly List<(string Name, VmaDevice Device)> _devices = new();

    /// <summary>
    /// Reads the archive's header and indexes its extents.
    /// </summary>
    /// <param name="stream">The archive (readable and seekable)</param>
    /// <param name="ownsStream">Whether disposing the archive disposes the stream</param>
    public VmaArchive(Stream stream, bool ownsStream = true)
    {
        _stream = stream;
        _ownsStream = ownsStream;
        var header = ReadHeader();
        ReadConfigurations(header);
        ReadDevices(header);
        IndexExtents(header.Length);
    }

    /// <summary>The archive's identifier, found again in each extent.</summary>
    public Guid Uuid { get; private set; }

    /// <summary>When the backup was made (UTC).</summary>
    public DateTime CreationTime { get; private set; }

    /// <summary>The configuration files, by name (such as qemu-server.conf).</summary>
    public IReadOnlyDictionary<string, byte[]> Configurations => _configurations;

    /// <summary>The devices (disk images), by name (such as drive-scsi0).</summary>
    public IReadOnlyDictionary<string, VmaDevice> Devices => _devices.ToDictionary(d => d.Name, d => d.Device);

    /// <summary>Opens the device's data: a read-only stream of its full size, with not stored blocks read as zeros.</summary>
    public Stream OpenDevice(VmaDevice device) => new VmaDeviceStream(this, device);

    internal void ReadAt(long offset, Span<byte> buffer)
    {
        lock (_stream)
        {
            _stream.Position = offset;
            _stream.ReadExactly(buffer);
        }
    }

    private int ReadAtMost(long offset, Span<byte> buffer)
    {
        lock (_stream)
        {
            _stream.Position = offset;
            return _stream.ReadAtLeast(buffer, buffer.Length, false);
        }
    }

    private byte[] ReadHeader()
    {
        var start = new byte[MinimumHeaderSize];
        if (ReadAtMost(0, start) < start.Length || Encoding.ASCII.GetString(start, 0, 4) != "VMA\0")
            throw new InvalidDataException("Not a VMA archive");
        if (BinaryPrimitives.ReadUInt32BigEndian(start.AsSpan(4)) != 1)
            throw new InvalidDataException("Unsupported VMA version");
        var headerSize = BinaryPrimitives.ReadUInt32BigEndian(start.AsSpan(56));
        if (headerSize < MinimumHeaderSize || headerSize > int.MaxValue)
            throw new InvalidDataException("Invalid VMA header size");
        var header = new byte[headerSize];
        ReadAt(0, header);

        // the checksum covers the whole header, with its own field zeroed
        var checksum = header.AsSpan(32, 16).ToArray();
        header.AsSpan(32, 16).Clear();
        if (!MD5.HashData(header).AsSpan().SequenceEqual(checksum))
            throw new InvalidDataException("VMA header checksum mismatch");
        checksum.CopyTo(header, 32);

        Uuid = new Guid(header.AsSpan(8, 16), true);
        CreationTime = DateTimeOffset.FromUnixTimeSeconds(BinaryPrimitives.ReadInt64BigEndian(header.AsSpan(24))).UtcDateTime;
        return header;
    }

    /// <summary>
    /// A blob of the header's blob buffer: 2 bytes of size (little endian) then the data.
    /// </summary>
    private static byte[] GetBlob(byte[] header, uint pointer)
    {
        var blobOffset = BinaryPrimitives.ReadUInt32BigEndian(header.AsSpan(48));
        var blobSize = BinaryPrimitives.ReadUInt32BigEndian(header.AsSpan(52));
        if (pointer == 0 || pointer + 2 > blobSize)
            throw new InvalidDataException("Invalid VMA blob pointer");
        var start = (int)(blobOffset + pointer);
        var size = BinaryPrimitives.ReadUInt16LittleEndian(header.AsSpan(start));
        if (pointer + 2 + size > blobSize)
            throw new InvalidDataException("Invalid VMA blob size");
        return header.AsSpan(start + 2, size).ToArray();
    }

    private static string GetBlobString(byte[] header, uint pointer) => Encoding.UTF8.GetString(GetBlob(header, pointer)).TrimEnd('\0');

    private void ReadConfigurations(byte[] header)
    {
        for (var index = 0; index < MaxConfigs; index++)
        {
            var name = BinaryPrimitives.ReadUInt32BigEndian(header.AsSpan(2044 + 4 * index));
            var data = BinaryPrimitives.ReadUInt32BigEndian(header.AsSpan(3068 + 4 * index));
            if (name == 0 && data == 0)
                continue;
            _configurations[GetBlobString(header, name)] = GetBlob(header, data);
        }
    }

    private void ReadDevices(byte[] header)
    {
        // device 0 is never used: the extents mark unused entries with it
        for (var deviceId = 1; deviceId < MaxDevices; deviceId++)
        {
            var deviceInfo = VmaDeviceInfoHeader.Read(header.AsSpan(4096 + VmaDeviceInfoHeader.Size * deviceId));
            if (deviceInfo.DeviceNamePointer == 0)
                continue;
            // its index table indexes the extents, which start right after the header
            _devices.Add((GetBlobString(header, deviceInfo.DeviceNamePointer), new VmaDevice(deviceInfo, deviceId, header.Length)));
        }
    }

    /// <summary>
    /// Builds each device's index table: one entry per cluster, holding the archive offset of the cluster's stored
    /// blocks shifted left by 16, with the mask of stored blocks in the low 16 bits; 0 for a cluster not in the archive.
    /// </summary>
    private void IndexExtents(long offset)
    {
        var tables = _devices.ToDictionary(d => d.Device.DeviceId, d => new long[(d.Device.DeviceInfoHeader.DeviceSize + ClusterSize - 1) / ClusterSize]);
        var extentHeader = new byte[ExtentHeaderSize];
        while (ReadAtMost(offset, extentHeader) == ExtentHeaderSize)
        {
            if (Encoding.ASCII.GetString(extentHeader, 0, 4) != "VMAE" || new Guid(extentHeader.AsSpan(8, 16), true) != Uuid)
                throw new InvalidDataException($"Invalid VMA extent at {offset}");
            var blockCount = BinaryPrimitives.ReadUInt16BigEndian(extentHeader.AsSpan(6));
            var dataOffset = offset + ExtentHeaderSize;
            for (var index = 0; index < BlocksPerExtent; index++)
            {
                var blockInfo = BinaryPrimitives.ReadUInt64BigEndian(extentHeader.AsSpan(40 + 8 * index));
                var deviceId = (int)((blockInfo >> 32) & 0xff);
                if (deviceId == 0)
                    continue;
                var cluster = (long)(blockInfo & 0xffffffff);
                var mask = (int)(blockInfo >> 48);
                if (!tables.TryGetValue(deviceId, out var table) || cluster >= table.Length)
                    throw new InvalidDataException($"VMA extent at {offset} holds an unknown device cluster");
                table[cluster] = (dataOffset << 16) | (long)mask;
                dataOffset += BitOperations.PopCount((uint)mask) * BlockSize;
            }
            offset += ExtentHeaderSize + (long)blockCount * BlockSize;
        }
        for (var index = 0; index < _devices.Count; index++)
        {
            var (name, device) = _devices[index];
            device.IndexTable = ImmutableCollectionsMarshal.AsImmutableArray(tables[device.DeviceId]);
            _devices[index] = (name, device);
        }
    }

    /// <summary>
    /// Where the byte at <paramref name="position"/> of a device stands: its cluster and the offset in that cluster.
    /// </summary>
    internal static IndexedFragmentInformation Locate(long position)
        => new((int)(position / ClusterSize), (int)(position % ClusterSize));

    public void Dispose()
    {
        if (_ownsStream)
            _stream.Dispose();
    }
}
