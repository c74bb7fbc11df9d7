// Stand-in for the remote relay that the engine polls at /s9/remote, for local runs and tests only (the protocol is in
// RelayQueue.cs). Every other request to the relay is what a remote user sends: it is queued for the engine and
// answered with the response the engine posts back.
//
//   dotnet out/GalrozaOne.Stubs.RemoteRelay.dll --port 18480
using System.Net;
using GalrozaOne.Stubs.RemoteRelay;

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

var relay = new RelayQueue(TimeSpan.FromSeconds(pollSeconds));
var builder = WebApplication.CreateSlimBuilder();
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(options =>
{
    options.Listen(IPAddress.Loopback, port);
    options.Limits.MaxRequestBodySize = null;
});
var app = builder.Build();
app.Run(context => context.Request.Path.Equals("/s9/remote", StringComparison.OrdinalIgnoreCase)
    ? relay.ServeEngineAsync(context)
    : relay.RelayAsync(context, context.Request.Path.ToString()));
Console.WriteLine($"Remote relay stand-in listening on http://127.0.0.1:{port}/ (engine polls /s9/remote)");
app.Run();
return 0;
