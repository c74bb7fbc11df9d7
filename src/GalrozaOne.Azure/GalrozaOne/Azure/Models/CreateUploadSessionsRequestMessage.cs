using System;
using Newtonsoft.Json;

// ReSharper disable InconsistentNaming

namespace GalrozaOne.Azure.Models;

/// <summary>
/// Create Upload Sessions Request Message
/// </summary>
[Serializable]
public class CreateUploadSessionsRequestMessage
{
    /// <summary>
    /// Gets and sets the uploadSession item
    /// </summary>
    [JsonProperty("item")]
    public ItemProperty? Item { get; set; }
}
