/*
 * Holds a drive item as path segments plus an optional ID, and builds its relative request path
 * from them. GetPath uses the ID form "items/{ID}" when an ID is set, and otherwise the path form
 * under "root", with an optional spec appended. GetParent drops the last segment and clears the
 * ID, so a parent is always addressed by path.
 */
namespace GalrozaOne.AzureFileSystem.Services;

using System.Runtime.Serialization;
using Utility;

/// <summary>
/// A drive item with a path part
/// </summary>
[DataContract(Name = nameof(AzurePathDriveItemPart))]
public class AzurePathDriveItemPart
{
    [DataMember(Name = nameof(Path))]
    public string[] Path { get; init; }
    [DataMember(Name = nameof(ID))]
    public string ID { get; init; }

    /// <summary>
    /// Initializes a new instance of the <see cref="AzurePathDriveItemPart" /> class.
    /// </summary>
    public AzurePathDriveItemPart(IEnumerable<string> path, string id)
    {
        Path = path.ToArray();
        ID = id;
    }

    /// <summary>
    /// Gets the drive item parent.
    /// </summary>
    /// <returns></returns>
    public AzurePathDriveItemPart GetParent()
    {
        // The root has no parent, so null is returned.
        if (Path.Length == 0)
            return null;
        return new AzurePathDriveItemPart(Path.Take(Path.Length - 1), null);
    }

    private static string Concat(string prefix, string separator, string suffix)
    {
        if (suffix.IsNullOrEmpty())
            return prefix;
        return prefix + separator + suffix;
    }

    public string GetPathUriPath(string spec = null)
    {
        if (Path.Length == 0)
            return Concat("root", "/", spec);
        // Example: Path ["a","b"] with spec "children" gives "root:/a/b:/children".
        return Concat("root:/" + string.Join('/', Path), ":/", spec);
    }

    public string GetIDUriPath(string spec = null)
    {
        return Concat("items/" + ID, "/", spec);
    }

    public string GetPath(string spec = null)
    {
        if (ID is null)
            return GetPathUriPath(spec);
        return GetIDUriPath(spec);
    }
}
