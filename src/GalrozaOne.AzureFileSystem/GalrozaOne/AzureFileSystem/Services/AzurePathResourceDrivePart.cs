/*
 * Addresses a drive through a resource segment of the form "{Type}/{ID}", or "{Type}/{Name}" when
 * ID is null, with an optional spec appended after a slash. DrivePath is this path with the
 * "drive" spec.
 */
namespace GalrozaOne.AzureFileSystem.Services;

using System.Runtime.Serialization;

[DataContract(Name = nameof(AzurePathResourceDrivePart))]
public class AzurePathResourceDrivePart : AzurePathDrivePart
{
    [DataMember(Name = nameof(Type))]
    public string Type { get; init; }
    [DataMember(Name = nameof(ID))]
    public string ID { get; init; }
    [DataMember(Name = nameof(Name))]
    public string Name { get; init; }

    /// <summary>
    /// Initializes a new instance of the <see cref="AzurePathResourceDrivePart" /> class.
    /// </summary>
    public AzurePathResourceDrivePart(string type, string id = null, string name = null)
    {
        Type = type;
        ID = id;
        Name = name;
    }

    /// <inheritdoc />
    public override string DrivePath => GetPath("drive");

    private static string Concat(string prefix, string suffix)
    {
        // Only a null suffix is skipped, so an empty spec still adds a trailing slash.
        if (suffix is null)
            return prefix;
        return prefix + "/" + suffix;
    }

    public override string GetPath(string spec)
    {
        // Example: type "users", null ID, name "x" and spec "drive" give "users/x/drive".
        if (ID is null)
            return Concat(Type + "/" + Name, spec);
        return Concat(Type + "/" + ID, spec);
    }
}
