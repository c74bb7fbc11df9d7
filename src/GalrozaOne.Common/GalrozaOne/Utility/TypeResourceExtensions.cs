using System.Text;

namespace GalrozaOne.Utility;

/// <summary>
/// Text resources embedded beside a type.
/// </summary>
public static class TypeResourceExtensions
{
    /// <summary>
    /// Loads the text of the resource embedded beside the type (named after its namespace).
    /// </summary>
    /// <exception cref="MissingManifestResourceException">No such resource</exception>
    public static string LoadSiblingTextResource(this Type type, string name)
    {
        using var stream = type.OpenSiblingResource(name)
            ?? throw new System.Resources.MissingManifestResourceException($"{type.Namespace}.{name}");
        using var reader = new StreamReader(stream, Encoding.UTF8);
        return reader.ReadToEnd();
    }
}
