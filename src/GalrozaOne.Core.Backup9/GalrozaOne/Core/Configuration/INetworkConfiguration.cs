using GalrozaOne.Net.Proxy;

namespace GalrozaOne.Core.Configuration
{
    /// <summary>
    /// The network settings a core API or a program reaches the servers with (update server, backup server): for now
    /// the proxy, which the downloads are created with.
    /// </summary>
    public interface INetworkConfiguration : IProxyConfigurationProvider
    {
    }
}
