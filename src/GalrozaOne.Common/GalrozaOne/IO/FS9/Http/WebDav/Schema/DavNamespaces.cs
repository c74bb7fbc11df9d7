namespace GalrozaOne.IO.FS9.Http.WebDav.Schema;

/// <summary>
/// Dav known namespaces
/// </summary>
public static class DavNamespaces
{
    /// <summary>
    /// Default DAV: namespace
    /// </summary>
    public const string Dav = "DAV:";
}
