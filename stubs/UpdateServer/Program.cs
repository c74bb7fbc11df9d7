// Stand-in for the update (download) server that GalrozaOne.Core's Download reads (Branding.DownloadServerRoot), for local runs
// and tests only. It serves the files of a folder as they are, over plain HTTP on 127.0.0.1: a request's path is the
// file's path under the folder and its query (os, channel, version…) is not read. The update files are what a test
// puts there, for instance backup/channel, backup/version, backup/url (the package's address, which may point back
// here) and the package itself; an absent file answers 404.
//
//   dotnet out/GalrozaOne.Stubs.UpdateServer.dll --port 18080 --root /tmp/update-server
using System.Net;

var port = 18080;
string? root = null;
for (var index = 0; index < args.Length; index++)
{
    string Next() => index + 1 < args.Length ? args[++index] : throw new ArgumentException($"{args[index]} needs a value");
    switch (args[index])
    {
        case "--port":
            port = int.Parse(Next());
            break;
        case "--root":
            root = Next();
            break;
        default:
            Console.Error.WriteLine("usage: GalrozaOne.Stubs.UpdateServer --port <port> --root <folder>");
            return 2;
    }
}
if (root == null)
{
    Console.Error.WriteLine("usage: GalrozaOne.Stubs.UpdateServer --port <port> --root <folder>");
    return 2;
}
root = Path.GetFullPath(root);

var builder = WebApplication.CreateSlimBuilder();
builder.WebHost.ConfigureKestrel(options => options.Listen(IPAddress.Loopback, port));
builder.Logging.ClearProviders();
var app = builder.Build();
app.MapMethods("/{**path}", new[] { "GET", "HEAD" }, (HttpContext context, string? path) =>
{
    var filePath = Path.GetFullPath(Path.Combine(root, path ?? ""));
    // nothing outside the folder is served
    if (!filePath.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal) || !File.Exists(filePath))
        return Results.NotFound();
    return Results.File(filePath, "application/octet-stream", enableRangeProcessing: true);
});
Console.WriteLine($"Update server on http://127.0.0.1:{port}/, serving {root}");
app.Run();
return 0;
