using Newtonsoft.Json;
using System;

namespace GalrozaOne.Azure.Models;

/// <summary>
/// Generic container for "value" answers.
/// </summary>
[Serializable]
public class GenericResponseValue<T>
    where T : class
{
    /// <summary>
    /// It's a JsonPropertyAttribute
    /// </summary>
    [JsonProperty("value")]
    public T[]? Value { get; set; }
}
