namespace GalrozaOne.Resources;

/// <summary>
/// Anchor of the plug-in's embedded images (HardDisk.png, Partition.png, File.png), which sit beside it.
/// </summary>
public static class Resource
{
}
