using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using GalrozaOne.IO;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.Utility;

// ReSharper disable RedundantNameQualifier
#pragma warning disable IDE0046 // Convert to conditional expression
#pragma warning disable IDE0075 // Simplify conditional expression

/// <summary>
/// An in-progress remote request
/// </summary>
internal sealed class ClientRequest
{
    private readonly IList<KeyValuePair<string, string>> _additionalHeaders = new List<KeyValuePair<string, string>>();

    private readonly EntryPath _entryPath;
    private readonly IIdentity _identity;

    private readonly string _query;
    private readonly string _method;
    private Stream _dataStream;

    public ClientRequest(EntryPath entryPath, string query, IdentitySource identitySource, string method = "GET", Stream dataStream = null)
    {
        _entryPath = entryPath;
        // The identity is captured once at construction; later changes in the identity source do
        // not affect this request.
        _identity = identitySource.GetIdentity();
        // A null query is stored as an empty string, so GetQuery never returns null.
        _query = query ?? "";
        _method = method;

        SetBody(dataStream);
    }

    /// <summary>
    /// Gets the target path.
    /// </summary>
    public EntryPath GetEntryPath() => _entryPath;

    /// <summary>
    /// Gets the target host.
    /// </summary>
    public (string Host, int? Port) HostPort => GetEntryPath().HostPort;

    /// <summary>
    /// Gets the client identity.
    /// </summary>
    public IIdentity GetIdentity() => _identity;

    /// <summary>
    /// Gets the query.
    /// </summary>
    public string GetQuery() => _query;

    /// <summary>
    /// Gets the API method.
    /// </summary>
    public string GetMethod() => _method;

    /// <summary>
    /// Body data stream, may be converted to seekable stream
    /// </summary>
    public Stream GetBody() => _dataStream;

    private void SetBody(Stream body)
    {
        _dataStream = body;
    }

    /// <summary>
    /// Gets additional headers.
    /// </summary>
    /// <returns></returns>
    public IList<KeyValuePair<string, string>> GetHeaders() => _additionalHeaders;

    /// <summary>
    /// Converts data stream to seekable stream
    /// </summary>
    public void BufferBody()
    {
        // Requests without a body are left unchanged.
        if (GetBody() == null)
            return;

        // Copies into a temporary stream that can be reread and repositioned; 3 MiB is passed to
        // it as a size limit.
        var tempStream = new TemporaryStream(UnitsUtility.MiB(3),
            "PrilanixClientRequest");
        // Rewinds first so the whole body is copied even if it was partly read already.
        GetBody().SeekToBegin();
        GetBody().Copy(tempStream);
        // The original stream is replaced but not disposed here; the caller still has to dispose
        // it.
        SetBody(tempStream);
    }

    /// <summary>
    /// Disposes the data stream
    /// </summary>
    public void DisposeBody()
    {
        // Disposes only the current body, which after BufferBody is the temporary copy.
        GetBody()?.Dispose();
    }

    /// <summary>
    /// Adds a custom header.
    /// </summary>
    public void AddHeader(string name, string value)
    {
        // Headers are added to a list, so the same name may appear more than once.
        GetHeaders().Add(new KeyValuePair<string, string>(name, value));
    }
}
