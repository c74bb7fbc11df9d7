using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using GalrozaOne.Utility;

namespace GalrozaOne.IO.FS9;

/// <summary>
/// File size structure
/// </summary>
[DataContract(Name = "EntrySize")]
[System.Diagnostics.DebuggerDisplay("{DebugLiteral}")]
public class EntrySize : IEquatable<EntrySize>
{
    /// <summary>
    /// Zero-length, nothing set
    /// </summary>
    public static readonly EntrySize Zero = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="EntrySize" /> class.
    /// </summary>
    /// <param name="logicalLength">Length of the logical.</param>
    /// <param name="mainDataForkLength">Length of the main data.</param>
    /// <param name="physicalLength">Length of the physical.</param>
    public EntrySize(long? logicalLength = null, long? mainDataForkLength = null, long? physicalLength = null)
    {
        // Each length stays null when not given, so a size can state only the lengths that are
        // known and leave the others unset.
        LogicalLength = logicalLength;
        MainDataForkLength = mainDataForkLength;
        PhysicalLength = physicalLength;
    }

    /// <summary>
    /// Gets or sets the logical length.
    /// </summary>
    /// <value>
    /// The logical length.
    /// </value>
    [DataMember(Name = "LogicalLength")]
    public long? LogicalLength { get; init; }

    /// <summary>
    /// Gets or sets the length of the main fork.
    /// </summary>
    /// <value>
    /// The length of the main fork.
    /// </value>
    [DataMember(Name = "MainDataForkLength")]
    public long? MainDataForkLength { get; init; }

    /// <summary>
    /// Gets or sets the length of the physical.
    /// </summary>
    /// <value>
    /// The length of the physical.
    /// </value>
    [DataMember(Name = "PhysicalLength")]
    public long? PhysicalLength { get; init; }

    /// <summary>
    /// Feeds the debugger display and lists only the lengths that are set, so Zero shows as an
    /// empty string.
    /// </summary>
    private string DebugLiteral()
    {
        var parts = new List<string>();
        if (LogicalLength.HasValue)
            parts.Add($"logical size: {LogicalLength}");
        if (MainDataForkLength.HasValue)
            parts.Add($"main fork size: {MainDataForkLength}");
        if (PhysicalLength.HasValue)
            parts.Add($"physical size: {PhysicalLength}");
        return string.Join(", ", parts);
    }

    /// <summary>
    /// Turns this into a string
    /// </summary>
    /// <returns>
    /// A <see cref="System.String"/> that represents this instance.
    /// </returns>
    public override string ToString()
    {
        return string.Join(" ", ToStrings());
    }

    /// <summary>
    /// The order here differs from the debugger literal: the main fork comes first, and unset
    /// lengths are skipped.
    /// </summary>
    private IEnumerable<string> ToStrings()
    {
        if (MainDataForkLength.HasValue)
            yield return $"main fork: {MainDataForkLength.Value}";
        if (LogicalLength.HasValue)
            yield return $"logical length: {LogicalLength.Value}";
        if (PhysicalLength.HasValue)
            yield return $"physical length: {PhysicalLength.Value}";
    }

    /// <summary>
    /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
    /// </summary>
    /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
    /// </returns>
    public override bool Equals(object obj)
    {
        return Equals(obj as EntrySize);
    }

    /// <summary>
    /// Determines whether the specified size is equal to this instance.
    /// </summary>
    /// <param name="other">The other.</param>
    /// <returns><c>true</c> if all lengths are equal; otherwise, <c>false</c>.</returns>
    public bool Equals(EntrySize other)
    {
        // Both sides are compared field by field, so two sizes are equal only when each length is
        // set on both with the same value, or unset on both.
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        return LogicalLength == other.LogicalLength &&
               MainDataForkLength == other.MainDataForkLength &&
               PhysicalLength == other.PhysicalLength;
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.Int32" /> containing the hash code of this instance.
    /// </returns>
    public override int GetHashCode()
    {
        // XOR of the three hashes stays consistent with Equals, since equal sizes give equal
        // hashes, but sizes whose values are swapped between fields give the same hash.
        return
            LogicalLength.GetSafeHashCode() ^
            MainDataForkLength.GetSafeHashCode() ^
            PhysicalLength.GetSafeHashCode();
    }

    /// <summary>
    /// Implements the equality operator.
    /// </summary>
    /// <param name="a">a.</param>
    /// <param name="b">b.</param>
    /// <returns>The result of the operator.</returns>
    public static bool operator ==(EntrySize a, EntrySize b)
    {
        // SafeEquals is used here instead of a.Equals, so a null left operand does not throw.
        return a.SafeEquals(b);
    }

    /// <summary>
    /// Implements the inequality operator.
    /// </summary>
    /// <param name="a">a.</param>
    /// <param name="b">b.</param>
    /// <returns>The result of the operator.</returns>
    public static bool operator !=(EntrySize a, EntrySize b)
    {
        return !(a == b);
    }

    /// <summary>
    /// Adds two sizes.
    /// </summary>
    /// <param name="a">a.</param>
    /// <param name="b">b.</param>
    /// <returns>The result of the operator.</returns>
    public static EntrySize operator +(EntrySize a, EntrySize b)
    {
        // Each length is combined on its own with AddWeakNull; a or b must not be null, because
        // their properties are read directly.
        return new(a.LogicalLength.AddWeakNull(b.LogicalLength), a.MainDataForkLength.AddWeakNull(b.MainDataForkLength), a.PhysicalLength.AddWeakNull(b.PhysicalLength));
    }

    /// <summary>
    /// Subtracts two sizes.
    /// </summary>
    /// <param name="a">a.</param>
    /// <param name="b">b.</param>
    /// <returns>The result of the operator.</returns>
    public static EntrySize operator -(EntrySize a, EntrySize b)
    {
        // Each length is subtracted on its own with SubWeakNull, in the same way as the addition.
        return new(a.LogicalLength.SubWeakNull(b.LogicalLength), a.MainDataForkLength.SubWeakNull(b.MainDataForkLength), a.PhysicalLength.SubWeakNull(b.PhysicalLength));
    }
}
