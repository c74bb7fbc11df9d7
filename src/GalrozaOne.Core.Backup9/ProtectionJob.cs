using GalrozaOne.Backup.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using GalrozaOne.Backup;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Objects.Storage;
using GalrozaOne.Information.Platform;
using GalrozaOne.Log;
using GalrozaOne.Server.Client.Http;

/// <summary>
/// Session with entries that are backed up one by one
/// </summary>
/// <seealso cref="TransferSession" />
internal sealed class ProtectionJob : TransferSession, IEquatable<ProtectionJob>
{
    /// <summary>
    /// Gets the process entries.
    /// </summary>
    private readonly System.Collections.Immutable.ImmutableArray<EntryCheckpoint> _processEntries;

    /// <summary>
    /// Initializes a new instance of the <see cref="ProtectionJob"/> class.
    /// </summary>
    /// <param name="user">The user.</param>
    /// <param name="target">The target.</param>
    /// <param name="matchDate">The match date.</param>
    /// <param name="sessionConfiguration">The session configuration.</param>
    /// <param name="repositoryDescriptor">The repository descriptor.</param>
    /// <param name="clientParameters">The client parameters.</param>
    /// <param name="processEntries">The process entries.</param>
    public ProtectionJob(CoreAccount? user, ServerNodes? target, DateTimeOffset? matchDate, IEntryConfiguration sessionConfiguration, StorageDescriptor9 repositoryDescriptor, PrilanixClientParameters clientParameters, IEnumerable<EntryCheckpoint> processEntries)
        : base(user, target, TransferSessionType.ContinuousDataProtection, matchDate, sessionConfiguration, repositoryDescriptor, clientParameters)
    {
        // Copies the input into a new array and wraps it without a second copy, so later changes
        // to the caller's collection do not reach this session.
        _processEntries = ImmutableCollectionsMarshal.AsImmutableArray(processEntries.ToArray());
        // The group ID is read before the transfer context is built, because the context needs the
        // session ID.
        var _sessionId = Log9Group.GroupID("c");
        SetTransferContext(new TransferSessionContext(_sessionId, TransferSessionType.ContinuousDataProtection, repositoryDescriptor, PlatformProvider.Kernel, matchDate));
        SetStorageDescriptor(repositoryDescriptor);
        SetPrilanixClientParameters(clientParameters);
        SetEntryConfiguration(sessionConfiguration);
    }
    /// <summary>
    /// Clones the current <see cref="TransferSession" /> into this instance.
    /// </summary>
    protected ProtectionJob(ProtectionJob other)
        : base(other)
    {
        // The array is immutable, so the clone can share it.
        this._processEntries = other._processEntries;
    }
    /// <summary>
    /// Gets the type of the <see cref="TransferSession"/>.
    /// </summary>
    /// <value>
    /// The type of the <see cref="TransferSession"/>.
    /// </value>
    protected override Type ActualType => typeof(ProtectionJob);
    /// <summary>
    /// Gets the process entries.
    /// </summary>
    /// <returns></returns>
    public System.Collections.Immutable.ImmutableArray<EntryCheckpoint> GetProcessEntries() => _processEntries;
    /// <summary>
    /// Returns a string that represents the current object.
    /// </summary>
    /// <returns>
    /// A string that represents the current object.
    /// </returns>
    public override string ToString()
    {
        // The text form uses this label instead of the class name, so output does not show
        // "ProtectionJob".
        var stringBuilder = new StringBuilder("ContinuousTransferSession");
        stringBuilder.Append(" { ");
        // A space is added before the closing brace only when members were printed, which keeps "{
        // }" balanced.
        if (PrintMembers(stringBuilder))
            stringBuilder.Append(' ');
        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }

    protected override bool PrintMembers(StringBuilder builder)
    {
        // The separator is written only when the base type printed something, so the list never
        // starts with a comma.
        if (base.PrintMembers(builder))
            builder.Append(", ");
        builder.Append($"ProcessEntries = ");
        // This writes the array's own ToString, not the checkpoints one by one.
        builder.Append(this.GetProcessEntries().ToString());
        return true;
    }

    /// <summary>
    /// Implements the operator !=.
    /// </summary>
    /// <param name="session">The left operand.</param>
    /// <param name="other">The right operand.</param>
    /// <returns>True if left is not equal to right.</returns>
    public static bool operator !=(ProtectionJob? session, ProtectionJob? other)
        => !(session == other);

    /// <summary>
    /// Implements the operator ==.
    /// </summary>
    /// <param name="session">The left operand.</param>
    /// <param name="other">The right operand.</param>
    /// <returns>True if left is equal to right.</returns>
    public static bool operator ==(ProtectionJob? session, ProtectionJob? other)
    {
        // Two nulls, or the same instance, are equal.
        if (object.ReferenceEquals(session, other))
            return true;
        if (session is null)
            return false;

        return session.Equals(other);
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
    public override int GetHashCode() => base.GetHashCode() * -1521134295 + EqualityComparer<System.Collections.Immutable.ImmutableArray<EntryCheckpoint>>.Default.GetHashCode(this._processEntries);

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="obj">The <see cref="object"/> to compare with the current object.</param>
    /// <returns>
    /// <see langword="true" /> if the specified object  is equal to the current object; otherwise, <see langword="false" />.
    /// </returns>
    public override bool Equals(object? obj) => Equals(obj as ProtectionJob);

    /// <summary>
    /// Indicates whether the current object is equal to another object of the same type.
    /// </summary>
    /// <param name="other">An object to compare with this object.</param>
    /// <returns>
    /// <see langword="true" /> if the current object is equal to the <paramref name="other" /> parameter; otherwise, <see langword="false" />.
    /// </returns>
    public sealed override bool Equals(TransferSession? other) => Equals(other as ProtectionJob);

    /// <summary>
    /// Indicates whether the current object is equal to another object of the same type.
    /// </summary>
    /// <param name="other">An object to compare with this object.</param>
    /// <returns>
    /// <see langword="true" /> if the current object is equal to the <paramref name="other" /> parameter; otherwise, <see langword="false" />.
    /// </returns>
    public bool Equals(ProtectionJob? other)
    {
        // A quick check for the same instance, so the base and array comparisons are skipped.
        if (object.ReferenceEquals(this, other))
            return true;
        // The base comparison runs first, and it is assumed to return false when other is null, so
        // the dereference below is reached only with a non-null argument.
        if (!base.Equals((TransferSession?)other))
            return false;

        // This compares the two ImmutableArray values with the default comparer, which does not
        // compare the checkpoints one by one.
        return EqualityComparer<System.Collections.Immutable.ImmutableArray<EntryCheckpoint>>.Default.Equals(this._processEntries, other!._processEntries);
    }

    /// <summary>
    /// Clones the <see cref="TransferSession" />.
    /// </summary>
    /// <returns>A clone of the instance, with same members values.</returns>
    public override ProtectionJob Clone() => new ProtectionJob(this);
}
