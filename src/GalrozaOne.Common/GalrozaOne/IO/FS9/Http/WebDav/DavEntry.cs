/*
 * Extends an entry path with version information, an optional display name, an optional content
 * length and a set of forks keyed by fork ID, all as a data contract. For serialization the forks
 * travel as an array and are rebuilt into the dictionary on read. Each fork keeps raw bytes but is
 * serialized as UTF-8 text.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;

namespace GalrozaOne.IO.FS9.Http.WebDav;

[DataContract(Name = "DavEntry")]
public class DavEntry : EntryPath
{
    private readonly EntryVersionInformation information;
    private readonly string displayName;
    private readonly ulong? contentLength;
    private readonly ImmutableDictionary<EntryForkID, Fork> forks;

    public DavEntry(EntryPath entryPath)
        : base(entryPath)
    {
    }

    [DataMember(Name = "Information")]
    public required EntryVersionInformation Information { get => information; init => information = value; }

    [DataMember(Name = "DisplayName")]
    public string? DisplayName { get => displayName; init => displayName = value; }

    [DataMember(Name = "ContentLength")]
    public ulong? ContentLength { get => contentLength; init => contentLength = value; }

    [DataMember(Name = "Forks")]
    public ImmutableArray<Fork> SerializableForks { get => ImmutableCollectionsMarshal.AsImmutableArray(Forks.Values.ToArray()); init => Forks = value.ToImmutableDictionary(fork => fork.ID); }

    public ImmutableDictionary<EntryForkID, Fork> Forks { get => forks; init => forks = value; }

    [DataContract(Name = "Fork")]
    public record Fork
    {
        private readonly ReadOnlyMemory<byte> data;
        private readonly EntryForkID id = default;

        public ReadOnlyMemory<byte> Data { get => data; init => data = value; }
        [DataMember(Name = "Data")]
        public string LiteralData { get => Encoding.UTF8.GetString(Data.Span); init => Data = Encoding.UTF8.GetBytes(value); }
        [DataMember(Name = "ID")]
        public EntryForkID ID { get => id; init => id = value; }
        /// <summary>
        /// Built fresh on each read from the ID and the current byte count, so a 5-byte fork
        /// reports length 5. The third argument is always false here.
        /// </summary>
        public EntryForkInformation Information => new EntryForkInformation(ID, (ulong)Data.Length, false);
    }
}
