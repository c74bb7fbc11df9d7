namespace GalrozaOne.Dbm;

/// <summary>
/// Keys and data arrive as spans, which cannot be kept past the call, so an implementation must
/// copy or write them before returning. TryGet returns memory, which can outlive the call. When
/// MaximumKeyLength is set, keys must not exceed that many bytes.
/// </summary>
public interface IDbm : IDisposable
{
    /// <summary>
    /// Gets the maximum length of the key, when limited to n bytes.
    /// <c>null</c> for unlimited
    /// </summary>
    int? MaximumKeyLength { get; }

    /// <summary>
    /// Sets the specified data, immediately.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="data"></param>
    void Set(ReadOnlySpan<byte> key, ReadOnlySpan<byte> data);

    /// <summary>
    /// Tries to get the specified data.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="data"></param>
    /// <returns></returns>
    bool TryGet(ReadOnlySpan<byte> key, out ReadOnlyMemory<byte> data);

    /// <summary>
    /// Deletes the specified key, immediately.
    /// </summary>
    /// <param name="key">The key.</param>
    void Delete(ReadOnlySpan<byte> key);

    /// <summary>
    /// If supported, gets all keys and values
    /// </summary>
    IEnumerable<(ReadOnlyMemory<byte> Key, ReadOnlyMemory<byte> Value)> Enumerate();

    /// <summary>
    /// Flushes this instance.
    /// </summary>
    void Flush();

    /// <summary>
    /// Resets this instance.
    /// </summary>
    void Reset();
}

/// <summary>
/// Could be defragmented
/// </summary>
public interface IDefragmentDbm
{
    /// <summary>
    /// Occurs when defragment occurs.
    /// </summary>
    event EventHandler<DbmDefragmentEventArgs>? Defragment;
}
