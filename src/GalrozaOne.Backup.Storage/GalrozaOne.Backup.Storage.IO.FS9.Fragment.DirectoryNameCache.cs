/// <summary>
/// Keeps a name-to-full-name map for one directory and persists it as a text file of
/// "name--&gt;fullName" lines in a cache directory. Construction first prunes cache files whose
/// latest version is missing or expired against a ten-day cutoff. It then opens the file for this
/// directory, loads its lines into the map and keeps a writer on the same stream. SetFullName
/// appends and flushes a line only when a value changes, so the file mirrors the map.
/// IDisposable.Dispose only decrements referenceCount, while DisposeCache closes the writer, after
/// which SetFullName can no longer write.
/// </summary>
internal sealed class FullNameCache : GalrozaOne.Backup.Storage.IO.FS9.Fragment.IDirectoryNameCache, System.IDisposable, GalrozaOne.Cache.IExpiringCacheEntry, GalrozaOne.Cache.ICacheDisposable
{
  private readonly GalrozaOne.IO.FS9.IFileSystem9 fileSystem;
  /// <summary>
  /// Decremented by Dispose; while it is above zero, HasExpired reports false.
  /// </summary>
  public int referenceCount;
  /// <summary>
  /// Also serves as the lock object for TryGetFullName and SetFullName.
  /// </summary>
  private readonly System.Collections.Generic.IDictionary<string, string> fullNames = new System.Collections.Generic.Dictionary<string, string>();
  /// <summary>
  /// Set in the constructor and cleared by DisposeCache.
  /// </summary>
  private System.IO.StreamWriter? writer;
  public FullNameCache(GalrozaOne.IO.FS9.IFileSystem9 fileSystem, GalrozaOne.IO.FS9.EntryPath cacheDirectory, GalrozaOne.IO.FS9.EntryPath directory)
  {
    if (GalrozaOne.IO.FS9.FileSystem9Extensions.Exists(fileSystem, cacheDirectory, GalrozaOne.IO.FS9.EntryAccess.Read, (GalrozaOne.IO.FS9.Transactions.TransactionSource?)null, (GalrozaOne.IO.FS9.Security.IdentitySource?)null))
    {
      // The cutoff is the current UTC time minus ten days and is passed to IsExpired for each
      // child's latest write time.
      System.DateTime cutoff = GalrozaOne.Time.Now.DateTimeUtc - GalrozaOne.Utility.UnitsUtility.days(10);
      System.Collections.Generic.IEnumerable<GalrozaOne.IO.FS9.EntryPath> staleEntries = System.Linq.Enumerable.Where<GalrozaOne.IO.FS9.EntryPath>(
        fileSystem.GetChildren(cacheDirectory, GalrozaOne.IO.FS9.EntryAccess.Read, (GalrozaOne.IO.FS9.Transactions.TransactionSource?)null, (GalrozaOne.IO.FS9.Security.IdentitySource?)null),
        child =>
        {
          System.Nullable<System.Collections.Immutable.ImmutableArray<GalrozaOne.IO.FS9.EntryVersionInformation>> versions = GalrozaOne.IO.FS9.ComponentSystem9Extension.GetLatestVersions(fileSystem, child, GalrozaOne.IO.FS9.EntryAccess.Read, (GalrozaOne.IO.FS9.Transactions.TransactionSource?)null, (GalrozaOne.IO.FS9.Security.IdentitySource?)null);
          // A child with no version information counts as stale.
          if (!versions.HasValue)
          {
            return true;
          }
          GalrozaOne.IO.FS9.EntryVersionInformation? latest = System.Linq.ImmutableArrayExtensions.LastOrDefault<GalrozaOne.IO.FS9.EntryVersionInformation>(versions.GetValueOrDefault());
          // An empty version list also counts as stale.
          if (latest is null)
          {
            return true;
          }
          return GalrozaOne.Utility.DateTimeUtility.IsExpired(latest.LastWriteTimeUtc, cutoff);
        });
      foreach (GalrozaOne.IO.FS9.EntryPath staleEntry in GalrozaOne.Utility.EnumerableExtensions.Read<GalrozaOne.IO.FS9.EntryPath>(staleEntries))
      {
        GalrozaOne.IO.FS9.FileSystem9Extensions.TryRemove(fileSystem, staleEntry, GalrozaOne.IO.FS9.EntryAccess.Write, false, (GalrozaOne.IO.FS9.Transactions.TransactionSource?)null, (GalrozaOne.IO.FS9.Security.IdentitySource?)null);
      }
      // After the stale children, removal of the cache directory itself is attempted and its
      // result ignored.
      GalrozaOne.IO.FS9.FileSystem9Extensions.TryRemove(fileSystem, cacheDirectory, GalrozaOne.IO.FS9.EntryAccess.Write, false, (GalrozaOne.IO.FS9.Transactions.TransactionSource?)null, (GalrozaOne.IO.FS9.Security.IdentitySource?)null);
    }
    // Assigned before OpenWriter because OpenStream reads this field.
    this.fileSystem = fileSystem;
    writer = OpenWriter(GetCacheFilePath(cacheDirectory, directory));
  }
  public System.Nullable<bool> HasExpired
  {
    get
    {
      // Never returns true: false while referenced, otherwise null.
      return (referenceCount > 0) ? false : default(System.Nullable<bool>);
    }
  }
  private void LoadEntries(System.IO.Stream stream)
  {
    foreach ((string name, string fullName) in ReadEntries(stream))
    {
      // Later lines overwrite earlier ones for the same name, so values appended on change win on
      // reload.
      fullNames[name] = fullName;
    }
  }
  private static System.Collections.Generic.IEnumerable<System.ValueTuple<string, string>> ReadEntries(System.IO.Stream stream)
  {
    // The writer reuses this stream after reading, so it is wrapped before the reader takes it.
    using (System.IO.StreamReader reader = new System.IO.StreamReader(GalrozaOne.IO.StreamRetainer.Retain(stream)))
    {
      string[] separator = new string[]
      {
        "-->",
      };
      for (;;)
      {
        string? line = reader.ReadLine();
        if (line == null)
        {
          yield break;
        }
        // Strips NUL padding and splits only at the first "-->", so "a-->b-->c" yields ("a",
        // "b-->c"); lines without the separator are skipped.
        string[] parts = line.Trim('\0').Split(separator, 2, System.StringSplitOptions.None);
        if (parts.Length != 2)
        {
          continue;
        }
        yield return (parts[0], parts[1]);
      }
    }
  }
  private System.IO.StreamWriter OpenWriter(GalrozaOne.IO.FS9.EntryPath path)
  {
    System.IO.Stream stream = OpenStream(path);
    LoadEntries(stream);
    // The stream has been read to its end by LoadEntries, so new lines are appended after the
    // loaded ones.
    return new System.IO.StreamWriter(stream, GalrozaOne.Text.Encodings.UTF8NoBom);
  }
  private System.IO.Stream OpenStream(GalrozaOne.IO.FS9.EntryPath path)
  {
    if (GalrozaOne.IO.FS9.FileSystem9Extensions.Exists(fileSystem, path, GalrozaOne.IO.FS9.EntryAccess.Read, (GalrozaOne.IO.FS9.Transactions.TransactionSource?)null, (GalrozaOne.IO.FS9.Security.IdentitySource?)null))
    {
      // An existing file is opened read/write and the current UTC time is recorded in its version
      // attributes.
      GalrozaOne.IO.FS9.EntryStream stream = fileSystem.Open(path, (System.Nullable<System.DateTime>)null, GalrozaOne.IO.FS9.EntryAccess.Read | GalrozaOne.IO.FS9.EntryAccess.Write, (GalrozaOne.IO.FS9.Transactions.TransactionSource?)null, (GalrozaOne.IO.FS9.Security.IdentitySource?)null);
      GalrozaOne.IO.FS9.FileSystem9Extensions.SetVersionAttributes(fileSystem, (GalrozaOne.IO.FS9.AnyPath)stream, default(System.Nullable<System.DateTime>), default(GalrozaOne.IO.FS9.EntryVersionAttributes), default(GalrozaOne.IO.FS9.EntryVersionAttributes), GalrozaOne.Time.Now.DateTimeUtc, default(System.Nullable<System.DateTime>), (GalrozaOne.IO.FS9.Transactions.TransactionSource?)null, (GalrozaOne.IO.FS9.Security.IdentitySource?)null);
      return stream;
    }
    // A missing file goes through LazyCreateStream with Volatile version attributes instead of
    // being created up front.
    return new GalrozaOne.IO.LazyCreateStream(() => fileSystem.Create(path, (System.Nullable<System.DateTime>)null, GalrozaOne.IO.FS9.EntryAccess.Read | GalrozaOne.IO.FS9.EntryAccess.Write | GalrozaOne.IO.FS9.EntryAccess.Create, default(GalrozaOne.IO.FS9.EntryVersionType), GalrozaOne.IO.FS9.EntryVersionAttributes.Volatile, (GalrozaOne.IO.FS9.Transactions.TransactionSource?)null, (GalrozaOne.IO.FS9.Security.IdentitySource?)null, default(System.Nullable<System.UInt64>), (GalrozaOne.IO.FS9.EntryVersionInformation?)null), true);
  }
  private static GalrozaOne.IO.FS9.EntryPath GetCacheFilePath(GalrozaOne.IO.FS9.EntryPath cacheDirectory, GalrozaOne.IO.FS9.EntryPath directory)
  {
    // One cache file per directory, named by a hash of the directory path.
    return cacheDirectory / (GetHashName(directory) + ".txt");
  }
  private static GalrozaOne.IO.FS9.EntryPath GetHashName(GalrozaOne.IO.FS9.EntryPath path)
  {
    return GalrozaOne.IO.FS9.EntryPath.Relative(GalrozaOne.Utility.BytesUtility.ToBase32String(ComputeHash(path), false), System.Array.Empty<string>());
  }
  private static byte[] ComputeHash(GalrozaOne.IO.FS9.EntryPath path)
  {
    byte[] hash;
    // SHA1 over each part's UTF-8 bytes, each followed by a zero byte, so parts ("ab", "c") and
    // ("a", "bc") hash differently.
    using (System.IO.Stream hashStream = GalrozaOne.IO.Factory.StreamExtensions.CreateHashStream(System.IO.Stream.Null, "SHA1", out hash))
    {
      foreach (string part in path.Parts)
      {
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(part);
        hashStream.Write(bytes, 0, bytes.Length);
        hashStream.WriteByte((byte)0);
      }
      return hash;
    }
  }
  public string? TryGetFullName(string name)
  {
    lock (fullNames)
    {
      string? fullName;
      fullNames.TryGetValue(name, out fullName);
      return fullName;
    }
  }
  public void SetFullName(string name, string fullName)
  {
    lock (fullNames)
    {
      // TryGetFullName takes the same lock again, which is allowed since the monitor is reentrant;
      // unchanged values write nothing, avoiding duplicate lines.
      if (TryGetFullName(name) == fullName)
      {
        return;
      }
      fullNames[name] = fullName;
      // Flushed immediately so each change reaches the file.
      WriteEntry(writer!, name, fullName);
    }
  }
  private static void WriteEntry(System.IO.TextWriter textWriter, string name, string fullName)
  {
    textWriter.WriteLine(name + "-->" + fullName);
    textWriter.Flush();
  }
  void System.IDisposable.Dispose()
  {
    // Only lowers the count; the writer stays open until DisposeCache.
    System.Threading.Interlocked.Decrement(ref referenceCount);
  }
  void GalrozaOne.Cache.ICacheDisposable.DisposeCache()
  {
    // Closes the writer, after which SetFullName would fail on the null writer.
    writer!.Dispose();
    writer = null;
  }
}
