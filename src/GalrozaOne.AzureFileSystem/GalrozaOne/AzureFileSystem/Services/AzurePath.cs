using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;


namespace GalrozaOne.AzureFileSystem.Services;

/// <summary>
/// An Azure path implementation
/// </summary>
/// <seealso cref="IAzurePath" />
[DebuggerDisplay("PartAzurePath: {DebugDisplay}")]
[DataContract(Name = "AzurePath")]
public class AzurePath : IAzurePath
{
    private AzurePathDrivePart _drivePart;
    private readonly AzurePathDriveItemPart _driveItemPart;
    private readonly string _host;
    private readonly string _protocol;

    /// <summary>
    /// Leaves both parts null; members reading DrivePart or DriveItemPart throw until they are set.
    /// </summary>
    internal AzurePath(string host, string protocol)
    {
        Host = host;
        Protocol = protocol;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AzurePath"/> class.
    /// </summary>
    /// <param name="host">The host.</param>
    /// <param name="protocol">The protocol.</param>
    /// <param name="drivePart">The drive path.</param>
    /// <param name="driveItemPart">The drive item path.</param>
    public AzurePath(string host, string protocol, AzurePathDrivePart drivePart, AzurePathDriveItemPart driveItemPart = null)
    {
        Host = host;
        Protocol = protocol;
        SetDrivePart(drivePart);
        DriveItemPart = driveItemPart;
    }

    /// <summary>
    /// Gets or sets the azure path resource drive part.
    /// </summary>
    /// <value>
    /// The azure path resource drive part.
    /// </value>
    [DataMember(Name = "AzurePathResourceDrivePart", EmitDefaultValue = false)]
    public AzurePathResourceDrivePart AzurePathResourceDrivePart
    {
        // Deserialization sets whichever drive-part member is present; a null leaves an earlier
        // assignment in place, so only one kind survives.
        get => DrivePart as AzurePathResourceDrivePart;
        init
        {
            if (value != null)
                SetDrivePart(value);
        }
    }

    /// <summary>
    /// Gets or sets the azure path direct drive part.
    /// </summary>
    /// <value>
    /// The azure path direct drive part.
    /// </value>
    [DataMember(Name = "AzurePathDirectDrivePart", EmitDefaultValue = false)]
    public AzurePathDirectDrivePart AzurePathDirectDrivePart
    {
        // Returns null when the drive part is the resource kind; the two members never both return
        // a value.
        get => DrivePart as AzurePathDirectDrivePart;

        init
        {
            if (value != null)
                SetDrivePart(value);
        }
    }

    public AzurePathDrivePart DrivePart => _drivePart;

    private void SetDrivePart(AzurePathDrivePart drivePart)
    {
        _drivePart = drivePart;
    }

    /// <summary>
    /// Gets or sets the drive item path.
    /// </summary>
    /// <value>
    /// The drive item path.
    /// </value>
    [DataMember(Name = "AzurePathDriveItemPart")]
    public AzurePathDriveItemPart DriveItemPart { get => _driveItemPart; init => _driveItemPart = value; }
    /// <summary>
    /// Gets or sets the host.
    /// </summary>
    /// <value>
    /// The host.
    /// </value>
    [DataMember(Name = "Host", EmitDefaultValue = false)]
    public string Host { get => _host; init => _host = value; }
    /// <summary>
    /// Gets or sets the protocol.
    /// </summary>
    /// <value>
    /// The protocol.
    /// </value>
    [DataMember(Name = "Protocol", EmitDefaultValue = false)]
    public string Protocol { get => _protocol; init => _protocol = value; }

    /// <summary>
    /// Null when the item path is empty, for example at the drive root.
    /// </summary>
    public string Name => DriveItemPart.Path.LastOrDefault();

    private string DebugDisplay => GetDriveItemPath();

    public IAzurePath GetParentItemOrDrive()
    {
        var driveItemPath = DriveItemPart.GetParent();
        // Null means the item has no parent; callers get null rather than a path to the drive
        // alone.
        if (driveItemPath == null)
            return null;
        // Host, protocol and drive part are shared with the child; only the item part changes.
        return new AzurePath(Host, Protocol, DrivePart, driveItemPath);
    }

    public string GetResourcePath(string spec = null)
    {
        // Throws for a direct drive part, whose GetPath always throws.
        return DrivePart.GetPath(spec);
    }

    public string GetDriveItemPath(string spec = null)
    {
        // With DrivePath "drives/abc" and item path "x/y" this gives "drives/abc/x/y".
        return DrivePart.DrivePath + "/" + DriveItemPart.GetPath(spec);
    }
}
