using System.Diagnostics;
using System.Net.Sockets;
using GalrozaOne.Configuration;
using GalrozaOne.Diagnostic;
using GalrozaOne.Http;
using GalrozaOne.Http.Net.Tcp;
using GalrozaOne.IO.Process;
using GalrozaOne.Log;
using GalrozaOne.Threading;
using GalrozaOne.Utility;

/// <summary>
/// A local HTTP server, started in the background
/// </summary>
internal sealed class AutoHttpServer : IDisposable
{
    private readonly object _lock = new();
    private readonly LogBuffer _logBuffer;
    /// <summary>
    /// The HTTP server (set when the server is created)
    /// </summary>
    /// <remarks>
    /// Until <c>_httpServer</c> is set, all calls to <c>RegisterHandler</c> are queued in <c>_handlers</c>
    /// </remarks>
    private HttpServer? _httpServer;

    private readonly List<IHttpRequestHandler> _handlers = [];


    public AutoHttpServer(LogBuffer logBuffer)
    {
        _logBuffer = logBuffer;
        // start the server
        Fiber.Start("AutoHttpServer.Start", StartInternal);
    }

    public int GetPort()
    {
        return ConfiguredPort;
    }

    /// <summary>
    /// The engine's HTTP port: the <c>GalrozaOneEngineHttpPort</c> setting (environment), or <see cref="Service.DefaultEngineHttpPort"/>.
    /// </summary>
    public static int ConfiguredPort => int.TryParse(Environment.GetEnvironmentVariable("GalrozaOneEngineHttpPort"), out var port) && port > 0 ? port : Service.DefaultEngineHttpPort;

    private string? _serverName;

    public string? GetServerName()
    {
        return _serverName;
    }

    public void SetServerName(string? serverName)
    {
        _serverName = serverName;
        lock (_lock)
        {
            if (_httpServer != null)
                _httpServer.ServerName = _serverName;
        }
    }

    /// <summary>
    /// Creates and starts the HTTP server, retrying on failure.
    /// </summary>
    private void StartInternal()
    {
        // Up to 60 attempts; on a socket failure each attempt waits about 11 seconds, so a busy
        // port is retried for roughly eleven minutes before giving up silently.
        for (var retry = 0; retry < 60; retry++)
        {
            try
            {
                var httpServer = new HttpServer();
                // always restart
                httpServer.Port = GetPort();
                // The listener is bound before any handler is registered, so a port conflict
                // throws here and nothing is published to _httpServer for a failed attempt.
                httpServer.Start(new TcpSocketListener(port: httpServer.Port, ipv4: true, ipv6: true, threadContext: Fiber.Current.ThreadContext));
                var statusRequestHandler = new StatusRequestHandler(_logBuffer);
                httpServer.RegisterHandler(statusRequestHandler);
                // Queued handlers are drained and _httpServer is set under the same lock as
                // RegisterHandler, so a handler registered concurrently is either queued and
                // drained here or sent straight to the live server, never lost.
                lock (_lock)
                {
                    foreach (var handler in _handlers)
                    {
                        httpServer.RegisterHandler(handler);
                    }
                    _handlers.Clear();
                    // _serverName is read under the lock while SetServerName writes it outside, so
                    // a name set during startup is applied either here or by SetServerName once
                    // _httpServer is visible.
                    if (_serverName != null)
                        httpServer.ServerName = _serverName;
                    _httpServer = httpServer;
                }
                break;
            }
            catch (SocketException socketException)
            {
                Log9.WriteWarning($"Socket exception while trying to open HTTP server on port {GetPort()}: {socketException}");
                // The two sleeps combined give about 11 seconds between attempts after a socket
                // error; other errors wait only 1 second.
                FiberUtility.Sleep(10.s());
                // if we have tried sufficiently many times, kill other instances
                if (retry == 30)
                    System.Diagnostics.Process.GetCurrentProcess().KillOthers();
            }
            catch (Exception exception)
            {
                Log9.WriteError($"Unhandled error while trying to create HTTP server: {exception}");
            }
            FiberUtility.Sleep(1.s());
        }
    }

    /// <inheritdoc />
    public void Dispose()
    {
        _httpServer?.Dispose();
    }

    /// <summary>
    /// Adds a request handler
    /// </summary>
    /// <param name="httpRequestHandler">The HTTP request handler.</param>
    public void RegisterHandler(IHttpRequestHandler httpRequestHandler)
    {
        lock (_lock)
        {
            // Before the server exists, handlers are queued and registered later by StartInternal
            // in the order they were added.
            if (_httpServer == null)
            {
                _handlers.Add(httpRequestHandler);
                return;
            }
            _httpServer.RegisterHandler(httpRequestHandler);
        }
    }
}
