using System;
using System.IO;
using System.Runtime.Serialization;
using GalrozaOne.Azure.Services;
using GalrozaOne.IO.FS9;
using GalrozaOne.Serialization;
using GalrozaOne.Utility;

namespace GalrozaOne.Azure.IO.FS9;

/// <summary>
/// An entry, i.e. a file or a folder
/// </summary>
[Serializable]
public class OneDriveEntry : EntryPath, IAzurePath
{
    private readonly OneDriveEntry? _parent;
    private readonly int _modifiedDateTimeOffset;
    private readonly DateTime? _lastModifiedDateTime;
    private readonly long _size;
    private readonly string _driveItemID;
    private readonly FileAttributes _attributes;
    private readonly AzurePath _azurePath;
    private readonly string _packageType;

    private const string _parentSerializationInfoKey = "Parent";
    private const string _lastModifiedDateTimeSerializationInfoKey = "LastModifiedDateTime";
    private const string _sizeSerializationInfoKey = "Size";
    private const string _driveItemIDSerializationInfoKey = "DriveItemID";
    private const string _attributesSerializationInfoKey = "Attributes";
    private const string _packageTypeSerializationInfoKey = "PackageType";
    private const string _modifiedDateTimeOffsetSerializationInfoKey = "ModifiedDateTimeOffset";

    /// <summary>
    /// Initializes a new instance of the <see cref="OneDriveEntry" /> class.
    /// </summary>
    /// <param name="parent">The parent entry.</param>
    /// <param name="path">The path.</param>
    /// <param name="attributes">The attributes.</param>
    /// <param name="lastModifiedDateTime">The last modified date/time.</param>
    /// <param name="size">The size.</param>
    /// <param name="driveItemID">The file ID.</param>
    /// <param name="azurePath">The azure path.</param>
    /// <param name="packageType">The package type.</param>
    /// <param name="modifiedDateTimeOffset">The modified date time offset.</param>
    internal OneDriveEntry(OneDriveEntry? parent, EntryPath path, FileAttributes attributes, DateTime? lastModifiedDateTime,
        long size, string driveItemID, AzurePath azurePath, string packageType, int modifiedDateTimeOffset)
        : base(path)
    {
        // The parent may be null for top-level entries. GetParent and GetParentItemOrDrive then
        // fall back to the path and drive.
        _parent = parent;
        _modifiedDateTimeOffset = modifiedDateTimeOffset;
        _attributes = attributes;
        _lastModifiedDateTime = lastModifiedDateTime;
        _size = size;
        _driveItemID = driveItemID;
        _azurePath = azurePath;
        _packageType = packageType;
    }

    #region De / serialization

    /// <summary>
    /// De-serialization constructs
    /// </summary>
    /// <param name="info">The info.</param>
    /// <param name="context">The context.</param>
    protected OneDriveEntry(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        // The keys read here must stay in step with the ones written in GetObjectData, including
        // the literal "AzurePath" key.
        _parent = info.GetValue<OneDriveEntry?>(_parentSerializationInfoKey);
        _attributes = info.GetValue<FileAttributes>(_attributesSerializationInfoKey);
        _lastModifiedDateTime = info.GetValue<DateTime?>(_lastModifiedDateTimeSerializationInfoKey);
        _size = info.GetValue<long>(_sizeSerializationInfoKey);
        _driveItemID = info.GetValue<string>(_driveItemIDSerializationInfoKey);
        _azurePath = info.GetValue<AzurePath>("AzurePath");
        _packageType = info.GetValueOrDefault<string>(_packageTypeSerializationInfoKey);
        _modifiedDateTimeOffset = info.GetValueOrDefault<int>(_modifiedDateTimeOffsetSerializationInfoKey);
    }

    /// <summary>
    /// Gets the last modified date/time.
    /// </summary>
    /// <value>
    /// The last modified date/time.
    /// </value>
    internal DateTime? GetLastModifiedDateTime() => _lastModifiedDateTime;

    /// <summary>
    /// Gets the size.
    /// </summary>
    /// <value>
    /// The size.
    /// </value>
    internal long GetSize() => _size;

    /// <summary>
    /// Gets the drive item id.
    /// </summary>
    /// <value>
    /// The drive item id.
    /// </value>
    internal string GetDriveItemID() => _driveItemID;

    /// <summary>
    /// Gets the attributes.
    /// </summary>
    /// <value>
    /// The attributes.
    /// </value>
    internal FileAttributes GetAttributes() => _attributes;

    /// <summary>
    /// Any entry carrying the Directory flag counts as a folder, whatever other attributes are set.
    /// </summary>
    internal bool IsDirectory() => EnumUtility.HasAny(GetAttributes(), FileAttributes.Directory);

    /// <summary>
    /// Gets the azure path.
    /// </summary>
    /// <value>
    /// The azure path.
    /// </value>
    internal AzurePath GetAzurePath() => _azurePath;

    /// <summary>
    /// The package type
    /// </summary>
    public string PackageType => _packageType;

    /// <summary>
    /// Gets the modified date time.
    /// </summary>
    internal DateTime GetModifiedDateTime() => (GetLastModifiedDateTime() ?? DateTimeUtility.UtcMinValue)
        + _modifiedDateTimeOffset.Nanoseconds();

    /// <summary>
    /// Returns serialization information using the supplied System.Runtime.Serialization.SerializationInfo and System.Runtime.Serialization.StreamingContext.
    /// </summary>
    /// <param name="info">The serialization information.</param>
    /// <param name="context">The context to use in serialization.</param>
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        // The base entry data is written first; each key below must match the one read back in the
        // deserialization constructor, or restoring throws or loses the value.
        base.GetObjectData(info, context);
        info.AddValue2(_parentSerializationInfoKey, _parent);
        info.AddValue2(_attributesSerializationInfoKey, GetAttributes());
        info.AddValue2(_lastModifiedDateTimeSerializationInfoKey, GetLastModifiedDateTime());
        info.AddValue2(_sizeSerializationInfoKey, GetSize());
        info.AddValue2(_driveItemIDSerializationInfoKey, GetDriveItemID());
        info.AddValue2("AzurePath", GetAzurePath());
        info.AddValue2(_packageTypeSerializationInfoKey, _packageType);
        info.AddValue2(_modifiedDateTimeOffsetSerializationInfoKey, _modifiedDateTimeOffset);
    }

    #endregion

    /// <summary>
    /// Gets the parent.
    /// </summary>
    public override EntryPath? GetParent()
    {
        // A parent entry given at construction takes precedence. Only when none was given is the
        // parent derived from the path by the base class.
        if (_parent != null)
            return _parent;
        return base.GetParent();
    }

    /// <summary>
    /// Gets the parent item or the drive, if it has no parent
    /// </summary>
    public IAzurePath GetParentItemOrDrive()
    {
        // Entries without a parent entry sit directly under the drive, so resolution is handed to
        // the Azure path, which can return the drive itself.
        if (_parent != null)
            return _parent;
        return _azurePath.GetParentItemOrDrive();
    }

    /// <summary>
    /// The drive part
    /// </summary>
    public AzurePathDrivePart DrivePart => _azurePath.DrivePart;

    /// <summary>
    /// Gets the Azure resource path (path component of URI)
    /// </summary>
    /// <param name="spec">The specified item</param>
    /// <returns>The path</returns>
    public string GetResourcePath(string? spec = null)
        => _azurePath.GetResourcePath(spec);

    /// <summary>
    /// This is an explicit interface implementation, so drive-item paths are reachable only through
    /// an IAzurePath reference. It delegates to the Azure path like GetResourcePath does.
    /// </summary>
    string IAzurePath.GetDriveItemPath(string specification)
        => _azurePath.GetDriveItemPath(specification);

    /// <summary>
    /// These two members satisfy IAzurePath by exposing the base EntryPath values, so interface
    /// callers see the same host and name as the entry.
    /// </summary>
    string IAzurePath.Host => base.Host;

    string IAzurePath.Name => base.Name;

}
