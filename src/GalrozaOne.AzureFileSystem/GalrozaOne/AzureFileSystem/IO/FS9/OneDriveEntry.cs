using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using GalrozaOne.AzureFileSystem.Services;
using GalrozaOne.IO.FS9;
using GalrozaOne.Utility;

namespace GalrozaOne.AzureFileSystem.IO.FS9
{
    /// <summary>
    /// A OneDrive info entry (for a file or a folder)
    /// </summary>
    [DataContract(Name = nameof(OneDriveEntry))]
    public class OneDriveEntry : EntryPath, IAzurePath
    {
        /// <summary>
        /// The parent
        /// </summary>

        private readonly OneDriveEntry _parent;

        /// <summary>
        /// The parent is serialized as a nested entry, so each entry carries its whole ancestor
        /// chain; a null parent is left out rather than written.
        /// </summary>
        [DataMember(Name = nameof(Parent), EmitDefaultValue = false)]
        public OneDriveEntry Parent { get => _parent; init => _parent = value; }

        /// <summary>
        /// The time zone
        /// </summary>
        private readonly int _timeZone;

        /// <summary>
        /// Last modified time (on OneDrive)
        /// </summary>
        private readonly DateTime? _lastModifiedDateTime;

        /// <summary>
        /// Kept as given by OneDrive; the time-zone shift is applied only when read through
        /// GetModifiedDateTime.
        /// </summary>
        [DataMember(Name = nameof(LastModifiedDateTime), EmitDefaultValue = false)]
        public DateTime? LastModifiedDateTime { get => _lastModifiedDateTime; init => _lastModifiedDateTime = value; }

        /// <summary>
        /// The size
        /// </summary>

        private readonly long _size;

        /// <summary>
        /// With EmitDefaultValue false, a size of zero is not written and reads back as zero.
        /// </summary>
        [DataMember(Name = nameof(Size), EmitDefaultValue = false)]
        public long Size { get => _size; init => _size = value; }

        /// <summary>
        /// The drive item ID
        /// </summary>

        private readonly string _driveItemID;

        [DataMember(Name = nameof(DriveItemID), EmitDefaultValue = false)]
        public string DriveItemID { get => _driveItemID; init => _driveItemID = value; }

        /// <summary>
        /// The type
        /// </summary>

        private readonly EntryVersionType _type;

        /// <summary>
        /// A type equal to the enum's default value is omitted and restored as that same default.
        /// </summary>
        [DataMember(Name = nameof(Type), EmitDefaultValue = false)]
        public EntryVersionType Type { get => _type; init => _type = value; }

        /// <summary>
        /// The attributes
        /// </summary>

        private readonly EntryVersionAttributes _attributes;

        [DataMember(Name = nameof(Attributes), EmitDefaultValue = false)]
        public EntryVersionAttributes Attributes { get => _attributes; init => _attributes = value; }

        /// <summary>
        /// Determines whether this instance is folder.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is folder; otherwise, <c>false</c>.
        /// </returns>
        internal bool IsContainerEntry() => Type.IsContainer();

        /// <summary>
        /// The Azure path
        /// </summary>

        private readonly AzurePath _azurePath;

        /// <summary>
        /// Drive part, resource path and drive item path all read this property, so an entry
        /// without one can't resolve them.
        /// </summary>
        [DataMember(Name = nameof(AzurePath), EmitDefaultValue = false)]
        public AzurePath AzurePath { get => _azurePath; init => _azurePath = value; }

        /// <summary>
        /// Kept as OneDrive reports it; null is left out of the serialized form.
        /// </summary>
        private readonly string _packageType;

        [DataMember(Name = nameof(PackageType), EmitDefaultValue = false)]
        public string PackageType { get => _packageType; init => _packageType = value; }

        /// <summary>
        /// Internal constructor
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="entryPath">The entry path.</param>
        /// <param name="type">The type.</param>
        /// <param name="attributes">The attributes.</param>
        /// <param name="lastModifiedDateTime">The last modified time.</param>
        /// <param name="size">The size.</param>
        /// <param name="driveItemID">The drive item ID.</param>
        /// <param name="azurePath">The Azure path.</param>
        /// <param name="packageType">The package type.</param>
        /// <param name="timeZone">The time zone.</param>
        [SuppressMessage("ReSharper", "ArrangeRedundantParentheses")]
        internal OneDriveEntry(OneDriveEntry parent, EntryPath entryPath, EntryVersionType type, EntryVersionAttributes attributes, DateTime? lastModifiedDateTime, long size, string driveItemID, AzurePath azurePath, string packageType, int timeZone = 0) : base(entryPath)
        {
            // Setting the init properties here instead of the fields keeps the constructor on the
            // same path as object initializers.
            Parent = parent;
            // The time zone is a count of minutes and is not serialized, so an entry read back
            // from its data contract keeps zero and reports LastModifiedDateTime unshifted.
            _timeZone = timeZone;
            Type = type;
            Attributes = attributes;
            LastModifiedDateTime = lastModifiedDateTime;
            Size = size;
            DriveItemID = driveItemID;
            AzurePath = azurePath;
            PackageType = packageType;
        }

        /// <summary>
        /// Converts to local time.
        /// </summary>
        /// <returns></returns>
        internal DateTime GetModifiedDateTime() => (LastModifiedDateTime ?? DateTimeUtility.UtcMinValue) + _timeZone.Minutes();

        /// <summary>
        /// Gets the parent.
        /// </summary>
        /// <returns></returns>
        public override EntryPath GetParent() => Parent != null ? (EntryPath)Parent : base.GetParent();

        /// <summary>
        /// Gets the parent.
        /// </summary>
        /// <returns></returns>
        public IAzurePath GetParentItemOrDrive() => Parent != null ? (IAzurePath)Parent : AzurePath.GetParentItemOrDrive();

        /// <summary>
        /// Gets the drive part.
        /// </summary>
        /// <value>
        /// The drive part.
        /// </value>
        public AzurePathDrivePart DrivePart => AzurePath.DrivePart;

        /// <summary>
        /// Gets the resource path.
        /// </summary>
        /// <param name="spec">The spec.</param>
        /// <returns></returns>
        public string GetResourcePath(string spec = null) => AzurePath.GetResourcePath(spec);

        /// <summary>
        /// Explicit so the drive item path is reachable only through IAzurePath; it always resolves
        /// through AzurePath, never through the parent chain.
        /// </summary>
        string IAzurePath.GetDriveItemPath(string itemPath) => AzurePath.GetDriveItemPath(itemPath);

        /// <summary>
        /// Host and Name come from EntryPath, not from AzurePath, so they follow the name given to
        /// the constructor.
        /// </summary>
        string IAzurePath.Host => base.Host;

        string IAzurePath.Name => base.Name;
    }
}
