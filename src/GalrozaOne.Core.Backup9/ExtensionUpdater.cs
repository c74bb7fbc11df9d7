/*
 * Answers extension update queries through the download object returned by GetDownload. GetUpdate
 * reports that download's product version. DownloadUpdate fetches the requested version into the
 * target file system and returns the first item of the result.
 */
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Net.Proxy;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Extension;

sealed partial class ExtensionUpdater(ProxyConfiguration proxyConfiguration, Uri baseUri) : IExtensionUpdater
{
    public Version? GetUpdate(string name, Version currentVersion)
    {
        try
        {
            return GetDownload(name).ProductVersion;
        }
        catch (FileSystem9ConnectionException)
        {
            return null;
        }
    }

    public EntryPath DownloadUpdate(string name, Version version, IFileSystem9 targetFileSystem, EntryPath targetPath)
    {
        return GetDownload(name).ForVersion(version).DownloadUpdate(targetFileSystem, targetPath).Item1;
    }
}
