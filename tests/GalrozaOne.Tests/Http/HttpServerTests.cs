/*
 * Tests the library's HTTP server and client. The cases cover handler dispatch with not-found for
 * unclaimed paths, digest authorization tied to the request path, request-line and Host-header
 * parsing, and a client closing its proxy connection after a refused CONNECT. Servers listen on a
 * port chosen by FreePort and are stopped in finally blocks. A handler returning null declines the
 * request.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using GalrozaOne.Http;
using GalrozaOne.Http.Net.Tcp;
using GalrozaOne.Http.Security;
using GalrozaOne.Net.Proxy;
using Xunit;

namespace GalrozaOne.Tests.Http;

public class HttpServerTests
{
    private sealed class EchoPathHandler : IHttpRequestHandler
    {
        public HttpResponse? ProcessRequest(HttpRequest request, HttpRequestContext context)
        {
            // Returning null declines the request. No other handler is registered here, so the
            // test expects 404 for /other.
            if (request.AbsolutePath != "/echo")
                return null;
            var response = new HttpResponse(HttpStatusCode.OK, request.HttpVersion);
            response.ContentStream.Write(Encoding.UTF8.GetBytes("echo " + request.Method));
            return response;
        }

        public void Dispose() { }
    }

    private sealed class UserHandler : IHttpRequestHandler, IAccountGetPasswordAuthentication
    {
        /// <summary>
        /// Only the login user has a password, pw; every other login gets null.
        /// </summary>
        public string GetPassword(string login) => login == "user" ? "pw" : null!;

        public HttpResponse? ProcessRequest(HttpRequest request, HttpRequestContext context)
            => new(context.AuthenticatedUserName == "user" ? HttpStatusCode.OK : HttpStatusCode.Unauthorized, request.HttpVersion);

        public void Dispose() { }
    }

    internal static int FreePort()
    {
        // Port 0 lets the operating system choose a free port. The listener is stopped straight
        // away and only the number is kept for the server.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Fact]
    public async Task ARegisteredHandlerAnswersOnTheGivenPortAndOtherPathsAreNotFound()
    {
        var server = new HttpServer { Port = FreePort() };
        // IPv4 only, which matches the loopback URLs the clients use.
        server.Start(new TcpSocketListener(port: server.Port, ipv4: true, ipv6: false));
        server.RegisterHandler(new EchoPathHandler());
        try
        {
            using var client = new System.Net.Http.HttpClient();
            Assert.Equal("echo GET", await client.GetStringAsync($"http://127.0.0.1:{server.Port}/echo"));
            var missing = await client.GetAsync($"http://127.0.0.1:{server.Port}/other");
            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>
    /// The digest client gets in with its own Authorization header; that header, sent again for another path, does not.
    /// </summary>
    [Fact]
    public void ADigestAuthorizationHoldsOnlyForThePathItWasMadeFor()
    {
        var handler = new UserHandler();
        var server = new HttpServer { Port = FreePort() };
        // The module is given the handler as its password source and the realm.
        server.Modules.Add(new DigestHttpServerAuthenticationModule(handler, "realm"));
        server.Start(new TcpSocketListener(port: server.Port, ipv4: true, ipv6: false));
        server.RegisterHandler(handler);
        try
        {
            // The client module answers the server's digest challenge with user and pw.
            using var client = new GalrozaOne.Http.HttpClient(null, null, HttpModule.DefaultAnd(new DigestClientAuthenticationModule(new NetworkCredential("user", "pw"))));
            // The space and the query in this URI make the path that the authorization was built
            // for differ from a plain one.
            using var request = new HttpRequest(new Uri($"http://127.0.0.1:{server.Port}/a b?c=1"));
            using (var response = client.SendRequest(request))
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // Copies the first request's Authorization header onto another path and sends it with
            // a plain client that cannot answer a new challenge. The 401 shows the header is not
            // accepted for a different path.
            using var other = new HttpRequest(new Uri($"http://127.0.0.1:{server.Port}/other")).WithHeader("Authorization", request.GetHeader("Authorization"));
            using (var response = new GalrozaOne.Http.HttpClient().SendRequest(other))
                Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void AnAbsoluteRequestLineHasItsPathUnescapedOnce()
    {
        // %2525 unescaped once gives %25; unescaping twice would leave only %.
        using var request = HttpRequest.ReadFromStream(new MemoryStream(Encoding.ASCII.GetBytes("GET http://127.0.0.1/100%2525.txt HTTP/1.1\r\n\r\n")));
        Assert.Equal("/100%25.txt", request.AbsolutePath);
    }

    [Fact]
    public void ARequestToABracketedIPv6HostGivesItsPortAndAbsoluteUri()
    {
        // The brackets and port in the Host header must be parsed so that AbsoluteUri rebuilds
        // host, port and path.
        using var request = HttpRequest.ReadFromStream(new MemoryStream(Encoding.ASCII.GetBytes("GET /status HTTP/1.1\r\nHost: [::1]:10060\r\n\r\n")));
        Assert.Equal(new Uri("http://[::1]:10060/status"), request.AbsoluteUri);
    }

    /// <summary>
    /// A proxy that refuses the CONNECT sees the client close its connection to it.
    /// </summary>
    [Fact]
    public void AProxyThatRefusesTheConnectHasItsConnectionClosedByTheClient()
    {
        var proxy = new TcpListener(IPAddress.Loopback, 0);
        proxy.Start();
        try
        {
            // The proxy side reads until the blank line ending the request headers and replies 407
            // with an empty body. It then reports whether the next read returns 0, which means the
            // client closed the connection.
            var closed = Task.Run(() =>
            {
                using var connection = proxy.AcceptTcpClient();
                var stream = connection.GetStream();
                // Ten seconds, so a client that never closes makes this read fail instead of
                // blocking the test.
                stream.ReadTimeout = 10_000;
                var request = "";
                var buffer = new byte[4096];
                // Headers can arrive over several reads, so chunks are collected until the
                // terminator appears.
                while (!request.Contains("\r\n\r\n"))
                    request += Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer));
                stream.Write("HTTP/1.1 407 Proxy Authentication Required\r\nContent-Length: 0\r\n\r\n"u8);
                return stream.Read(buffer) == 0;
            });
            var port = ((IPEndPoint)proxy.LocalEndpoint).Port;
            // The 407 makes ConnectSocket throw IOException, and after that the proxy task must
            // see the connection closed.
            Assert.Throws<IOException>(() => new HttpProxyConnectionProvider().ConnectSocket("127.0.0.1", port, "example.org", 443, null));
            Assert.True(closed.Result);
        }
        finally
        {
            proxy.Stop();
        }
    }
}
