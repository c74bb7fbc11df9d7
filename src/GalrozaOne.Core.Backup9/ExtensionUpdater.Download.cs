using GalrozaOne.Core.Update;
using GalrozaOne.Information;
using GalrozaOne.Net.Proxy;

sealed partial class ExtensionUpdater
{
    /// <summary>
    /// The download of the named extension of the product, from the download server at the base URI, through the proxy.
    /// </summary>
    private Download GetDownload(string name)
        => Download.Create(ChannelProduct.Backup, new ProxyConfigurationProvider(proxyConfiguration), baseUri).ForExtension(name);
}
