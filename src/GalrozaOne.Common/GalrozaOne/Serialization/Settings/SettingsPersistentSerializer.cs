/*
 * Stores named settings as JSON files in the local cache directory, with reads and writes going
 * through a local file system and an optional identity source. The constructor sets up the file
 * system, the cache directory and a JSON data-contract serializer once. TransformName maps a name
 * to a .json file, and TryLoadValue and SaveValue both use it, so a value saved under a name loads
 * back under that same name. Saving replaces the file by deleting it and then creating it.
 */
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.Persistence.Serializer;
using System;
using GalrozaOne.Reflection;

namespace GalrozaOne.Serialization.Settings;

public class SettingsPersistentSerializer : IPersistentSerializer
{
    private readonly IdentitySource? identitySource;
    private readonly IFileSystem9 localFileSystem;
    private readonly EntryPath cacheDirectory;
    private readonly Serializer serializer;

    public SettingsPersistentSerializer(IdentitySource? identitySource = null)
    {
        this.identitySource = identitySource;
        localFileSystem = UnifiedFileSystem9.CreateLocal();
        cacheDirectory = localFileSystem.AsService<ISpecialDirectoriesFileSystem9>().GetCacheDirectory();
        serializer =
            Serializer.CreateGalrozaOneJsonDataContractSerializer(JsonFormatterOptions.NoSpace,
                DataContractSerializationMapperOptions.EmbedTypesInMetadataWhenNeeded
                | DataContractSerializationMapperOptions.AllowNoDataContractObjects
                | DataContractSerializationMapperOptions.MapProperties
                | DataContractSerializationMapperOptions.MapFields
                | DataContractSerializationMapperOptions.AllowMixJsonXmlCase
                | DataContractSerializationMapperOptions.BytesAsBase64String);
    }

    private EntryPath TransformName(string name)
    {
        // Example: the name "theme" becomes cacheDirectory / "theme.json"; the name is used
        // unchanged.
        return cacheDirectory / (name + ".json");
    }

    public bool TryLoadValue(string name, Type valueType, out object? value)
    {
        // Only a missing file counts as absent. Other failures, including deserialization errors,
        // propagate to the caller.
        try
        {
            using var stream = localFileSystem.Open(TransformName(name), access: EntryAccess.Read, identitySource: identitySource);
            value = serializer.Deserialize(stream, valueType);
            return true;
        }
        catch (FileSystem9EntryNotFoundException)
        {
            value = null;
            return false;
        }
    }

    public void SaveValue(string name, Type valueType, object? value)
    {
        var p = TransformName(name);
        try
        {
            // Deleting first means Create always starts a new file. A missing file, as on the
            // first save, is ignored by the catch below.
            localFileSystem.Delete(p, access: EntryAccess.Write, identitySource: identitySource);
        }
        catch (FileSystem9EntryNotFoundException)
        {
        }
        using var stream = localFileSystem.Create(p, access: EntryAccess.Write, identitySource: identitySource);
        serializer.Serialize(stream, value, valueType);
    }
}
