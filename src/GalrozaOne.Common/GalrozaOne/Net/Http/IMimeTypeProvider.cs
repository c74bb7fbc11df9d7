using System;
using System.Collections.Concurrent;
using GalrozaOne.Information;
using GalrozaOne.Information.Platform;
using GalrozaOne.Threading;

namespace GalrozaOne.Net.Http;

/// <summary>
///     Provides access to MIME type
/// </summary>
[PlatformImplementation]
public interface IMimeTypeProvider
{
    /// <summary>
    ///     Gets the MIME type by file name.
    /// </summary>
    /// <param name="fileName">Name of the file.</param>
    /// <returns></returns>
    string GetMimeTypeByName(string fileName);

    /// <summary>
    ///     Gets the extension associated with the MIME type.
    /// </summary>
    /// <param name="mimeType">Type of the MIME.</param>
    /// <returns>
    ///     Extension for the default MIME type.
    /// </returns>
    string GetExtensionByMimeType(string mimeType);
}
