using Newtonsoft.Json;
using System;
using System.Collections.Generic;

#nullable enable

namespace GalrozaOne.Azure.Models;

/// <summary>
/// Graph error model
/// </summary>
[Serializable]
public class ErrorModel
{
    /// <summary>
    /// It's a JsonPropertyAttribute
    /// </summary>
    [JsonProperty("error")]
    public string? Error { get; set; }

    /// <summary>
    /// It's a JsonPropertyAttribute
    /// </summary>
    [JsonProperty("error_description")]
    public string? ErrorDescription { get; set; }

    /// <summary>
    /// It's a JsonPropertyAttribute
    /// </summary>
    [JsonProperty("error_codes")]
    public IEnumerable<int>? ErrorCodes { get; set; }

    /// <summary>
    /// It's a JsonPropertyAttribute
    /// </summary>
    [JsonProperty("timestamp")]
    public DateTime Timestamp { get; set; }

    /// <summary>
    /// It's a JsonPropertyAttribute
    /// </summary>
    [JsonProperty("trace_id")]
    public string? TraceId { get; set; }

    /// <summary>
    /// It's a JsonPropertyAttribute
    /// </summary>
    [JsonProperty("correlation_id")]
    [JetBrains.Annotations.NotNull]
    public string? CorrelationId { get; set; }

    /// <summary>
    /// Link to error documentation.
    /// </summary>
    [JsonProperty("error_uri")]
    public string? ErrorUri { get; set; }
}
