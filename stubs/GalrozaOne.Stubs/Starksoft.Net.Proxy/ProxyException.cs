// Stand-in for Starksoft.Net.Proxy's ProxyException (proxy client library, not served by a package registry):
// thrown when the proxy can't be reached or refuses the connection.
namespace Starksoft.Net.Proxy;

public class ProxyException : Exception
{
    public ProxyException(string message) : base(message) { }
    public ProxyException(string message, Exception innerException) : base(message, innerException) { }
}
