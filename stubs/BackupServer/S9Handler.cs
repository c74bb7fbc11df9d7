// Stand-in for the backup server's S9 API routes that the client calls: API level and features, global values, security
// (certificate, client address, identity, login check), nop, account creation, status and servers (administration),
// per-account files (keyrings, storage, data), locks, shared data (per name, the accounts it is shared with), data
// log lines, session data, session reports and e-mail, and the remote relay: an account's engine polls /s9/remote,
// remote users reach its agent at /remote/{account}/….
// Everything sent is kept under the data folder, and answers are read from there.
using System.Collections.Concurrent;
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using GalrozaOne.Scram.Http;
using GalrozaOne.Scram.Log;
using GalrozaOne.Stubs.RemoteRelay;
using Microsoft.AspNetCore.Http.Features;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GalrozaOne.Stubs.BackupServer;

public sealed class S9Handler
{
    private const string ApiLevel = "2026.11.16.1";
    // JSON answers are for the client's Newtonsoft serializer ("text/json")
    private const string JsonMimeType = "text/json";
    private static readonly string[] FileNamespaces = ["keyrings", "storage", "data"];
    private static readonly string[] PublicNamespaces =
        ["/s9", "/s9/security", "/s9/{account}/security", "/s9/{account}/keyrings", "/s9/{account}/storage", "/s9/{account}/data", "/s9/{account}/session-data",
         "/s9/{account}/administration", "/s9/share", "/s9/configuration", "/s9/report", "/s9/mail", "keyrings", "storage", "data"];

    private readonly string _dataDirectory;
    private readonly AccountStore _accounts;
    private readonly X509Certificate2 _certificate;
    private readonly HttpServerScramAuthenticator _scram;
    private readonly string _identity;
    private readonly object _writeLock = new();
    private readonly ConcurrentDictionary<string, RelayQueue> _relays = new();
    private readonly CreationTokens _tokens;

    public S9Handler(string dataDirectory, AccountStore accounts, X509Certificate2 certificate, CreationTokens tokens)
    {
        _dataDirectory = dataDirectory;
        _tokens = tokens;
        _accounts = accounts;
        _certificate = certificate;
        _scram = new HttpServerScramAuthenticator(new AccountScramInformations(accounts), new ScramSessions(), null, new Logger(_ => { }, _ => { }, Console.Error.WriteLine));
        _identity = certificate.Thumbprint.ToLowerInvariant();
    }

    public async Task HandleAsync(HttpContext context)
    {
        // the client's ETag makes each write unique; the server does not answer with one
        context.Features.Get<IHttpResponseBodyFeature>()?.DisableBuffering();
        try
        {
            await RouteAsync(context);
        }
        catch (KeyNotFoundException)
        {
            await TextAsync(context, 404, "not found");
        }
        catch (Exception exception) when (exception is JsonException or FormatException or ArgumentException or CryptographicException)
        {
            await TextAsync(context, 400, exception.Message);
        }
    }

    private async Task RouteAsync(HttpContext context)
    {
        var request = context.Request;
        var method = request.Headers["X-HTTP-Method-Override"].FirstOrDefault() ?? request.Method;
        var rawPath = request.Path.Value ?? "/";
        // a few routes carry their parameters after '&' in the path
        var pathParameters = ParsePathParameters(ref rawPath);
        var parts = rawPath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
        var endsWithSlash = rawPath.EndsWith('/') && parts.Length > 0;
        // a remote user's request to an account's agent, relayed to the engine that polls /s9/remote as that account
        if (parts.Length >= 2 && parts[0] == "remote" && IsEnabled(parts[1]))
        {
            var path = request.Path.ToString();
            var rest = path.IndexOf('/', "/remote/".Length);
            await GetRelay(parts[1]).RelayAsync(context, rest < 0 ? "/" : path[rest..]);
            return;
        }
        if (parts.Length == 0 || parts[0] != "s9")
        {
            await TextAsync(context, 404, "not a S9 route");
            return;
        }

        // unauthenticated routes
        switch (method, parts.Length > 1 ? parts[1] : "", parts.Length > 2 ? parts[2] : "", parts.Length)
        {
            case ("GET", "api", "level", 3):
                context.Response.Headers["X-GalrozaOne-Handshake"] = _identity;
                await TextAsync(context, 200, ApiLevel);
                return;
            case ("GET", "api", "features", 3):
                await JsonAsync(context, new JObject
                {
                    ["HostName"] = "127.0.0.1",
                    ["ServerVersion"] = ApiLevel,
                    ["Version"] = ApiLevel,
                    ["ApiLevel"] = ApiLevel,
                    ["Namespaces"] = new JArray(PublicNamespaces),
                    ["PerConnectionAuthenticationKey"] = false,
                });
                return;
            case ("GET", "security", "certificate", 3):
                await TextAsync(context, 200, _certificate.ExportCertificatePem());
                return;
            case ("GET", "security", "clientip", 3):
                await TextAsync(context, 200, context.Connection.RemoteIpAddress?.ToString() ?? "");
                return;
            case ("GET", "security", "identity", 3):
                await TextAsync(context, 200, _identity);
                return;
            case ("PUT", _, "security", 4) when parts[3] == "login":
                await LoginAsync(context, parts[1]);
                return;
            case ("GET" or "HEAD", _, "keyrings", _) when parts.Length >= 3 && !endsWithSlash && parts.Length > 3:
                // keyring files are read before login (the private keyring is encrypted by the password)
                if (_accounts.TryGet(parts[1]) is not { Enabled: true })
                {
                    await TextAsync(context, 404, "no such account");
                    return;
                }
                await FileAsync(context, method, parts[1], "keyrings", parts[3..], endsWithSlash, null);
                return;
        }

        var user = await AuthenticateAsync(context);
        if (user == null)
            return;

        if (parts.Length == 2 && parts[1] == "remote")
        {
            await GetRelay(user).ServeEngineAsync(context);
            return;
        }
        if (parts.Length == 2 && parts[1] == "nop" && method == "POST")
        {
            context.Response.StatusCode = 204;
            return;
        }
        if (parts.Length == 2 && parts[1] == "mail" && method == "POST")
        {
            await StoreAsync(context, Path.Combine(_dataDirectory, "mail"), user);
            return;
        }
        if (parts.Length == 3 && parts[1] == "report" && parts[2] == "session" && method == "PUT")
        {
            await StoreAsync(context, Path.Combine(_accounts.GetDirectory(user), "reports"), user);
            return;
        }
        if (parts.Length < 3)
        {
            await TextAsync(context, 404, "unknown route");
            return;
        }

        if (parts.Length == 3 && parts[1] == "configuration" && method == "GET")
        {
            // the server's global values (the API keys of plug-ins), one file each under <data>/configuration; null when unset
            var value = Path.Combine(_dataDirectory, "configuration", EscapeName(parts[2]));
            if (File.Exists(value))
                await TextAsync(context, 200, File.ReadAllText(value).Trim());
            else
                await JsonAsync(context, JValue.CreateNull(), "application/json");
            return;
        }
        var account = parts[1];
        if (!AccountStore.IsSelfOrAncestor(user, account))
        {
            await TextAsync(context, 403, $"{user} can’t reach {account}");
            return;
        }
        var area = parts[2];
        if (area == "administration")
        {
            await AdministrationAsync(context, method, user, account, parts[3..], request.Query);
            return;
        }
        if (_accounts.TryGet(account) is not { Enabled: true })
        {
            await TextAsync(context, 404, "no such account");
            return;
        }
        if (area == "data" && parts.Length == 3 && !endsWithSlash && method == "POST")
        {
            await LinesAsync(context, method, Path.Combine(_accounts.GetDirectory(account), "data.log"), null, null);
            return;
        }
        if (area == "data" && ((parts.Length == 3 && !endsWithSlash) || (parts.Length == 4 && parts[3] == "latest")) && method == "GET")
        {
            await DataAsync(context, account, request.Query, parts.Length == 4);
            return;
        }
        if (area == "session-data")
        {
            var file = Path.Combine(_accounts.GetDirectory(account), "session-data.log");
            if (parts.Length == 4 && parts[3] == "count")
                await TextAsync(context, 200, ReadLines(file).Length.ToString(CultureInfo.InvariantCulture));
            else
                await LinesAsync(context, method, file, pathParameters.GetValueOrDefault("skip"), pathParameters.GetValueOrDefault("limit"));
            return;
        }
        if (area == "strategy" && parts.Length == 4 && parts[3] == "definitions" && method == "GET")
        {
            // this server holds no strategies (configuration assigned from the server)
            await JsonAsync(context, new JArray(), "application/json");
            return;
        }
        if (area == "strategy" && parts.Length >= 4 && parts[3] == "space")
        {
            // the allowed space set for the account (a parameter), kept in its folder
            var file = Path.Combine(_accounts.GetDirectory(account), "allowed-space");
            if (parts.Length == 5 && parts[4] == "allowed" && method == "PUT")
            {
                var value = (await new StreamReader(request.Body).ReadToEndAsync()).Trim();
                if (value is "" or "null")
                    File.Delete(file);
                else
                    await File.WriteAllTextAsync(file, long.Parse(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
                context.Response.StatusCode = 204;
                return;
            }
            if (parts.Length == 4 && method == "GET")
            {
                // the strategy's value (Account.AllowedSpace of the account's configuration in its keyrings) comes before the parameter
                var strategy = ReadLines(Path.Combine(_accounts.GetDirectory(account), "keyrings", "BackupAgent[PS].conf"))
                    .FirstOrDefault(l => l.StartsWith("Account.AllowedSpace:", StringComparison.Ordinal))?["Account.AllowedSpace:".Length..];
                var space = new JObject { ["Account"] = ToAccountName(account), ["AllowedOrigin"] = strategy == null ? "Parameter" : "Strategy" };
                if (strategy != null)
                    space["Allowed"] = JToken.Parse(strategy);
                else if (File.Exists(file))
                    space["Allowed"] = new JObject { ["Value"] = long.Parse(await File.ReadAllTextAsync(file), CultureInfo.InvariantCulture) };
                await JsonAsync(context, new JArray(space), "application/json");
                return;
            }
        }
        if (area == "report" && parts.Length == 4 && parts[3] == "configuration")
        {
            await DocumentAsync(context, method, Path.Combine(_accounts.GetDirectory(account), "report-configuration.json"));
            return;
        }
        if (area == "lock" && parts.Length == 3)
        {
            await LockAsync(context, method, Path.Combine(_accounts.GetDirectory(account), "locks.json"), request.Query);
            return;
        }
        if (area == "share" && parts.Length == 5)
        {
            await ShareAsync(context, method, Path.Combine(_accounts.GetDirectory(account), "share", EscapeName(parts[3])), parts[4]);
            return;
        }
        if (FileNamespaces.Contains(area))
        {
            await FileAsync(context, method, account, area, parts[3..], endsWithSlash, request.Query);
            return;
        }
        await TextAsync(context, 404, "unknown route");
    }

    #region Authentication

    /// <summary>
    /// Gives the account authenticated by SCRAM (or by a creation token), or answers 401 (with the challenge to go on) and gives null.
    /// </summary>
    private async Task<string?> AuthenticateAsync(HttpContext context)
    {
        // a creation token (X-Auth-Token) stands for the account it names
        if (context.Request.Headers["X-Auth-Token"].FirstOrDefault() is { Length: > 0 } token)
            return _tokens.TryGetAccount(token) ?? await RefuseAsync(context, null);
        var authorization = context.Request.Headers.Authorization.Select(v => v ?? "").Where(v => v.Length > 0).ToArray();
        var user = _scram.GetAuthenticatedUser(authorization).User;
        if (user != null)
        {
            // the step that proves the client also gives the server's signature (once per session)
            if (_scram.GetAuthenticationInfo(authorization) is { } information && information.ContainsKey("Authentication-Info"))
                AddHeaders(context, information);
            return IsEnabled(user) ? user : await RefuseAsync(context, null);
        }
        var challengeAccount = context.Request.Headers["X-GalrozaOne-Challenge-Account"].FirstOrDefault();
        var result = authorization.Length == 0 && challengeAccount == null ? null : _scram.ProcessAuthentication(authorization, challengeAccount);
        if (result != null && result.ContainsKey("Authentication-Info"))
        {
            // the client's proof was right: this request is served, with the server's signature
            AddHeaders(context, result);
            user = _scram.GetAuthenticatedUser(authorization).User;
            if (user != null && IsEnabled(user))
                return user;
        }
        return await RefuseAsync(context, result);
    }

    private RelayQueue GetRelay(string account) => _relays.GetOrAdd(account, _ => new RelayQueue(TimeSpan.FromSeconds(20)));

    private bool IsEnabled(string account) => _accounts.TryGet(account) is { Enabled: true };

    private static async Task<string?> RefuseAsync(HttpContext context, IReadOnlyDictionary<string, string>? headers)
    {
        AddHeaders(context, headers);
        await TextAsync(context, 401, "authentication required");
        return null;
    }

    private static void AddHeaders(HttpContext context, IReadOnlyDictionary<string, string>? headers)
    {
        foreach (var (name, value) in headers ?? new Dictionary<string, string>())
            context.Response.Headers.Append(name, value);
    }

    /// <summary>
    /// Checks the account's authentication key (login page): 204 when right, 401 when not.
    /// </summary>
    private async Task LoginAsync(HttpContext context, string account)
    {
        var credential = JObject.Parse(await ReadTextAsync(context));
        var key = GetAuthenticationKey(credential);
        if (key == null || !_accounts.CheckPassword(account, key.Value.Realm, key.Value.Password))
        {
            await TextAsync(context, 401, "wrong account or password");
            return;
        }
        context.Response.StatusCode = 204;
    }

    /// <summary>
    /// Reads the authentication key of an account credential: encrypted for this server (InAuthenticationKey,
    /// AuthKey, InPassword), or plain (AuthenticationKey, Password).
    /// </summary>
    private (string? Realm, byte[] Password)? GetAuthenticationKey(JObject credential)
    {
        foreach (var name in new[] { "InAuthenticationKey", "AuthKey" })
            if (credential[name] is JObject inSecret)
                return ReadAuthenticationKey(JToken.Parse(Encoding.UTF8.GetString(Decrypt(inSecret))));
        if (credential["AuthenticationKey"] is { Type: not JTokenType.Null } authenticationKey)
            return ReadAuthenticationKey(authenticationKey);
        if (credential["InPassword"] is JObject inPassword)
            return ("Password", Encoding.UTF8.GetBytes(JToken.Parse(Encoding.UTF8.GetString(Decrypt(inPassword))).Value<string>()!));
        if (credential["Password"]?.Value<string>() is { } password)
            return ("Password", Encoding.UTF8.GetBytes(password));
        return null;
    }

    private static (string? Realm, byte[] Password)? ReadAuthenticationKey(JToken token)
    {
        if (token.Type == JTokenType.String)
            return ("Password", Encoding.UTF8.GetBytes(token.Value<string>()!));
        if (token is not JObject key)
            return null;
        var realm = key["Realm"]?.Value<string>();
        foreach (var name in new[] { "Password", "Key", "Data", "Value" })
        {
            switch (key[name])
            {
                case JValue { Type: JTokenType.String } text:
                    var literal = text.Value<string>()!;
                    var bytes = new byte[literal.Length];
                    return (realm, System.Convert.TryFromBase64String(literal, bytes, out var length) ? bytes[..length] : Encoding.UTF8.GetBytes(literal));
                case JArray array:
                    return (realm, array.Select(b => (byte)b.Value<int>()).ToArray());
            }
        }
        return null;
    }

    /// <summary>
    /// Opens a secret sent to this server: an AES-GCM key encrypted with the server certificate's RSA key, and the
    /// data (nonce, tag, cipher text).
    /// </summary>
    private byte[] Decrypt(JObject inSecret)
    {
        var encryptedKey = System.Convert.FromBase64String(inSecret["Key"]!.Value<string>()!);
        var data = System.Convert.FromBase64String(inSecret["Data"]!.Value<string>()!);
        using var rsa = _certificate.GetRSAPrivateKey()!;
        byte[]? key = null;
        foreach (var padding in new[] { RSAEncryptionPadding.OaepSHA256, RSAEncryptionPadding.OaepSHA1, RSAEncryptionPadding.Pkcs1 })
        {
            try
            {
                key = rsa.Decrypt(encryptedKey, padding);
                break;
            }
            catch (CryptographicException)
            {
                // another padding
            }
        }
        if (key == null)
            throw new CryptographicException("Can’t open the secret");
        const int nonceLength = 12, tagLength = 16;
        var plain = new byte[data.Length - nonceLength - tagLength];
        using var aesGcm = new AesGcm(key, tagLength);
        aesGcm.Decrypt(data.AsSpan(0, nonceLength), data.AsSpan(nonceLength + tagLength), data.AsSpan(nonceLength, tagLength), plain);
        return plain;
    }

    #endregion

    #region Administration

    private async Task AdministrationAsync(HttpContext context, string method, string user, string account, string[] rest, IQueryCollection query)
    {
        var route = string.Join('/', rest);
        switch (method, route)
        {
            case ("POST", "descendant/v3" or "delegate/v3"):
            {
                // a descendant is created by one of its ancestors, a delegate by its user
                var parent = AccountStore.GetParent(account);
                var isDelegate = route.StartsWith("delegate");
                if (parent == null || isDelegate != account.Contains(',') || !AccountStore.IsSelfOrAncestor(user, parent) || !IsEnabled(parent))
                {
                    await TextAsync(context, 403, $"{user} can’t create {account}");
                    return;
                }
                var creation = JObject.Parse(await ReadTextAsync(context));
                var key = GetAuthenticationKey(creation);
                if (key == null)
                {
                    await TextAsync(context, 400, "no authentication key");
                    return;
                }
                if (!_accounts.TryCreate(account, key.Value.Realm ?? "Password", key.Value.Password))
                {
                    await TextAsync(context, 409, $"{account} exists");
                    return;
                }
                // the keyrings sent with the account are its first keyring files
                _accounts.SetKeyrings(account, creation["SerializedPublicKeyring"]?.Value<string>(), creation["SerializedPrivateKeyring"]?.Value<string>());
                context.Response.StatusCode = 204;
                return;
            }
            case ("DELETE", "descendant"):
                if (user == account || _accounts.TryGet(account) == null)
                {
                    await TextAsync(context, user == account ? 403 : 404, "can’t delete");
                    return;
                }
                _accounts.Delete(account);
                context.Response.StatusCode = 204;
                return;
            case ("PUT", "descendant/enabled"):
                if (user == account || _accounts.TryGet(account) == null)
                {
                    await TextAsync(context, user == account ? 403 : 404, "can’t change");
                    return;
                }
                _accounts.SetEnabled(account, !bool.TryParse(query["enable"], out var enable) || enable);
                context.Response.StatusCode = 204;
                return;
            case ("GET", "status"):
            {
                // the account and (by default) its descendants, as far as the caller may see them
                var hierarchy = query["hierarchy"].FirstOrDefault() ?? "Descendants";
                var names = _accounts.GetNames().Where(n => n == account
                    || (hierarchy.Contains("Descendant", StringComparison.OrdinalIgnoreCase) && AccountStore.IsSelfOrAncestor(account, n)));
                // the product's JSON reads an account name as its members (user, delegate), and no strategy is assigned
                var states = new JArray(names.Select(n => _accounts.TryGet(n)!).Select(a => new JObject
                {
                    ["AccountName"] = ToAccountName(a.Name),
                    ["Enabled"] = a.Enabled,
                    ["CreationTime"] = a.CreationTimeUtc,
                    ["StrategyAssignments"] = new JArray(),
                }));
                await JsonAsync(context, states, "application/json");
                return;
            }
            case ("GET", "servers"):
            {
                // every account this server holds is served by this server alone
                var nodes = new JArray(new JObject
                {
                    ["Host"] = context.Request.Host.Host,
                    ["Port"] = context.Request.Host.Port,
                    ["Affinity"] = 0,
                });
                var accountNodes = new JArray();
                for (string? current = account; current != null; current = AccountStore.GetParent(current))
                    if (IsEnabled(current))
                        accountNodes.Add(new JObject
                        {
                            ["AccountName"] = ToAccountName(current),
                            ["ServerNodes"] = nodes,
                            ["ServerNodesInherited"] = current != account,
                            ["SingleCluster"] = true,
                        });
                await JsonAsync(context, accountNodes, "application/json");
                return;
            }
        }
        await TextAsync(context, 404, "unknown administration route");
    }

    /// <summary>
    /// The product's JSON form of an account name: its members (user, delegate).
    /// </summary>
    private static JObject ToAccountName(string name) => name.Split(',', 2) is [var userName, var delegateName]
        ? new JObject { ["UserName"] = userName, ["DelegateName"] = delegateName }
        : new JObject { ["UserName"] = name };

    #endregion

    #region Sharing

    /// <summary>
    /// The data an account shares, one file per name and target account (share/{name}/{target}): PUT keeps the data
    /// sent to a target, GET …/targets lists the accounts that the name is shared with.
    /// </summary>
    private async Task ShareAsync(HttpContext context, string method, string directory, string target)
    {
        if (method == "GET" && target == "targets")
        {
            var targets = Directory.Exists(directory) ? Directory.GetFiles(directory).Select(f => Uri.UnescapeDataString(Path.GetFileName(f))).Order(StringComparer.Ordinal) : Enumerable.Empty<string>();
            await JsonAsync(context, new JArray(targets.Select(ToAccountName)), "application/json");
            return;
        }
        if (method != "PUT")
        {
            await TextAsync(context, 405, "method not allowed");
            return;
        }
        if (!IsEnabled(target))
        {
            await TextAsync(context, 404, "no such target account");
            return;
        }
        Directory.CreateDirectory(directory);
        await using (var file = File.Create(Path.Combine(directory, EscapeName(target))))
            await context.Request.Body.CopyToAsync(file);
        context.Response.StatusCode = 204;
    }

    #endregion

    #region Files

    /// <summary>
    /// Serves the files of an account's namespace: GET (file or directory listing), HEAD, POST (create; a keyring
    /// file's content is set anew, and a private keyring's SCRAM keys become the account's), PUT (create or replace),
    /// DELETE. A path ending with '/' is a directory.
    /// </summary>
    private async Task FileAsync(HttpContext context, string method, string account, string area, string[] path, bool isDirectoryPath, IQueryCollection? query)
    {
        if (path.Any(p => p is "." or ".." || p.Contains('\\')))
        {
            await TextAsync(context, 400, "bad path");
            return;
        }
        var root = Path.Combine(_accounts.GetDirectory(account), area);
        Directory.CreateDirectory(root);
        var fullPath = Path.Combine([root, .. path.Select(EscapeName)]);
        switch (method)
        {
            case "GET" or "HEAD":
                if (Directory.Exists(fullPath))
                {
                    SetEntryHeaders(context, true, null, Directory.GetLastWriteTimeUtc(fullPath));
                    if (method == "HEAD")
                        return;
                    var entries = new DirectoryInfo(fullPath).EnumerateFileSystemInfos().OrderBy(e => e.Name, StringComparer.Ordinal)
                        .Skip(int.TryParse(query?["skip"], out var skip) ? skip : 0)
                        .Take(int.TryParse(query?["take"], out var take) ? take : int.MaxValue);
                    await JsonAsync(context, new JArray(entries.Select(e => new JObject
                    {
                        ["Name"] = Uri.UnescapeDataString(e.Name),
                        ["IsDirectory"] = e is DirectoryInfo,
                        ["Length"] = e is FileInfo f ? f.Length : 0,
                        ["CreationTime"] = e.CreationTimeUtc,
                        ["LastWriteTime"] = e.LastWriteTimeUtc,
                    })));
                    return;
                }
                if (!File.Exists(fullPath) || isDirectoryPath)
                {
                    await TextAsync(context, 404, "not found");
                    return;
                }
                var length = new FileInfo(fullPath).Length;
                SetEntryHeaders(context, false, length, File.GetLastWriteTimeUtc(fullPath));
                context.Response.ContentType = "application/octet-stream";
                context.Response.ContentLength = length;
                if (method == "GET")
                    await context.Response.SendFileAsync(fullPath);
                return;
            case "POST" or "PUT":
                if (path.Length == 0)
                {
                    await TextAsync(context, 400, "no path");
                    return;
                }
                lock (_writeLock)
                {
                    if (method == "POST" && area != "keyrings" && (File.Exists(fullPath) || Directory.Exists(fullPath)))
                    {
                        context.Response.StatusCode = 409;
                        return;
                    }
                    if (isDirectoryPath)
                        Directory.CreateDirectory(fullPath);
                    else
                        Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);
                }
                if (!isDirectoryPath)
                {
                    var temporary = fullPath + ".part-" + Guid.NewGuid().ToString("N");
                    await using (var file = File.Create(temporary))
                        await context.Request.Body.CopyToAsync(file);
                    File.Move(temporary, fullPath, true);
                    if (area == "keyrings" && path[^1].StartsWith("keyring-private") && JObject.Parse(await File.ReadAllTextAsync(fullPath))["SCRAM"] is JArray keys)
                        _accounts.SetScramKeys(account, keys);
                    if (DateTime.TryParse(context.Request.Headers["X-GalrozaOne-LastWriteDate"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var lastWrite))
                        File.SetLastWriteTimeUtc(fullPath, lastWrite);
                }
                context.Response.StatusCode = 204;
                return;
            case "DELETE":
                if (Directory.Exists(fullPath) && path.Length > 0)
                {
                    if (Directory.EnumerateFileSystemEntries(fullPath).Any())
                    {
                        // not empty
                        context.Response.StatusCode = 413;
                        return;
                    }
                    Directory.Delete(fullPath);
                }
                else if (File.Exists(fullPath))
                    File.Delete(fullPath);
                else
                {
                    await TextAsync(context, 404, "not found");
                    return;
                }
                context.Response.StatusCode = 204;
                return;
        }
        await TextAsync(context, 405, "method not allowed");
    }

    private static string EscapeName(string name) => Uri.EscapeDataString(name).Replace("%5B", "[").Replace("%5D", "]");

    private static void SetEntryHeaders(HttpContext context, bool isDirectory, long? length, DateTime lastWriteTimeUtc)
    {
        context.Response.Headers["X-GalrozaOne-Is-Directory"] = isDirectory ? "true" : "false";
        if (length != null)
            context.Response.Headers["X-GalrozaOne-Main-Size"] = length.Value.ToString(CultureInfo.InvariantCulture);
        context.Response.Headers["Last-Modified"] = lastWriteTimeUtc.ToString("o", CultureInfo.InvariantCulture);
    }

    #endregion

    #region Lines and documents

    /// <summary>
    /// POST appends the lines sent; GET gives them back (oldest first).
    /// </summary>
    private async Task LinesAsync(HttpContext context, string method, string file, string? skipLiteral, string? limitLiteral)
    {
        if (method == "POST")
        {
            var text = await ReadTextAsync(context);
            lock (_writeLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file)!);
                File.AppendAllLines(file, text.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0));
            }
            context.Response.StatusCode = 204;
            return;
        }
        var lines = ReadLines(file).Skip(int.TryParse(skipLiteral, out var skip) ? skip : 0);
        if (int.TryParse(limitLiteral, out var limit))
            lines = lines.Take(limit);
        await TextAsync(context, 200, string.Join("\n", lines));
    }

    /// <summary>
    /// Answers the data lines of an account (and of its descendants when asked), each carrying the account it belongs
    /// to (".account"), filtered by event (the event or one of its sub-events), kind, group and time, oldest first
    /// (newest first for "latest"), then paged by skip and limit.
    /// </summary>
    private async Task DataAsync(HttpContext context, string account, IQueryCollection query, bool latest)
    {
        var accounts = bool.TryParse(query["includeDescendants"], out var descendants) && descendants
            ? _accounts.GetNames().Where(n => AccountStore.IsSelfOrAncestor(account, n))
            : [account];
        // the client writes a missing value as "null"
        string? Value(string name) => query[name].FirstOrDefault() is { Length: > 0 } value && value != "null" ? value : null;
        var eventID = Value("eventID");
        var kind = Value("kind") is { } k ? NormalizeKind(k) : null;
        var group = Value("group");
        // the '+' of a time zone reaches the query unescaped, read as a space
        var minimumTime = ParseTime(Value("minimumTime")?.Replace(' ', '+'));
        var maximumTime = ParseTime(Value("maximumTime")?.Replace(' ', '+'));
        var entries = accounts.SelectMany(a => ReadLines(Path.Combine(_accounts.GetDirectory(a), "data.log")).Select(l => (Account: a, Tokens: l.Split(' '))))
            .Where(e => e.Tokens.Length >= 4 && e.Tokens[0].StartsWith('@'))
            .Select(e => (e.Account, e.Tokens, Time: ParseTime(UnescapeToken(e.Tokens[0][1..]))))
            .Where(e => eventID == null || e.Tokens[1] == eventID || e.Tokens[1].StartsWith(eventID + "."))
            .Where(e => kind == null || NormalizeKind(UnescapeToken(e.Tokens[3])) == kind)
            .Where(e => group == null || (e.Tokens.Length > 4 && UnescapeToken(e.Tokens[4]) == group))
            .Where(e => (minimumTime == null || e.Time >= minimumTime) && (maximumTime == null || e.Time <= maximumTime))
            .OrderBy(e => e.Time)
            .Select(e => WithAccount(e.Tokens, e.Account))
            .ToList();
        if (latest)
            entries.Reverse();
        var skipped = entries.Skip(int.TryParse(query["skip"], out var skip) ? skip : 0).ToList();
        var limited = int.TryParse(query["limit"], out var limit) ? skipped.Take(limit).ToList() : skipped;
        context.Response.Headers["X-GalrozaOne-MoreData"] = (limited.Count < skipped.Count).ToString().ToLowerInvariant();
        await TextAsync(context, 200, string.Join("\n", limited));
    }

    /// <summary>
    /// The line with the account's value (".account", an account literal) when it has none: the group slot is filled
    /// ("-") so that values start where the client's parser reads them.
    /// </summary>
    private static string WithAccount(string[] tokens, string account)
    {
        for (var index = 5; index < tokens.Length; index += 3)
            if (tokens[index] == ".account")
                return string.Join(' ', tokens);
        var withGroup = tokens.Length > 4 ? tokens : [.. tokens, "-"];
        return string.Join(' ', [.. withGroup, ".account", "`" + account.Replace("|", "||").Replace(" ", "|_"), "account"]);
    }

    private static string UnescapeToken(string token) => token.Replace("|_", " ").Replace("||", "|");

    private static string NormalizeKind(string kind) => kind switch
    {
        "-" or "0" => "Default",
        "+" or "10" => "Details",
        "Info" or "20" => "Information",
        _ => kind,
    };

    private static DateTimeOffset? ParseTime(string? literal)
        => DateTimeOffset.TryParse(literal, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var time) ? time : null;

    private string[] ReadLines(string file)
    {
        lock (_writeLock)
            return File.Exists(file) ? File.ReadAllLines(file) : [];
    }

    /// <summary>
    /// PUT keeps the document sent; GET gives it back.
    /// </summary>
    private async Task DocumentAsync(HttpContext context, string method, string file)
    {
        if (method == "PUT")
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            await File.WriteAllTextAsync(file, await ReadTextAsync(context));
            context.Response.StatusCode = 204;
            return;
        }
        if (!File.Exists(file))
        {
            await TextAsync(context, 404, "not set");
            return;
        }
        context.Response.ContentType = "application/json";
        await WriteAsync(context, await File.ReadAllTextAsync(file));
    }

    /// <summary>
    /// The account's locks (sessions that must not run together): set (PUT a lock, POST its origin), listed, removed
    /// by origin; a lock set again under its origin replaces the one before.
    /// </summary>
    private async Task LockAsync(HttpContext context, string method, string file, IQueryCollection query)
    {
        JArray locks;
        lock (_writeLock)
            locks = File.Exists(file) ? JArray.Parse(File.ReadAllText(file)) : new JArray();
        if (method == "GET")
        {
            await JsonAsync(context, new JArray(locks.Where(l => l["ExpiryDate"] is not { Type: JTokenType.Date or JTokenType.String } expiry
                || expiry.Value<DateTime>() > DateTime.UtcNow)), "application/json");
            return;
        }
        var body = method is "PUT" or "POST" ? JToken.Parse(await ReadTextAsync(context)) : null;
        var origin = method == "PUT" ? body!["Origin"]?.ToString() : method == "POST" ? body!.ToString() : query["lock"].FirstOrDefault();
        lock (_writeLock)
        {
            foreach (var existing in locks.Where(l => l["Origin"]?.ToString() == origin).ToArray())
                existing.Remove();
            if (method == "PUT")
                locks.Add(body!);
            else if (method == "POST")
                locks.Add(new JObject { ["Origin"] = body, ["CreationDate"] = DateTime.UtcNow, ["ExpiryDate"] = query["expiry"].FirstOrDefault() });
            File.WriteAllText(file, locks.ToString(Formatting.None));
        }
        context.Response.StatusCode = 204;
    }

    /// <summary>
    /// Keeps a message sent (report, e-mail) as a JSON file with who sent it and when.
    /// </summary>
    private async Task StoreAsync(HttpContext context, string directory, string user)
    {
        var body = await ReadTextAsync(context);
        var document = new JObject
        {
            ["Account"] = user,
            ["ReceivedTime"] = DateTime.UtcNow,
            ["ContentType"] = context.Request.ContentType,
            ["Content"] = TryParseJson(body) ?? body,
        };
        Directory.CreateDirectory(directory);
        var name = $"{DateTime.UtcNow:yyyyMMdd-HHmmss-fffffff}-{Guid.NewGuid():N}.json";
        await File.WriteAllTextAsync(Path.Combine(directory, name), document.ToString(Formatting.Indented));
        context.Response.StatusCode = 204;
    }

    private static JToken? TryParseJson(string text)
    {
        try
        {
            return JToken.Parse(text);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    #endregion

    #region Protocol

    private static Dictionary<string, string> ParsePathParameters(ref string path)
    {
        var parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var ampersand = path.IndexOf('&');
        if (ampersand < 0)
            return parameters;
        foreach (var pair in path[(ampersand + 1)..].Split('&'))
        {
            var (name, value) = pair.IndexOf('=') is var equal and >= 0 ? (pair[..equal], pair[(equal + 1)..]) : (pair, "");
            parameters[Uri.UnescapeDataString(name)] = Uri.UnescapeDataString(value);
        }
        path = path[..ampersand];
        return parameters;
    }

    private static async Task<string> ReadTextAsync(HttpContext context)
    {
        using var reader = new StreamReader(context.Request.Body, Encoding.UTF8);
        return await reader.ReadToEndAsync();
    }

    private static async Task TextAsync(HttpContext context, int statusCode, string text)
    {
        context.Response.StatusCode = statusCode;
        context.Response.ContentType = "text/plain";
        await WriteAsync(context, text);
    }

    private static async Task JsonAsync(HttpContext context, JToken value, string mimeType = JsonMimeType)
    {
        context.Response.StatusCode = 200;
        context.Response.ContentType = mimeType;
        await WriteAsync(context, value.ToString(Formatting.None));
    }

    /// <summary>
    /// Writes a text body with its length (no chunked encoding).
    /// </summary>
    private static async Task WriteAsync(HttpContext context, string text)
    {
        var bytes = Encoding.UTF8.GetBytes(text);
        context.Response.ContentLength = bytes.Length;
        await context.Response.Body.WriteAsync(bytes);
    }

    #endregion
}
