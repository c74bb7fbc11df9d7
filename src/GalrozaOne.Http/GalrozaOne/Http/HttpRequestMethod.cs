using GalrozaOne.Http.IO;
using GalrozaOne.Http.IO.ContentStream;

namespace GalrozaOne.Http;

/// <summary>
/// HTTP request methods
/// </summary>
public static class HttpRequestMethod
{
    /// <summary>
    /// Method names are compared case-insensitively by the helpers below, so these constants only
    /// fix the spelling used when writing.
    /// </summary>
    public const string Connect = "CONNECT";
    public const string Get = "GET";
    /// <summary>
    /// QUERY counts both as carrying content and as a read, so it is the one method matched by both
    /// helpers.
    /// </summary>
    public const string Query = "QUERY";
    public const string Post = "POST";
    public const string Delete = "DELETE";
    public const string Put = "PUT";
    public const string Head = "HEAD";

    /// <summary>
    /// Determines whether the method has HTTP content (used by proxy)
    /// </summary>
    /// <param name="method">The method.</param>
    /// <returns></returns>
    public static bool HasHttpContent(this string method) => StringExtensions.EqualsIgnoreCase(method, Post) || StringExtensions.EqualsIgnoreCase(method, Put) || StringExtensions.EqualsIgnoreCase(method, Query);

    /// <summary>
    /// Determines whether the method is a read
    /// </summary>
    public static bool IsHttpRead(this string method) => StringExtensions.EqualsIgnoreCase(method, Get) || StringExtensions.EqualsIgnoreCase(method, Head) || StringExtensions.EqualsIgnoreCase(method, Query);
}
