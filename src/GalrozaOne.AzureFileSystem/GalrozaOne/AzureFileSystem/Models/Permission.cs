namespace GalrozaOne.AzureFileSystem.Models
{
    /// <summary>
    /// A sharing permission of a drive item.
    /// </summary>
    public class Permission : MappedObject
    {
        [MappedProperty("id")]
        public string Id { get; set; }

        [MappedProperty("roles")]
        public string[] Roles { get; set; }
    }
}
