/*
 * JSON model of one extended property, holding its raw "id" string and its "value".
 */
using Newtonsoft.Json;

namespace GalrozaOne.AzureFileSystem.Models;

public class SingleValueLegacyExtendedProperty
{
    [JsonProperty("id")]
    public string FullID;
    [JsonProperty("value")]
    public string Value;

    /// <summary>
    /// Parses the second space-separated token of FullID, as hex after a 0x prefix and otherwise as
    /// decimal; for example, "Long 0x1F" gives 31.
    /// </summary>
    [JsonIgnore]
    public long ID {
        get
        {
            var property = FullID.Split(' ')[1];
            if (property.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return System.Convert.ToInt64(property[2..], 16);
            return System.Convert.ToInt64(property, 10);
        }
    }
}
