/*
 * Builder for a JSON body holding a "singleValueExtendedProperties" list that starts empty and is
 * filled through Add.
 */
using Newtonsoft.Json;

namespace GalrozaOne.AzureFileSystem.Models;

public class SingleValueExtendedProperty
{
    [JsonProperty("singleValueExtendedProperties")] 
    public List<SingleValueLegacyExtendedProperty> SingleValueExtendedProperties = new();

    /// <summary>
    /// Returns this instance so several Add calls can be chained.
    /// </summary>
    public SingleValueExtendedProperty Add(SingleValueLegacyExtendedProperty singleValueLegacyExtendedProperty)
    {
        SingleValueExtendedProperties.Add(singleValueLegacyExtendedProperty);
        return this;
    }
}
