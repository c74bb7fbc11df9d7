using System.Dynamic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;

/// <summary>
/// Converts request and response bodies
/// </summary>
internal static partial class BodyConverter
{
    /// <summary>
    /// Reads a response body as <typeparamref name="TResult"/> (an empty body gives the default).
    /// </summary>
    public static TResult FromResponse<TResult>(HttpResponseMessage response)
    {
        var text = response.Content?.ReadAsStringAsync().Result;
        if (string.IsNullOrEmpty(text))
            return default;
        return ToResult<TResult>(text, response.Content.Headers.ContentType, false);
    }

    /// <summary>
    /// A batch response's body (JSON, or text in base64), read as the type it is converted to.
    /// </summary>
    public static dynamic CreateResponse(object body, string contentType)
        => new BatchResponseBody(body, contentType == null ? null : MediaTypeHeaderValue.Parse(contentType));

    private sealed class BatchResponseBody(object body, MediaTypeHeaderValue contentType) : DynamicObject
    {
        public override bool TryConvert(ConvertBinder binder, out object result)
        {
            result = typeof(BodyConverter).GetMethod(nameof(ToResult), BindingFlags.NonPublic | BindingFlags.Static)!
                .MakeGenericMethod(binder.Type).Invoke(null, [body, contentType, true]);
            return true;
        }
    }
}
