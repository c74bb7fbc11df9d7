using System.Buffers.Binary;

namespace GalrozaOne.Proxmox.IO.FS9.Vma;

/// <summary>
/// One entry of the VMA header's device table (32 bytes, big endian): where the device's name stands in the blob
/// buffer, and the device's size in bytes.
/// </summary>
public readonly struct VmaDeviceInfoHeader
{
    public const int Size = 32;

    public VmaDeviceInfoHeader(uint deviceNamePointer, ulong deviceSize)
    {
        DeviceNamePointer = deviceNamePointer;
        DeviceSize = deviceSize;
    }

    /// <summary>Offset of the device's name in the blob buffer; 0 for an unused entry.</summary>
    public uint DeviceNamePointer { get; }

    /// <summary>The device's size in bytes.</summary>
    public ulong DeviceSize { get; }

    public static VmaDeviceInfoHeader Read(ReadOnlySpan<byte> data)
        => new(BinaryPrimitives.ReadUInt32BigEndian(data), BinaryPrimitives.ReadUInt64BigEndian(data[8..]));
}
