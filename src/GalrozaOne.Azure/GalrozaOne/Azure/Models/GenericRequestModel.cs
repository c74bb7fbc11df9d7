using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GalrozaOne.Azure.Models;

/// <summary>
/// Batch entry sent to the service. Body, headers and dependsOn use DefaultValueHandling.Ignore, so
/// a null value is left out of the JSON instead of being written as null. DependsOn lists other
/// entries by number, though Id is a string.
/// </summary>
[Serializable]
public class GenericRequestModel
{
    /// <summary>
    /// It's a JsonPropertyAttribute
    /// </summary>
    [JsonProperty("id")]
    public string? Id { get; set; }

    /// <summary>
    /// It's a JsonPropertyAttribute
    /// </summary>
    [JsonProperty("method")]
    public string? Method { get; set; }

    /// <summary>
    /// It's a JsonPropertyAttribute
    /// </summary>
    [JsonProperty("url")]
    public string? Url { get; set; }

    /// <summary>
    /// It's a JsonPropertyAttribute
    /// </summary>
    [JsonProperty("body",
        DefaultValueHandling = DefaultValueHandling.Ignore
    )]
    public object? Body { get; set; }

    /// <summary>
    /// It's a JsonPropertyAttribute
    /// </summary>
    [JsonProperty("headers",
        DefaultValueHandling = DefaultValueHandling.Ignore
)]
    public Dictionary<string, string>? Headers { get; set; }

    /// <summary>
    /// It's a JsonPropertyAttribute
    /// </summary>
    [JsonProperty("dependsOn",
        DefaultValueHandling = DefaultValueHandling.Ignore
)]
    public int[]? DependsOn { get; set; }
}
