using System;
using System.Runtime.Serialization;
using System.Diagnostics;
using GalrozaOne.Utility;
using System.Resources;

namespace GalrozaOne.IO.FS9
{
    /// <summary>
    /// Identifier for a fork
    /// </summary>
    [DebuggerDisplay("{" + nameof(Name) + "}, type={" + nameof(Type) + "}")]
    [DataContract(Name = nameof(EntryForkID))]
    public partial class EntryForkID
    {
        /// <summary>
        /// The default unnamed data stream.
        /// </summary>
        public static readonly EntryForkID MainData = new EntryForkID();
        /// <summary>
        /// The NTFS secure descriptor.
        /// </summary>
        public static readonly EntryForkID Security = new EntryForkID(null, "Security");

        /// <summary>
        /// The fork name.
        /// Null means main data stream.
        /// </summary>
        public EntryForkID()
        {
        }

        /// <summary>
        /// A fork known by its name and/or type; the main data fork has neither.
        /// </summary>
        public EntryForkID(string? name, string? type = null, uint precedence = 0)
        {
            Name = name;
            Type = type;
            Precedence = precedence;
        }

        /// <summary>
        /// Tells whether this is the main data fork (the content of the entry).
        /// </summary>
        public bool IsMainData() => Matches(MainData);

        /// <summary>
        /// Tells whether this is the security fork (the rights of the entry).
        /// </summary>
        public bool IsSecurity() => Matches(Security);

        [DataMember(Name = nameof(Name))]
        public virtual string Name { get; init; }
        /// <summary>
        /// The fork type, depends on the filesystem.
        /// Example: for NTFS, type is one of $STANDARD_INFORMATION, $SECURITY_DESCRIPTOR, ... as defined in MFT.
        /// Null means "any" / "unknown" / "unspecified" / "don't care".
        /// </summary>
        [DataMember(Name = nameof(Type))]
        public virtual string Type { get; init; }
        /// <summary>
        /// The fork precedence.
        /// Optional, for NTFS, is used to disambiguate forks with name only.
        /// O means "without" / "not used" / "main" / "unspecified" / "don't care"
        /// </summary>
        [DataMember(Name = nameof(Precedence))]
        public virtual uint Precedence { get; init; }

        /// <summary>
        /// A null other is treated as having null type, null name and precedence 0, so it matches
        /// MainData.
        /// </summary>
        public bool Matches(EntryForkID other)
            => Matches(other?.Type, other?.Name, other?.Precedence ?? 0);

        public bool Matches(string otherType, string otherName, uint otherPrecedence)
        {
            // Types must be equal, including both null; a null type does not act as a wildcard
            // here.
            if (Type != otherType)
                return false;
            // When either side has a name, the name alone decides and precedence is ignored.
            if (Name != null || otherName != null)
                return Name == otherName;
            // Both unnamed with no type: precedence is not compared, so any two such forks match.
            if (Type == null)
                return true;
            // Unnamed typed forks are told apart by precedence, for example two of the same type
            // with precedence 1 and 2 differ.
            return Precedence == otherPrecedence;
        }

        public override bool Equals(object obj) => Matches(obj as EntryForkID);

        /// <summary>
        /// Precedence is left out of the hash because Matches can ignore it; equal forks must hash
        /// alike.
        /// </summary>
        public override int GetHashCode()
            => Name.GetSafeHashCode() ^ Type.GetSafeHashCode();
    }

    /// <summary>
    /// Information around a fork or data stream.
    /// </summary>
    [DebuggerDisplay("{" + nameof(Name) + "}/{" + nameof(Type) + "}")]
    [DataContract(Name = nameof(EntryForkInformation))]
    public class EntryForkInformation : EntryForkID
    {
        /// <summary>
        /// Size, in bytes, of the entity.
        /// </summary>
        public EntryForkInformation()
        {
        }

        /// <summary>
        /// The fork <paramref name="forkID"/> (the main data fork by default) with its length.
        /// </summary>
        public EntryForkInformation(EntryForkID? forkID = null, ulong? Length = null, bool IsLengthEstimated = false)
            : base((forkID ?? MainData).Name, (forkID ?? MainData).Type, (forkID ?? MainData).Precedence)
        {
            this.Length = Length;
            this.IsLengthEstimated = IsLengthEstimated;
        }

        [DataMember(Name = nameof(Length))]
        public virtual ulong? Length { get; init; }
        /// <summary>
        /// <c>true</c> of the <see cref="Length"/> is only an estimation, and actual size might vary.
        /// </summary>
        [DataMember(Name = nameof(IsLengthEstimated))]
        public virtual bool IsLengthEstimated { get; init; }
    }
}
