// Stand-in for the remote relay that the engine polls at /s9/remote, for local runs and tests only.
// The engine GETs /s9/remote (header X-GalrozaOne-Except-Remote-ID: the IDs it is still serving) and gets either
// 204 (nothing pending, after a long poll) or a raw HTTP request as body, with its ID in X-GalrozaOne-Remote-ID;
// it then POSTs the raw HTTP response to /s9/remote with the same ID header.
// Every other request to the relay is what a remote user sends: it is queued for the engine and answered with the
// response the engine posts back.
//
//   dotnet out/GalrozaOne.Stubs.RemoteRelay.dll --port 18480
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Threading.Channels;

var port = 18480;
var pollSeconds = 20;
for (var index = 0; index < args.Length; index++)
{
    string Next() => index + 1 < args.Length ? args[++index] : throw new ArgumentException($"{args[index]} needs a value");
    switch (args[index])
    {
        case "--port":
            port = int.Parse(Next());
            break;
        case "--poll-seconds":
            pollSeconds = int.Parse(Next());
            break;
        default:
            Console.Error.WriteLine("usage: GalrozaOne.Stubs.RemoteRelay --port <port> [--poll-seconds <seconds>]");
            return 2;
    }
}

var pending = Channel.CreateUnbounded<(string ID, byte[] Request)>();
var waiting = new ConcurrentDictionary<string, TaskCompletionSource<byte[]>>();
var nextId = 0;

var builder = WebApplication.CreateSlimBuilder();
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(options =>
{
    options.Listen(IPAddress.Loopback, port);
    options.Limits.MaxRequestBodySize = null;
});
var app = builder.Build();
app.Run(async context =>
{
    var request = context.Request;
    if (request.Path.Equals("/s9/remote", StringComparison.OrdinalIgnoreCase))
    {
        if (HttpMethods.IsGet(request.Method))
            await HandOut(context);
        else if (HttpMethods.IsPost(request.Method))
            await TakeResponse(context);
        else
            context.Response.StatusCode = 405;
        return;
    }
    await Relay(context);
});
Console.WriteLine($"Remote relay stand-in listening on http://127.0.0.1:{port}/ (engine polls /s9/remote)");
app.Run();
return 0;

// the engine's poll: the first pending request it does not already serve, or 204 after the long poll
async Task HandOut(HttpContext context)
{
    var except = context.Request.Headers["X-GalrozaOne-Except-Remote-ID"].ToString()
        .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToHashSet();
    using var timeout = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted);
    timeout.CancelAfter(TimeSpan.FromSeconds(pollSeconds));
    try
    {
        while (true)
        {
            var (id, raw) = await pending.Reader.ReadAsync(timeout.Token);
            if (except.Contains(id) || !waiting.ContainsKey(id))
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
async Task TakeResponse(HttpContext context)
{
    var id = context.Request.Headers["X-GalrozaOne-Remote-ID"].ToString();
    using var body = new MemoryStream();
    await context.Request.Body.CopyToAsync(body, context.RequestAborted);
    if (waiting.TryRemove(id, out var completion))
    {
        completion.TrySetResult(body.ToArray());
        context.Response.StatusCode = 204;
    }
    else
        context.Response.StatusCode = 404;
}

// a remote user's request: queued for the engine, answered with what the engine posts back
async Task Relay(HttpContext context)
{
    var request = context.Request;
    using var body = new MemoryStream();
    await request.Body.CopyToAsync(body, context.RequestAborted);
    var raw = new StringBuilder();
    raw.Append($"{request.Method} {request.Path}{request.QueryString} HTTP/1.1\r\n");
    foreach (var header in request.Headers)
    {
        if (header.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase) || header.Key.Equals("Transfer-Encoding", StringComparison.OrdinalIgnoreCase))
            continue;
        foreach (var value in header.Value)
            raw.Append($"{header.Key}: {value}\r\n");
    }
    raw.Append($"Content-Length: {body.Length}\r\n\r\n");
    var requestBytes = Encoding.ASCII.GetBytes(raw.ToString()).Concat(body.ToArray()).ToArray();

    var id = Interlocked.Increment(ref nextId).ToString();
    var completion = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
    waiting[id] = completion;
    await pending.Writer.WriteAsync((id, requestBytes));
    byte[] rawResponse;
    try
    {
        rawResponse = await completion.Task.WaitAsync(TimeSpan.FromMinutes(5), context.RequestAborted);
    }
    catch (TimeoutException)
    {
        waiting.TryRemove(id, out _);
        context.Response.StatusCode = 504;
        return;
    }
    await WriteRawResponse(context.Response, rawResponse);
}

// copies a raw HTTP response (status line, headers, body by length or chunks) to the user's response
static async Task WriteRawResponse(HttpResponse response, byte[] raw)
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
            var size = Convert.ToInt32(Encoding.ASCII.GetString(raw, offset, lineEnd - offset).Split(';')[0].Trim(), 16);
            if (size == 0)
                break;
            content.Write(raw, lineEnd + 2, size);
            offset = lineEnd + 2 + size + 2;
        }
    response.ContentLength = content.Length;
    await response.Body.WriteAsync(content.ToArray());
}

static int IndexOf(byte[] data, byte[] pattern, int start)
{
    for (var index = start; index <= data.Length - pattern.Length; index++)
        if (data.AsSpan(index, pattern.Length).SequenceEqual(pattern))
            return index;
    return -1;
}
