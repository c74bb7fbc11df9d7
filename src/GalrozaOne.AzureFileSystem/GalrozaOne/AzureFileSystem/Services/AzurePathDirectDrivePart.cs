using System;
using System.Runtime.Serialization;

namespace GalrozaOne.AzureFileSystem.Services;

/// <summary>
/// An Azure path drive part with explicit drive ID
/// </summary>
/// <seealso cref="GalrozaOne.AzureFileSystem.Services.AzurePathDrivePart" />
[DataContract(Name = "AzurePathDirectDrivePart")]
public class AzurePathDirectDrivePart : AzurePathDrivePart
{
    /// <summary>
    /// Drive identifier sent to the service as is; no check for null or empty.
    /// </summary>
    private readonly string _driveID;

    /// <summary>
    /// Initializes a new instance of the <see cref="AzurePathDirectDrivePart"/> class.
    /// </summary>
    /// <param name="driveID">The drive identifier.</param>
    public AzurePathDirectDrivePart(string driveID)
    {
        ID = driveID;
    }

    /// <summary>
    /// Gets the identifier.
    /// </summary>
    /// <value>
    /// The identifier.
    /// </value>
    [DataMember(Name = "ID")]
    public string ID { get => _driveID; init => _driveID = value; }

    /// <summary>
    /// Gets the drive path.
    /// </summary>
    /// <value>
    /// The drive path.
    /// </value>
    public override string DrivePath => "drives/" + ID;

    /// <summary>
    /// A direct drive has no resource path; callers must use DrivePath instead, as GetResourcePath
    /// on such a path always throws.
    /// </summary>
    public override string GetPath(string spec)
    {
        throw new InvalidOperationException();
    }
}
