// Stand-in for the backup server (the "Prilanix" S9 API that GalrozaOne.Server's client calls), for local runs and tests only.
// It serves over TLS (the client reaches prilanix://host:port over HTTPS) with a self-signed certificate kept in its
// data folder, so the client runs with Network.AllowInvalidCertificate=true. It keeps everything it is sent under
// the data folder and answers from there. Accounts log in with SCRAM; an account reaches its own data and its
// descendants' (parent-child) and delegates' (user,delegate), nothing else.
//
// Account creation tokens (the engine's --create-with-token) are JWTs that it signs with a key in its data folder
// (token-key.pem); --create-token account prints one for an account it holds.
//
//   dotnet out/GalrozaOne.Stubs.BackupServer.dll --port 18443 --data /tmp/backup-server [--account name:password]… [--create-token account]…
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using GalrozaOne.Stubs.BackupServer;

var port = 18443;
string? dataDirectory = null;
var accounts = new List<(string Name, string Password)>();
var tokenAccounts = new List<string>();
for (var index = 0; index < args.Length; index++)
{
    string Next() => index + 1 < args.Length ? args[++index] : throw new ArgumentException($"{args[index]} needs a value");
    switch (args[index])
    {
        case "--port":
            port = int.Parse(Next());
            break;
        case "--data":
            dataDirectory = Next();
            break;
        case "--account":
            var literal = Next();
            var colon = literal.IndexOf(':');
            if (colon <= 0)
                throw new ArgumentException("--account takes name:password");
            accounts.Add((literal[..colon], literal[(colon + 1)..]));
            break;
        case "--create-token":
            tokenAccounts.Add(Next());
            break;
        default:
            Console.Error.WriteLine("usage: GalrozaOne.Stubs.BackupServer --port <port> --data <folder> [--account name:password]… [--create-token account]…");
            return 2;
    }
}
if (dataDirectory == null)
{
    Console.Error.WriteLine("--data <folder> is required");
    return 2;
}
Directory.CreateDirectory(dataDirectory);

var accountStore = new AccountStore(dataDirectory);
// accounts the server is set up with (a reseller's top account, its customer…), keyrings included; an existing one keeps its keys
foreach (var (name, password) in accounts)
    if (!accountStore.TryCreateWithPassword(name, password))
        Console.WriteLine($"Account {name} already exists");

var certificate = LoadOrCreateCertificate(Path.Combine(dataDirectory, "server.pfx"));
// for clients that check the certificate (the engine's relay poll): SSL_CERT_FILE=<data>/server.pem trusts it
File.WriteAllText(Path.Combine(dataDirectory, "server.pem"), certificate.ExportCertificatePem());
var tokens = new CreationTokens(Path.Combine(dataDirectory, "token-key.pem"), accountStore);
foreach (var account in tokenAccounts)
    Console.WriteLine($"Creation token for {account}: {tokens.Create(account)}");
var handler = new S9Handler(dataDirectory, accountStore, certificate, tokens);

var builder = WebApplication.CreateSlimBuilder();
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(options =>
{
    options.Listen(IPAddress.Loopback, port, listen => listen.UseHttps(certificate));
    options.Limits.MaxRequestBodySize = null;
});
var app = builder.Build();
app.Run(handler.HandleAsync);
Console.WriteLine($"Backup server stand-in listening on https://127.0.0.1:{port}/ (data in {Path.GetFullPath(dataDirectory)})");
app.Run();
return 0;

static X509Certificate2 LoadOrCreateCertificate(string path)
{
    if (File.Exists(path))
        return new X509Certificate2(path, (string?)null, X509KeyStorageFlags.Exportable);
    using var rsa = RSA.Create(2048);
    var request = new CertificateRequest("CN=127.0.0.1, OU=Servers, O=Backup server stand-in", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    var san = new SubjectAlternativeNameBuilder();
    san.AddIpAddress(IPAddress.Loopback);
    san.AddDnsName("localhost");
    request.CertificateExtensions.Add(san.Build());
    using var created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));
    File.WriteAllBytes(path, created.Export(X509ContentType.Pfx));
    return new X509Certificate2(path, (string?)null, X509KeyStorageFlags.Exportable);
}
