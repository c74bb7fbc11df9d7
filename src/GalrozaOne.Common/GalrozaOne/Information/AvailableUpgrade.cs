using System.Runtime.Serialization;

namespace GalrozaOne.Information;

/// <summary>
/// An available update for a package
/// </summary>
[DataContract(Name="AvailableUpgrade")]
public class AvailableUpgrade
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AvailableUpgrade"/> class.
    /// </summary>
    /// <param name="packageName">Name of the package</param>
    /// <param name="packageVersion">The package version</param>
    /// <param name="isSecurity"><c>True</c> if this upgrade contains a security release; otherwise, <c>false</c></param>
    public AvailableUpgrade(string? packageName, string? packageVersion, bool? isSecurity)
    {
        // Each value may be null when unknown; with EmitDefaultValue off, nulls are left out of
        // the serialized form.
        PackageName = packageName;
        PackageVersion = packageVersion;
        // Null means the security status is unknown, which is different from false.
        IsSecurity = isSecurity;
    }

    /// <summary>
    /// Gets the name of the package.
    /// </summary>
    [DataMember(Name="PackageName", EmitDefaultValue = false)]
    public string? PackageName { get; init; }

    /// <summary>
    /// Gets the package version after upgrade.
    /// </summary>
    [DataMember(Name="PackageVersion", EmitDefaultValue = false)]
    public string? PackageVersion { get; init; }

    /// <summary>
    /// Gets whether this upgrade contains security releases
    /// </summary>
    [DataMember(Name="IsSecurity", EmitDefaultValue = false)]
    public bool? IsSecurity { get; init; }
}
