/*
 * Typed constructors of the queue: each passes typeof(TValue) to the base constructor as the value
 * type, along with the name, serializer, file system, directory and pack settings.
 */
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.Serialization;

namespace GalrozaOne.Collections;

public partial class PersistentFileQueue9<TValue>
{
    /// <summary>
    /// The identity source, parent directory, pack type and queue flag go to the base as given; by
    /// default there is no packing and useQueue is true.
    /// </summary>
    public PersistentFileQueue9(string name, Serializer? serializer = null, IFileSystem9? fileSystem = null, IdentitySource? identitySource = null,
        EntryPath? parentDirectory = null, PersistentFileQueuePackType pack = PersistentFileQueuePackType.None, bool useQueue = true)
        : base(name, typeof(TValue), serializer, fileSystem, identitySource, parentDirectory, pack, useQueue)
    {
    }

    /// <summary>
    /// The form that names the parent directory <paramref name="directory"/>; the directory is always created.
    /// </summary>
    public PersistentFileQueue9(string name, Serializer? serializer, IFileSystem9? fileSystem, EntryPath? directory,
        PersistentFileQueuePackType pack = PersistentFileQueuePackType.None, bool createDirectory = true)
        : base(name, typeof(TValue), serializer, fileSystem, null, directory, pack)
    {
    }
}
