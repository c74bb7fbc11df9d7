// Stand-in for a WebDAV server (the methods and properties that GalrozaOne.Common's WebDavFileSystem uses), for local runs and
// tests only. It serves a folder over plain HTTP on 127.0.0.1, behind Basic authentication with the one user and
// password of its command line: PROPFIND (depth 0 or 1: href, displayname, getcontentlength, getlastmodified,
// creationdate, resourcetype and the dead properties set on the entry), GET/HEAD, PUT (409 when the parent
// collection is missing, 412 for "If-None-Match: *" on an existing file), MKCOL, DELETE and PROPPATCH (dead
// properties, kept in memory while it runs).
//
//   dotnet out/GalrozaOne.Stubs.WebDavServer.dll --port 18900 --root /tmp/webdav --user alice:secret
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Xml.Linq;

// Parses --port, --root and --user, and answers 2 with the usage line when one is missing or an
// argument is unknown. Every request then goes through one Kestrel handler: it gets 401 without
// the exact Basic header and 403 when its path falls outside the root. The method switch then maps
// that path onto the folder, and PROPFIND and PROPPATCH answer with DAV: multistatus XML that
// merges in the dead properties held in deadProperties.
var port = 18900;
string? root = null, user = null;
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
        case "--user":
            user = Next();
            break;
        default:
            root = null;
            index = args.Length;
            break;
    }
}
if (root == null || user == null || !user.Contains(':'))
{
    Console.Error.WriteLine("usage: GalrozaOne.Stubs.WebDavServer --port <port> --root <folder> --user <name>:<password>");
    return 2;
}
root = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar);
XNamespace dav = "DAV:";
var authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user));
// dead properties by full path of their entry
var deadProperties = new ConcurrentDictionary<string, ConcurrentDictionary<XName, XElement>>();

var builder = WebApplication.CreateSlimBuilder();
builder.WebHost.ConfigureKestrel(options =>
{
    options.Listen(IPAddress.Loopback, port);
    options.Limits.MaxRequestBodySize = null;
});
builder.Logging.ClearProviders();
var app = builder.Build();
app.Run(async context =>
{
    var request = context.Request;
    var response = context.Response;
    if (request.Headers.Authorization.ToString() != authorization)
    {
        response.StatusCode = 401;
        response.Headers.WWWAuthenticate = "Basic realm=\"webdav\"";
        return;
    }
    var relative = Uri.UnescapeDataString(request.Path.Value ?? "/").Trim('/');
    var path = Path.GetFullPath(Path.Combine(root, relative)).TrimEnd(Path.DirectorySeparatorChar);
    // nothing outside the folder is served
    if (path != root && !path.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal))
    {
        response.StatusCode = 403;
        return;
    }
    var parentExists = path == root || Directory.Exists(Path.GetDirectoryName(path));
    switch (request.Method)
    {
        case "PROPFIND":
            if (!File.Exists(path) && !Directory.Exists(path))
            {
                response.StatusCode = 404;
                return;
            }
            var entries = new List<string> { path };
            // Any Depth but 0, infinity or a missing header included, lists only the direct
            // children here; a server that supports infinity would list every descendant.
            if (request.Headers["Depth"] != "0" && Directory.Exists(path))
                entries.AddRange(Directory.EnumerateFileSystemEntries(path).Order(StringComparer.Ordinal));
            await WriteMultiStatus(response, entries.Select(Describe));
            return;
        case "GET" or "HEAD":
            if (!File.Exists(path))
            {
                response.StatusCode = Directory.Exists(path) ? 405 : 404;
                return;
            }
            response.ContentType = "application/octet-stream";
            response.ContentLength = new FileInfo(path).Length;
            response.Headers.LastModified = File.GetLastWriteTimeUtc(path).ToString("R");
            if (request.Method == "GET")
                await response.SendFileAsync(path);
            return;
        // Only "If-None-Match: *" is checked here; If-Match and the If header, which a full WebDAV
        // server evaluates, are ignored.
        case "PUT":
            if (Directory.Exists(path))
                response.StatusCode = 405;
            else if (!parentExists)
                response.StatusCode = 409;
            else if (request.Headers.IfNoneMatch == "*" && File.Exists(path))
                response.StatusCode = 412;
            else
            {
                response.StatusCode = File.Exists(path) ? 204 : 201;
                await using var file = File.Create(path);
                await request.Body.CopyToAsync(file);
            }
            return;
        case "MKCOL":
            if (File.Exists(path) || Directory.Exists(path))
                response.StatusCode = 405;
            else if (!parentExists)
                response.StatusCode = 409;
            else
            {
                Directory.CreateDirectory(path);
                response.StatusCode = 201;
            }
            return;
        case "DELETE":
            if (Directory.Exists(path) && path != root)
                Directory.Delete(path, true);
            else if (File.Exists(path))
                File.Delete(path);
            else
            {
                response.StatusCode = 404;
                return;
            }
            foreach (var key in deadProperties.Keys.Where(k => k == path || k.StartsWith(path + Path.DirectorySeparatorChar)))
                deadProperties.TryRemove(key, out _);
            response.StatusCode = 204;
            return;
        case "PROPPATCH":
            if (!File.Exists(path) && !Directory.Exists(path))
            {
                response.StatusCode = 404;
                return;
            }
            var update = await XDocument.LoadAsync(request.Body, LoadOptions.None, context.RequestAborted);
            var properties = deadProperties.GetOrAdd(path, _ => new());
            var changed = new List<XElement>();
            foreach (var instruction in update.Root?.Elements() ?? [])
                foreach (var property in instruction.Elements(dav + "prop").Elements())
                {
                    if (instruction.Name == dav + "set")
                        properties[property.Name] = new XElement(property);
                    else if (instruction.Name == dav + "remove")
                        properties.TryRemove(property.Name, out _);
                    else
                        continue;
                    changed.Add(new XElement(property.Name));
                }
            await WriteMultiStatus(response, [new XElement(dav + "response", new XElement(dav + "href", Href(path)), PropStat(changed))]);
            return;
        // COPY, MOVE and OPTIONS, which a WebDAV server handles, all get 405 here.
        default:
            response.StatusCode = 405;
            return;
    }
});
Console.WriteLine($"WebDAV server stand-in on http://127.0.0.1:{port}/, serving {root}");
app.Run();
return 0;

// the href of an entry: its escaped path from the root, a collection's ending with '/'
string Href(string path)
{
    var href = "/" + string.Join('/', Path.GetRelativePath(root, path).Split(Path.DirectorySeparatorChar)
        .Where(part => part != ".").Select(Uri.EscapeDataString));
    return Directory.Exists(path) && !href.EndsWith('/') ? href + "/" : href;
}

XElement PropStat(IEnumerable<XElement> properties)
    => new(dav + "propstat", new XElement(dav + "prop", properties), new XElement(dav + "status", "HTTP/1.1 200 OK"));

XElement Describe(string path)
{
    var isDirectory = Directory.Exists(path);
    FileSystemInfo info = isDirectory ? new DirectoryInfo(path) : new FileInfo(path);
    var properties = new List<XElement>
    {
        new(dav + "displayname", path == root ? "" : info.Name),
        new(dav + "creationdate", info.CreationTimeUtc.ToString("yyyy-MM-ddTHH:mm:ssZ")),
        new(dav + "getlastmodified", info.LastWriteTimeUtc.ToString("R")),
        new(dav + "resourcetype", isDirectory ? new XElement(dav + "collection") : null),
    };
    if (info is FileInfo file)
        properties.Add(new(dav + "getcontentlength", file.Length));
    if (deadProperties.TryGetValue(path, out var dead))
        properties.AddRange(dead.Values);
    return new(dav + "response", new XElement(dav + "href", Href(path)), PropStat(properties));
}

async Task WriteMultiStatus(HttpResponse response, IEnumerable<XElement> responses)
{
    var document = new XDocument(new XElement(dav + "multistatus", new XAttribute(XNamespace.Xmlns + "D", dav.NamespaceName), responses));
    response.StatusCode = 207;
    response.ContentType = "application/xml; charset=utf-8";
    await response.WriteAsync(document.ToString(SaveOptions.DisableFormatting));
}
