namespace GalrozaOne.Proxmox;

/// <summary>
/// Marks the Proxmox plug-in assembly, so that a program can name it and keep it.
/// </summary>
public static class ProxmoxAssembly
{
}
