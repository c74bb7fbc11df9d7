/*
 * JSON model holding a reference's "id" and "driveId" values, both nullable strings that may be
 * absent.
 */
using Newtonsoft.Json;

namespace GalrozaOne.AzureFileSystem.Models;

public class ParentReference
{
    private string? id;
    private string? driveId;

    [JsonProperty("id")]
    public string? Id { get => id; set => id = value; }
    [JsonProperty("driveId")]
    public string? DriveId { get => driveId; set => driveId = value; }
}
