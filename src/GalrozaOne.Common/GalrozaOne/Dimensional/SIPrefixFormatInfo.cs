using System;

namespace GalrozaOne.Dimensional;

/// <summary>
/// Format information for values with SI prefixes: put it in a format provider to choose decimal prefixes (k = 1000)
/// over binary prefixes (Ki = 1024), which are used when the provider gives none.
/// </summary>
public class SIPrefixFormatInfo : IFormatProvider
{
    public bool UseBinaryPrefixes { get; set; } = true;

    public object? GetFormat(Type? formatType) => formatType == typeof(SIPrefixFormatInfo) ? this : null;
}
