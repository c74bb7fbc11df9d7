/*
 * Routes HTTP requests, whether from the local server or relayed, to an agent sub-process over a
 * messaging channel, tagging each message with an origin byte: loopback clients count as local
 * console, all others as shell. Each request first checks for a local "/q" diagnostic, then for a
 * cached response while the channel is not open, and only then goes to the sub-process. Plain 200
 * OK responses with a zero max-age are kept as raw bytes so they can be replayed while the channel
 * is down. Connection and disposal failures are retried up to three times before null is returned.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using GalrozaOne;
using GalrozaOne.Aspect;
using GalrozaOne.Backup;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Cache;
using GalrozaOne.Events;
using GalrozaOne.Exceptions;
using GalrozaOne.Http;
using GalrozaOne.Http.IO.ContentStream;
using GalrozaOne.Http.Utility;
using GalrozaOne.IO;
using GalrozaOne.Log;
using GalrozaOne.MetaAssembly.One;
using GalrozaOne.MrAdvice.Advice;
using GalrozaOne.Net.Http.Rest;
using GalrozaOne.Remoting;
using GalrozaOne.Serialization;
using GalrozaOne.Utility;

[LightDispose]
internal sealed partial class BackupRequestHandler : IHttpRequestHandler, IAutoDisposable
{
    private readonly IMessagingChannel _backupSubProcess;
    private readonly IAgentApi _agentApi;
    /// <summary>
    /// Keyed by absolute path and query, each value is a whole serialized response as written by
    /// TryCache, status line and headers included.
    /// </summary>
    private readonly ICache<string, byte[]> _cache = new MemoryCache<string, byte[]>();
    /// <summary>
    /// Raised when the sub-process reports Loaded; AddChangedHandler and RemoveChangedHandler
    /// change it without a lock.
    /// </summary>
    private EventHandler _onLoaded;
    /// <summary>
    /// Shared counter that numbers requests so their request and response log lines can be matched.
    /// </summary>
    private int _requestId;

    [OneFactoryInstance]
    public BackupRequestHandler(ILog9Writer log9Writer, IOneFactory oneFactory = null)
    {
        SubProcessMessagingClient subProcess = new SubProcessMessagingClient("GalrozaOne.Agent", true, null);
        this._backupSubProcess = subProcess;

        subProcess.Loaded += delegate
        {
            EventUtility.Raise(this._onLoaded, this);
        };

        // On sub-process exit, a log entry taken from the saved agent status, if there is one, is
        // written to the writer passed in; the ?. covers a Load that returns null.
        subProcess.SubProcessExited += delegate
        {
            Log9Entry log9Entry = AgentStatus.Load()?.PullPreviousOnReload();
            if (null != log9Entry)
                log9Writer.Write(log9Entry.ToReadOnlySingleton());
        };

        // Typed proxy over the same channel, whose messages carry the Attach origin byte instead
        // of a request's own origin.
        _agentApi = new MessagingClientRestClient(subProcess, (byte)BackupRequestOrigin.Attach).Handle<IAgentApi>();
    }

    public IAgentApi GetAgentApi() => _agentApi;

    /// <summary>
    /// Answers a request of the local HTTP server: from this machine as local console (the agent sees a loopback client),
    /// otherwise as shell (the agent gives it no identity: its authentication modules read the request's own credentials).
    /// </summary>
    public HttpResponse ProcessRequest(HttpRequest request, HttpRequestContext context)
    {
        var origin = context?.ClientAddress is { } address && IPAddress.IsLoopback(address) ? BackupRequestOrigin.LocalConsole : BackupRequestOrigin.Shell;
        return FailSafe(() => ProcessRequestFrom(request, origin), null);
    }

    /// <summary>
    /// Answers a request relayed by the remote server, with no identity (as shell: the agent answers only the attach,
    /// local console, shell and SSH shadow origins).
    /// </summary>
    public HttpResponse Serve(HttpRequest request)
    {
        return FailSafe(() => ProcessRequestFrom(request, BackupRequestOrigin.Shell), null);
    }

    public void AddChangedHandler(EventHandler eventHandler)
    {
        // Compare-and-swap loop: the combined delegate is stored only if the field still holds the
        // value it was built from; if another thread changed it meanwhile, CompareExchange returns
        // the newer value and the loop combines again from that.
        EventHandler loadedHandler = this._onLoaded;
        EventHandler comparand;
        do
        {
            comparand = loadedHandler;
            EventHandler combined = (EventHandler) Delegate.Combine(comparand, eventHandler);
            loadedHandler = Interlocked.CompareExchange(ref this._onLoaded, combined, comparand);
        }
        while (loadedHandler != comparand);
    }

    public void RemoveChangedHandler(EventHandler eventHandler)
    {
        EventHandler loadedHandler = this._onLoaded;
        EventHandler comparand;
        do
        {
            comparand = loadedHandler;
            // Removing a handler that was never added leaves the delegate unchanged, so the loop
            // ends after one pass.
            EventHandler remaining = (EventHandler) Delegate.Remove(comparand, eventHandler);
            loadedHandler = Interlocked.CompareExchange(ref this._onLoaded, remaining, comparand);
        }
        while (loadedHandler != comparand);
    }

    public bool IsAgentAlive() => _backupSubProcess.IsOpen();

    void IAutoDisposable.LightDispose(bool disposing)
    {
        (_backupSubProcess as IDisposable)?.Dispose();
    }
    
    private HttpResponse ProcessRequestFrom(HttpRequest request, BackupRequestOrigin origin)
    {
        // A null request or a request with no URI yields a null response rather than an exception.
        if (request is null)
            return null;

        if (request.Uri is null)
        {
            Log9.WriteWarning("Got bogus HttpRequest (no URI)");
            return null;
        }

        // Interlocked keeps numbers unique across concurrent requests; request 42 is logged as "
        // 42", padded to five characters.
        string requestId = Interlocked.Increment(ref _requestId).ToString().PadLeft(5);

        Log9.WriteLowDebug($"{requestId} → {request:H}");

        request.ContentStream?.BufferTransfer();
        // The ?? chain fixes the order: a "/q" path is always answered here and never reaches the
        // sub-process, and the cache is tried only before forwarding.
        HttpResponse response = GetDiagnosticHttpResponse(request) ??
                                GetLoadHttpResponse(request) ??
                                GetBackupHttpResponse(request, origin, requestId);

        response?.ContentStream?.BufferTransfer();
        return response;
    }

    private HttpResponse GetBackupHttpResponse(HttpRequest request, BackupRequestOrigin origin, string requestId)
    {
        IMessage responseMessage = _backupSubProcess.Send((byte)origin);

        // The request is written into the message's request stream; RemoteHttpResponse then parses
        // the reply from the same message's response stream.
        request.WriteToStream(responseMessage.RequestStream!);

        HttpResponse response = new RemoteHttpResponse(responseMessage);
        TryCache(request, ref response);
        Log9.WriteLowDebug($"{requestId} ← {response:H}");
        return response;
    }

    /// <summary>
    /// Gets the Load diagnostic.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <returns></returns>
    private HttpResponse GetDiagnosticHttpResponse(HttpRequest request)
    {
        // Trim('/') makes "/q", "q/" and "/q/" all match.
        if (request.AbsolutePath.Trim('/') != "q")
            return null;

        Dictionary<string, object> result = new Dictionary<string, object>();
        // Any other query still gets a 200 response, holding an empty dictionary.
        if (request.Query is "diag" or "diagnostic")
        {
            result["subProcess"] = _backupSubProcess.GetProperties();
        }
        else if (request.Query is "load")
        {
            // The channel is pinged first, then IsOpen is reported as "loaded".
            _backupSubProcess.Ping();
            result["loaded"] = _backupSubProcess.IsOpen();
        }

        return GetDiagnosticResponse(result);
    }

    /// <summary>
    /// Gets the diagnostic response.
    /// </summary>
    /// <param name="diagnostic">The diagnostic.</param>
    /// <returns></returns>
    private static HttpResponse GetDiagnosticResponse(Dictionary<string, object> diagnostic)
    {
        Serializer serializer = new DataContractJsonSerializer();
        HttpResponse response = new HttpResponse(HttpStatusCode.OK);
        Stream stream = response.ContentStream;
        serializer.Serialize(stream.Retain(), diagnostic);
        response.SetHeader("Content-Type", "application/json");
        return response;
    }

    /// <summary>
    /// Gets the cached response while the sub-process is not loaded.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <returns></returns>
    private HttpResponse GetLoadHttpResponse(HttpRequest request)
    {
        // While the channel is open the cache is bypassed; on a miss this returns null as well,
        // and the request is still sent to the sub-process.
        if (_backupSubProcess.IsOpen())
            return null;
        if (_cache.TryGet(request.AbsolutePathAndQuery, out byte[] cachedBytes))
            return HttpResponse.ReadFromStream(new NonSeekableMemoryStream(cachedBytes));
        return null;
    }

    /// <summary>
    /// Tries the cache the response
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="response">The response.</param>
    private void TryCache(HttpRequest request, ref HttpResponse response)
    {
        // only cache 200 OK
        if (response.StatusCode != HttpStatusCode.OK)
            return;

        // only if "0"
        if (response.CacheControl.MaxAge != TimeSpan.Zero)
            return;

        // buffer the content
        MemoryStream outMemoryStream = new MemoryStream();
        // For a HEAD request the head flag is passed so the buffered form matches what a HEAD
        // reply holds; the returned response is then rebuilt from these same bytes, because the
        // original content has already been written into the buffer.
        response.WriteToStream(outMemoryStream, protocolOptions: HttpProtocolOptions.Standard, head: request.IsHead);
        byte[] bytes = outMemoryStream.ToArray();
        _cache.Set(request.AbsolutePathAndQuery, bytes);
        outMemoryStream.SeekToBegin();

        // and the content of the response
        response = HttpResponse.ReadFromStream(new NonSeekableMemoryStream(bytes));
    }

    /// <summary>
    /// Does the job of sending request, even at the price of a restart of Backup Engine
    /// </summary>
    /// <typeparam name="TResult">The type of the result.</typeparam>
    /// <param name="getResult">The get result.</param>
    /// <param name="onFailure">The on failure.</param>
    /// <returns></returns>
    private TResult FailSafe<TResult>(Func<TResult> getResult, Func<TResult> onFailure)
    {
        // Only ObjectDisposedException and ConnectionException are caught and logged; any other
        // exception leaves on the first attempt, and after each caught failure IsConnected is
        // called on the channel before the next try.
        for (int probe = 0; probe < 3; ++probe)
        {
            try
            {
                return getResult();
            }
            catch (ObjectDisposedException objectDisposedException)
            {
                Log9.WriteError(FormattableString.Invariant(
                    $"Got ObjectDisposedException on ProcessRequest, restarting Backup Engine: {objectDisposedException}"));
            }
            catch (ConnectionException connectionException)
            {
                Log9.WriteError(FormattableString.Invariant(
                    $"Got ConnectionException on ProcessRequest, restarting Backup Engine: {connectionException}"));
            }

            _backupSubProcess.IsConnected();
        }

        // After three failed attempts the onFailure result is returned, or default, which is null
        // for a response, when none is given.
        return onFailure is null ? default : onFailure();
    }

    /// <summary>
    /// Gets count of sessions: backup, restore
    /// </summary>
    /// <returns></returns>
    public (int backups, int restore) GetSessionCounts()
    {
        // Both counts are zero when the channel is closed or when the agent call throws anything.
        if (!_backupSubProcess.IsOpen())
            return (0, 0);
        try
        {
            SessionsCount sessionsCount = GetAgentApi().GetSessionsCount();
            return (sessionsCount.BackupsCount, sessionsCount.RestoreCount);
        }
        catch
        {
        }
        return (0, 0);
    }
}
