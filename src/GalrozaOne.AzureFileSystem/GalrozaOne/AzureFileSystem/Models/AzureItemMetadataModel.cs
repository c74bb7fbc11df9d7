namespace GalrozaOne.AzureFileSystem.Models
{
    /// <summary>
    /// A facet of a drive item ("folder", "file"): its presence tells the item's kind.
    /// </summary>
    public class AzureItemMetadataModel : MappedObject
    {
    }
}
