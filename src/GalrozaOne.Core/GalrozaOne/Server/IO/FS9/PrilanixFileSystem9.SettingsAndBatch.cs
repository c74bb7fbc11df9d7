using System.Collections.Immutable;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Http;
using GalrozaOne.IO;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Aspect;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Reflection;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.Time;
using GalrozaOne.Utility;

namespace GalrozaOne.Server.IO.FS9;

public partial class PrilanixFileSystem9 : FileSystem9<PrilanixEntry>, INetworkingFileSystem9, IProxyFileSystem9, ICredentialFileSystem9, IAuditFileSystem9, ITransactionFileSystem9, ICopyFileSystem9,
    IBatchFileSystem9
{
    private PrilanixEntry ResolveEntry(EntryPath path, TransactionSource? transactionSource, IdentitySource? identitySource)
    {
        // An already resolved entry is returned as is, with no lookup.
        if (path is PrilanixEntry prilanixEntry) return prilanixEntry;
        // Throws instead of returning null, so callers can rely on a non-null entry.
        return TryLoadEntry(path, transactionSource, identitySource) ?? throw new FileSystem9EntryNotFoundException("Entry not found", path);
    }

    /// <summary>
    /// Falls back in order: Last-Modified as ISO 8601, then Last-Modified as an HTTP date, then the
    /// Date header, then the current time. It never throws on a missing or malformed header, and
    /// the result is always UTC.
    /// </summary>
    private static DateTime GetResponseDate(HttpResponse response) => DateTimeUtility.TryParseIso(response["Last-Modified"])?.ToUniversalTime()
                                                                      ?? HttpDate.TryParse(response["Last-Modified"])?.ToUniversalTime()
                                                                      ?? HttpDate.TryParse(response["Date"])?.ToUniversalTime()
                                                                      ?? Time.Now.DateTimeUtc;

    public void SetProxy(ProxyConfiguration proxyConfiguration) => SetProxyConfigurationCore(proxyConfiguration);

    /// <summary>
    /// Only the retry and connect timeouts are kept; the read and write values are not used here.
    /// </summary>
    public void SetTimeout(TimeSpan? retryTimeout = null, TimeSpan? connectTimeout = null, TimeSpan? readTimeout = null, TimeSpan? writeTimeout = null) =>
        SetTimeoutsCore(retryTimeout, connectTimeout, readTimeout, writeTimeout);

    public void SetMtu(int mtu) => SetMtuCore(mtu);

    /// <summary>
    /// True when the credentials set gives a credential for the path.
    /// </summary>
    public bool DependsOnCredential(AnyPath path) => credentials?.GetCredential(GetEntryPath(path)) != null;

    public void SetCredentials(ICredentialsSet credentials) => 
        SetCredentialsCore(credentials);

    /// <summary>
    /// Returns null when the credentials set gives no credential for the path.
    /// </summary>
    public ICredential? GetNewCredential(AnyPath path) => credentials?.GetCredential(GetEntryPath(path));

    public override bool TryMove(AnyPath sourcePath, AnyPath targetPath, EntryMoveOptions options = EntryMoveOptions.None,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        // moves within one account's storage go through the storage operations API; others give false
        return MoveCore(sourcePath, targetPath, options, transactionSource.NonNull(), identitySource);
    }

    /// <summary>
    /// Gets the batch size.
    /// </summary>
    /// <value>The batch size.</value>
    public int BatchSize => 40;

    /// <summary>
    /// Tries to preload.
    /// </summary>
    /// <param name="paths">The paths.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    public ImmutableArray<EntryPath> TryPreload(IEnumerable<AnyPath> paths, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var scheme = EntryPath.Absolute(ServerDefinitions.Scheme);
        // The root, the scheme node itself and its direct children are dropped before loading.
        var files = paths.Select(p => ResolveEntry(GetEntryPath(p), transactionSource, identitySource)).Where(p => p.Length > 0)
            .Where(p => p != scheme && p.GetParent() != scheme)
            .ToArray();
        // the files are read by the batch API when they are resolved
        ResolveEntryPaths(files.Select(f => (AnyPath)f), transactionSource, identitySource);
        // The result is always empty, whatever was loaded.
        return ImmutableArray<EntryPath>.Empty;
    }

    private void ProcessKeyringsGroup(IGrouping<EntryPath, EntryPath> remote, Dictionary<AnyPath, EntryPath> results)
    {
        // Child paths are taken as positioned: segment 3 names the account, segment 4 the API
        // folder, and segments from 5 onward form the path sent to the server. For example, a path
        // of eight segments sends its last three.
        var filesToLoad = remote.Where(to => to[4] == "keyrings").Select(p => EntryPath.Relative(p.Skip(5))).ToArray();
        if (!filesToLoad.Any()) return;
        var (keyringsFolder, accountName, hostname) = SplitGroupKey(remote);
        // A client that does not expose the keyrings API leaves this group unloaded, and so does a
        // server that throws NotSupportedException. Its paths are then absent from the results.
        if (CreateClientForServer(hostname).AsService<IKeyringsOperationsPrilanixApi9>() is not { } api) return;
        try
        {
            // The response is disposed once its tar entries have been read into the results under
            // the group folder.
            using var response = api.GetFilesContent(filesToLoad, accountName);
            LoadTarEntries(response, keyringsFolder, results);
        }
        catch (NotSupportedException)
        {
        }
    }

    /// <summary>
    /// Does try load storage file content.
    /// </summary>
    /// <param name="remote">The remote.</param>
    /// <param name="results">The results.</param>
    private void ProcessStorageGroup(IGrouping<EntryPath, EntryPath> remote, Dictionary<AnyPath, EntryPath> results)
    {
        // Same segment layout as the keyrings group, selecting the "storage" folder instead.
        var filesToLoad = remote.Where(to => to[4] == "storage").Select(p => EntryPath.Relative(p.Skip(5))).ToArray();
        if (!filesToLoad.Any()) return;
        var (storageFolder, accountName, hostname) = SplitGroupKey(remote);
        // A client without the storage API is skipped silently, as is a NotSupportedException from
        // the call.
        if (CreateClientForServer(hostname).AsService<IStorageOperationsPrilanixApi9>() is not { } api) return;
        try
        {
            using var response = api.GetFilesContent(filesToLoad, accountName);
            LoadTarEntries(response, storageFolder, results);
        }
        catch (NotSupportedException)
        {
        }
    }

    /// <summary>
    /// The host comes from the first child of the group, so every path in a group is expected to
    /// share the same host.
    /// </summary>
    private static (EntryPath Folder, AccountName AccountName, string Hostname)
        SplitGroupKey(IGrouping<EntryPath, EntryPath> remote) =>
        (remote.Key, AccountName.FromLocalFullName(remote.Key[3]), remote.First().FullHost);

    /// <summary>
    /// The client is limited to this one server, so a request goes only to the host the group
    /// belongs to.
    /// </summary>
    private PrilanixApi9Client CreateClientForServer(string serverAddress) => GetApi9Client().WithServers(ServerNode.FromServerName(serverAddress).ToSingleton());

    private OperationsPrilanixApi? CreateOperations(string serverAddress, string apiFolder)
    {
        var client = CreateClientForServer(serverAddress);
        // An API folder other than "storage" or "keyrings" yields null.
        return apiFolder switch
        {
            "storage" => OperationsPrilanixApi.Create(client.AsService<IStorageOperationsPrilanixApi9>()),
            "keyrings" => OperationsPrilanixApi.Create(client.AsService<IKeyringsOperationsPrilanixApi9>()),
            _ => null
        };
    }

    /// <summary>
    /// Tries to write a file.
    /// </summary>
    /// <param name="files">The file with their content.</param>
    /// <param name="access">The access right that should be used for read check.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    public bool TryWrite(IEnumerable<(AnyPath path, byte[] content)> files, EntryAccess access = EntryAccess.Write, TransactionSource? transactionSource = null, IdentitySource? identitySource = null) =>
        false;

    /// <summary>
    /// Tries to delete an enumeration of files.
    /// </summary>
    /// <param name="paths">The paths.</param>
    /// <param name="access">The access right that should be used for read check.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    public bool TryDelete(IEnumerable<AnyPath> paths, EntryAccess access = EntryAccess.Write, TransactionSource? transactionSource = null, IdentitySource? identitySource = null) =>
        false;

    /// <summary>
    /// Tries to load children in many folders.
    /// </summary>
    /// <param name="directories">The folders to search in.</param>
    /// <param name="recursionDepth">The recursion depth.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns>Groups of child entries.</returns>
    public IEnumerable<IGrouping<EntryPath, EntryPath>> TryLoadDirectoriesChildren(IEnumerable<EntryPath> directories, int recursionDepth, TransactionSource? transactionSource = null,
        IdentitySource? identitySource = null) =>
        Enumerable.Empty<IGrouping<EntryPath, EntryPath>>();
}
