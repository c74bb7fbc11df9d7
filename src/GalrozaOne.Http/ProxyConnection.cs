/*
 * Holds a socket together with its proxy type and an optional credential, and lets callers unpack
 * all three by tuple deconstruction.
 */
using System.Net;
using System.Net.Sockets;
using GalrozaOne.Http.IO;

internal sealed class ProxyConnection
{
    public readonly Socket socket;
    public readonly HttpProxyType proxyType;
    public readonly NetworkCredential credential;

    public ProxyConnection(Socket socket, HttpProxyType proxyType, NetworkCredential credential = null)
    {
        this.socket = socket;
        this.proxyType = proxyType;
        this.credential = credential;
    }

    /// <summary>
    /// Enables `var (s, type, cred) = connection;` with the out order matching the constructor's
    /// parameters.
    /// </summary>
    public void Deconstruct(out Socket socket, out HttpProxyType proxyType, out NetworkCredential credential)
    {
        socket = this.socket;
        proxyType = this.proxyType;
        credential = this.credential;
    }
}
