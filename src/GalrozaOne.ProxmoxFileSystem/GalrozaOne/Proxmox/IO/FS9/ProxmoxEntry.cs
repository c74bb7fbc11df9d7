using GalrozaOne.IO.FS9;
namespace GalrozaOne.Proxmox.IO.FS9;

/// <summary>
/// A proxmox entry (works for storages, pools, rrd files...)
/// </summary>
public class ProxmoxEntry(
    EntryPath innerEntryPath,
    ResourceType type,
    string? instanceName = null,
    string? displayName = null,
    string? status = null)
    : EntryPath(innerEntryPath)
{
    private readonly string? _displayName = displayName;
    private readonly string? _instanceName = instanceName;
    private readonly string? _status = status;
    private readonly ResourceType _type = type;

    /// <summary>
    /// Gets the display name.
    /// </summary>
    /// <value>The display name.</value>
    public string? DisplayName => _displayName;

    /// <summary>
    /// Gets the name of the instance (VM name for backup).
    /// </summary>
    /// <value>The name of the instance.</value>
    public string? InstanceName => _instanceName;

    public string? Status => _status;

    ResourceType Type => _type;

    /// <summary>
    /// Gets a value indicating whether the file is VMA file.
    /// </summary>
    /// <value><c>true</c> if this instance is VMA file; otherwise, <c>false</c>.</value>
    public bool IsVma => TarExtension == ".vma";

    /// <summary>
    /// Gets the display path.
    /// </summary>
    public EntryPath GetDisplayPath(string dumpPath)
    {
        // Format is dumpPath, then "vzdump-", the lower-cased type, "-vm-", the display name (or
        // Name when null), "-", the instance name, then the extension. dumpPath is joined with no
        // separator added, so it must end with one. Example: Lxc type, display name "web",
        // instance "101" gives "vzdump-lxc-vm-web-101.tar" after dumpPath.
        var name = $"{dumpPath}vzdump-{Type.ToString().ToLower()}-vm-{DisplayName ?? Name}-{InstanceName}{TarExtension}";

        // Converts the built string using the current platform's path rules.
        return FromCurrentPlatform(name);
    }

    /// <summary>
    /// Gets the TAR extension for a given resource type
    /// </summary>
    private string TarExtension => Type switch
    {
        ResourceType.Node or ResourceType.Storage or ResourceType.Pool or ResourceType.Qemu or ResourceType.Openvz or ResourceType.Sdn => ".vma",
        ResourceType.Lxc => ".tar",
        _ => ".vma"
    };
}
