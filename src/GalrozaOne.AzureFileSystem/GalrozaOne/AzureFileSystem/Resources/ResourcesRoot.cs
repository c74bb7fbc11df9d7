namespace GalrozaOne.AzureFileSystem.Resources
{
    /// <summary>
    /// Marks the namespace of the plug-in's embedded resources (icons are read beside it).
    /// </summary>
    public static class ResourcesRoot
    {
    }
}
