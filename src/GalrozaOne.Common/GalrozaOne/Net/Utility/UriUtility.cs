using System;
using System.Net;

namespace GalrozaOne.Net.Utility;

/// <summary>
/// URI helpers of the common library; credential parsing is the one of GalrozaOne.Http.Utility.UriUtility.
/// </summary>
public static class UriUtility
{
    /// <summary>
    /// Makes URIs of the scheme know their default port (Uri.Port, Uri.IsDefaultPort), for schemes
    /// that .NET does not already know.
    /// </summary>
    public static void RegisterDefaultPort(string scheme, int port)
    {
        lock (typeof(UriUtility))
        {
            if (!UriParser.IsKnownScheme(scheme))
                UriParser.Register(new GenericUriParser(GenericUriParserOptions.Default), scheme, port);
        }
    }

    /// <summary>
    /// Credential given in the user information of a URI ("user:password@host"), or null.
    /// </summary>
    public static NetworkCredential? GetCredential(this Uri uri) => global::GalrozaOne.Http.Utility.UriUtility.GetCredential(uri);

    public static NetworkCredential? GetCredentialFromUserInfo(string? userInfo) => global::GalrozaOne.Http.Utility.UriUtility.GetCredentialFromUserInfo(userInfo);
}
