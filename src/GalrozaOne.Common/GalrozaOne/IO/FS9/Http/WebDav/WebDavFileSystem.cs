/*
 * Exposes a WebDAV server as a file system over HTTP. Entries are read with PROPFIND and turned
 * from the multistatus XML into DavEntry objects that carry version data, a display name, the
 * content length and the dead properties, which are offered as forks. A new file is built in
 * memory and uploaded only when its stream is disposed: first a PUT of the content, then a
 * PROPPATCH for any forks added through CreateFork. When a PUT or MKCOL gets 409 Conflict, the
 * missing parent collections are created and the request is retried. The credentials field is
 * shared by client creation and display information, and replacing it drops the current HTTP
 * client.
 */
using GalrozaOne.Exceptions;
using GalrozaOne.Http;
using GalrozaOne.Http.Exceptions;
using GalrozaOne.Http.IO.ContentStream;
using GalrozaOne.Http.Security;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Http.WebDav.Schema;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Log;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Security.Credentials;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Utility;
using GalrozaOne.Values;
using System.Collections.Immutable;
using System.Net;
using System.Xml;
using System.Xml.Linq;

namespace GalrozaOne.IO.FS9.Http.WebDav;
public partial class WebDavFileSystem : HttpFileSystem9<DavEntry>, ICredentialFileSystem9, IAttributesFileSystem9, IDisplayInformationFileSystem9
{
    /// <summary>
    /// Set through SetCredentials; null means requests are sent without the Basic and Digest
    /// authentication modules.
    /// </summary>
    private ICredentialsSet? _credentials;

    /// <inheritdoc />
    public bool DependsOnCredential(AnyPath path) => true;

    /// <inheritdoc />
    public void SetCredentials(ICredentialsSet? credentials)
    {
        // The client is disposed before the swap so that a client built with the previous
        // credentials and modules is not reused.
        DisposeClient();
        _credentials = credentials;
    }

    /// <inheritdoc />
    protected override HttpClient CreateHttpClient()
    {
        // ToList gives a separate list, so adding the authentication modules leaves
        // HttpModule.Default unchanged.
        var modules = HttpModule.Default.ToList();
        var credentialsByHost = _credentials == null ? null : new CredentialsByHost(_credentials);
        if (credentialsByHost != null)
        {
            modules.Add(new BasicClientAuthenticationModule(credentialsByHost));
            modules.Add(new DigestClientAuthenticationModule(credentialsByHost));
        }
        return new HttpClient(GetHttpClientParameters(), credentialsByHost, modules.ToArray());
    }

    /// <inheritdoc />
    ICredential? ICredentialFileSystem9.GetNewCredential(AnyPath absolutePath) => null;

    /// <inheritdoc />
    protected override EntryPath? TryPrefetchEntry(EntryPath entryPath, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        // An entry that was already parsed from a PROPFIND answer is returned without a new
        // request.
        if (entryPath is DavEntry) return entryPath;
        using var request = CreateRequest(entryPath.Uri, "PROPFIND");
        // Depth 0 asks only for the target's own properties, so the multistatus should hold
        // exactly one response, which Single below requires.
        request.AddHeader("Depth", "0");
        using var response = InternalSendRequest(request);
        // 404 is reported as a missing entry (null) rather than as an exception.
        if (response.StatusCode == HttpStatusCode.NotFound) return null;
        var exception = response.ToException(entryPath);
        if (exception != null) throw exception;
        var multiStatus = ParseMultiStatus(response, entryPath);
        // The parent is passed only as a base: GetDavEntry keeps its first two segments and
        // rebuilds the rest from the response href.
        return GetDavEntry(entryPath.GetParent(), multiStatus!.Responses.Single());
    }

    /// <summary>
    /// Null when nothing is parsed or the parsed path is not a DavEntry.
    /// </summary>
    private DavEntry? TryGetEntry(AnyPath path, TransactionSource? transactionSource, IdentitySource? identitySource) =>
        TryParse(path, true, transactionSource, identitySource) as DavEntry;

    private DavEntry GetDavEntry(AnyPath path, TransactionSource? transactionSource, IdentitySource? identitySource) => TryGetEntry(path, transactionSource, identitySource)
        ?? throw new FileSystem9EntryNotFoundException("Not found", GetEntryPath(path));

    /// <summary>
    /// Collections get a trailing slash, for example /dav/docs becomes /dav/docs/, and a path that
    /// already ends in '/' is kept as is; file URIs are returned unchanged.
    /// </summary>
    private static Uri GetEntryDecoratedUri(EntryPath entryPath, Boolean isDirectory)
    {
        var uri = entryPath.Uri;
        if (!isDirectory) return uri;
        var uriBuilder = new UriBuilder(uri);
        if (!uriBuilder.Path.EndsWith('/')) uriBuilder.Path += "/";
        return uriBuilder.Uri;
    }

    private static Uri GetEntryDecoratedUri(DavEntry davEntry) => GetEntryDecoratedUri(davEntry, davEntry.Information.IsDirectory);

    /// <summary>
    /// A plain EntryPath without directory information is treated as a file, so its URI gets no
    /// trailing slash.
    /// </summary>
    private static Uri GetEntryDecoratedUri(EntryPath entryPath) => GetEntryDecoratedUri(entryPath, entryPath is DavEntry d && d.Information is { } i && i.IsDirectory);

    private MultiStatus? ParseMultiStatus(HttpResponse httpResponse, EntryPath? entryPath)
    {
        // Only 207 Multi-Status and 301 bodies are parsed; any other status yields null, which
        // callers dereference with '!'.
        if (httpResponse.StatusCode != HttpStatusCode.MultiStatus && httpResponse.StatusCode != HttpStatusCode.Moved) return null;
        var multiStatus = WebDavSerializer.Deserialize<MultiStatus>(httpResponse.ContentStream);
        var exception = multiStatus?.ToException();
        // The base mapping is called directly because the multistatus errors were already checked
        // on the line above.
        exception ??= base.ToException(httpResponse, entryPath);
        if (exception != null) throw exception;
        return multiStatus;
    }

    /// <inheritdoc />
    protected override Exception? ToException(HttpResponse httpResponse, EntryPath? entryPath)
    {
        // An error carried inside a 207 body takes precedence over the mapping of the status code.
        var exception = GetMultiStatusException(httpResponse);
        if (exception != null) return exception;
        return base.ToException(httpResponse, entryPath);
    }

    private static Exception? GetMultiStatusException(HttpResponse httpResponse)
    {
        if (httpResponse.StatusCode != HttpStatusCode.MultiStatus) return null;
        return WebDavSerializer.Deserialize<MultiStatus>(httpResponse.ContentStream).ToException();
    }

    /// <inheritdoc />
    public override EntryStream Create(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Write, EntryVersionType type = EntryVersionType.File, EntryVersionAttributes attributes = EntryVersionAttributes.None, TransactionSource? transactionSource = null,
        IdentitySource? identitySource = null, UInt64? length = null, EntryVersionInformation? previousVersion = null)
    {
        var entryPath = GetEntryPath(path);
        // Only files and directories can be created; other version types throw
        // NotSupportedException.
        return type switch
        {
            EntryVersionType.File => CreateFile(entryPath, version, access, attributes, transactionSource, identitySource, length, previousVersion),
            EntryVersionType.Directory => CreateDirectory(entryPath, version, access, attributes, transactionSource, identitySource, length, previousVersion),
            _ => throw Regular(new NotSupportedException())
        };
    }

    /// <summary>
    /// Wraps a request that returns only a response, pairing it with a dummy result.
    /// </summary>
    private void OnThisOrParentNotExists(EntryPath entryPath, Func<HttpResponse> func) => OnThisOrParentNotExists(entryPath, () => (true, func()));

    /// <summary>
    /// Runs func and, on 409 Conflict, creates the parent collection and then retries func once.
    /// Creating the parent goes through this same method, so missing ancestors are created from the
    /// top down. Example: PUT /a/b/c.txt with /a missing gives 409, then MKCOL /a/b/ gives 409,
    /// MKCOL /a/ succeeds, MKCOL /a/b/ is retried and succeeds, and finally the PUT is retried.
    /// </summary>
    private TResult OnThisOrParentNotExists<TResult>(EntryPath entryPath, Func<(TResult, HttpResponse)> func)
    {
        HttpResponse? httpResponse = null;
        try
        {
            var (result, response) = func();
            httpResponse = response;

            if (!httpResponse.StatusCode.IsError())
            {
                return result;
            }
            if (httpResponse.StatusCode == HttpStatusCode.Conflict)
            {
                // The first response is buffered and disposed before the retry, because
                // httpResponse is overwritten below and only the last response is disposed in the
                // finally block.
                httpResponse.ContentStream?.Buffer();
                httpResponse.SafeDispose();
                OnThisOrParentNotExists(entryPath.GetParent(), () => CreateCollection(entryPath.GetParent()));
                (result, response) = func();
                httpResponse = response;
                // After the retry, any remaining error is raised with no further parent creation.
                CheckStatusCode(httpResponse, entryPath);
                return result;
            }
            // Errors other than 409 go straight to CheckStatusCode.
            CheckStatusCode(httpResponse, entryPath);
        }
        finally
        {
            // Disposes whichever response is current, the retried one included.
            httpResponse?.SafeDispose();
        }
        // Reached only if CheckStatusCode returns without throwing on an error status.
        throw new MisconceptionException("E0077");
    }

    /// <summary>
    /// Only HttpTransportException is retried, as often as the client's retry parameters allow;
    /// HTTP error statuses are returned to the caller for checking.
    /// </summary>
    private HttpResponse InternalSendRequest(HttpRequest request)
    {
        var httpClient = GetHttpClient();
        Exception? exception = null;
        var httpConnectionRetry = httpClient.RetryParameters.StartTry();
        while (httpConnectionRetry.HasNextTry())
        {
            try
            {
                var response = SendRequest(httpClient, request);
                // The body is buffered before the response is returned.
                response.ContentStream?.Buffer();
                return response;
            }
            catch (HttpTransportException e)
            {
                Log9.WriteWarning($"Connection exception: {e}");
                exception = e;
            }
        }
        // After the last try, the last transport error is attached as the inner exception.
        throw new FileSystem9ConnectionException($"Can’t connect to {request.Uri}", EntryPath.FromUri(request.Uri), exception);
    }

    private HttpResponse CreateCollection(EntryPath entryPath)
    {
        // MKCOL is sent to the slash-terminated collection URI.
        using var request = CreateRequest(GetEntryDecoratedUri(entryPath, true), "MKCOL");
        return InternalSendRequest(request);
    }

    private EntryStream CreateFile(EntryPath entryPath, DateTime? version, EntryAccess access, EntryVersionAttributes attributes, TransactionSource? transactionSource, IdentitySource? identitySource, UInt64? length, EntryVersionInformation? previousVersion)
    {
        // Nothing is sent yet: the container gathers the written content and any forks, and its
        // version defaults to the current UTC time.
        var entryStream = new EntryContainer(entryPath, version ?? Time.Now.DateTimeUtc);
        // The upload happens on dispose. The PUT runs first so that the resource exists before its
        // dead properties are set.
        entryStream.Disposing += delegate
        {
            OnThisOrParentNotExists(entryPath, () =>
            {
                using var request = CreateRequest(GetEntryDecoratedUri(entryPath, false), "PUT");
                request.ContentStream = HttpContentStream.Create();
                // The buffer is rewound so the whole written content is copied into the request
                // body.
                entryStream.GetBuffer().SeekToBegin().Copy(request.ContentStream);
                // Without Truncate, If-None-Match: * makes the server refuse the PUT when the
                // resource already exists, so an existing file is not overwritten.
                if (!EnumUtility.HasAny(access, EntryAccess.Truncate))
                    request.AddHeader("If-None-Match", "*");
                return InternalSendRequest(request);
            });
            SetDeadProperties(entryPath, entryStream.GetChildren());
        };
        return entryStream;
    }

    /// <summary>
    /// Unlike files, the collection is created right away, and an empty stream is returned whose
    /// version defaults to now.
    /// </summary>
    private EntryStream CreateDirectory(EntryPath entryPath, DateTime? version, EntryAccess access, EntryVersionAttributes attributes, TransactionSource? transactionSource, IdentitySource? identitySource, UInt64? length, EntryVersionInformation? previousVersion)
    {
        version ??= Time.Now.DateTimeUtc;
        OnThisOrParentNotExists(entryPath, () => CreateCollection(entryPath));
        return new EntryStream(Stream.Null, entryPath, (DateTime)version, EntryForkID.MainData);
    }

    /// <summary>
    /// Sends each fork's buffer as a dead property in one PROPPATCH. Each buffer is parsed as an
    /// XML document and its root element is sent, so the element's own name, not the dictionary
    /// key, names the property.
    /// </summary>
    private void SetDeadProperties(EntryPath entryPath, IReadOnlyDictionary<XName, WebDavEntryStream> deadProperties)
    {
        // No forks means no PROPPATCH request.
        if (deadProperties.Count == 0) return;
        using var request = CreateRequest(GetEntryDecoratedUri(entryPath), "PROPPATCH");
        var davPropertyUpdate = new DavPropertyUpdate
        {
            Set = new[] { new DavProp
            {
                DeadProperties=deadProperties.Select(kvp =>
                {
                    // A null XmlResolver keeps external DTDs and entities in fork content from
                    // being resolved while loading.
                    var xmlDocument = new XmlDocument { XmlResolver = null };
                    xmlDocument.Load(kvp.Value.GetBuffer().SeekToBegin());
                    return xmlDocument.DocumentElement!;
                }).ToArray()
            }}
        };
        request.ContentStream = HttpContentStream.Create();
        WebDavSerializer.Serialize(davPropertyUpdate, request.ContentStream);
        using var httpResponse = InternalSendRequest(request);
        CheckStatusCode(httpResponse, entryPath);
    }

    /// <inheritdoc />
    public override EntryStream CreateFork(EntryStream entryStream, EntryForkID entryFork, EntryAccess access = EntryAccess.Write,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null, UInt64? length = null, EntryVersionInformation? previousVersion = null)
    {
        // the main data is the container's own buffer (a file's content, nothing for a directory)
        if (entryFork.IsMainData()) return base.CreateFork(entryStream, entryFork, access, transactionSource, identitySource, length, previousVersion);
        // Non-main forks can be added only to the EntryContainer returned by CreateFile; any other
        // stream fails this cast.
        var davEntryStream = (EntryContainer)entryStream;
        // A fork is named by an XML name whose local name is the fork name and whose namespace is
        // the fork type, matching how GetEntryForkInformation reads dead properties back.
        var forkName = XName.Get(entryFork.Name, entryFork.Type);
        if (davEntryStream.GetChildren().ContainsKey(forkName))
        {
            throw new FileSystem9EntryAlreadyExistsException("Fork already exists", entryStream.EntryPath);
        }
        var fork = new WebDavEntryStream(entryStream.EntryPath, entryStream.Version, entryFork);
        // Stored in the container so that the dispose handler in CreateFile sends it with
        // PROPPATCH.
        davEntryStream.GetChildren()[forkName] = fork;
        return fork;
    }

    /// <inheritdoc />
    public override ImmutableArray<EntryVersionInformation>? GetVersions(AnyPath path, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var entryPath = GetEntryPath(path);
        // Paths shorter than two segments are unsupported, and paths of exactly two segments, the
        // base kept by GetDavEntry, have no versions.
        switch (entryPath.Length)
        {
            case < 2: throw Regular(new NotSupportedException());
            case 2: return ImmutableArray<EntryVersionInformation>.Empty;
            default:
                var entry = TryGetEntry(entryPath, transactionSource, identitySource);
                // Null when the entry does not exist; otherwise its only, current version.
                return entry == null ? null : new[] { entry.Information }.ToImmutableArray();
        }
    }

    /// <summary>
    /// A href ending in '/' marks a directory. The path keeps the first two segments of basePath
    /// and appends the unescaped href split on '/', with empty parts dropped. Example: href
    /// /dav/My%20Docs/ becomes base / dav / My Docs, a directory.
    /// </summary>
    private static DavEntry GetDavEntry(EntryPath basePath, DavResponse response)
    {
        var isDirectory = response.Href.EndsWith('/');
        var entryPath = basePath[..2] / Uri.UnescapeDataString(response.Href).Split('/').Where(s => !string.IsNullOrEmpty(s));
        // Properties are read from the first propstat only.
        var prop = response.PropStats[0].Prop;
        var displayName = prop.DisplayName.EmptyAsNull();
        // A display name equal to the entry name carries nothing extra, so it is dropped.
        if (displayName == entryPath.Name) displayName = null;
        // A missing last-modified date falls back to the Unix epoch.
        var lastWriteTime = prop.GetLastModified?.ToUniversalTime() ?? DateTime.UnixEpoch;
        // The size is known only when the server reported a content length.
        EntrySize? entrySize = prop.GetContentLength is UInt64 l ? new EntrySize((Int64)l) : null;
        var davEntry = new DavEntry(entryPath)
        {
            Information = new EntryVersionInformation(lastWriteTime, entrySize, prop.CreationDate, prop.GetLastModified, isDirectory ? EntryVersionType.Directory : EntryVersionType.File),
            DisplayName = displayName,
            ContentLength = prop.GetContentLength,
            Forks = GetEntryForkInformation(prop).ToImmutableDictionary(EntryForkID (r) => r.ID)
        };
        return davEntry;
    }

    /// <summary>
    /// Each dead property element becomes a fork whose ID is its local name and namespace and whose
    /// data is its full outer XML.
    /// </summary>
    static IEnumerable<DavEntry.Fork> GetEntryForkInformation(DavProp davProp)
    {
        if (davProp.DeadProperties == null) yield break;
        foreach (var deadProperty in davProp.DeadProperties)
        {
            var id = new EntryForkID(deadProperty.LocalName, deadProperty.NamespaceURI);
            yield return new DavEntry.Fork { LiteralData = deadProperty.OuterXml, ID = id };
        }
    }

    /// <inheritdoc />
    public override IEnumerable<EntryForkInformation> GetForks(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Read,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        // Throws not-found when the entry is missing.
        var entry = GetDavEntry(path, transactionSource, identitySource);
        // Only files list a main data fork, with the reported content length; directories list
        // just their dead-property forks.
        if (!entry.Information.IsDirectory)
        {
            yield return new(EntryForkID.MainData, entry.ContentLength, false);
        }
        foreach (var (_, fork) in entry.Forks)
        {
            yield return fork.Information;
        }
    }

    /// <inheritdoc />
    protected override EntryStream OpenNonMainDataFork(
        AnyPath path, EntryForkID entryFork, DateTime? version, EntryAccess access, TransactionSource? transactionSource, IdentitySource? identitySource)
    {
        // Fork data comes from the properties already fetched with the entry, copied into a memory
        // stream; no further request is made.
        var entry = GetDavEntry(path, transactionSource, identitySource);
        if (!entry.Forks.TryGetValue(entryFork, out var fork)) throw new FileSystem9EntryNotFoundException("Fork not found", entry);
        return new EntryStream(new MemoryStream(fork.Data.ToArray()), entry, entry.Information.Version, fork.ID);
    }

    /// <inheritdoc />
    public override IEnumerable<EntryPath> GetChildren(AnyPath path, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var entryPath = GetEntryPath(path);
        // An entry already known to be a file has no children and needs no request.
        if (entryPath is DavEntry { Information: { } information } && !information.IsDirectory)
        {
            return Array.Empty<EntryPath>();
        }
        if (entryPath.Length < 2) throw Regular(new NotSupportedException());

        using var request = CreateRequest(entryPath.Uri, "PROPFIND");
        // Depth 1 returns the collection itself plus its immediate members.
        request.AddHeader("Depth", "1");
        using var response = InternalSendRequest(request);
        var exception = response.ToException(entryPath);
        if (exception != null) throw exception;
        var multiStatus = ParseMultiStatus(response, entryPath);
        // The result equal to entryPath, the collection itself, is dropped so only members remain.
        return multiStatus!.Responses.Select(r => GetDavEntry(entryPath, r)).Where(davEntry => davEntry != entryPath);
    }

    /// <inheritdoc />
    public override void Delete(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Write, bool recurse = false, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        // A single DELETE is sent in both cases; the non-recursive path first checks that a
        // directory is empty.
        if (recurse) DeleteRecurse(path);
        else DeleteNonEmpty(path, transactionSource, identitySource);
    }

    private void DeleteNonEmpty(AnyPath path, TransactionSource? transactionSource, IdentitySource? identitySource)
    {
        var entry = GetDavEntry(path, transactionSource, identitySource);
        // A directory that still has children is refused rather than removed together with its
        // members.
        if (entry.Information.IsDirectory && GetChildren(entry, transactionSource: transactionSource, identitySource: identitySource).Any()) throw new FileSystem9DirectoryNotEmptyException("Not empty", entry);
        DeleteRecurse(entry);
    }

    private void DeleteRecurse(AnyPath path)
    {
        var entryPath = GetEntryPath(path);
        // The plain entry URI is used, without the trailing slash of a collection.
        using var request = CreateRequest(entryPath.Uri, "DELETE");
        using var httpResponse = InternalSendRequest(request);
        CheckStatusCode(httpResponse, entryPath);
    }

    /// <inheritdoc />
    public void SetVersionAttributes(AnyPath path, DateTime? version = null, EntryVersionAttributes removeAttributes = EntryVersionAttributes.None, EntryVersionAttributes setAttributes = EntryVersionAttributes.None,
        DateTime? lastWriteTime = null, DateTime? creationTime = null, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
    }

    /// <inheritdoc />
    public EntryDisplayInformation? GetDisplayInformation(AnyPath path, int preferredIconSize = 16, IdentitySource? identitySource = null, IEnumerable<System.Globalization.CultureInfo>? cultureInfos = null)
    {
        var entryPath = GetEntryPath(path);
        var depth = entryPath.Length;
        var protocol = entryPath.Protocol;
        // The credential is looked up for this specific path, so the icon depends on whether that
        // host has a credential.
        var credential = _credentials?.GetCredential(entryPath);
        bool hasCredential = credential != null;
        // The WebDAV icon is returned only for a two-segment http or https path that has a
        // credential; every other case returns null.
        if (depth == 2)
        {
            if (protocol is "http" or "https")
            {
                if (hasCredential)
                {
                    return new EntryDisplayInformation("WebDAV", GetType().OpenSiblingResource("webdav.png").DisposeToBytes(), "image/png");
                }
            }
        }
        return null;
    }
}
