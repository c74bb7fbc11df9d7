using System;
using System.Runtime.Serialization;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Utility;

namespace GalrozaOne.Server.Objects;

/// <summary>
/// Data-contract record; serialized member names come from DataMember.Name, so renaming a property
/// keeps the wire format but changing a Name breaks stored or exchanged data. EmitDefaultValue =
/// false omits null ExpiryDate and ProcessID, and a false IsUpdate.
/// </summary>
[DataContract(Name = "Lock")]
public record Lock
{
    /// <summary>
    /// Account that owns the lock.
    /// </summary>
    [DataMember(Name = "Account")] public required AccountName AccountName { get; init; }

    /// <summary>
    /// Origin of lock.
    /// </summary>
    [DataMember(Name = "Origin")] public required LockOrigin Origin { get; init; }

    /// <summary>
    /// Gets the creation date.
    /// </summary>
    /// <value>
    /// The creation date.
    /// </value>
    [DataMember(Name = "CreationDate")]
    public required DateTimeOffset CreationDate { get; init; }

    /// <summary>
    /// Gets the expiry date.
    /// </summary>
    /// <value>
    /// The expiry date.
    /// </value>
    [DataMember(Name = "ExpiryDate", EmitDefaultValue = false)]
    public DateTimeOffset? ExpiryDate { get; init; }

    /// <summary>
    /// Gets the process ID.
    /// </summary>
    /// <value>
    /// The process ID.
    /// </value>
    [DataMember(Name = "ProcessID", EmitDefaultValue = false)]
    public int? ProcessID { get; init; }

    /// <summary>
    /// Gets a value indicating whether this instance is update.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is update; otherwise, <c>false</c>.
    /// </value>
    [DataMember(Name = "IsUpdate", EmitDefaultValue = false)]
    public bool IsUpdate { get; init; } = true;

    /// <summary>
    /// Determines whether this lock instance is expired.
    /// </summary>
    /// <param name="now">The current date; if expressed with local timezone, should also pass UtcOffset so the functions compare the right way</param>
    /// <returns>
    ///   <c>true</c> if this lock is expired; otherwise, <c>false</c>.
    /// </returns>
    public bool IsExpired(DateTimeOffset? now = null)
    {
        // A null ExpiryDate is passed through to the extension, so its null handling decides
        // whether a lock without expiry ever expires; a missing now falls back to the current
        // time.
        return DateTimeOffsetUtility.IsExpired(ExpiryDate, now ?? GalrozaOne.Time.Now.DateTimeOffset) == true;
    }

    /// <summary>
    /// Determines whether this instance is above given priority.
    /// </summary>
    public bool IsAbove(LockPriority priority) => (int)Origin >= (int)priority;
}
