using System.Net;
using System.Net.Sockets;
using System.Text;
using GalrozaOne.Http;
using GalrozaOne.Http.Net.Tcp;
using Xunit;

namespace GalrozaOne.Tests.Http;

public class HttpServerTests
{
    private sealed class EchoPathHandler : IHttpRequestHandler
    {
        public HttpResponse? ProcessRequest(HttpRequest request, HttpRequestContext context)
        {
            if (request.AbsolutePath != "/echo")
                return null;
            var response = new HttpResponse(HttpStatusCode.OK, request.HttpVersion);
            response.ContentStream.Write(Encoding.UTF8.GetBytes("echo " + request.Method));
            return response;
        }

        public void Dispose() { }
    }

    /// <summary>
    /// Binding port 0 lets the OS pick a free port, which is then released for the server to bind.
    /// </summary>
    internal static int FreePort()
    {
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
        server.Start(new TcpSocketListener(port: server.Port, ipv4: true, ipv6: false));
        // The handler is registered after Start, but before any request is sent.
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
            // Stopped in finally, so a failed assertion does not leave the port held.
            server.Stop();
        }
    }
}
