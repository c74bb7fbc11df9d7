using GalrozaOne.Aspect;
using GalrozaOne.IO.FS9;
using GalrozaOne.Net.Http;
using GalrozaOne.Reflection;
using GalrozaOne.Serialization;

namespace GalrozaOne.Cache;

/// <summary>
/// A <see cref="PersistentFileCache9{TKey,TValue}"/> with string key
/// </summary>
/// <typeparam name="TValue">The type of the value.</typeparam>
/// <seealso cref="PersistentFileCache9{TKey,TValue}" />
public class StringKeyPersistentFileCache9<TValue> : PersistentFileCache9<string, TValue>
{
	#region Path management
	/// <summary>
	/// Fixed at construction from the target root, optional sub directory and id.
	/// </summary>
	private readonly EntryPath directory;

	/// <summary>
	/// Gets the directory.
	/// </summary>
	/// <value>
	/// The directory.
	/// </value>
	protected override EntryPath Directory => directory;
    #endregion

	#region Serialization
	private readonly Serializer serializer;
	protected readonly string Extension;

	/// <summary>
	/// Initializes a new instance of the <see cref="StringKeyPersistentFileCache9{TValue}" /> class.
	/// </summary>
	/// <param name="id">Cache ID</param>
	/// <param name="expiration">Expiration of cached data.</param>
	/// <param name="slidingExpiration">Whether the expiration is sliding.</param>
	/// <param name="serializer">Data serializer</param>
	/// <param name="fileSystem">The file system, if required</param>
	/// <param name="subDirectory">The sub directory, from the file system special root</param>
	/// <param name="target">The target directory</param>
	public StringKeyPersistentFileCache9(string id, TimeSpan? expiration, bool slidingExpiration = false, Serializer serializer = null, IFileSystem9 fileSystem = null, EntryPath subDirectory = null, CacheTargetDirectory target = CacheTargetDirectory.Cache)
        : base(fileSystem, expiration, slidingExpiration)
    {
        // Without a serializer, JSON is used; the first MIME type then decides the file extension.
        this.serializer = serializer ?? new SerializerWrapper(new DataContractJsonSerializer(DataContractSerializationMapperOptions.AllowNoDataContractObjects | DataContractSerializationMapperOptions.MapProperties | DataContractSerializationMapperOptions.MapFields | DataContractSerializationMapperOptions.AllowMixJsonXmlCase, JsonFormatterOptions.None), ["application/json"]);
		// get the extension from the serializer
		Extension = this.serializer.MimeTypes[0].ToExtension();
		// now path
		var root = target switch
		{
			CacheTargetDirectory.Cache => FileSystem.AsService<ISpecialDirectoriesFileSystem9>().GetCacheDirectory(),
			CacheTargetDirectory.Spool => FileSystem.AsService<ISpecialDirectoriesFileSystem9>().GetSpoolDirectory(),
			CacheTargetDirectory.Configuration => FileSystem.AsService<ISpecialDirectoriesFileSystem9>().GetConfigurationDirectory(),
			CacheTargetDirectory.FastTemp => FileSystem.AsService<ISpecialDirectoriesFileSystem9>().GetFastTempDirectory(),
			CacheTargetDirectory.Temp => FileSystem.AsService<ISpecialDirectoriesFileSystem9>().GetTempDirectory(),
			_ => FileSystem.AsService<ISpecialDirectoriesFileSystem9>().GetCacheDirectory()
		};
		// The sub directory sits between the special root and the cache id directory.
		if (subDirectory != null)
			root = root / subDirectory;
		// The id is passed through GetNice so that any string yields a usable directory name.
		directory = root / EntryPath.GetNice(id);
	}

	/// <summary>
	/// Gets the name of the cache file.
	/// </summary>
	/// <param name="key">The key.</param>
	/// <returns></returns>
	protected override EntryPath GetKeyFileName(string key)
		=> EntryPath.Relative(FileSystem.GetCreatableEntryName(Directory, key) + Extension, []);

	/// <summary>
	/// Gets the key.
	/// </summary>
	/// <param name="key">The key.</param>
	/// <returns></returns>
	protected override byte[] GetKey(string key) => throw new NotSupportedException();

	/// <summary>
	/// Writes the specified value to the cache.
	/// </summary>
	/// <param name="value">The value.</param>
	/// <param name="stream">The stream.</param>
	/// <param name="entryPath">Path to the file (for logging purpose)</param>
	protected override void Write(TValue value, Stream stream, EntryPath entryPath)
		=> serializer.Serialize(stream, value);

	/// <summary>
	/// Reads the data from the cache stream.
	/// </summary>
	/// <param name="stream">The stream.</param>
	/// <returns></returns>
	protected override TValue Read(Stream stream)
		=> serializer.Deserialize<TValue>(stream);
	#endregion
}
