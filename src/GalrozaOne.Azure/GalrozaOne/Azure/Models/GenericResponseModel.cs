using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;

namespace GalrozaOne.Azure.Models;

/// <summary>
/// Batch result entry matched to its request by Id. Headers start with a case-insensitive
/// dictionary, so "Content-Type" and "content-type" find the same entry.
/// </summary>
[Serializable]
public class GenericResponseModel
{
    /// <summary>
    /// It's a JsonPropertyAttribute
    /// </summary>
    [JsonProperty("id")]
    public string? Id { get; set; }

    /// <summary>
    /// It's a JsonPropertyAttribute
    /// </summary>
    [JsonProperty("status")]
    public HttpStatusCode Status { get; set; }

    /// <summary>
    /// It's a JsonPropertyAttribute
    /// </summary>
    [JsonProperty("headers")]
    public IDictionary<string, string> Headers { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// It's a JsonPropertyAttribute
    /// </summary>
    [JsonProperty("body")]
    public object? Body { get; set; }
}
