using System.Security.Cryptography;
using GalrozaOne.IO.Security;
using GalrozaOne.IO.Security.Key;
using GalrozaOne.Memory.Buffers;
using GalrozaOne.Utility;
using JetBrains.Annotations;

namespace GalrozaOne.IO.Factory;

/// <summary>
/// Cache of <see cref="ICryptoTransform"/>, because performance
/// </summary>
public class CryptoTransformCache
{
    /// <summary>
    /// Cache for crypto transforms for an algorithm /  iv
    /// </summary>
    private LambdaRecycler<TransformWrapper, KeyedCipherSettings> _cryptoTransformParametersCache;

    /// <summary>
    /// The algorithm cache
    /// </summary>
    private readonly LambdaRecycler<SymmetricAlgorithm, CipherSettings> _algorithmCache;

    /// <summary>
    /// Initializes a new instance of the <see cref="CryptoTransformCache"/> class.
    /// </summary>
    public CryptoTransformCache()
    {
        // Algorithms are keyed by cipher settings without key or IV. The predicate always returns
        // true, so every algorithm handed back is kept for reuse.
        _algorithmCache = new LambdaRecycler<SymmetricAlgorithm, CipherSettings>(n => CipherExtensions.CreateAlgorithm(n), algorithm => true);
    }

    internal LambdaRecycler<TransformWrapper, KeyedCipherSettings> GetTransformRecycler()
    {
        // Created on first request. A returned transform is kept for reuse only when its
        // CanReuseTransform is true.
        return _cryptoTransformParametersCache ??= new(CreateTransform, x => x.CanReuseTransform);
    }

    private TransformWrapper CreateTransform(KeyedCipherSettings key)
    {
        // The algorithm is borrowed from the algorithm cache and handed back when this method
        // returns, so it is used only to create the transform.
        using var symmetricAlgorithm = _algorithmCache.Get(key);
        // The lock keeps transform creation on one algorithm instance from running concurrently.
        lock (symmetricAlgorithm.Value)
            return CipherExtensions.CreateTransform(symmetricAlgorithm.Value, key);
    }

    /// <summary>
    /// Gets a crypto transform.
    /// </summary>
    /// <param name="encrypt">if set to <c>true</c> encryption, otherwise decryption.</param>
    /// <param name="algorithmName">Name of the algorithm.</param>
    /// <param name="cipherMode">The cipher mode.</param>
    /// <param name="paddingMode">The padding mode.</param>
    /// <param name="key">The key.</param>
    /// <param name="iv">The iv.</param>
    /// <returns>IDisposableValue&lt;ICryptoTransform&gt;.</returns>
    public IDisposableValue<ICryptoTransform> GetOrCreate(bool encrypt, string algorithmName, CipherMode cipherMode,
        PaddingMode paddingMode, EncryptionKey key, byte[] iv)
    {
        var parametersCache = GetTransformRecycler();
        // The settings key covers direction, algorithm name, cipher and padding mode, key and IV,
        // so a cached transform is shared only between requests with identical settings.
        return parametersCache.Get(new KeyedCipherSettings(encrypt, algorithmName, cipherMode, paddingMode, key, iv));
    }
}

/// <summary>
/// Useful static extension methods for CryptoTransformCache
/// </summary>
public static class CryptoTransformCacheExtensions
{
    /// <summary>
    /// Gets the specified crypto transform from string. Uses cache if available
    /// </summary>
    /// <param name="cache">The cache. May be null, in which case no caching is done.</param>
    /// <param name="encrypt">if set to <c>true</c> encryption, otherwise decryption.</param>
    /// <param name="algorithmName">Name of the algorithm.</param>
    /// <param name="cipherMode">The cipher mode.</param>
    /// <param name="paddingMode">The padding mode.</param>
    /// <param name="key">The key.</param>
    /// <param name="iv">The iv.</param>
    /// <returns>ICryptoTransformCache.</returns>
    public static IDisposableValue<ICryptoTransform> Get(this CryptoTransformCache cache, bool encrypt, string algorithmName, CipherMode cipherMode, PaddingMode paddingMode, EncryptionKey key, byte[] iv)
    {
        // With no cache, a new algorithm and transform are built on every call and nothing is
        // recycled.
        return cache == null
            ? new DisposableValue<ICryptoTransform>(CipherExtensions.CreateTransform(CipherExtensions.CreateAlgorithm(new CipherSettings(algorithmName, cipherMode, paddingMode)),
                new KeyedCipherSettings(encrypt, algorithmName, cipherMode, paddingMode, key, iv)))
            : cache.GetOrCreate(encrypt, algorithmName, cipherMode, paddingMode, key, iv);
    }
}
