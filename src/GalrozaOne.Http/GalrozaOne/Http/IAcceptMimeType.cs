using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mime;

namespace GalrozaOne.Http;

/// <summary>
/// Something that tells which MIME types it accepts (an HTTP request's "Accept" header, a serializer)
/// </summary>
public interface IAcceptMimeType
{
    /// <summary>
    /// Gets the accepted types, preferred first.
    /// </summary>
    IEnumerable<ContentType> Accept { get; }
}

/// <summary>
/// Extensions to <see cref="IAcceptMimeType"/>
/// </summary>
public static class AcceptMimeTypeExtensions
{
    /// <summary>
    /// Determines whether the given MIME type is accepted; nothing listed accepts everything, "*/*" and "type/*" match.
    /// </summary>
    /// <param name="acceptMimeType">The accepting side.</param>
    /// <param name="mimeType">The MIME type.</param>
    public static bool Accepts(this IAcceptMimeType acceptMimeType, string mimeType)
    {
        var accepted = acceptMimeType.Accept.ToList();
        if (accepted.Count == 0)
            return true;
        var major = mimeType.Split('/')[0];
        return accepted.Any(a => a.MediaType == "*/*"
                                 || a.MediaType.Equals(mimeType, StringComparison.OrdinalIgnoreCase)
                                 || a.MediaType.Equals(major + "/*", StringComparison.OrdinalIgnoreCase));
    }
}
