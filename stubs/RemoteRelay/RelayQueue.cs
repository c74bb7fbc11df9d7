// Stand-in for the remote relay's queue (the relay protocol of /s9/remote), built by the backup-server stand-in (which
// relays for each account's engine). The engine GETs /s9/remote (header
// X-GalrozaOne-Except-Remote-ID: the IDs it is still serving) and gets either 204 (nothing pending, after a long poll)
// or a raw HTTP request as body, with its ID in X-GalrozaOne-Remote-ID; it then POSTs the raw HTTP response to
// /s9/remote with the same ID header. A remote user's request is queued for the engine and answered with the
// response the engine posts back.
using System.Collections.Concurrent;
using System.Text;
using System.Threading.Channels;
using Microsoft.AspNetCore.Http;

namespace GalrozaOne.Stubs.RemoteRelay;

public sealed class RelayQueue(TimeSpan poll)
{
    private readonly Channel<(string ID, byte[] Request)> _pending = Channel.CreateUnbounded<(string ID, byte[] Request)>();
    private readonly ConcurrentDictionary<string, TaskCompletionSource<byte[]>> _waiting = new();
    private int _nextId;

    /// <summary>
    /// The engine's side of /s9/remote: GET polls, POST answers.
    /// </summary>
    public Task ServeEngineAsync(HttpContext context)
    {
        if (HttpMethods.IsGet(context.Request.Method))
            return HandOut(context);
        if (HttpMethods.IsPost(context.Request.Method))
            return TakeResponse(context);
        context.Response.StatusCode = 405;
        return Task.CompletedTask;
    }

    // the engine's poll: the first pending request it does not already serve, or 204 after the long poll
    private async Task HandOut(HttpContext context)
    {
        var except = context.Request.Headers["X-GalrozaOne-Except-Remote-ID"].ToString()
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToHashSet();
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted);
        timeout.CancelAfter(poll);
        try
        {
            while (true)
            {
                var (id, raw) = await _pending.Reader.ReadAsync(timeout.Token);
                if (except.Contains(id) || !_waiting.ContainsKey(id))
                    continue;
                context.Response.StatusCode = 200;
                context.Response.Headers["X-GalrozaOne-Remote-ID"] = id;
                context.Response.ContentType = "application/http";
                context.Response.ContentLength = raw.Length;
                await context.Response.Body.WriteAsync(raw, context.RequestAborted);
                return;
            }
        }
        catch (OperationCanceledException)
        {
            if (!context.RequestAborted.IsCancellationRequested)
                context.Response.StatusCode = 204;
        }
    }

    // the engine's answer to a relayed request
    private async Task TakeResponse(HttpContext context)
    {
        var id = context.Request.Headers["X-GalrozaOne-Remote-ID"].ToString();
        using var body = new MemoryStream();
        await context.Request.Body.CopyToAsync(body, context.RequestAborted);
        if (_waiting.TryRemove(id, out var completion))
        {
            completion.TrySetResult(body.ToArray());
            context.Response.StatusCode = 204;
        }
        else
            context.Response.StatusCode = 404;
    }

    /// <summary>
    /// A remote user's request, relayed to the engine as a request of <paramref name="path"/> and answered with what the
    /// engine posts back.
    /// </summary>
    public async Task RelayAsync(HttpContext context, string path)
    {
        var request = context.Request;
        using var body = new MemoryStream();
        await request.Body.CopyToAsync(body, context.RequestAborted);
        var raw = new StringBuilder();
        raw.Append($"{request.Method} {path}{request.QueryString} HTTP/1.1\r\n");
        foreach (var header in request.Headers)
        {
            if (header.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase) || header.Key.Equals("Transfer-Encoding", StringComparison.OrdinalIgnoreCase))
                continue;
            foreach (var value in header.Value)
                raw.Append($"{header.Key}: {value}\r\n");
        }
        raw.Append($"Content-Length: {body.Length}\r\n\r\n");
        var requestBytes = Encoding.ASCII.GetBytes(raw.ToString()).Concat(body.ToArray()).ToArray();

        var id = Interlocked.Increment(ref _nextId).ToString();
        var completion = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
        _waiting[id] = completion;
        await _pending.Writer.WriteAsync((id, requestBytes));
        byte[] rawResponse;
        try
        {
            rawResponse = await completion.Task.WaitAsync(TimeSpan.FromMinutes(5), context.RequestAborted);
        }
        catch (TimeoutException)
        {
            _waiting.TryRemove(id, out _);
            context.Response.StatusCode = 504;
            return;
        }
        await WriteRawResponse(context.Response, rawResponse);
    }

    // copies a raw HTTP response (status line, headers, body by length or chunks) to the user's response
    private static async Task WriteRawResponse(HttpResponse response, byte[] raw)
    {
        var headerEnd = IndexOf(raw, "\r\n\r\n"u8.ToArray(), 0);
        if (headerEnd < 0)
        {
            response.StatusCode = 502;
            return;
        }
        var lines = Encoding.ASCII.GetString(raw, 0, headerEnd).Split("\r\n");
        var statusParts = lines[0].Split(' ', 3);
        response.StatusCode = int.Parse(statusParts[1]);
        var chunked = false;
        foreach (var line in lines.Skip(1))
        {
            var colon = line.IndexOf(':');
            if (colon <= 0)
                continue;
            var name = line[..colon].Trim();
            var value = line[(colon + 1)..].Trim();
            if (name.Equals("Transfer-Encoding", StringComparison.OrdinalIgnoreCase))
            {
                chunked = value.Contains("chunked", StringComparison.OrdinalIgnoreCase);
                continue;
            }
            if (name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase) || name.Equals("Connection", StringComparison.OrdinalIgnoreCase))
                continue;
            response.Headers.Append(name, value);
        }
        var offset = headerEnd + 4;
        var content = new MemoryStream();
        if (!chunked)
            content.Write(raw, offset, raw.Length - offset);
        else
            while (offset < raw.Length)
            {
                var lineEnd = IndexOf(raw, "\r\n"u8.ToArray(), offset);
                if (lineEnd < 0)
                    break;
                var size = System.Convert.ToInt32(Encoding.ASCII.GetString(raw, offset, lineEnd - offset).Split(';')[0].Trim(), 16);
                if (size == 0)
                    break;
                content.Write(raw, lineEnd + 2, size);
                offset = lineEnd + 2 + size + 2;
            }
        response.ContentLength = content.Length;
        await response.Body.WriteAsync(content.ToArray());
    }

    private static int IndexOf(byte[] data, byte[] pattern, int start)
    {
        for (var index = start; index <= data.Length - pattern.Length; index++)
            if (data.AsSpan(index, pattern.Length).SequenceEqual(pattern))
                return index;
        return -1;
    }
}
