/*
 * Maps a file extension to its MIME type through Uniform Type Identifiers. It yields at most one
 * pair of MIME type and dotted extension, and yields nothing when no extension is given or no
 * preferred type exists.
 */
using GalrozaOne.MacOs;
using GalrozaOne.MacOs.Foundation;
using GalrozaOne.MacOs.UniformTypeIdentifiers;
using GalrozaOne.Net.Http;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Uniform type identifiers implementation of MimeTypeProvider
/// </summary>
[UsedImplicitly]
internal sealed class UtiMimeTypeProvider : GalrozaOne.Net.Http.MimeTypeProvider
{
    /// <summary>
    /// Enumerates the mime types.
    /// </summary>
    /// <returns></returns>
    protected override IEnumerable<MimeTuple> EnumerateMimeTypes(string? extension = null)
    {
        try
        {
            // ToArray runs the lazy iterator here, so type or method load failures from the UTType
            // calls are caught below instead of at the caller.
            return Enumerate(extension).ToArray();
        }
        catch (TypeLoadException)
        {
        }
        catch (MissingMethodException)
        {
        }
        return Array.Empty<MimeTuple>();
    }

    private static IEnumerable<MimeTuple> Enumerate(string? extension)
    {
        if (extension == null)
            yield break;
        var type = UTType.TypeWithFilenameExtension(extension.Replace(".", "")).PreferredMIMEType();
        if (type?.ToString() is not {} typeString)
            yield break;
        yield return new MimeTuple(typeString, $".{extension}");
    }
}
