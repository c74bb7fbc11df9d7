/*
 * Serializable body pairing a ParentReference with a name, written as the "parentReference" and
 * "name" JSON fields of a patch request.
 */
using Newtonsoft.Json;

namespace GalrozaOne.AzureFileSystem.Models;

public class PatchParentFolderModel
{
    private ParentReference parentReference;
    private string name;

    [JsonProperty("parentReference")]
    public ParentReference ParentReference { get => parentReference; set => parentReference = value; }
    [JsonProperty("name")]
    public string Name { get => name; set => name = value; }
}
