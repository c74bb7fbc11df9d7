/*
 * Opens a TCP connection to a target through an HTTP proxy with the CONNECT method and hands back
 * the raw socket for the caller to use as a tunnel. The proxy host is resolved to an IP endpoint
 * and a socket is connected with 30-second timeouts. A CONNECT request is then written, carrying
 * Basic proxy authorization when credentials are given, and the proxy's reply is read. Only a 200
 * OK reply counts as success. On failure the socket is disposed before the exception leaves, so
 * the caller owns the socket only when it is returned.
 */
using System.Net;
using System.Net.Sockets;
using GalrozaOne.Http;
using GalrozaOne.Http.IO;
using GalrozaOne.Http.Security;
using GalrozaOne.Http.Utility;
using GalrozaOne.Utility;
using HttpClient = GalrozaOne.Http.HttpClient;

namespace GalrozaOne.Net.Proxy;

public class HttpProxyConnectionProvider : IProxyConnectionProvider
{
    public string ProxySchema => "http";

    public Socket ConnectSocket(string proxyHost, int proxyPort, string targetHost, int targetPort, NetworkCredential? proxyCredential)
    {
        Socket? socket = null;
        try
        {
            if (targetHost == null)
                throw new ArgumentNullException(nameof(targetHost));
            if (proxyHost == null)
                throw new ArgumentNullException(nameof(proxyHost), "Proxy host is null");
            var timeout = 30.Seconds();
            // forces hostname to endPoint
            var proxyEndPoint = EndPointUtility.CreateEndPoint(proxyHost, proxyPort).ResolveToIPEndPoint()
                ?? throw new ArgumentException("Can not resolve " + proxyHost, nameof(proxyHost));
            // The same 30 seconds is passed for all three timeouts of ConnectDirect.
            socket = HttpClient.ConnectDirect(proxyEndPoint, timeout, timeout, timeout);
            using var proxyNetworkStream = new NetworkStream(socket, FileAccess.ReadWrite, false);
            using var httpProxyRequest =
                new HttpRequest(new Uri($"http://{targetHost}:{targetPort}"), HttpRequestMethod.Connect);
            if (proxyCredential != null)
                httpProxyRequest.SetHeader(BasicClientAuthenticationModule.ProxyAuthorizationHeader,
                    BasicClientAuthenticationModule.GetAuthorization(proxyCredential));
            // writing the request to the proxy
            httpProxyRequest.WriteToStream(proxyNetworkStream, null, HttpProxyType.None, default, null);

            // A null response raises IOException. Both this case and the non-200 case below put
            // the request text and proxy endpoint into Data for diagnosis.
            using var proxyResponse = HttpResponse.ReadFromStream(proxyNetworkStream, null);
            if (proxyResponse == null)
                throw new IOException("Got no response to proxy request")
                {
                    Data =
                    {
                        { "Request", httpProxyRequest.ToString() },
                        { "Proxy", proxyEndPoint.ToDisplayString() }
                    }
                };
            // Only exactly 200 opens the tunnel; any other status, including other 2xx codes, is a
            // failure.
            if (proxyResponse.StatusCode != HttpStatusCode.OK)
                throw new IOException($"Proxy can not to connect to target (response={proxyResponse.StatusCode} {proxyResponse.StatusDescription})")
                {
                    Data =
                    {
                        { "Request", httpProxyRequest.ToString() },
                        { "Proxy", proxyEndPoint.ToDisplayString() }
                    }
                };
            return socket; // NetworkStream is closed but not the socket (false parameter)
        }
        catch (SocketException exc)
        {
            // Socket errors are wrapped in an IOException naming the proxy host, after the socket
            // is disposed. Argument and resolution errors pass through the general catch below
            // unchanged.
            socket?.Dispose();
            throw new IOException("Can not to connect to proxy", exc) { Data = { { "Proxy", proxyHost } } };
        }
        catch
        {
            // the proxy refused or did not answer: the connection to it is of no use
            socket?.Dispose();
            throw;
        }
    }
}
