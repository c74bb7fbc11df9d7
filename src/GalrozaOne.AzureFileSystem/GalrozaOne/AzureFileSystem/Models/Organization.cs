/*
 * Deserialization model that reads only an organization's "displayName" JSON field into
 * DisplayName.
 */
using Newtonsoft.Json;

namespace GalrozaOne.AzureFileSystem.Models;

[Serializable]
public class Organization
{
    private string displayName;

    [JsonProperty("displayName")]
    public string DisplayName { get => displayName; set => displayName = value; }
}
