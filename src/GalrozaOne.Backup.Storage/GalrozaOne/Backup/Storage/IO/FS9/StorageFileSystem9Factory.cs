using GalrozaOne.Backup.Storage.IO.FS9.Fragment;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.IO.FS9;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Security.Credentials.Universal;

namespace GalrozaOne.Backup.Storage.IO.FS9;

/// <summary>
/// Opens the file systems of the backup storage.
/// </summary>
public static class StorageFileSystem9Factory
{
    /// <summary>
    /// Opens the fragment storage of an account on top of the file system that holds it.
    /// Names decrypted once are kept in memory (unless the parameters give a name cache).
    /// </summary>
    /// <param name="accountName">The account owning the storage.</param>
    /// <param name="storageFileSystem">The file system holding fragments, version files and .info files.</param>
    /// <param name="parameters">The fragment parameters (with the account's data key).</param>
    public static IFileSystem9 CreateRawFragment(AccountName accountName, IFileSystem9 storageFileSystem, FragmentFileSystemParameters parameters)
    {
        parameters ??= FragmentFileSystemParameters.Default;
        if (parameters.NameCache is null)
            parameters = parameters with { NameCache = new FragmentNameCache() };
        return new FragmentFileSystem9(storageFileSystem, parameters);
    }

    /// <summary>
    /// Creates a file system reaching local and remote (http, …) paths.
    /// </summary>
    public static IFileSystem9 CreateFileSystem9(ICredentialsSet? credentials, ProxyConfiguration? proxyConfiguration)
        => UnifiedFileSystem9.CreateUnified(credentials, proxyConfiguration);
}
