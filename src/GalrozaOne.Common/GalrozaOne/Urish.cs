/*
 * Wraps a Uri parsed leniently from text, adding a default scheme when the literal alone is not a
 * usable absolute URI. FromLiteral and the implicit string conversion return null for null or
 * empty text. The implicit Uri conversion reads the resolved Uri.
 */
using System;
using GalrozaOne.Utility;

namespace GalrozaOne;

public class Urish
{
    private readonly Uri resolvedUri;

    public Urish(string literal, string defaultScheme = null)
    {
        // A literal that parses as an absolute URI is used as it is, unless it reads as host:port
        // without "://". Otherwise the default scheme, http unless given, is prefixed.
        var uri = tryCast(literal);
        var colon = uri == null ? -1 : literal.IndexOf(':');
        if (uri != null && !literal.Contains("://") && colon >= 0 && colon + 1 < literal.Length
            && char.IsDigit(literal[colon + 1]))
            uri = null;
        // If this second parse also fails, resolvedUri stays null.
        if (uri == null)
            uri = tryCast(literal, defaultScheme ?? Uri.UriSchemeHttp);
        resolvedUri = uri;
    }

    public Uri Uri => resolvedUri;

    /// <summary>
    /// Only UriFormatException is caught; a null string makes the Uri constructor throw
    /// ArgumentNullException.
    /// </summary>
    private static Uri tryCast(string uri)
    {
        Uri actualUri;
        try
        {
            actualUri = new Uri(uri);
        }
        catch (UriFormatException)
        {
            return null;
        }

        return actualUri;
    }

    private static Uri tryCast(string literal, string scheme)
    {
        return tryCast(scheme + "://" + literal);
    }

    public static Urish FromLiteral(string literal, string defaultScheme = null)
    {
        if (literal.IsNullOrEmpty())
            return null;
        return new Urish(literal, defaultScheme);
    }

    public override string ToString()
    {
        return Uri.ToString();
    }

    public static implicit operator Urish(string s)
    {
        return FromLiteral(s);
    }

    public static implicit operator Uri(Urish urish)
    {
        return urish.Uri;
    }
}
