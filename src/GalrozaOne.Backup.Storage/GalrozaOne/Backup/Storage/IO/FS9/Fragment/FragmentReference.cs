/*
 * A fragment signature plus an optional version that is serialized and compared by value, with
 * equality and hashing kept in step.
 */
using System.Runtime.Serialization;
using GalrozaOne.Serialization;
using GalrozaOne.Utility;

namespace GalrozaOne.Backup.Storage.IO.FS9.Fragment;

[DataContract(Name = "FragmentReference")]
public class FragmentReference : IEquatable<FragmentReference>
{
    public FragmentReference(byte[]? fragmentSignature, DateTime? version)
    {
        FragmentSignature = fragmentSignature;
        Version = version;
    }

    [DataMember(Name = "FragmentSignature")]
    [Serialize("F")]
    public byte[]? FragmentSignature { get; set; }

    [DataMember(Name = "Version")]
    [Serialize("V")]
    public DateTime? Version { get; set; }

    /// <summary>
    /// Returns true only when this reference has a known version that differs from the given one;
    /// with no version it returns false.
    /// </summary>
    public bool HasMoreInfo(DateTime version)
    {
        if (Version != null)
            return (Version != version);

        // else no idea
        return false;
    }

    public bool Equals(FragmentReference? other)
    {
        if (other == null)
            return false;

        // When either signature is null, the result is true only if both are null, and Version is
        // not compared.
        if (FragmentSignature == null || other.FragmentSignature == null)
            return (FragmentSignature == null) == (other.FragmentSignature == null);

        if (!FragmentSignature.AsSpan().SequenceEqual(other.FragmentSignature))
            return false;

        return Version == other.Version;
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as FragmentReference);
    }

    public override int GetHashCode()
    {
        // A null signature always hashes to -1, matching Equals, which treats any two
        // null-signature references as equal.
        if (FragmentSignature == null)
            return -1;
        // The hash is folded byte by byte from the signature and then mixed with Version's hash.
        var hash = FragmentSignature.Aggregate(0, (s, b) => s.RotateLeft(1) ^ b);
        return hash ^ Version.GetHashCode();
    }
}
