using System.Collections.Concurrent;
using GalrozaOne.Serialization;
using GalrozaOne.Utility;
using GuerrillaNtp;
using Newtonsoft.Json;

namespace GalrozaOne.Net.Http.Rest;

/// <summary>
/// Verifies that the authorization header provided is valid.
/// </summary>
public enum RestMethodAuthenticationType
{
    /// <summary>
    /// Validates the method against WWW-Authenticate
    /// </summary>
    WwwAuthenticate,

    /// <summary>
    /// No authentication
    /// </summary>
    None,

    /// <summary>
    /// Check valid session.
    /// </summary>
    Session,

    /// <summary>
    /// Allow anonymous local requests  or require WwwAuthenticate
    /// </summary>
    AnonymousLocalOrWwwAuthenticate,
}

/// <summary>
/// Http Got, Put, Post and Delete verbs
/// </summary>
public static class RestVerb
{
    /// <summary>
    /// Get
    /// </summary>
    public const string Get = "GET";

    /// <summary>
    /// Put
    /// </summary>
    public const string Put = "PUT";

    /// <summary>
    /// Post
    /// </summary>
    public const string Post = "POST";

    /// <summary>
    /// Delete
    /// </summary>
    public const string Delete = "DELETE";
}
