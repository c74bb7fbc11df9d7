/*
 * Serves one accepted connection of the server, request after request, until the client or the
 * server ends it. OnConnect wraps the socket in an HttpStream, then loops: it sets how long to
 * wait for the next request, reads it with content pipelines built once for the connection,
 * answers 100-continue, runs events and modules to get a response, writes it through
 * TryWriteResponse and decides whether to go on. Events tell listeners where each request stands,
 * and every exit from the loop disposes the stream.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using GalrozaOne.Http.Exceptions;
using GalrozaOne.Http.IO;
using GalrozaOne.Http.IO.ContentStream;
using GalrozaOne.Http.Utility;

namespace GalrozaOne.Http;

public partial class HttpServer
{
    public HttpServer()
        : this(null)
    {
    }

    /// <summary>
    /// Serves one accepted connection: reads requests, has them processed, writes the responses,
    /// as long as the connection is kept alive.
    /// </summary>
    private bool OnConnect(Socket socket, bool secure, Action keepAlive)
    {
        // The method returns false only when the stream cannot be set up; a connection that was
        // served, even one ended by errors, returns true.
        var remoteEndPoint = socket.RemoteEndPoint as IPEndPoint;
        HttpStream httpStream;
        try
        {
            httpStream = GetHttpStream(socket, secure);
        }
        catch (IOException exception)
        {
            _logger?.Invoke(HttpLogLevel.Debug, $"H0201 connection from {remoteEndPoint?.ToDisplayString()} failed: {exception.Message}");
            return false;
        }

        using (httpStream)
        {
            var status = new HttpServerConnectionStatus(remoteEndPoint);
            // The context is shared by every request on the connection, so the user name it holds
            // when the loop comes round picks the keep-alive timeout.
            var httpRequestContext = new HttpRequestContext(httpStream, remoteEndPoint?.AsIPv4EndPoint());
            var readerPipeline = new ContentReaderPipeline(Modules);
            var writerPipeline = new ContentWriterPipeline(Modules);
            var transactionCount = 0;
            while (true)
            {
                // after the first request, a connection waits for the next one only as long as the keep-alive allows
                if (transactionCount > 0 && !SetupStreamTimeouts(httpStream,
                        httpRequestContext.AuthenticatedUserName != null ? KeepAliveTimeout : AnonymousKeepAliveTimeout))
                    break;
                status.HttpRequestStatus = status.HttpRequestStatus.WithStep("reading request");
                HttpRequest httpRequest;
                string requestLine;
                try
                {
                    // A read error of the listed kinds ends the connection, logged at debug level
                    // only.
                    httpRequest = HttpRequest.ReadFromStream(new RetainingStream(httpStream), readerPipeline, out requestLine, _logger);
                }
                catch (Exception exception) when (exception is IOException or HttpException or ObjectDisposedException or SocketException)
                {
                    _logger?.Invoke(HttpLogLevel.Debug, $"H0202 reading request from {remoteEndPoint?.ToDisplayString()}: {exception.Message}");
                    break;
                }

                if (httpRequest == null)
                {
                    // a line that is no request gets a plain refusal; an ended connection gets nothing
                    if (!string.IsNullOrEmpty(requestLine))
                        TryWriteResponse(httpStream, new HttpResponse(HttpStatusCode.BadRequest, "1.1") { Connection = HttpConnectionType.Close }, writerPipeline, false);
                    break;
                }

                // Once a request is read, the wait switches from the keep-alive timeout to Timeout
                // for processing and writing; if it cannot be set, the connection ends.
                if (!SetupStreamTimeouts(httpStream, Timeout))
                    break;
                transactionCount++;
                keepAlive();
                // Starting at true means the connection is kept only when ShouldClose says so
                // after a successful write.
                var close = true;
                try
                {
                    // The interim status is sent before the handlers run, so a client waiting for
                    // it sends the body they read; it echoes the request's HTTP version.
                    if (httpRequest["Expect"].EqualsIgnoreCase("100-continue"))
                    {
                        HttpUtility.Write(httpStream, $"HTTP/{httpRequest.HttpVersion} 100 Continue\r\n\r\n");
                        httpStream.Flush();
                    }

                    var processRequestEventArgs = new ProcessRequestEventArgs(httpRequest, httpRequestContext);
                    // ProcessRequest fires before the modules with no response; the response is
                    // later added to the same arguments so that EndProcessRequest sees it.
                    ProcessRequest?.Invoke(this, processRequestEventArgs);
                    status.HttpRequestStatus = status.HttpRequestStatus.WithStep("processing");
                    var httpResponse = ProcessWithModules(httpRequest, httpRequestContext, status);
                    processRequestEventArgs.Response = httpResponse;
                    try
                    {
                        ManageKeepAlive(httpRequest, httpResponse, transactionCount);
                        if (ServerName != null && StringExtensions.IsEmpty(httpResponse["Server"]))
                            httpResponse.SetHeader("Server", ServerName);
                        status.HttpRequestStatus = status.HttpRequestStatus.WithStep("writing response");
                        if (!TryWriteResponse(httpStream, httpResponse, writerPipeline, httpRequest.IsHead))
                            break;
                        close = ShouldClose(httpRequest, httpResponse);
                    }
                    finally
                    {
                        // Runs even when writing throws or breaks out of the loop.
                        httpResponse.Dispose();
                        EndProcessRequest?.Invoke(this, processRequestEventArgs);
                    }
                    // what the handler left of the request body is read, so that the next request starts after it
                    httpRequest.Dispose();
                }
                catch (Exception exception) when (exception is not ThreadInterruptedException)
                {
                    // Any exception besides ThreadInterruptedException is reported and ends the
                    // connection; a ThreadInterruptedException goes on up, and the using still
                    // disposes the stream.
                    UnhandledException?.Invoke(this, new UnhandledExceptionEventArgs(exception, false));
                    _logger?.Invoke(HttpLogLevel.Error, $"H0203 error while serving {remoteEndPoint?.ToDisplayString()}: {exception}");
                    break;
                }
                finally
                {
                    // Fires for every request read, whether it succeeded, failed or broke out,
                    // with new arguments that carry no response.
                    ExitProcessRequest?.Invoke(this, new ProcessRequestEventArgs(httpRequest, httpRequestContext));
                }

                if (close)
                    break;
            }
        }

        return true;
    }

    private bool TryWriteResponse(HttpStream httpStream, HttpResponse httpResponse, ContentWriterPipeline writerPipeline, bool head)
    {
        try
        {
            // Responses are always written with the Default options; a transport error yields
            // false, so the caller ends the connection instead of throwing.
            httpResponse.WriteToStream(httpStream, writerPipeline, HttpProtocolOptions.Default, head);
            httpStream.Flush();
            return true;
        }
        catch (Exception exception) when (exception is IOException or HttpException or ObjectDisposedException or SocketException)
        {
            _logger?.Invoke(HttpLogLevel.Debug, $"H0204 writing response: {exception.Message}");
            return false;
        }
    }
}
