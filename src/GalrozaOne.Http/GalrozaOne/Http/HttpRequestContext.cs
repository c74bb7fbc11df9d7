using System.Net;
using GalrozaOne.Http.IO;

namespace GalrozaOne.Http;

/// <summary>
/// What the server knows of a request besides the message: the client, the connection, the authenticated user.
/// </summary>
public class HttpRequestContext
{
    public HttpRequestContext()
    {
    }

    public HttpRequestContext(HttpStream? connectionStream, IPEndPoint? clientEndPoint)
    {
        ConnectionStream = connectionStream;
        ClientEndPoint = clientEndPoint;
        ClientAddress = clientEndPoint?.Address;
    }

    public HttpStream? ConnectionStream { get; set; }

    public IPEndPoint? ClientEndPoint { get; set; }

    public IPAddress? ClientAddress { get; set; }

    /// <summary>
    /// Rank of the current request on its connection (incremented by <see cref="Next"/>).
    /// </summary>
    public int RequestIndex { get; private set; }

    public string? AuthenticatedUserName { get; private set; }

    public string? AuthenticatedDomain { get; private set; }

    /// <summary>
    /// Rights or other data given by the module that authenticated the user.
    /// </summary>
    public IDictionary<object, object>? AuthenticationData { get; private set; }

    /// <summary>
    /// What the authenticating module keeps of the authentication (session, token…).
    /// </summary>
    public object? AuthenticationState { get; private set; }

    /// <summary>
    /// A response set by a module; it replaces the handlers' one.
    /// </summary>
    public HttpResponse? Response { get; private set; }

    /// <summary>
    /// A request line set by a module, replacing the one received.
    /// </summary>
    public string? RequestString { get; private set; }

    public void SetAuthenticatedUser(string? userName, string? domain = null, IDictionary<object, object>? data = null, object? state = null)
    {
        AuthenticatedUserName = userName;
        AuthenticatedDomain = domain;
        AuthenticationData = data;
        AuthenticationState = state;
    }

    public void SetResponse(HttpResponse? response) => Response = response;

    public void SetRequestString(string? requestString) => RequestString = requestString;

    /// <summary>
    /// Moves to the next request of the connection: what was set for the previous one is forgotten.
    /// </summary>
    public void Next()
    {
        RequestIndex++;
        AuthenticatedUserName = null;
        AuthenticatedDomain = null;
        AuthenticationData = null;
        AuthenticationState = null;
        Response = null;
        RequestString = null;
    }
}

/// <summary>
/// Where a request stands while the server processes it.
/// </summary>
public record HttpRequestStatus(string Step)
{
    public HttpRequestStatus WithStep(string step) => this with { Step = step };
}

/// <summary>
/// State of one server connection.
/// </summary>
public class HttpServerConnectionStatus
{
    public HttpServerConnectionStatus(IPEndPoint? remoteEndPoint) => RemoteEndPoint = remoteEndPoint;

    public IPEndPoint? RemoteEndPoint { get; }

    public HttpRequestStatus HttpRequestStatus { get; set; } = new("connected");
}

public class ProcessRequestEventArgs : EventArgs
{
    public ProcessRequestEventArgs(HttpRequest request, HttpRequestContext context, HttpResponse? response = null)
    {
        Request = request;
        Context = context;
        Response = response;
    }

    public HttpRequest Request { get; }
    public HttpRequestContext Context { get; }
    public HttpResponse? Response { get; set; }
}

/// <summary>
/// Fixed copy of a collection.
/// </summary>
public sealed class SnapshotCollection<T> : IReadOnlyCollection<T>
{
    private readonly T[] _items;

    public SnapshotCollection(T[] items) => _items = items;

    public int Count => _items.Length;

    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => _items.GetEnumerator();
}

/// <summary>
/// Recognizes families of MIME types.
/// </summary>
public static class KnownMimeTypes
{
    private static string? MediaType(string? mimeType) => mimeType?.Split(';')[0].Trim().ToLowerInvariant();

    public static bool IsJson(string? mimeType) => MediaType(mimeType) is { } m && (m == "application/json" || m == "text/json" || m.EndsWith("+json"));

    public static bool IsXml(string? mimeType) => MediaType(mimeType) is { } m && (m == "application/xml" || m == "text/xml" || m.EndsWith("+xml"));
}
