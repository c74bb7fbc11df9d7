using System;
using Newtonsoft.Json;

// ReSharper disable InconsistentNaming

namespace GalrozaOne.Azure.Models;

/// <summary>
/// create Upload Sessions response
/// </summary>
[Serializable]
public class CreateUploadSessionsResponse
{
    /// <summary>
    /// Gets and sets url for uploading file
    /// </summary>
    [JsonProperty("uploadUrl")]
    public string? UploadUrl { get; set; }

    /// <summary>
    /// Gets and sets the expirationDateTime of uploadUrl
    /// </summary>
    [JsonProperty("expirationDateTime")]
    public DateTime ExpirationDateTime { get; set; }
}
