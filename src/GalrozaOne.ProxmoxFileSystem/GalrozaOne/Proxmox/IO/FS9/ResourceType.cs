namespace GalrozaOne.Proxmox.IO.FS9;

/// <summary>
/// The kinds of Proxmox VE cluster resources.
/// </summary>
public enum ResourceType
{
    Node,
    Storage,
    Pool,
    Qemu,
    Lxc,
    Openvz,
    Sdn,
}
