/*
 * Presents Outlook mailboxes as a file system: a path of length 2 lists users, index 2 of a longer
 * path is the user ID (mailbox), and deeper segments are mail folders and messages. Listings are
 * resolved by walking up to the parent and reading its listing, which is kept in a per-context
 * entry cache that mutating calls invalidate. A message is read as two forks, the decoded MIME
 * content and a JSON form, kept in a message cache and loadable in batches. A new message is
 * gathered in fork streams and written out when its last open stream is disposed. Every
 * message-service call is throttled per mailbox.
 */
using GalrozaOne.Azure.Http;
using GalrozaOne.Azure.Models;
using GalrozaOne.Azure.Services;
using GalrozaOne.Cache;
using GalrozaOne.Context;
using GalrozaOne.IO;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.IO.Limit;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Security.Cryptography;
using GalrozaOne.Threading;
using GalrozaOne.Utility;
using GalrozaOne.Values;
using InternetMessage.Message;
using InternetMessage.Reader;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using GalrozaOne.Http;
using GalrozaOne.IO.FS9.Aspect;
using GalrozaOne.Time;
using InternetMessage.Mime;
using Timeout = System.Threading.Timeout;

namespace GalrozaOne.Azure.IO.FS9;

/// <summary>
/// A FS9 interface to Microsoft Outlook
/// </summary>
[FileSystem9ExceptionWrapper]
public partial class OutlookFileSystem9 : AzureFileSystem9<OutlookEntry>,
    ICopyFileSystem9, IBatchFileSystem9, IDriveFileSystem9, ICacheFileSystem9
{
    /// <summary>
    /// Identifier of the second fork of every message, which holds the message serialized as JSON
    /// next to the MIME main data.
    /// </summary>
    private static readonly EntryForkID JsonEntryFork = new EntryForkID("json");
    /// <summary>
    /// Key under which the cache context string is stored in the fiber context; CurrentContextCache
    /// reads it to choose a ForkCache.
    /// </summary>
    private readonly string contextKey;
    /// <summary>
    /// One ForkCache per context string, so listings seen under one impersonation context are not
    /// served under another.
    /// </summary>
    private readonly ICache<string, ForkCache> contextCache;
    /// <summary>
    /// Loaded fork sets by message entry, filled by the batch loader; message loads that fail are
    /// not stored.
    /// </summary>
    private readonly ICache<OutlookEntry, EntryStreamSet> messageCache;
    /// <summary>
    /// Throttle limits by component name, built once per component by Throttle.
    /// </summary>
    private readonly ICache<string, IReadOnlyList<ILimit>> limitCache;
    /// <summary>
    /// Message services by service key, created on first use with a client for that key.
    /// </summary>
    private readonly ICache<ServiceKey, MessageGraphService> services;
    /// <summary>
    /// When set, MessageService returns this for every key instead of building one.
    /// </summary>
    private readonly IMessageService? injectedMessageService;

    private readonly IEnumerable<string> mailProtocols = new[] { "outlook" };
    /// <summary>
    /// Empty listing returned when a message, rather than a folder, is listed.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, OutlookEntry?> NullDirectory = new Dictionary<string, OutlookEntry?>
    {
    };

    /// <summary>
    /// Context-related caches (used when impersonation is being used)
    /// </summary>
    /// <returns>Context cache</returns>
    private ForkCache CurrentContextCache()
    {
        // When no context was set, or the value is not a string, every caller shares the "-"
        // bucket.
        var contextKeyString = (FiberContext.Current[contextKey] as string) ?? "-";
        // The ForkCache for a context is created on first request and reused afterwards.
        return contextCache.Get(contextKeyString, _ => new());
    }

    private ICache<EntryPath, IReadOnlyDictionary<string, OutlookEntry?>?> CurrentEntryCache() => CurrentContextCache().entryCache;

    /// <summary>
    /// Removes the element from the folder and its parent from the cache.
    /// </summary>
    /// <param name="outlookEntry">The outlook entry.</param>
    private void RemoveFromCache(EntryPath outlookEntry)
    {
        // The parent listing is dropped too, because it holds this entry by name and would
        // otherwise keep showing it after a delete or move.
        CurrentEntryCache().Remove(outlookEntry);
        CurrentEntryCache().Remove(outlookEntry.GetParent());
    }

    /// <summary>
    /// Gets the loaded message (from online or from cache)
    /// </summary>
    /// <param name="outlookEntry">The outlook entry.</param>
    /// <returns>Message</returns>
    private EntryStreamSet LoadCachedMessage(OutlookEntry outlookEntry)
    {
        // Tries the batch path first with a single-entry group; on a hit the cached fork set is
        // returned without a request.
        var forks = LoadCachedMessages(outlookEntry.ToSingleton(), true);
        if (forks.TryGetValue(outlookEntry, out var cachedMessage))
            return cachedMessage;
        // On a miss the message is loaded directly with the entry's own client instead of a
        // batching client.
        var httpClient = GetClient((ServiceKey)outlookEntry);
        var (jsonMessageTask, mimeMessageStreamTask) = LoadMessage(outlookEntry, httpClient);
        // Both results are awaited synchronously, so this call blocks until the MIME and JSON
        // downloads have both finished, and rethrows if either fails.
        var mimeMessageStream = mimeMessageStreamTask.Result;
        var jsonMessage = jsonMessageTask.Result;
        cachedMessage = ToEntry(mimeMessageStream, jsonMessage);
        forks[outlookEntry] = cachedMessage;
        return cachedMessage;
    }

    /// <summary>
    /// Gets the loaded message (from online or from cache)
    /// </summary>
    /// <param name="outlookEntries">The outlook entries.</param>
    /// <param name="addToCache">If message is added to cache</param>
    /// <returns>Messages</returns>
    private IDictionary<OutlookEntry, EntryStreamSet> LoadCachedMessages(IEnumerable<OutlookEntry> outlookEntries, bool addToCache)
        => outlookEntries
            .GroupBy(delegate (OutlookEntry outlookEntry)
            {
                // Entries are grouped by host and user ID, so each group can be loaded with one
                // service and one batch.
                var userName = outlookEntry.Host;
                var folderName = UserID(outlookEntry);
                return (userName, folderName);
            })
            .SelectMany(group => LoadCachedMessages(group, group.Key.folderName, addToCache))
            .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

    /// <summary>
    /// Prepares the loading of messages in a batch.
    /// </summary>
    /// <param name="outlookEntries">The outlook entries.</param>
    /// <param name="cachedMessages">The loaded forks, by entry.</param>
    /// <returns>The batching client, the client and the jobs completing the load</returns>
    private (BatchingHttpClient?, AzureHttpClient?, List<Action>) PrepareMessageLoads(
        IEnumerable<OutlookEntry> outlookEntries, Dictionary<OutlookEntry, EntryStreamSet> cachedMessages)
    {
        // The two clients stay null unless some entry actually needs a download, so a fully cached
        // request sends nothing.
        BatchingHttpClient? batchingHttpClient = null;
        AzureHttpClient? httpClient = null;
        var completeJobs = new List<Action>();
        // Shared slot for the ref argument of TryGet; it is overwritten on every hit before it is
        // read.
        EntryStreamSet? cachedMessage = default;

        // check if we already have all that, or we need some others (loaded)
        foreach (var outlookEntry in outlookEntries)
        {
            // Directories have no content, so each gets an empty fork set with no request.
            if (outlookEntry.IsDirectory)
            {
                cachedMessages[outlookEntry] = new([]);
                continue;
            }

            // Already-loaded messages are served from messageCache and need no job.
            if (messageCache.TryGet(outlookEntry, ref cachedMessage))
            {
                cachedMessages[outlookEntry] = cachedMessage!;
                continue;
            }

            // One batching client collects every load in this call, so uncached messages share a
            // single batch.
            batchingHttpClient ??= new BatchingHttpClient();
            // The plain client comes from the first uncached entry; callers are expected to pass
            // entries of one service, as the grouping above ensures.
            httpClient ??= GetClient((ServiceKey)outlookEntry);
            // The loads are queued on the batching client here; their results are read only later,
            // inside the completion jobs.
            var (jsonMessageTask, mimeMessageStreamTask) = LoadMessage(outlookEntry, batchingHttpClient);
            // Each job blocks on its two task results; a load that throws leaves the entry absent
            // from both cachedMessages and messageCache, and the caller sees only the missing key.
            completeJobs.Add(() =>
                {
                    try
                    {
                        var loadedMessage = ToEntry(mimeMessageStreamTask.Result, jsonMessageTask.Result);
                        cachedMessages[outlookEntry] = loadedMessage;
                        messageCache.Set(outlookEntry, loadedMessage);
                    }
                    catch
                    {
                        // if message couldn’t be retrieved, we just don’t save it
                    }
                });
        }

        // Both clients are null and the job list is empty when every entry was a directory or a
        // cache hit.
        return (batchingHttpClient, httpClient, completeJobs);
    }

    /// <summary>
    /// Builds the two forks of a message: main data is the decoded MIME stream and the JSON fork is
    /// the serialized message.
    /// </summary>
    private static EntryStreamSet ToEntry(Stream decodedContent, Message message)
    {
        EntryStreamSet forks = new(
        [
            new(EntryForkID.MainData, decodedContent),
            new(JsonEntryForkID, message.ToStream())
        ]);
        return forks;
    }

    /// <summary>
    /// Starts the JSON and MIME requests through the same client and returns both tasks unawaited;
    /// the method is virtual, so a derived class can replace the source.
    /// </summary>
    protected virtual (Task<Message>, Task<Stream>) LoadMessage(OutlookEntry outlookEntry, IAsyncHttpClient httpClient)
    {
        var messageService = MessageService((ServiceKey)outlookEntry);
        return (
            messageService.GetJsonMessage(outlookEntry, httpClient),
            messageService.GetMimeMessage(outlookEntry, httpClient)
        );
    }

    /// <summary>
    /// Only the listing cached under this exact path in the current context is dropped; parent
    /// listings and messageCache are left as they are.
    /// </summary>
    [SuppressMessage("Critical Bug", "S2934:Property \'Length\' should be checked instead of an \'is null\'", Justification = "Weird code")]
    void ICacheFileSystem9.RefreshCache(AnyPath path)
    {
        var entryPath = TryParse(path);
        CurrentEntryCache().Remove(entryPath);
    }

    /// <summary>
    /// Stores the context under contextKey for the current fiber; a null value makes later lookups
    /// fall back to the shared "-" cache.
    /// </summary>
    void ICacheFileSystem9.SetCacheContext(string? context) => Fiber.Current.Context[contextKey] = context;

    public static EntryForkID JsonEntryForkID => JsonEntryFork;

    /// <summary>
    /// Paths of the same mailbox get the same batch ID; paths shorter than three segments all get
    /// the empty string.
    /// </summary>
    string? IBatchFileSystem9.GetBatchID(AnyPath path)
    {
        var entryPath = GetEntryPath(path);
        var userId = UserID(entryPath);
        return userId;
    }

    /// <summary>
    /// Gets the message service related to given path
    /// </summary>
    /// <param name="serviceKey">The service key.</param>
    /// <returns>Message service</returns>
    private IMessageService MessageService(ServiceKey serviceKey) =>
        injectedMessageService
        ?? services.Get(serviceKey, k => new(GetClient(k)));

    /// <summary>
    /// Runs action under the limits for component; the callers in this file pass the mailbox as
    /// component, so each mailbox is throttled on its own.
    /// </summary>
    private TResult Throttle<TService, TResult>(TService service, string component, Func<TService, TResult> action, long requestsCount, long uploadSize)
    {
        // The limit list is computed once per component and reused, so counters build up across
        // calls to the same mailbox.
        var throttles = limitCache.Get(component, ComputeThrottles);
        // For example, a call with requestsCount 4 and uploadSize 2 MiB uses 4 of the 10,000
        // requests and 2 MiB of the 150 MiB upload budget for that mailbox.
        return throttles.Process(() => action(service), requestsCount, 1, uploadSize);

        // Three limits apply together: 10,000 requests per 10 minutes, 4 concurrent calls, and 150
        // MiB uploaded per 5 minutes.
        static IReadOnlyList<ILimit> ComputeThrottles(string component) =>
        new ILimit[]
        {
            // 10,000 requests in 10 min
            new SimpleQuantityLimit(10_000, 10.Minutes(), component, "requests"),
            // 4 at the same time
            new ConcurrencyLimit(4, component),
            // 150M in 5 min: upload
            new SimpleQuantityLimit(150.MiB(), 5.Minutes(), component, "upload"),
        }.ToImmutableArray();
    }

    /// <summary>
    /// Withes the message service.
    /// </summary>
    /// <param name="serviceKey">The service key.</param>
    /// <param name="mailbox">The mailbox.</param>
    /// <param name="action">The action.</param>
    /// <param name="requestsCount">The requests count for throttling.</param>
    /// <param name="uploadSize">Size of the upload.</param>
    protected void WithMessageService(ServiceKey serviceKey, string mailbox, Action<IMessageService> action, int requestsCount = 1, long uploadSize = 0)
        => Throttle(MessageService(serviceKey), mailbox, messageService =>
            {
                // The zero only satisfies the Func signature that Throttle needs; it is discarded.
                action(messageService);
                return 0;
            }, requestsCount, uploadSize);

    /// <summary>
    /// Withes the message service.
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <param name="action">The action.</param>
    /// <param name="requestsCount">The requests count for throttling.</param>
    /// <param name="uploadSize">Size of the upload.</param>
    private void WithMessageService(EntryPath entryPath, Action<IMessageService> action, int requestsCount,
        long uploadSize)
    {
        // The service is chosen from the path and the throttling bucket is its mailbox, or "" for
        // paths shorter than three segments.
        var serviceKey = new ServiceKey(entryPath);
        var mailbox = UserID(entryPath);
        WithMessageService(serviceKey, mailbox, action, requestsCount, uploadSize);
    }

    #region IFileSystem9 Members

    /// <summary>
    /// Gets the supported protocols.
    /// </summary>
    /// <value>
    /// The supported protocols.
    /// </value>
    public override IEnumerable<string> SupportedProtocols => mailProtocols;

    /// <summary>
    /// Tries to parse a specific entry.
    /// This is used to avoid being systematically ultra-thorough in scripts and such.
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns>
    /// If available the more precise parsed path
    /// </returns>
    protected override EntryPath? TryPrefetchEntry(EntryPath entryPath, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        // Transaction and identity are ignored; the lookup may list the parent folder, which goes
        // through the entry cache.
        return TryParseEntryIfPossible(entryPath);
    }

    /// <summary>
    /// Tries to parse an entry.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>The message according to the entry path</returns>
    /// <exception cref="FileSystem9EntryNotFoundException">Entry not found</exception>
    private OutlookEntry TryParseEntry(AnyPath path)
    {
        // Unlike TryParseEntryIfPossible, a path that cannot be resolved raises not-found instead
        // of returning null.
        var entry = TryParseEntryIfPossible(path);
        if (entry is null)
            throw new FileSystem9EntryNotFoundException("Entry not found", TryParse(path));
        return entry;
    }

    /// <summary>
    /// Tries to parse an entry.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>The message according to the entry path or null if not found.</returns>
    private OutlookEntry? TryParseEntryIfPossible(AnyPath path)
    {
        // Returns null for a path that does not parse, and also for a path of length 2 or less,
        // because the root and the user list are not OutlookEntry objects.
        var entryPath = TryParse(path);
        if (entryPath is null)
            return null; // possibly bad path

        // An entry that is already an OutlookEntry (from an earlier listing) is returned without a
        // lookup.
        var entry = entryPath as OutlookEntry;
        // already parsed (it can be dir or message)
        if (entry != null)
            return entry;

        if (entryPath.Length <= 2)
            return null;

        // For example, a path of length 4 is found by name in the cached listing of its length-3
        // parent; that listing may itself need its own parent resolved, down to the user list at
        // length 2.
        return FindParentDirectoryIfPossible(entryPath);
    }

    private OutlookEntry? FindParentDirectoryIfPossible(EntryPath? entryPath)
    {
        if (entryPath is null)
            return null;
        var path = entryPath.GetParent();
        // throwIfNotFound is false, so a missing parent gives null instead of an exception.
        var entries = FindEntries(path, false, EntryAccess.Read);
        if (entries == null)
            return null;
        // A name that is missing from the parent listing leaves foundEntry null, and null is
        // returned.
        entries.TryGetValue(entryPath.Name, out var foundEntry);
        return foundEntry;
    }

    /// <summary>
    /// Find the entries in the given path.
    /// </summary>
    /// <param name="path">The path to list.</param>
    /// <param name="throwIfNotFound">Throw exception if entry list not found.</param>
    /// <param name="access">The entry access desired.</param>
    /// <returns>A list of entries</returns>
    private IReadOnlyDictionary<string, OutlookEntry?>? FindEntries(
        EntryPath path, bool throwIfNotFound, EntryAccess access)
    {
        // FindEntries and TryParseEntryIfPossible call each other, so resolving a deep path walks
        // up one segment per level until it reaches the length-2 user list.
        switch (path.Length)
        {
            // take care of top directories
            case < 2:
                // Paths shorter than two segments have no listing here.
                throw Regular(new NotSupportedException());
            case 2:
                // The user list is not kept in the entry cache, so the user service is queried on
                // every listing at this level.
                return ListUsers(path);
            default:
                // For deeper paths the path is first resolved to an OutlookEntry, and that entry
                // is then listed.
                return ListEntries(TryParseEntryIfPossible(path), throwIfNotFound, path, access);
        }
    }

    /// <summary>
    /// List the entries in a given path.
    /// </summary>
    /// <param name="entry">The entry that contains the path. Possibly a message or a folder.</param>
    /// <param name="throwIfNotFound">Throw exception if entry list not found.</param>
    /// <param name="path">Path to use as EntryPath reference.</param>
    /// <param name="access">The entry access desired.</param>
    /// <returns>A list of entries</returns>
    private IReadOnlyDictionary<string, OutlookEntry?>? ListEntries(
        OutlookEntry? entry, bool throwIfNotFound, EntryPath path, EntryAccess access) =>
        entry switch
        {
            null when throwIfNotFound => throw new FileSystem9EntryNotFoundException("Mail folder/user was not found", path),
            null => null,
            { IsDirectory: false } => NullDirectory,
            _ => CurrentEntryCache().Get(entry, directory => ReadEntries((OutlookEntry)directory, access)
                .ToSafeImmutableDictionary(outlookEntry => outlookEntry.Name)),
        }
        ;

    /// <summary>
    /// Lists the users (mailboxes) below the given path.
    /// </summary>
    /// <param name="parentPath">The parent path.</param>
    /// <returns>User entries</returns>
    private IReadOnlyDictionary<string, OutlookEntry?> ListUsers(EntryPath parentPath)
    {
        // User entries are built with the minimum UTC time and no further metadata; they only
        // carry a name under the parent path.
        var users = UserService((ServiceKey)parentPath).GetUsers();
        return users
            .Select(user => new OutlookEntry(parentPath, user.EntryName, DateTimeUtility.UtcMinValue, null, null, null))
            .ToSafeImmutableDictionary(outlookEntry => outlookEntry.Name);
    }

    /// <summary>
    /// Reads entries in a directory.
    /// </summary>
    /// <param name="outlookEntry">The outlook entry.</param>
    /// <param name="access">The entry access desired.</param>
    /// <returns>Entries</returns>
    private IEnumerable<OutlookEntry> ReadEntries(OutlookEntry outlookEntry, EntryAccess access)
    {
        // Folders are listed before messages, so when a folder and a message share a name,
        // DistinctBy keeps the folder; this also keeps the names unique for the dictionary built
        // by the caller.
        var entries = ReadDirectories(outlookEntry)
            .Concat(ReadMessages(outlookEntry, access));
        return entries.DistinctBy(entry => entry.Name);
    }

    /// <summary>
    /// Being an iterator, the path is parsed only on the first enumeration, so a not-found
    /// exception appears then rather than at the call.
    /// </summary>
    [SuppressMessage("ReSharper", "AccessToDisposedClosure")]
    [SuppressMessage("ReSharper", "AccessToModifiedClosure")]
    public override IEnumerable<EntryForkInformation> GetForks(AnyPath path, DateTime? version = null,
        EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var entryPath = TryParseEntry(path);
        // Directories have no forks; every message reports exactly two, main data and JSON, with
        // no size given.
        if (entryPath.IsDirectory)
            yield break;
        yield return new EntryForkInformation(EntryForkID.MainData, null);
        yield return new EntryForkInformation(JsonEntryForkID, null);
    }

    /// <summary>
    /// Version and transaction are ignored; a delete always targets the current entry.
    /// </summary>
    public override void Delete(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Write, bool recurse = false,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null) =>
        DeleteMessageOrDirectory(path, access, recurse);

    /// <summary>
    /// Delete a message or a directory.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="access">The enty access.</param>
    /// <param name="recurse">Recurse directories.</param>
    [SuppressMessage("ReSharper", "AccessToDisposedClosure")]
    [SuppressMessage("ReSharper", "AccessToModifiedClosure")]
    private void DeleteMessageOrDirectory(AnyPath path, EntryAccess access, bool recurse)
    {
        var outlookEntry = TryParseEntry(path);
        if (outlookEntry.IsDirectory)
        {
            // A non-recursive delete lists the folder (through the cache) and refuses it if
            // anything is inside; a recursive delete passes the whole folder to the service.
            if (!recurse && GetChildren(outlookEntry).Any())
                throw new FileSystem9DirectoryNotEmptyException("Can’t delete directory", outlookEntry);
            WithMessageService(outlookEntry, service => service.DeleteMailFolder(outlookEntry), 1, 0);
        }
        else
        {
            WithMessageService(outlookEntry, service =>
            {
                service.DeleteMessage(outlookEntry);
            }, 1, 0);
        }

        // Runs only when the service call returned without throwing; it drops the entry's listing
        // and its parent's listing.
        RemoveFromCache(outlookEntry);
    }

    /// <summary>
    /// No literal form is accepted: parsing a plain string always yields null here.
    /// </summary>
    protected override EntryPath? TryParsePath(string literal)
    {
        return null;
    }

    public override IEnumerable<EntryPath> GetChildren(AnyPath path,
        EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var entryPath = TryParse(path);
        // With throwIfNotFound true, an unresolvable folder raises not-found, and a path shorter
        // than two segments raises NotSupportedException.
        return FindEntries(entryPath!, true, access)!.Values!;
    }

    public override EntryStream Create(AnyPath path,
        DateTime? version = null, EntryAccess access = EntryAccess.Write, FileAttributes attributes = FileAttributes.None,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null, ulong? length = null, EntryVersionInformation? previousVersion = null)
    {
        var entryPath = TryParse(path);
        // A directory request creates (or finds) the folder at once and returns an empty stream
        // bound to it.
        if (attributes.HasAny(FileAttributes.Directory))
        {
            var directory = FindOrCreateDirectory(entryPath!, access.HasAny(EntryAccess.Create));
            return new(Stream.Null, directory, directory.Version);
        }
        var fork = EntryForkID.MainData;
        // A file gets a fresh ForkedEntryPath that gathers its forks in memory until the last
        // stream is closed.
        var entry = new ForkedEntryPath(entryPath!);
        // With no version given, the creation time is the current UTC time.
        var creationTime = version ?? Time.Now.DateTimeUtc;
        return OpenFork(fork, entry, creationTime);
    }

    public override EntryStream CreateFork(EntryStream entryStream, EntryForkID entryFork, EntryAccess access = EntryAccess.Write, TransactionSource? transactionSource = null,
        IdentitySource? identitySource = null, ulong? length = null, EntryVersionInformation? previousVersion = null) =>
        CreateNonMainDataFork(entryStream, entryFork, access, transactionSource, identitySource, length, previousVersion);

    protected override EntryStream CreateNonMainDataFork(EntryStream entryStream, EntryForkID entryFork, EntryAccess access, TransactionSource? transactionSource,
        IdentitySource? identitySource, ulong? length, EntryVersionInformation? previousVersion)
    {
        // The stream must come from Create or CreateFork on this file system, because the cast to
        // ForkedEntryPath throws otherwise; reusing that object makes every fork of one message
        // share a single open count.
        var forked = (ForkedEntryPath)entryStream.EntryPath;
        return OpenFork(entryFork, forked, entryStream.Version);
    }

    /// <summary>
    /// Openses the stream of entry.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="version">The version.</param>
    /// <param name="access">The access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns>Open stream</returns>
    /// <exception cref="FileSystem9EntryNotFoundException">Can’t find fork {entryFork.Name}</exception>
    public override EntryStream Open(AnyPath path,
        DateTime? version = null, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null) =>
        OpenNonMainDataFork(path, EntryForkID.MainData, version, access, transactionSource, identitySource);

    protected override EntryStream OpenNonMainDataFork(AnyPath path, EntryForkID entryFork, DateTime? version, EntryAccess access,
        TransactionSource? transactionSource, IdentitySource? identitySource)
    {
        var entry = TryParseEntry(path);
        // The whole message, both forks, is loaded or taken from cache even when only one fork is
        // asked for.
        var forks = LoadCachedMessage(entry);
        var messageStream = forks.GetStream(entryFork);
        // A fork ID other than main data or JSON finds no stream and raises not-found.
        if (messageStream == null)
            throw new FileSystem9EntryNotFoundException("Can’t find fork " + entryFork.Name, entry);
        return new(StreamRetainer.Retain(messageStream), entry, entry.Version);
    }

    private EntryStream OpenFork(EntryForkID fork, ForkedEntryPath forked, DateTime creationTime)
    {
        // Opening the same fork twice reuses its stream instead of creating a second one.
        var messageStream = forked.forks.GetStream(fork) ?? forked.forks.CreateStream(fork);
        // Every opened stream adds one to the count, so the message is written only after all its
        // fork streams are closed.
        Interlocked.Increment(ref forked.openCount);
        var stream = new EventStream(StreamRetainer.Retain(messageStream));
        stream.Disposed += (_, _) =>
        {
            // For example, Create opens main data (count 1) and CreateFork adds JSON (count 2);
            // closing main data brings it to 1, and closing JSON to 0, which triggers the write.
            if (Interlocked.Decrement(ref forked.openCount) == 0)
            {
                // The using disposes the forks even when the write throws; in that case the cache
                // removal below is skipped.
                using (forked)
                    WriteCachedMessage(forked);
                // Drops the listings of the new message and of its folder so the next listing
                // shows it.
                RemoveFromCache(forked);
            }
        };
        return new EntryStream(stream, forked, creationTime, fork);
    }

    private void WriteAttachments(OutlookEntry outlookEntry, Message message, ForkedEntryPath forkedEntry)
    {
        // Without a main data fork there is nothing to split into attachments; when present, the
        // stream is disposed at the end of the method.
        using var data = forkedEntry.forks.GetStream(EntryForkID.MainData);
        if (data == null)
            return;
        // The fork was last written, so its position is at the end; it is rewound before parsing.
        data.SeekToBegin();
        using var messageTextReader = new StreamReader(data);
        var messageReader = new InternetMessageReader(messageTextReader, InternetMessageFactory.Full);
        var body = messageReader.ReadBody();
        // Parts are materialized first, then each one is read in turn.
        foreach (var part in body.ReadParts().ToArray())
        {
            var partHeaders = part.ReadAllHeaders();
            // Parts missing either a Content-Disposition or a Content-Type header are skipped and
            // never uploaded.
            if (!partHeaders.TryGetValue("content-disposition", out var contentDispositionHeader) ||
                !partHeaders.TryGetValue("content-type", out var contentTypeHeader))
                continue;
            var httpDispositionHeader = contentDispositionHeader[0].To<InternetMessageHttpHeaderField>();
            // The filename parameter is optional, so filename may be null.
            var filename = httpDispositionHeader.Tokens.Get("filename")?.SingleOrDefault()?.Text;
            var contentType = contentTypeHeader.First().To<InternetMessageHttpHeaderField>().Tokens.SingleValue().Text!;
            using var decodedContent = part.ReadBody().ReadDecodedBody();
            // The modification-date parameter is optional; when it is missing, date is whatever
            // HttpDate.TryParse gives for no text.
            var dateText = httpDispositionHeader.Tokens.Get("modification-date")?.SingleOrDefault()?.Text;
            var date = HttpDate.TryParse(dateText);
            WriteAttachment(outlookEntry, message, filename, decodedContent, contentType, date);
        }
    }

    private void WriteAttachment(OutlookEntry outlookEntry, Message message, string? filename,
        Stream content, string contentType, DateTime? date)
    {
        // An attachment without a filename gets a random 32-character hexadecimal name and is
        // marked inline.
        var attachment = new Attachment
        {
            DataType = "#microsoft.graph.fileAttachment",
            Name = filename ?? Guid.NewGuid().ToString("N"),
            IsInline = filename == null,
            ContentType = contentType,
            LastModified = date
        };
        // Content up to 3 MiB is sent in one request; for example, a 5 MiB part goes through the
        // chunked upload.
        if (content.Length <= 3.MiB())
            WriteAttachment(outlookEntry, message, attachment, content);
        else // Upload big files using chunks
            WriteChunkedAttachment(outlookEntry, message, attachment, content);
    }

    private TResult WithEntry<TResult>(EntryPath path, Func<OutlookEntry, TResult> action)
    {
        // When the folder does not exist it is created, so a move or copy into a missing folder
        // creates that folder first.
        var outlookEntry = TryParseEntryIfPossible(path);
        if (outlookEntry == null)
            outlookEntry = FindOrCreateDirectory(path, true);
        return action(outlookEntry);
    }

    private void WithEntry(EntryPath path, Action<OutlookEntry> action)
        => WithEntry(path, outlookEntry =>
        {
            // The zero only adapts the Action to the Func overload; it is discarded.
            action(outlookEntry);
            return 0;
        });

    private EntryDisplayInformation? GetDisplayInformation(EntryPath entryPath)
    {
        var outlookEntry = TryParseEntryIfPossible(entryPath);
        if (outlookEntry == null)
            return null;

        // Messages show the subject parsed from their entry name.
        if (!outlookEntry.IsDirectory)
            return new(new OutlookEntryName(outlookEntry.Name).Subject, null, null);

        // Only length-3 folders (mailbox roots) get the account icon; deeper folders return null
        // display information.
        return outlookEntry.Length == 3
            ? new EntryDisplayInformation(outlookEntry.Name, GetPngIcon("folder-account-outline"), "image/png")
            : null;
    }

    private IEnumerable<EntryPath> FindDrivesBelow(EntryPath entryPath, TransactionSource? transactionSource, IdentitySource? identitySource)
    {
        // Above mailbox level the search goes down through each child, for example from the
        // length-2 user list into every mailbox.
        if (entryPath.Length < 3)
            return GetChildren(entryPath, EntryAccess.Read, transactionSource, identitySource)
                .SelectMany(childPath => FindDrivesBelow(childPath, transactionSource, identitySource));
        if (entryPath.Length == 3)
        {
            var outlookEntry = TryParseEntryIfPossible(entryPath);
            // A mailbox counts as a drive only when its attributes have both ReparsePoint and
            // Directory set.
            if (outlookEntry != null && outlookEntry.Attributes.HasAll(FileAttributes.ReparsePoint | FileAttributes.Directory))
                return [entryPath];
        }
        // Paths deeper than a mailbox never yield drives.
        return Array.Empty<EntryPath>();
    }

    private EntryPath? GetOwnerDrive(EntryPath entryPath)
    {
        // The owner drive is the first three segments, the mailbox that holds the path; shorter
        // paths have none.
        if (entryPath.Length < 3)
            return null;
        // "owner" is the user ID
        return entryPath[..3];
    }

    public override ImmutableArray<EntryVersionInformation>? GetVersions(AnyPath path,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var entryPath = TryParse(path);
        // The root and the user list have no versions and report an empty list.
        if (entryPath!.Length <= 2)
            return ImmutableArray<EntryVersionInformation>.Empty;
        var outlookEntry = TryParseEntryIfPossible(path);
        // An unresolvable path returns null, not an empty list.
        if (outlookEntry == null)
            return default;
        // no versioning on directories
        if (outlookEntry.IsDirectory)
            return ImmutableArray<EntryVersionInformation>.Empty;
        var attributes = outlookEntry.Attributes;
        // A message has exactly one version, its current one, with its size used for both size
        // fields.
        return ImmutableCollectionsMarshal.AsImmutableArray(new[]
        {
            new EntryVersionInformation(outlookEntry.Version, new EntrySize(outlookEntry.Size, outlookEntry.Size, null), null, null, attributes)
        });
    }

    /// <summary>
    /// The path is assumed to parse; a null would only fail later inside FindDrivesBelow.
    /// </summary>
    public IEnumerable<EntryPath> GetDrivesBelow(AnyPath referencePath, TransactionSource? transactionSource = null, IdentitySource? identitySource = null) =>
        FindDrivesBelow(TryParse(referencePath)!, transactionSource, identitySource);

    /// <summary>
    /// No volumes are reported.
    /// </summary>
    public IEnumerable<DriveInformation> GetVolumes(TransactionSource? transactionSource = null, IdentitySource? identitySource = null) =>
        Array.Empty<DriveInformation>();

    /// <summary>
    /// The path is assumed to parse; the owner is cut from its first three segments.
    /// </summary>
    public EntryPath? GetOwnerDrive(AnyPath referencePath, TransactionSource? transactionSource = null, IdentitySource? identitySource = null) => GetOwnerDrive(TryParse(referencePath)!);

    public DriveInformation? GetDriveInformation(AnyPath anyPath, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var outlookEntry = TryParseEntry(anyPath);
        // Only entries marked both ReparsePoint and Directory are drives; any other entry gives
        // null.
        return outlookEntry.Attributes.HasAll(FileAttributes.ReparsePoint | FileAttributes.Directory)
            ? new(name: outlookEntry.Name, owner: outlookEntry.UserID, path: outlookEntry)
            : default;
    }

    public override EntryDisplayInformation? GetDisplayInformation(AnyPath path, int preferredIconSize = 16,
        IdentitySource? identitySource = null, IEnumerable<CultureInfo>? cultureInfos = null)
    {
        var entryPath = TryParse(path);
        if (entryPath == null)
            return null;
        // Short paths fall back to the base display, the length-2 level shows as "Outlook" with
        // its protocol icon, and deeper entries use the per-entry display.
        return entryPath switch
        {
            { Length: <2 } => base.GetDisplayInformation(entryPath, preferredIconSize, identitySource, cultureInfos),
            { Length: 2 } => new("Outlook", GetPngIcon(entryPath.Protocol!), "image/png"),
            _ => GetDisplayInformation(entryPath)
        };
    }

    /// <summary>
    /// TryPreload splits its paths into groups of this size, one load batch each.
    /// </summary>
    public int BatchSize => 4;

    public IReadOnlyCollection<EntryPath> TryPreload(IEnumerable<AnyPath> paths, TransactionSource? transactionSource = null,
        IdentitySource? identitySource = null)
    {
        // Paths are resolved before batching, so a path longer than two segments that cannot be
        // found throws from TryPreload itself instead of being skipped.
        var entryPaths = paths.Select(ParseEntryPath).Select(ResolveEntryPath).Read();
        // Each chunk of four is loaded in one batch; every resolved path is returned whether or
        // not its load succeeded.
        return entryPaths.Chunk(BatchSize).SelectMany(PreloadBatch).Read();
    }

    private EntryPath? ParseEntryPath(AnyPath path) => TryParse(path);

    private EntryPath ResolveEntryPath(EntryPath? entryPath)
    {
        // Paths longer than two segments are turned into OutlookEntry objects, which the batch
        // loader requires; shorter ones pass through unchanged.
        if (entryPath!.Length > 2)
            return TryParseEntry(entryPath);
        return entryPath;
    }

    private IEnumerable<EntryPath> PreloadBatch(IEnumerable<EntryPath> entryPaths)
    {
        var batch = entryPaths.ToArray();
        try
        {
            // Only OutlookEntry items are loaded; the result is discarded, and the loads leave
            // their forks in messageCache.
            LoadCachedMessages(batch.OfType<OutlookEntry>(), true);
        }
        catch (FileNotFoundException)
        {
        }
        catch (FileSystem9EntryNotFoundException)
        {
        }
        // Not-found errors in a batch are ignored and the same paths are still reported as
        // preloaded.
        return batch;
    }

    /// <summary>
    /// Gets the user ID (mailbox) for an entry path
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <returns>User ID (mailbox)</returns>
    private static string UserID(EntryPath? entryPath) =>
        entryPath is { Length: > 2 } ? entryPath[2] : "";

    /// <summary>
    /// Batch writes are not supported; this always returns false.
    /// </summary>
    public bool TryWrite(IEnumerable<(AnyPath path, byte[] data)> files, EntryAccess access = EntryAccess.Write,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null) => false;

    /// <summary>
    /// Batch deletes are not supported; this always returns false.
    /// </summary>
    public bool TryDelete(IEnumerable<AnyPath> paths, EntryAccess access = EntryAccess.Write,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null) => false;

    public override bool TryMove(AnyPath sourcePath, AnyPath targetPath, EntryMoveOptions options = EntryMoveOptions.None,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        try
        {
            var sourceEntry = TryParseEntry(sourcePath);
            var targetEntryPath = TryParse(targetPath)!;

            // Moves across mailboxes are refused here by returning false.
            if (!SameService(sourceEntry, targetEntryPath))
                return false;

            // The target's parent folder is resolved, and created if missing, before the service
            // call.
            WithEntry(targetEntryPath.GetParent(), targetFolder =>
            {
                if (sourceEntry.IsDirectory)
                    WithMessageService(sourceEntry, service => service.MoveMailFolder(sourceEntry, targetFolder, targetEntryPath.Name), 1, 0);
                else
                    WithMessageService(sourceEntry, service => service.MoveMessage(sourceEntry, targetFolder, targetEntryPath.Name), 1, 0);
                // Both the source and target listings, and their parents, are dropped, since the
                // entry left one folder and appeared in another.
                RemoveFromCache(sourceEntry);
                RemoveFromCache(targetEntryPath);
            });

            return true;
        }
        catch (Exception)
        {
            // Any failure, including a missing source, reports false instead of throwing.
            return false;
        }
    }

    private static bool SameService(EntryPath path1, EntryPath path2)
    {
        // Both paths must lie inside a mailbox, deeper than three segments, so a mailbox root
        // itself can never be moved or copied here.
        if (path1.Length <= 3)
            return false;
        if (path2.Length <= 3)
            return false;
        // For example, two paths under the same user ID with equal first three segments match,
        // while paths under different user IDs do not.
        return path1[..3] == path2[..3];
    }

    public override bool TryCopy(AnyPath sourcePath, DateTime?[] sourceVersions, AnyPath targetPath, EntryCopyOptions options = EntryCopyOptions.None,
        FileSystem9CopyCallback? callback = null, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        try
        {
            var sourceEntry = TryParseEntry(sourcePath);
            var targetEntryPath = TryParse(targetPath)!;

            if (!SameService(sourceEntry, targetEntryPath))
                return false;

            // a folder is not copied within its own parent
            if (sourceEntry.IsDirectory && sourceEntry.GetParent() == targetEntryPath.GetParent())
                return false;

            WithEntry(targetEntryPath.GetParent(), targetFolder =>
            {
                if (sourceEntry.IsDirectory)
                    WithMessageService(sourceEntry, service => service.CopyMailFolder(sourceEntry, targetFolder, targetEntryPath.Name), 1, 0);
                else
                    WithMessageService(sourceEntry, service => service.CopyMessage(sourceEntry, targetFolder, targetEntryPath.Name), 1, 0);
                // Only the target listing is dropped, because the source is left unchanged by a
                // copy.
                RemoveFromCache(targetEntryPath);
            });

            return true;
        }
        catch (Exception)
        {
            // Any failure, including a missing source, reports false instead of throwing.
            return false;
        }
    }

    /// <summary>
    /// Explicit interface members forward to the base class.
    /// </summary>
    bool ICopyFileSystem9.TryMoveTo(AnyPath path, IFileSystem9 targetFileSystem, AnyPath targetPath, EntryMoveOptions options,
        TransactionSource? transactionSource, IdentitySource? identitySource) =>
        base.TryMoveTo(path, targetFileSystem, targetPath, options, transactionSource, identitySource);

    bool ICopyFileSystem9.TryMoveFrom(IFileSystem9 sourceFileSystem, AnyPath sourcePath, AnyPath targetPath, EntryMoveOptions options,
        TransactionSource? transactionSource, IdentitySource? identitySource) =>
        base.TryMoveFrom(sourceFileSystem, sourcePath, targetPath, options, transactionSource, identitySource);

    bool ICopyFileSystem9.TryCopyTo(AnyPath sourcePath, DateTime?[] sourceVersions, IComponentSystem9 targetComponentSystem, AnyPath targetPath, EntryCopyOptions options,
        FileSystem9CopyCallback? callback, TransactionSource? transactionSource, IdentitySource? identitySource) =>
        base.TryCopyTo(sourcePath, sourceVersions, targetComponentSystem, targetPath, options, callback, transactionSource, identitySource);

    bool ICopyFileSystem9.TryCopyFrom(IComponentSystem9 sourceComponentSystem, AnyPath sourcePath, DateTime?[] sourceVersions, AnyPath targetPath, EntryCopyOptions options,
        FileSystem9CopyCallback? callback, TransactionSource? transactionSource, IdentitySource? identitySource) =>
        base.TryCopyFrom(sourceComponentSystem, sourcePath, sourceVersions, targetPath, options, callback, transactionSource, identitySource);

    #endregion

    #region Volume half-implementation

    /// <summary>
    /// No volumes can be mounted; this always returns null.
    /// </summary>
    public EntryPath? MountVolume(string volumeId, EntryPath? mountPath = null, EntryAccess access = EntryAccess.Read | EntryAccess.Write, bool temporary = true) => null;

    public void UnmountVolume(EntryPath mountPath)
    {
    }

    /// <summary>
    /// No encryption keys are kept; this always returns null.
    /// </summary>
    public string? LoadEncryptionKey(string volumeID) => null;

    /// <summary>
    /// Volumes are never reported as locked.
    /// </summary>
    public bool IsVolumeLocked(string volumeID) => false;

    public void LockVolume(string volumeID)
    {
    }

    public void UnlockVolume(string volumeID, string encryptionKey, bool temporary = true)
    {
    }

    /// <summary>
    /// Every volume is reported as plugged in.
    /// </summary>
    public bool IsVolumePlugged(string volumeID) => true;

    public void PlugVolume(string volumeID, bool temporary = true)
    {
    }

    public void UnplugVolume(string volumeID)
    {
    }

    #endregion
}
