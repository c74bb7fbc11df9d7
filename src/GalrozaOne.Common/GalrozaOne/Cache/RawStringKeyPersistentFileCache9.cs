using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;
using GalrozaOne.IO.FS9;
using GalrozaOne.Serialization;
using GalrozaOne.Utility;

namespace GalrozaOne.Cache;

/// <summary>
/// A <see cref="StringKeyPersistentFileCache9{TValue}"/> not using bucketing
/// </summary>
/// <typeparam name="TValue">The type of the value.</typeparam>
/// <seealso cref="PersistentFileCache9{TKey,TValue}" />
public class RawStringKeyPersistentFileCache9<TValue> : StringKeyPersistentFileCache9<TValue>
{
	public RawStringKeyPersistentFileCache9(string id, TimeSpan? expiration = null, bool slidingExpiration = false, Serializer? serializer = null, IFileSystem9? fileSystem = null, EntryPath? subDirectory = null, CacheTargetDirectory target = CacheTargetDirectory.Cache)
		: base(id, expiration, slidingExpiration, serializer, fileSystem, subDirectory, target)
	{
	}

	/// <summary>
	/// Gets a value indicating whether this <see cref="ICache{TKey,TValue}"/> can get keys.
	/// If not, data may be expired, but stay in the cache, taking up resources.
	/// </summary>
	/// <value>
	///   <c>true</c> if this cache can get keys; otherwise, <c>false</c>.
	/// </value>
	public override bool CanGetKeys => true;

	/// <summary>
	/// Gets the keys.
	/// </summary>
	/// <value>
	/// The keys.
	/// </value>
	public override IEnumerable<string> Keys => LoadKeys();

	/// <summary>
	/// Loads the keys.
	/// </summary>
	/// <returns></returns>
	protected ImmutableArray<string> LoadKeys()
	{
		// A missing directory yields an empty key set rather than an exception from GetChildren.
		if (!FileSystem.Exists(Directory))
			return ImmutableArray<string>.Empty;

		// Every child entry becomes a key, so any file in the directory, cached or not, is
		// reported as a key.
		return ImmutableCollectionsMarshal.AsImmutableArray(FileSystem.GetChildren(Directory).Select(GetKeyName).ToArray());
	}

	/// <summary>
	/// Strips the extension so file names map back to the keys given to GetKeyFileName.
	/// </summary>
	protected string GetKeyName(EntryPath e)
		=> e.Name.TrimEnd(Extension, StringComparison.Ordinal);

	/// <summary>
	/// Gets the name of the cache file.
	/// </summary>
	/// <param name="key">The key.</param>
	/// <returns></returns>
	protected override EntryPath GetKeyFileName(string key)
		=> EntryPath.Relative(key + Extension, []);
}
