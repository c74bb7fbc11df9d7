using System.Net;

namespace GalrozaOne.Http.Utility;

/// <summary>
/// URI helpers.
/// </summary>
public static class UriUtility
{
    /// <summary>
    /// Path and query as they go on a request line (escaped).
    /// </summary>
    public static string GetEncodedPathAndQuery(Uri uri)
    {
        if (uri.IsAbsoluteUri)
            return uri.GetComponents(UriComponents.PathAndQuery, UriFormat.UriEscaped);
        var relative = uri.OriginalString;
        var queryIndex = relative.IndexOf('?');
        var path = queryIndex < 0 ? relative : relative[..queryIndex];
        var query = queryIndex < 0 ? "" : relative[queryIndex..];
        if (!path.StartsWith("/"))
            path = "/" + path;
        return Uri.EscapeUriString(path) + EscapeQuery(query);
    }

    private static string EscapeQuery(string query) =>
        string.Concat(query.Select(c => c <= ' ' || c > '~' || c == '"' || c == '<' || c == '>' ? Uri.EscapeDataString(c.ToString()) : c.ToString()));

    /// <summary>
    /// The path of a URI as it was given (still escaped).
    /// </summary>
    public static string GetRawAbsolutePath(this Uri uri)
    {
        if (uri.IsAbsoluteUri)
            return uri.GetComponents(UriComponents.Path | UriComponents.KeepDelimiter, UriFormat.UriEscaped);
        var relative = uri.OriginalString;
        var end = relative.IndexOfAny(['?', '#']);
        return end < 0 ? relative : relative[..end];
    }

    /// <summary>
    /// Encodes each segment of a path (RFC 3986: only unreserved characters stay), keeping the slashes.
    /// </summary>
    public static string GetEncodedAbsolutePath(this string rawAbsolutePath, System.Text.Encoding encoding) =>
        string.Join("/", rawAbsolutePath.Split('/').Select(segment => EncodeRfc3986(Uri.UnescapeDataString(segment), encoding)));

    /// <summary>
    /// Percent-encodes all but the unreserved characters (letters, digits, '-', '.', '_', '~').
    /// </summary>
    public static string EncodeRfc3986(string value, System.Text.Encoding encoding)
    {
        var builder = new System.Text.StringBuilder();
        foreach (var b in encoding.GetBytes(value))
        {
            var c = (char)b;
            if (c is >= 'A' and <= 'Z' or >= 'a' and <= 'z' or >= '0' and <= '9' or '-' or '.' or '_' or '~')
                builder.Append(c);
            else
                builder.Append('%').Append(b.ToString("X2"));
        }
        return builder.ToString();
    }

    /// <summary>
    /// Credential given in the user information of a URI ("user:password@host"), or null.
    /// </summary>
    public static NetworkCredential? GetCredential(Uri uri) => uri.IsAbsoluteUri ? GetCredentialFromUserInfo(uri.UserInfo) : null;

    public static NetworkCredential? GetCredentialFromUserInfo(string? userInfo)
    {
        if (string.IsNullOrEmpty(userInfo))
            return null;
        var parts = userInfo.Split(':', 2);
        return new NetworkCredential(Uri.UnescapeDataString(parts[0]), parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : null);
    }
}

/// <summary>
/// One "name=value" parameter of a query string.
/// </summary>
public class QueryParameter
{
    public QueryParameter(string name, string? value)
    {
        Name = name;
        Value = value;
    }

    public string Name { get; }

    public string? Value { get; }

    public static QueryParameter FromString(string literal)
    {
        var parts = literal.Split('=', 2);
        return new QueryParameter(Uri.UnescapeDataString(parts[0].Replace('+', ' ')),
            parts.Length > 1 ? Uri.UnescapeDataString(parts[1].Replace('+', ' ')) : null);
    }

    public bool Matches(string name, bool caseSensitive) =>
        string.Equals(Name, name, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// "name=value", both encoded the RFC 3986 way.
    /// </summary>
    public string GetEncoded(System.Text.Encoding encoding) =>
        UriUtility.EncodeRfc3986(Name, encoding) + "=" + UriUtility.EncodeRfc3986(Value ?? "", encoding);

    public override string ToString() => Value == null ? Uri.EscapeDataString(Name) : Uri.EscapeDataString(Name) + "=" + Uri.EscapeDataString(Value);
}
