/*
 * Payload for creating a folder; each property is tied to its Graph-style key, including the
 * conflict-behavior annotation, through MappedProperty rather than JSON attributes.
 */
namespace GalrozaOne.AzureFileSystem.Models
{
    public class CreateFolder : MappedObject
    {
        [MappedProperty("name")]
        public string Name { get; set; }

        [MappedProperty("displayName")]
        public string DisplayName { get; set; }

        [MappedProperty("@microsoft.graph.conflictBehavior")]
        public ConflictBehavior ConflictBehavior { get; set; }

        [MappedProperty("folder")]
        public object Folder { get; set; }

        [MappedProperty("package")]
        public Package Package { get; set; }
    }
}
