// Stand-in for Starksoft.Net.Proxy's Socks4ProxyClient (proxy client library, not served by a package
// registry): the SOCKS4 CONNECT request as publicly described (and SOCKS4a, which lets the proxy resolve
// the destination's name).
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Starksoft.Net.Proxy;

public class Socks4ProxyClient : IProxyClient
{
    private const byte Version = 4;
    private const byte CommandConnect = 1;
    private const byte RequestGranted = 90;
    private readonly bool _remoteResolve;

    public Socks4ProxyClient(string proxyHost, int proxyPort, bool remoteResolve = false)
    {
        ProxyHost = proxyHost ?? throw new ArgumentNullException(nameof(proxyHost));
        if (proxyPort is <= 0 or > 65535)
            throw new ArgumentOutOfRangeException(nameof(proxyPort));
        ProxyPort = proxyPort;
        _remoteResolve = remoteResolve;
    }

    public string ProxyHost { get; }
    public int ProxyPort { get; }

    /// <summary>User id sent to the proxy (empty by default).</summary>
    public string ProxyUserId { get; set; } = "";

    public TcpClient CreateConnection(string destinationHost, int destinationPort)
    {
        if (string.IsNullOrEmpty(destinationHost))
            throw new ArgumentNullException(nameof(destinationHost));
        if (destinationPort is <= 0 or > 65535)
            throw new ArgumentOutOfRangeException(nameof(destinationPort));
        var client = new TcpClient();
        try
        {
            client.Connect(ProxyHost, ProxyPort);
        }
        catch (SocketException e)
        {
            client.Dispose();
            throw new ProxyException($"Can't connect to the proxy {ProxyHost}:{ProxyPort}", e);
        }
        try
        {
            var stream = client.GetStream();
            stream.Write(BuildRequest(destinationHost, destinationPort));
            // VN (0) | CD | DSTPORT (2) | DSTIP (4)
            var reply = new byte[8];
            var read = 0;
            while (read < reply.Length)
            {
                var n = stream.Read(reply, read, reply.Length - read);
                if (n == 0)
                    throw new ProxyException("The proxy closed the connection during the SOCKS4 handshake");
                read += n;
            }
            if (reply[1] != RequestGranted)
                throw new ProxyException(reply[1] switch
                {
                    91 => "The SOCKS4 proxy rejected or failed the request",
                    92 => "The SOCKS4 proxy could not reach identd on the client",
                    93 => "The SOCKS4 proxy's identd check did not match the user id",
                    _ => $"The SOCKS4 proxy answered with unknown code {reply[1]}"
                });
            return client;
        }
        catch (Exception e) when (e is not ProxyException)
        {
            client.Dispose();
            throw new ProxyException($"SOCKS4 handshake with {ProxyHost}:{ProxyPort} failed", e);
        }
        catch
        {
            client.Dispose();
            throw;
        }
    }

    private byte[] BuildRequest(string destinationHost, int destinationPort)
    {
        var request = new List<byte> { Version, CommandConnect, (byte)(destinationPort >> 8), (byte)destinationPort };
        byte[]? hostName = null;
        if (IPAddress.TryParse(destinationHost, out var address) && address.AddressFamily == AddressFamily.InterNetwork)
            request.AddRange(address.GetAddressBytes());
        else if (_remoteResolve)
        {
            // SOCKS4a: 0.0.0.x with x non-zero, the name follows the user id
            request.AddRange(new byte[] { 0, 0, 0, 1 });
            hostName = Encoding.ASCII.GetBytes(destinationHost);
        }
        else
        {
            var resolved = Dns.GetHostAddresses(destinationHost).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)
                ?? throw new ProxyException($"{destinationHost} has no IPv4 address, which SOCKS4 needs");
            request.AddRange(resolved.GetAddressBytes());
        }
        request.AddRange(Encoding.ASCII.GetBytes(ProxyUserId));
        request.Add(0);
        if (hostName != null)
        {
            request.AddRange(hostName);
            request.Add(0);
        }
        return request.ToArray();
    }
}
