/*
 * Stores TransactionOperation values as JSON files under a root path in a file system, one file
 * per key. A key maps to a relative path named after its login, with a file named after its token
 * plus ".json". ListKeys scans a login's folder to rebuild the keys stored there. Reading and
 * writing go through one shared serializer configured for compact JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalrozaOne.Cache;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Transaction;
using GalrozaOne.Serialization;

internal sealed class TransactionOperationCache : PersistentFileCache9<TransactionKey, TransactionOperation>
{
    /// <summary>
    /// Compact JSON that maps both fields and properties, embeds type metadata when needed, and
    /// writes byte arrays as Base64 strings.
    /// </summary>
    private readonly Serializer serializer = Serializer.CreateGalrozaOneJsonDataContractSerializer(JsonFormatterOptions.NoSpace, DataContractSerializationMapperOptions.EmbedTypesInMetadataWhenNeeded | DataContractSerializationMapperOptions.AllowNoDataContractObjects | DataContractSerializationMapperOptions.MapProperties | DataContractSerializationMapperOptions.MapFields | DataContractSerializationMapperOptions.AllowMixJsonXmlCase | DataContractSerializationMapperOptions.BytesAsBase64String);

    public TransactionOperationCache(TimeSpan? lifetime, bool option, IFileSystem9 fileSystem, EntryPath rootPath) : base(fileSystem, lifetime, option, null, rootPath, null)
    {
    }

    public IEnumerable<TransactionKey> ListKeys(string prefix)
    {
        // Building a key with an empty token and taking the parent of its path yields the login's
        // folder without hard-coding the layout.
        EntryPath parent = GetKeyPath(new TransactionKey(prefix, "")).GetParent();
        if (!FileSystem.Exists(parent, EntryAccess.Read, null, null))
        {
            return Array.Empty<TransactionKey>();
        }

        // File names are stripped of their extension and de-duplicated, so each token gives one
        // key even if several files share a base name.
        return FileSystem.GetChildren(parent, EntryAccess.Read, null, IdentitySource).Select(child => Path.GetFileNameWithoutExtension(child.Name)).Distinct()
            .Select(name => new TransactionKey(prefix, name));
    }

    protected override byte[] GetKey(TransactionKey key)
    {
        throw new NotSupportedException();
    }

    protected override EntryPath GetKeyFileName(TransactionKey key)
    {
        // Example: login "a" with token "t" maps to "a/t.json", relative to the cache root.
        return EntryPath.Relative(key.GetLogin(), new string[] { key.GetToken() + ".json" });
    }

    protected override void Write(TransactionOperation operation, Stream stream, EntryPath path)
    {
        SerializerExtensions.Serialize(serializer, stream, operation);
    }

    protected override TransactionOperation Read(Stream stream)
    {
        return SerializerExtensions.Deserialize<TransactionOperation>(serializer, stream);
    }

    protected override void DeleteEntry(EntryPath path)
    {
    }
}
