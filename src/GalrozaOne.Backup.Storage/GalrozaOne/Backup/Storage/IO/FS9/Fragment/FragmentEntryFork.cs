/*
 * Describes one fork of a backup entry whose content is stored as fragments, for two serializers:
 * DataContract, which uses the DataMember names, and the Serialize attributes on accessors. The
 * base overrides read the Fork* properties and are ignored by DataContract, so each value is
 * written only once. For the Serialize scheme, fragment references go out in exactly one of two
 * forms, chosen by checking each reference against Version.
 */
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.Factory;
using GalrozaOne.Serialization;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace GalrozaOne.Backup.Storage.IO.FS9.Fragment;

[DataContract(Name = "FragmentEntryFork")]
public class FragmentEntryFork : EntryForkInformation
{
    /// <summary>
    /// For the serializers, which set the members read.
    /// </summary>
    public FragmentEntryFork()
    {
    }

    /// <summary>
    /// Only the fork identity and version are set here. The length, fragments and data keep their
    /// defaults until the caller fills them.
    /// </summary>
    public FragmentEntryFork(DateTime version, EntryForkID entryForkName)
    {
        Version = version;
        ForkName = entryForkName.Name;
        ForkType = entryForkName.Type;
        ForkPrecedence = entryForkName.Precedence;
    }

    [IgnoreDataMember]
    public override string Name => ForkName;

    [IgnoreDataMember]
    public override string Type => ForkType;

    [IgnoreDataMember]
    public override uint Precedence => ForkPrecedence;

    /// <summary>
    /// ForkLength is not nullable, so this never returns null.
    /// </summary>
    [IgnoreDataMember]
    public override ulong? Length => (ulong?)ForkLength;

    /// <summary>
    /// The two schemes use different keys for the same value: "ForkName" under DataContract and
    /// "Name" under Serialize.
    /// </summary>
    [DataMember(Name = "ForkName")]
    public string? ForkName { [Serialize(Name = "Name")] get; [Serialize(Name = "Name")] set; }

    [DataMember(Name = "ForkType")]
    public string? ForkType { [Serialize(Name = "Type")] get; [Serialize(Name = "Type")] set; }

    [DataMember(Name = "ForkPrecedence")]
    public uint ForkPrecedence { [Serialize(Name = "Precedence")] get; [Serialize(Name = "Precedence")] set; }

    [DataMember(Name = "FragmentReferences")]
    public FragmentReference[]? FragmentReferences { get; set; }

    // ReSharper disable once UnusedMember.Global
    public byte[][]? SerializableFragmentsSignatures
    {
        // Returns bare signatures only when every reference is non-null and HasMoreInfo(Version)
        // is false. An empty array passes this check and is written as an empty array. The setter
        // rebuilds references with null as their second argument.
        [Serialize(Name = "Fragments")]
        get
        {
            if (FragmentReferences == null || FragmentReferences.Any(s => s == null || s.HasMoreInfo(Version)))
                return null;
            return FragmentReferences.Select(s => s.FragmentSignature).ToArray();
        }
        [Serialize(Name = "Fragments")]
        set => FragmentReferences = value?.Select(s => new FragmentReference(s, null)).ToArray();
    }

    // ReSharper disable once MemberCanBePrivate.Global
    // ReSharper disable once UnusedMember.Global
    public FragmentReference[]? SerializableFragments
    {
        // This is the complement of the signature form. If two of three references are plain and
        // one has more info, the signatures getter returns null and the full array is written
        // here. When FragmentReferences is null, both forms are null.
        [Serialize(Name = "FragmentReferences")]
        get => FragmentReferences == null || FragmentReferences.All(s => s != null && !s.HasMoreInfo(Version)) ? null : FragmentReferences;
        [Serialize(Name = "FragmentReferences")]
        set => FragmentReferences = value;
    }

    [DataMember(Name = "FragmentSize")]
    public long? FragmentSize { [Serialize(Name = "FragmentSize")] get; [Serialize(Name = "FragmentSize")] set; }

    [DataMember(Name = "ForkLength")]
    public long ForkLength { [Serialize(Name = "Length")] get; [Serialize(Name = "Length")] set; }

    public override bool IsLengthEstimated => false;

    [DataMember(Name = "EncryptionInformation")]
    public EncryptionInformation? EncryptionInformation { get; set; }

    [DataMember(Name = "Data")]
    public byte[]? Data { [Serialize(Name = "Data")] get; [Serialize(Name = "Data")] set; }

    /// <summary>
    /// Version is passed to HasMoreInfo, so changing it can switch which fragment form is
    /// serialized.
    /// </summary>
    [DataMember(Name = "Version")]
    public DateTime Version { get; set; }

    /// <summary>
    /// Set when the fork was removed from its version.
    /// </summary>
    [DataMember(Name = "IsDeleted", EmitDefaultValue = false)]
    public bool IsDeleted { [Serialize(Name = "IsDeleted")] get; [Serialize(Name = "IsDeleted")] set; }
}
