namespace GalrozaOne.Utility;

/// <summary>
/// Reads resources embedded beside a type.
/// </summary>
public static class SiblingResourceExtensions
{
    /// <summary>
    /// The bytes of the resource embedded beside the type (named after its namespace), or null when absent.
    /// </summary>
    public static byte[]? GetSiblingResourceBytes(this Type type, string name) => type.OpenSiblingResource(name)?.DisposeToBytes();
}
