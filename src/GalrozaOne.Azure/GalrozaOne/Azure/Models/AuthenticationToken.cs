using System;
using GalrozaOne.Utility;
using Newtonsoft.Json;

// ReSharper disable InconsistentNaming

namespace GalrozaOne.Azure.Models;

/// <summary>
/// Microsoft Graph API authentication token
/// </summary>
[Serializable]
public class AuthenticationToken
{
    /// <summary>
    /// Gets the access token.
    /// </summary>
    [JsonProperty("access_token")]
    public string? AccessToken { get; set; }
    /// <summary>
    /// Gets the refresh token.
    /// </summary>
    [JsonProperty("refresh_token")]
    public string? RefreshToken { get; set; }

    /// <summary>
    /// Gets the type of the token.
    /// </summary>
    [JsonProperty("token_type")]
    public string? TokenType { get; set; }

    /// <summary>
    /// Gets the expiration in seconds.
    /// </summary>
    [JsonProperty("expires_in")]
    public int? ExpiresIn { get; set; }

    /// <summary>
    /// Gets the expiration.
    /// </summary>
    [JsonProperty("expires_on")]
    public long? ExpiresOn { get; set; }

    /// <summary>
    /// Gets the resource.
    /// </summary>
    [JsonProperty("resource")]
    public string? Resource { get; set; }

    /// <summary>
    /// Gets the scope.
    /// </summary>
    [JsonProperty("scope")]
    public string? Scope { get; set; }

    /// <summary>
    /// Gets the identifier token.
    /// </summary>
    [JsonProperty("id_token")]
    public string? IdToken { get; set; }

    /// <summary>
    /// Gets the expiry.
    /// </summary>
    /// <value>
    /// The expiry.
    /// </value>
    public DateTime Expiry => ExpiresOn != null ? ExpiresOn.Value.ToDateTime() : ExpiresIn != null ? Time.Now.DateTimeUtc.AddSeconds(ExpiresIn.Value) : DateTimeUtility.UtcMaxValue;
}
