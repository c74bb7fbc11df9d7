using System.Net.Http;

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
}
