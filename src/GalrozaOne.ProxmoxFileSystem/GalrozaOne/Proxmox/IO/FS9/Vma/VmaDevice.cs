using System.Collections.Immutable;

namespace GalrozaOne.Proxmox.IO.FS9.Vma;

/// <summary>
/// This is a mutable struct, so a copy taken from a collection or a readonly field will not see
/// later setter calls.
/// </summary>
public struct VmaDevice
{
    private VmaDeviceInfoHeader _deviceInfoHeader;
    private int _deviceId;
    private long _offsetOfIndexTable;
    private ImmutableArray<long> _indexTable;

    public VmaDevice(VmaDeviceInfoHeader deviceInfoHeader, int deviceId, long offsetOfIndexTable)
    {
        // The constructor leaves the table as a default ImmutableArray, where IsDefault is true
        // and Length or enumeration throws, so it must be assigned before use.
        _indexTable = default;
        _deviceInfoHeader = deviceInfoHeader;
        _deviceId = deviceId;
        _offsetOfIndexTable = offsetOfIndexTable;
    }

    /// <summary>
    /// Gets or sets the device info header.
    /// </summary>
    public VmaDeviceInfoHeader DeviceInfoHeader { readonly get => _deviceInfoHeader; set => _deviceInfoHeader = value; }
    /// <summary>
    /// Gets or sets the device identifier.
    /// </summary>
    public int DeviceId { readonly get => _deviceId; set => _deviceId = value; }
    /// <summary>
    /// Gets or sets the offset of index table.
    /// </summary>
    public long OffsetOfIndexTable { readonly get => _offsetOfIndexTable; set => _offsetOfIndexTable = value; }
    /// <summary>
    /// Gets or sets the index table.
    /// </summary>
    public ImmutableArray<long> IndexTable { readonly get => _indexTable; set => _indexTable = value; }
}
