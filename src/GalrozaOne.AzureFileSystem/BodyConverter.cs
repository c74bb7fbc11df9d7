/*
 * Turns outgoing bodies into HTTP content or into a body and content-type pair for a batch entry,
 * and turns response bodies back into typed results. JSON is the default in both directions.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using GalrozaOne.AzureFileSystem.Models;
using GalrozaOne.Http;
using GalrozaOne.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Converts request and response bodies
/// </summary>
internal static partial class BodyConverter
{
    /// <summary>
    /// The HttpContent and string checks come before the JSON fallback, so a string is sent as is
    /// rather than as a quoted JSON string.
    /// </summary>
    public static HttpContent ToHttpContent(object body)
    {
        if (body == null)
            return null;
        if (body is HttpContent httpContent)
            return httpContent;
        if (body is string text)
            return new StringContent(text);
        return new StringContent(JsonConvert.SerializeObject(body)) { Headers = { ContentType = new MediaTypeHeaderValue("application/json") } };
    }

    /// <summary>
    /// A string is tagged "text/plain"; any other non-null object becomes a JObject with a null
    /// type, so the caller adds no Content-Type header; null yields (null, null).
    /// </summary>
    public static (object Body, string ContentType) ToBodyAndType(object body)
    {
        if (body is Stream)
            throw new NotSupportedException();
        if (body is byte[])
            throw new NotSupportedException();
        if (body is string text)
            return (text, "text/plain");
        if (body != null)
            return (JObject.FromObject(body), null);
        return (null, null);
    }

    private static TResult ToResult<TResult>(object body, MediaTypeHeaderValue contentType, bool base64)
    {
        // A response with no media type is handled as JSON.
        if (contentType?.MediaType == null || KnownMimeTypes.IsJson(contentType.MediaType))
        {
            // A string result gets the raw body text, and a null body stays null.
            if (typeof(TResult) == typeof(string))
                return (TResult)(object)body?.ToString();
            var json = body.ToString();
            // Types deriving from MappedObject are built by MappedObject.Create; all others go
            // through Json.NET deserialization.
            if (!typeof(MappedObject).IsAssignableFrom(typeof(TResult)))
                return JsonConvert.DeserializeObject<TResult>(json);
            return MappedObject.Create<TResult>(json);
        }

        // Plain text becomes a Stream only for a string body. It is either base64-decoded or taken
        // as UTF-8 bytes, and every other combination throws.
        if (contentType.MediaType == "text/plain" && body is string text && typeof(TResult) == typeof(Stream))
            return (TResult)(object)new MemoryStream(base64 ? text.Base64ToBytes() : Encoding.UTF8.GetBytes(text));

        throw new NotSupportedException();
    }
}
