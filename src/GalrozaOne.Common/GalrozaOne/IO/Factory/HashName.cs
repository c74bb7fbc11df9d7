namespace GalrozaOne.IO.Factory;

/// <summary>
/// Hash names
/// </summary>
public static class HashName
{
    /// <summary>
    /// Hash name: SHA1
    /// </summary>
    public const string SHA1 = nameof(SHA1);

    /// <summary>
    /// Hash name: MD5
    /// </summary>
    public const string MD5 = nameof(MD5);

    /// <summary>
    /// Hash name: SHA256
    /// </summary>
    public const string SHA256 = nameof(SHA256);

    /// <summary>
    /// Hash name: SHA512
    /// </summary>
    public const string SHA512 = nameof(SHA512);

    /// <summary>
    /// Hash name: 64bit version of xxHash aka XXH64
    /// </summary>
    public const string XXH64 = nameof(XXH64);
}
