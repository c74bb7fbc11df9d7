using GalrozaOne.Http.IO;

namespace GalrozaOne.Http;

/// <summary>
/// Any module of the HTTP pipeline: content decoders, encoders, finalizers, checkers, server and client modules.
/// </summary>
public interface IHttpModule
{
}

/// <summary>
/// Server module: sees each request before a handler gets it, and each response before it is written.
/// </summary>
public interface IHttpServerModule : IHttpModule
{
    void OnRequestReceived(HttpRequest httpRequest, HttpRequestContext httpRequestContext);

    void OnBeforeWriteResponse(HttpRequest httpRequest, HttpResponse httpResponse, HttpRequestContext httpRequestContext);
}

/// <summary>
/// Client module: changes a request before it is written, and tells whether a response asks to send it again.
/// </summary>
public interface IHttpRequestClientModule : IHttpModule
{
    /// <summary>
    /// Name under which the module keeps its data in the client environment.
    /// </summary>
    string ID { get; }

    void OnBeforeWriteRequest(HttpRequest request, IHttpClient httpClient, HttpEnvironment environment);

    bool ResendRequest(HttpRequest request, HttpResponse response, IHttpClient httpClient, HttpEnvironment environment);
}

/// <summary>
/// Handles requests received by a <see cref="HttpServer"/>; returns null (or a 404) when the request is not for it.
/// </summary>
public interface IHttpRequestHandler : IDisposable
{
    HttpResponse? ProcessRequest(HttpRequest request, HttpRequestContext context);
}
