using GalrozaOne.AzureFileSystem.Http;
using GalrozaOne.AzureFileSystem.Models;
using GalrozaOne.AzureFileSystem.Services;
using GalrozaOne.Cache;
using GalrozaOne.Http;
using GalrozaOne.IO;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Aspect;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.IO.Limit;
using GalrozaOne.Log;
using GalrozaOne.Threading;
using GalrozaOne.Utility;
using InternetMessage.Message;
using InternetMessage.Reader;
using InternetMessage.Tokens;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;

namespace GalrozaOne.AzureFileSystem.IO.FS9;

/// <summary>
/// Outlook file system 9
/// </summary>
/// <seealso cref="AzureFileSystem9{TEntry}" />
[FileSystem9ExceptionWrapper]
public partial class OutlookFileSystem9 : AzureFileSystem9<OutlookEntry>, ICopyFileSystem9, IBatchFileSystem9, IDriveFileSystem9, ICacheFileSystem9
{
    private readonly string _cacheContextKey;
    private readonly ICache<string, MailboxCacheHolder> _entryCaches;
    private readonly ICache<OutlookEntry, ForkStreamSet> _messageForkCache;
    private readonly ICache<string, ImmutableArray<ILimit>> _servicesLimits;
    private readonly ICache<ServiceKey, MessageGraphService> _messageGraphServices;
    private readonly IMessageService? _messageServiceTest;
    private readonly IEnumerable<string> _supportedProtocols;

    /// <summary>
    /// The JSON entry fork identifier
    /// </summary>
    public static EntryForkID JsonEntryForkID { get; } = new EntryForkID("json");

    private static readonly IReadOnlyDictionary<string, OutlookEntry> EmptyDictionary = new Dictionary<string, OutlookEntry>();

    private MailboxCacheHolder GetEntryCache()
    {
        // The cache context comes from the current fiber. When no context is set, "-" is used, so
        // all such callers share one holder. Each distinct context string gets its own
        // MailboxCacheHolder, which keeps listings made under one context apart from those made
        // under another.
        var cacheKey = FiberContext.Current[_cacheContextKey] as string ?? "-";
        return _entryCaches.Get(cacheKey, o => new MailboxCacheHolder());
    }

    private ICache<EntryPath, IReadOnlyDictionary<string, OutlookEntry>> GetChildrenDictionaryCache() => GetEntryCache().Cache;

    /// <summary>
    /// Both the entry's own children listing and its parent's listing are dropped. The parent's
    /// dictionary still names the entry, so keeping it would show a stale child after a create,
    /// move or delete.
    /// </summary>
    private void ClearCache(EntryPath entryPath)
    {
        GetChildrenDictionaryCache().Remove(entryPath);
        GetChildrenDictionaryCache().Remove(entryPath.GetParent());
    }

    /// <summary>
    /// Gets the message forks of the specified entry
    /// </summary>
    /// <param name="outlookEntry">The outlook entry.</param>
    /// <returns></returns>
    private ForkStreamSet GetMessageForks(OutlookEntry outlookEntry)
    {
        // This first tries the batched loader for this single entry. When that gives nothing for
        // the entry, the message is fetched directly through the service key's client and added to
        // the returned dictionary.
        var messageForks = GetMessageForks(outlookEntry.ToSingleton());
        if (messageForks.TryGetValue(outlookEntry, out var forkStreamSet))
            return forkStreamSet;

        // The client is picked by the service key built from the entry's path, so it belongs to
        // the same service that owns the message.
        var httpClient = GetClient((ServiceKey)(EntryPath)outlookEntry);
        var (jsonMessage, mimeMessage) = LoadMessage(outlookEntry, httpClient);
        // Reading Result blocks until both the JSON and the MIME download finish. A failed
        // download surfaces here as an exception.
        forkStreamSet = LoadFork(mimeMessage.Result, jsonMessage.Result);
        messageForks[outlookEntry] = forkStreamSet;
        return forkStreamSet;
    }

    /// <summary>
    /// Gets the message forks of the specified entries
    /// </summary>
    /// <param name="outlookEntries">The outlook entries.</param>
    /// <returns></returns>
    private IDictionary<OutlookEntry, ForkStreamSet> GetMessageForks(IEnumerable<OutlookEntry> outlookEntries)
    {
        // Entries are grouped by host and mailbox, so each group is loaded against a single
        // mailbox and counted against that mailbox's limits.
        return outlookEntries.GroupBy(o => (o.Host, Mailbox: GetMailbox(o)))
            .SelectMany(g => LoadMessageForks(g, g.Key.Mailbox))
            .ToDictionary(o => o.Key, o => o.Value);
    }

    /// <summary>
    /// Starts loading the messages of the specified entries, the forks being stored once pending actions are run.
    /// </summary>
    /// <param name="outlookEntries">The outlook entries.</param>
    /// <param name="pendingMessageForks">The pending message forks.</param>
    /// <returns>The batching client, the HTTP client and the pending actions</returns>
    private (BatchingHttpClient?, AzureHttpClient?, List<Action>) LoadPendingMessageForks(IEnumerable<OutlookEntry> outlookEntries, Dictionary<OutlookEntry, ForkStreamSet> pendingMessageForks)
    {
        // Both clients stay null when every entry is a directory or already cached. Callers must
        // then expect nulls and an empty action list.
        BatchingHttpClient? batchingHttpClient = null;
        AzureHttpClient? httpClient = null;
        var pendingActions = new List<Action>();
        // This is passed as out to TryGet and reused across iterations. Its value only counts
        // right after a successful TryGet.
        ForkStreamSet? cachedForks = default;
        foreach (var outlookEntry in outlookEntries)
        {
            // Directories have no message content. They get an empty fork set without any request.
            if (outlookEntry.IsDirectory)
                pendingMessageForks[outlookEntry] = new ForkStreamSet(Array.Empty<(EntryForkID ID, Stream Stream)>());
            else if (_messageForkCache.TryGet(outlookEntry, out cachedForks))
                pendingMessageForks[outlookEntry] = cachedForks;
            else
            {
                // One batching client is created lazily and shared by all uncached entries in this
                // call, so their requests can go out together.
                batchingHttpClient ??= new BatchingHttpClient();
                // The HTTP client is taken from the first uncached entry's service key. Callers
                // are expected to pass entries of one mailbox, as the grouping in GetMessageForks
                // does.
                httpClient ??= GetClient((ServiceKey)(EntryPath)outlookEntry);
                // The requests are only queued on the batching client here. The tasks complete
                // once the caller sends the batch.
                var (readJsonMessage, readMimeMessage) = LoadMessage(outlookEntry, batchingHttpClient);
                // The results are read in a deferred action, to be run after the batch has been
                // sent. Reading them earlier would block on requests not yet issued.
                pendingActions.Add(() =>
                {
                    // A failure on one message is swallowed, so the others in the batch still
                    // load. The failed entry is simply absent from pendingMessageForks and is not
                    // cached.
                    try
                    {
                        var messageFork = LoadFork(readMimeMessage.Result, readJsonMessage.Result);
                        pendingMessageForks[outlookEntry] = messageFork;
                        // Only successfully loaded forks are cached. A failed entry is fetched
                        // again on the next access.
                        _messageForkCache.Set(outlookEntry, messageFork);
                    }
                    catch
                    {
                    }
                });
            }
        }

        return (batchingHttpClient, httpClient, pendingActions);
    }

    private static ForkStreamSet LoadFork(Stream mimeMessage, Message jsonMessage)
    {
        // The main data fork is the raw MIME message. The "json" fork is the service's JSON
        // representation of the same message.
        var forks = new[]
        {
            (EntryForkID.MainData, mimeMessage),
            (JsonEntryForkID, jsonMessage.ToStream())
        };

        return new ForkStreamSet(forks);
    }

    /// <summary>
    /// An entry being written. The path carries the fork streams collected so far. ReferenceCount
    /// counts the fork streams still open on it, and the message is saved once it falls back to
    /// zero.
    /// </summary>
    private sealed class ForkedEntryPath : EntryPath, IDisposable
    {
        public int ReferenceCount;
        public readonly ForkStreamSet Bundle = new ForkStreamSet(Array.Empty<(EntryForkID ID, Stream Stream)>());

        public ForkedEntryPath(EntryPath entryPath) : base(entryPath) { }

        public void Dispose() => Bundle.SafeDispose();
    }

    /// <summary>
    /// Loads the message.
    /// </summary>
    /// <param name="outlookEntry">The outlook entry.</param>
    /// <param name="httpClient">The HTTP client.</param>
    /// <returns>Both JSON and MIME messages</returns>
    protected virtual (Task<Message> JsonMessage, Task<Stream> MimeMessage) LoadMessage(OutlookEntry outlookEntry, IAsyncHttpClient httpClient)
    {
        // The JSON and MIME fetches are charged as a single request against the mailbox limits.
        return ProcessServices(GetMessageService(new ServiceKey(outlookEntry)), GetMailbox(outlookEntry),
            o => (o.GetJsonMessage(outlookEntry, httpClient), o.GetMimeMessage(outlookEntry, httpClient)), 1, 0);
    }

    private EntryStream NewMessageFork(EntryForkID entryFork, ForkedEntryPath forkedEntryPath, DateTime time)
    {
        // A fork opened twice on the same ForkedEntryPath reuses the stream already in the bundle
        // rather than replacing it.
        var forkStream = forkedEntryPath.Bundle.GetStream(entryFork) ?? forkedEntryPath.Bundle.CreateStream(entryFork);
        // The count is raised before the stream is handed out, so an earlier stream closing at the
        // same moment cannot see zero and save too early.
        Interlocked.Increment(ref forkedEntryPath.ReferenceCount);
        // The fork stream is retained, so disposing the returned stream does not close the
        // buffered data still held in the bundle.
        var stream = new EventStream(StreamRetainer.Retain(forkStream));
        stream.Disposed += (_, _) =>
        {
            // Only the last open fork stream triggers the save. For example, with main data and
            // "json" both open, closing the first brings the count to 1 and nothing happens, and
            // closing the second brings it to 0 and saves.
            if (Interlocked.Decrement(ref forkedEntryPath.ReferenceCount) == 0)
            {
                // The bundle is disposed even if SaveMessageFork throws. In that case ClearCache
                // below is skipped.
                using (forkedEntryPath)
                    SaveMessageFork(forkedEntryPath);
                // The new message must appear in its folder's listing, so the cached listings for
                // it and its parent are dropped.
                ClearCache(forkedEntryPath);
            }
        };
        return new EntryStream(stream, forkedEntryPath, time, entryFork);
    }

    private sealed class MailboxCacheHolder
    {
        /// <summary>
        /// Listings are kept for 10 seconds. After that a folder is listed again from the service.
        /// </summary>
        public readonly ICache<EntryPath, IReadOnlyDictionary<string, OutlookEntry>> Cache =
            CacheFactory.AsThreadSafe(new MemoryCache<EntryPath, IReadOnlyDictionary<string, OutlookEntry>>(UnitsUtility.s(10), true, 20, true));
    }

    /// <summary>
    /// Limits are per mailbox: at most 10000 requests per 10 minutes, 4 concurrent calls, and 150
    /// MiB uploaded per 5 minutes.
    /// </summary>
    private static ImmutableArray<ILimit> GetServiceLimits(string mailbox) =>
#pragma warning disable IO0002 // Implement ILimitExtension or ILimit
        ImmutableCollectionsMarshal.AsImmutableArray(new ILimit[]
        {
            new SimpleQuantityLimit(10000, UnitsUtility.mn(10), mailbox, "requests"),
            new ConcurrencyLimit(4, mailbox),
            new SimpleQuantityLimit(UnitsUtility.MiB(150), UnitsUtility.mn(5), mailbox, "upload")
        });
#pragma warning restore IO0002 // Implement ILimitExtension or ILimit


    /// <summary>
    /// Gets the message service of the specified service key
    /// </summary>
    /// <param name="serviceKey">The service key.</param>
    /// <returns></returns>
    private IMessageService GetMessageService(ServiceKey serviceKey)
    {
        // A test service, when given, replaces the Graph service for every key. Otherwise one
        // MessageGraphService is cached per service key.
        return _messageServiceTest ?? _messageGraphServices.Get(serviceKey, serviceKey => new MessageGraphService(GetClient(serviceKey)));
    }

    private TResult ProcessServices<TService, TResult>(TService service, string mailbox, Func<TService, TResult> action, long requestsCount, long uploadSize)
    {
        // Limits are created on first use for a mailbox and then shared. Every call for that
        // mailbox is counted with its request count and upload size against the same set.
        return _servicesLimits.Get(mailbox, GetServiceLimits).Process(() => action(service), requestsCount, 1, uploadSize);
    }

    #region Identity

    /// <summary>
    /// Builds a service key from the entry path
    /// </summary>
    /// <param name="outlookEntry">The entry.</param>
    /// <returns></returns>
    private static string GetMailbox(EntryPath outlookEntry)
    {
        // Segment 2 of a path is the mailbox. Shorter paths, and null, map to "", so they share
        // one limit set and one batch ID.
        if (outlookEntry == null || outlookEntry.Length <= 2)
            return "";
        return outlookEntry[2];
    }

    /// <summary>
    /// Same as <see cref="WithService" /> but passing the mailbox (here equal to service key)
    /// </summary>
    /// <param name="serviceKey">The service key.</param>
    /// <param name="mailbox">The mailbox.</param>
    /// <param name="action">The action.</param>
    /// <param name="requestsCount">The requests count.</param>
    /// <param name="uploadSize">Size of the upload.</param>
    protected void WithMessageService(ServiceKey serviceKey, string mailbox, Action<IMessageService> action, int requestsCount = 1,
        long uploadSize = 0) =>
        ProcessServices(GetMessageService(serviceKey), mailbox, messageService =>
        {
            // The action's result is discarded. The 0 only lets the call go through the
            // value-returning ProcessServices.
            action(messageService);
            return 0;
        }, requestsCount, uploadSize);

    /// <summary>
    /// Same as <see cref="WithService" /> but passing the mailbox (here equal to service key)
    /// </summary>
    /// <param name="outlookEntry">The service key.</param>
    /// <param name="action">The action.</param>
    /// <param name="requestsCount">The requests count.</param>
    /// <param name="uploadSize">Size of the upload.</param>
    private void WithMessageService(EntryPath outlookEntry, Action<IMessageService> action, int requestsCount = 1, long uploadSize = 0)
    {
        // The service key and the mailbox are both derived from the same path, so the limits
        // charged always match the service used.
        var serviceKey = new ServiceKey(outlookEntry);
        WithMessageService(serviceKey, GetMailbox(outlookEntry), action, requestsCount, uploadSize);
    }

    #endregion

    #region FileSystem9

    /// <summary>
    /// Gets the supported protocols.
    /// </summary>
    /// <value>
    /// The supported protocols.
    /// </value>
    public override IEnumerable<string> SupportedProtocols
    {
        get => _supportedProtocols;
    }

    /// <summary>
    /// Tries to prefetch an entry, to allow furthermore direct access
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns>Actual prefetched Entry, after resolution, or null</returns>
    protected override EntryPath? TryPrefetchEntry(EntryPath entryPath, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        // Prefetching means resolving the entry, which lists and caches its parent folder. The
        // result is null when it does not exist.
        return TryGetEntry((AnyPath)entryPath);
    }

    /// <summary>
    /// Parses a literal path.
    /// </summary>
    /// <param name="literal">The literal.</param>
    /// <returns></returns>
    protected override EntryPath? TryParsePath(string literal) => null;

    /// <summary>
    /// Gets the entry.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    private OutlookEntry GetEntry(AnyPath path)
    {
        // Throws when the entry is missing. Use TryGetEntry where absence is a normal outcome.
        if (TryGetEntry(path) is { } outlookEntry)
            return outlookEntry;
        throw new FileSystem9EntryNotFoundException("Entry not found", TryParse(path));
    }

    /// <summary>
    /// Tries to get the entry.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    private OutlookEntry? TryGetEntry(AnyPath path)
    {
        // A path that already is an OutlookEntry is returned as is, without a lookup.
        if (TryParse(path) is not { } entryPath)
            return null;
        if (entryPath is OutlookEntry outlookEntry)
            return outlookEntry;
        // Paths of length 2 or less are the root and the protocol level. They have no
        // OutlookEntry, so null is returned instead of listing a parent.
        if (entryPath.Length <= 2)
            return null;
        return TryGetEntry(entryPath);
    }

    /// <summary>
    /// Tries to get the entry.
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <returns></returns>
    private OutlookEntry? TryGetEntry(EntryPath? entryPath)
    {
        if (entryPath is null)
            return null;
        // An entry is found through its parent's listing. This recurses up through TryGetEntry for
        // each ancestor, each level served from the listing cache when it is fresh.
        var parent = entryPath.GetParent();
        // recurse is true here, so a missing ancestor gives null rather than an exception.
        var children = GetChildren(parent, true, EntryAccess.Read);
        if (children is null)
            return null;
        children.TryGetValue(entryPath.Name, out var child);
        return child;
    }

    /// <summary>
    /// Gets the entry (creating it if missing) and runs the function on it.
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <param name="func">The function.</param>
    /// <returns></returns>
    private TResult WithEntry<TResult>(EntryPath entryPath, Func<OutlookEntry, TResult> func)
    {
        var outlookEntry = TryGetEntry((AnyPath)entryPath) ?? GetEntry(entryPath, true);
        return func(outlookEntry);
    }

    /// <summary>
    /// Gets the children of the specified entry
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <param name="recurse">if set to <c>true</c> recurses the folders.</param>
    /// <param name="entryAccess">The access.</param>
    private IReadOnlyDictionary<string, OutlookEntry>? GetChildren(EntryPath entryPath, bool recurse, EntryAccess entryAccess)
    {
        // Length 2 lists the users as top-level folders. Anything shorter has no listing and is
        // rejected.
        return entryPath.Length switch
        {
            < 2 => throw Regular(new NotSupportedException()),
            2 => GetUsers(entryPath),
            _ => GetChildren(TryGetEntry((AnyPath)entryPath), recurse, entryPath, entryAccess)
        };
    }

    /// <summary>
    /// Gets the children of the specified entry, already having the corresponding <see cref="OutlookEntry"/>.
    /// </summary>
    /// <param name="outlookEntry">The outlook entry.</param>
    /// <param name="recurse">if set to <c>true</c> [recurse].</param>
    /// <param name="entryPath">The entry path.</param>
    /// <param name="entryAccess">The entry access.</param>
    /// <returns></returns>
    private IReadOnlyDictionary<string, OutlookEntry>? GetChildren(OutlookEntry? outlookEntry, bool recurse, EntryPath entryPath, EntryAccess entryAccess)
    {
        if (outlookEntry is null)
        {
            // With recurse set, a missing folder is reported as null to the caller walking the
            // tree. Without it, the caller asked for this folder directly, so absence is an error.
            if (!recurse)
                throw new FileSystem9EntryNotFoundException("Mail folder/user was not found", entryPath);
            return null;
        }

        // Only directories are listed and cached. A message has no children and gets the shared
        // empty dictionary without a service call.
        return outlookEntry.IsDirectory
            ? GetChildrenDictionaryCache().Get(outlookEntry, o => GetChildren((OutlookEntry)o, entryAccess).ToSafeImmutableDictionary(e => e.Name))
            : EmptyDictionary;
    }

    /// <summary>
    /// Gets the children of the specified entry, using the loader.
    /// </summary>
    /// <param name="outlookEntry">The outlook entry.</param>
    /// <param name="entryAccess">The entry access.</param>
    /// <returns>The dictionary of children</returns>
    private IEnumerable<OutlookEntry> GetChildren(OutlookEntry outlookEntry, EntryAccess entryAccess)
    {
        Log9.WriteDebug($"Loading OutlookFS9 children for {outlookEntry} from {new StackTrace()}");
        // remove potential dups
        return GetMessagesChildren(outlookEntry).Concat(GetDirectoryChildren(outlookEntry, entryAccess)).DistinctBy(o => o.Name);
    }

    /// <summary>
    /// Gets the children of the specified entry .
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="access">The access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    public override IEnumerable<EntryPath> GetChildren(AnyPath path, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var entryPath = TryParse(path);
        // recurse is false, so a missing folder throws instead of returning null. That keeps the
        // null-forgiving Values access from failing.
        return GetChildren(entryPath, false, access)!.Values;
    }

    /// <summary>
    /// Determines the message forks.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="version">The version.</param>
    /// <param name="access">The access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    public override IEnumerable<EntryForkInformation> GetForks(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        // Messages expose exactly two forks, MIME and JSON. Directories expose none.
        if (!GetEntry(path).IsDirectory)
        {
            yield return new EntryForkInformation(EntryForkID.MainData, null, false);
            yield return new EntryForkInformation(JsonEntryForkID, null, false);
        }
    }

    /// <summary>
    /// Gets the type and display information about a specified path.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="preferredIconSize">Preferred size of the icon.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <param name="cultureInfos">The culture infos.</param>
    public override EntryDisplayInformation? GetDisplayInformation(AnyPath path, int preferredIconSize = 16, IdentitySource? identitySource = null, IEnumerable<CultureInfo>? cultureInfos = null)
    {
        var entryPath = TryParse(path);
        if (entryPath is null)
            return null;
        // The root levels use the base display, the protocol level shows the Outlook icon, and
        // deeper paths are described from their entry.
        return entryPath.Length switch
        {
            < 2 => base.GetDisplayInformation((AnyPath)entryPath, preferredIconSize, identitySource, cultureInfos),
            2 => new EntryDisplayInformation("Outlook", GetPngIcon(entryPath.Protocol), "image/png"),
            _ => GetEntryDisplayInformation(entryPath)
        };
    }

    /// <summary>
    /// Gets the display information of a user folder or a message.
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    private EntryDisplayInformation? GetEntryDisplayInformation(EntryPath entryPath)
    {
        var outlookEntry = TryGetEntry((AnyPath)entryPath);
        if (outlookEntry is null)
            return null;
        if (outlookEntry.IsDirectory)
        {
            // Length 3 is a user's mailbox folder and gets the account icon. Deeper folders return
            // null.
            if (outlookEntry.Length == 3)
                return new EntryDisplayInformation(outlookEntry.Name, GetPngIcon("folder-account-outline"), "image/png");
            return null;
        }

        // For a message, the subject taken from the entry name is displayed instead of the file
        // name.
        var entryName = new OutlookEntryName(outlookEntry.Name);
        return new EntryDisplayInformation(entryName.Subject, null, null);
    }

    /// <summary>
    /// Deletes an entry.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="version">The version.</param>
    /// <param name="access">The access.</param>
    /// <param name="recurse">if set to <c>true</c> deletes children as well.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    public override void Delete(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Reset, bool recurse = false, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var outlookEntry = GetEntry(path);
        if (outlookEntry.IsDirectory)
        {
            // A non-recursive delete refuses a folder that still lists any child, whether a
            // message or a subfolder.
            if (!recurse && GetChildren((AnyPath)outlookEntry, EntryAccess.Read).Any())
                throw new FileSystem9DirectoryNotEmptyException("Can’t delete directory", outlookEntry);
            WithMessageService(outlookEntry, o => o.DeleteMailFolder(outlookEntry));
        }
        else
            WithMessageService(outlookEntry, o => o.DeleteMessage(outlookEntry));

        // The deleted entry's listing and its parent's listing are dropped, so the entry
        // disappears from listings.
        ClearCache(outlookEntry);
    }

    /// <summary>
    /// Tries the move.
    /// </summary>
    /// <param name="sourcePath">The source path.</param>
    /// <param name="targetPath">The target path.</param>
    /// <param name="options">The options.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    public override bool TryMove(AnyPath sourcePath, AnyPath targetPath, EntryMoveOptions options = default, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        try
        {
            var sourceEntry = GetEntry(sourcePath);
            var targetEntryPath = TryParse(targetPath);
            // Moves are only done inside one mailbox. Anything else returns false, so the caller
            // can fall back to a generic move.
            if (!IsSameService(sourceEntry, targetEntryPath))
                return false;

            void Move(OutlookEntry targetOutlookEntry)
            {
                if (sourceEntry.IsDirectory)
                    WithMessageService(sourceEntry, o => o.MoveMailFolder(sourceEntry, targetOutlookEntry, targetEntryPath.Name));
                else
                    WithMessageService(sourceEntry, o => o.MoveMessage(sourceEntry, targetOutlookEntry, targetEntryPath.Name));
                // Both the old location and the new one are dropped from the cache, since both
                // parent listings change.
                ClearCache(sourceEntry);
                ClearCache(targetEntryPath);
            }

            // The target folder is resolved first. The move itself runs only once that folder is
            // known.
            WithEntry(targetEntryPath.GetParent(), Move);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Determines whether the specified entries is of the same service.
    /// </summary>
    /// <param name="entry">The entry.</param>
    /// <param name="targetEntryPath">The target entry path.</param>
    /// <returns>
    ///   <c>true</c> if the specified entries [is same service]; otherwise, <c>false</c>.
    /// </returns>
    private static bool IsSameService(EntryPath entry, EntryPath targetEntryPath)
    {
        // Paths of length 3 or less are mailboxes or above. They cannot be moved or copied by the
        // service, so they are never reported as the same service.
        if (entry.Length <= 3 || targetEntryPath.Length <= 3)
            return false;
        // The first three segments identify the mailbox. For example, two paths under the same
        // user folder compare equal here even when their folders differ.
        if (entry[..3] != targetEntryPath[..3])
            return false;
        return true;
    }

    /// <summary>
    /// Tries the copy.
    /// </summary>
    /// <param name="sourcePath">The source path.</param>
    /// <param name="sourceVersions">The source versions.</param>
    /// <param name="targetPath">The target path.</param>
    /// <param name="options">The options.</param>
    /// <param name="callback">The callback.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    public override bool TryCopy(AnyPath sourcePath, DateTime?[] sourceVersions, AnyPath targetPath, EntryCopyOptions options = default, FileSystem9CopyCallback? callback = null, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        try
        {
            var entry = GetEntry(sourcePath);
            var targetEntryPath = TryParse(targetPath);
            if (!IsSameService(entry, targetEntryPath))
                return false;
            // A folder copied into its own parent folder is refused here and left to the caller.
            if (entry.IsDirectory && entry.GetParent() == targetEntryPath.GetParent())
                return false;

            void CopyLocal(OutlookEntry parent)
            {
                if (entry.IsDirectory)
                    WithMessageService(entry, o => o.CopyMailFolder(entry, parent, targetEntryPath.Name));
                else
                    WithMessageService(entry, o => o.CopyMessage(entry, parent, targetEntryPath.Name));
                // Only the target side changes on a copy, so the source listing is kept.
                ClearCache(targetEntryPath);
            }

            WithEntry(targetEntryPath.GetParent(), CopyLocal);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Determines the directory version of the specified entry
    /// </summary>
    /// <param name="path">The entry path.</param>
    /// <param name="access">The entry access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    public override ImmutableArray<EntryVersionInformation>? GetVersions(AnyPath path, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        // Root and protocol levels have no versions, so an empty array is returned instead of a
        // lookup.
        if (TryParse(path).Length <= 2)
            return ImmutableArray<EntryVersionInformation>.Empty;
        var outlookEntry = TryGetEntry(path);
        if (outlookEntry is null)
            return null;
        if (outlookEntry.IsDirectory)
            return ImmutableArray<EntryVersionInformation>.Empty;

        // A message has a single version. Its size is reported both as stored size and as data
        // size.
        var entryVersionInformations = new EntryVersionInformation[1];
        entryVersionInformations[0] = new EntryVersionInformation(outlookEntry.Version, new EntrySize(outlookEntry.Size, outlookEntry.Size), type: outlookEntry.Type, attributes: outlookEntry.Attributes);
        return ImmutableCollectionsMarshal.AsImmutableArray(entryVersionInformations);
    }

    /// <summary>
    /// Opens an entry fork container.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="version">The version.</param>
    /// <param name="access">The access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    public override EntryStream Open(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => OpenNonMainDataFork(path, EntryForkID.MainData, version, access, transactionSource, identitySource);

    /// <summary>
    /// Opens an fork
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="entryFork">The fork identifier.</param>
    /// <param name="version">The version.</param>
    /// <param name="access">The access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    protected override EntryStream OpenNonMainDataFork(AnyPath path, EntryForkID entryFork, DateTime? version, EntryAccess access, TransactionSource? transactionSource, IdentitySource? identitySource)
    {
        var outlookEntry = GetEntry(path);
        // Whatever fork was asked for, the stream is labelled as main data. A missing fork throws
        // instead of returning an empty stream.
        return new EntryStream(StreamRetainer.Retain(GetMessageForks(outlookEntry).GetStream(entryFork)
                                                     ?? throw new FileSystem9EntryNotFoundException("Can’t find fork " + entryFork.Name, outlookEntry)), outlookEntry,
            outlookEntry.Version, EntryForkID.MainData);
    }

    /// <summary>
    /// Creates the specified file.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="version">The version.</param>
    /// <param name="access">The access.</param>
    /// <param name="type">The type.</param>
    /// <param name="attributes">The attributes.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <param name="length">Length of the stream</param>
    /// <param name="previousVersion">The version to replace (a new version will be created if null).</param>
    public override EntryStream Create(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Reset, EntryVersionType type = EntryVersionType.File, EntryVersionAttributes attributes = default, TransactionSource? transactionSource = null, IdentitySource? identitySource = null, ulong? length = null, EntryVersionInformation? previousVersion = null)
    {
        var entryPath = TryParse(path);

        if (type == EntryVersionType.Directory)
        {
            // Creating a directory only resolves the entry, creating it when write access is asked
            // for. The returned stream is empty and carries no data.
            var parent = GetEntry(entryPath, access.HasAny(EntryAccess.Write));
            return new EntryStream(Stream.Null, parent, parent.Version, EntryForkID.MainData);
        }

        // A file is not created on the service yet. Its data is buffered in the ForkedEntryPath
        // and sent once all of its fork streams are closed.
        var messageFork = new ForkedEntryPath(entryPath);
        // Without a given version, the current UTC time is used.
        var time = version.GetValueOrDefault(Time.Now.DateTimeUtc);
        return NewMessageFork(EntryForkID.MainData, messageFork, time);
    }

    /// <summary>
    /// Opens an fork
    /// </summary>
    /// <inheritdoc />
    /// <param name="entryStream">The entry stream.</param>
    /// <param name="entryFork">The fork identifier.</param>
    /// <param name="access">The access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <param name="length">Length of the stream</param>
    /// <param name="previousVersion">The version to replace (a new version will be created if null).</param>
    /// <returns>
    /// A new entry stream
    /// </returns>
    public override EntryStream CreateFork(EntryStream entryStream, EntryForkID entryFork, EntryAccess access = EntryAccess.Reset, TransactionSource? transactionSource = null, IdentitySource? identitySource = null, ulong? length = null, EntryVersionInformation? previousVersion = null) =>
        CreateNonMainDataFork(entryStream, entryFork, access, transactionSource, identitySource, length, previousVersion);

    /// <summary>
    /// Creates an fork
    /// </summary>
    /// <inheritdoc />
    /// <param name="entryStream">The entry stream.</param>
    /// <param name="entryFork">The fork identifier.</param>
    /// <param name="access">The access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <param name="length">Length of the stream</param>
    /// <param name="previousVersion">The version to replace (a new version will be created if null).</param>
    /// <returns>
    /// A new entry stream
    /// </returns>
    protected override EntryStream CreateNonMainDataFork(EntryStream entryStream, EntryForkID entryFork, EntryAccess access, TransactionSource? transactionSource, IdentitySource? identitySource, ulong? length, EntryVersionInformation? previousVersion)
    {
        // The stream must come from Create on this file system. Only then is its path a
        // ForkedEntryPath, so all forks share one bundle and one reference count.
        var messageFork = (ForkedEntryPath)entryStream.EntryPath;
        var time = entryStream.Version;
        return NewMessageFork(entryFork, messageFork, time);
    }

    /// <summary>
    /// Saves the message.
    /// </summary>
    /// <param name="outlookEntryPath">The outlook entry path.</param>
    /// <param name="jsonMessage">The JSON message.</param>
    /// <param name="forkName">Name of the fork.</param>
    /// <param name="forkStream">The fork stream.</param>
    /// <param name="contentType">Type of the content.</param>
    /// <param name="lastModified">The last modified.</param>
    private void SaveMessage(OutlookEntry outlookEntryPath, Message jsonMessage, string? forkName, Stream forkStream, string contentType, DateTime? lastModified)
    {
        // A part without a file name gets a random hex name and is marked inline. A named part is
        // sent as a regular attachment.
        var attachment = new Attachment
        {
            DataType = "#microsoft.graph.fileAttachment",
            Name = forkName ?? Guid.NewGuid().ToString("N"),
            IsInline = forkName == null,
            ContentType = contentType,
            LastModified = lastModified,
        };

        // Attachments up to 3 MiB are sent in one request. Larger ones go through chunked upload.
        if (forkStream.Length <= UnitsUtility.MiB(3))
            SaveOneShotAttachment(outlookEntryPath, jsonMessage, attachment, forkStream);
        else
            SaveChunkedAttachment(outlookEntryPath, jsonMessage, attachment, forkStream);
    }

    /// <summary>
    /// Updates the MIME message with fork contents.
    /// </summary>
    /// <param name="entry">The outlook entry path.</param>
    /// <param name="jsonMessage">The json message.</param>
    /// <param name="messageFork">The message fork.</param>
    private void UpdateMime(OutlookEntry entry, Message jsonMessage, ForkedEntryPath messageFork)
    {
        // Disposing this stream at the end releases the main data fork. Without main data there
        // are no parts to upload.
        using var mimeStream = messageFork.Bundle.GetStream(EntryForkID.MainData);
        if (mimeStream is null)
            return;

        // The fork was just written, so its position is at the end. Reading must start from the
        // beginning.
        mimeStream.SeekToBegin();
        using var reader = new StreamReader(mimeStream);
        var parts = new InternetMessageReader(reader, InternetMessageFactory.Full).ReadBody().ReadParts().ToArray();
        for (var i = 0; i < parts.Length; i++)
        {
            var part = parts[i];
            var headers = part.ReadAllHeaders();
            // Only parts carrying both a content-disposition and a content-type header are saved
            // as attachments. Other parts are skipped.
            if (headers.TryGetValue("content-disposition", out var dispositionHeaders)
                && headers.TryGetValue("content-type", out var typeHeaders))
            {
                var disposition = dispositionHeaders[0].To<InternetMessageHttpHeaderField>();
                // The file name may be absent. SaveMessage then treats the part as inline.
                var filename = disposition.Tokens.Get("filename")?.SingleOrDefault()?.Text;
                var contentType = typeHeaders.First().To<InternetMessageHttpHeaderField>().Tokens.SingleValue().Text;
                using var partStream = part.ReadBody().ReadDecodedBody();
                // The modification date is optional. An unparsable date gives no date.
                SaveMessage(entry, jsonMessage, filename, partStream, contentType!,
                    HttpDate.TryParse(disposition.Tokens.Get("modification-date")?.SingleOrDefault()?.Text));
            }
        }
    }

    #region ICacheFileSystem9 Members

    /// <summary>
    /// Resets cache
    /// </summary>
    void ICacheFileSystem9.RefreshCache(AnyPath anyPath)
    {
        var entryPath = TryParse(anyPath);
        // Only the listing of this path is dropped, not that of its parent.
        GetChildrenDictionaryCache().Remove(entryPath);
    }

    void ICacheFileSystem9.SetCacheContext(string? cacheContext)
    {
        // The context is stored on the current fiber, so it affects only the listings made on that
        // fiber.
        Fiber.Current.Context[_cacheContextKey] = cacheContext;
    }

    #endregion

    #region IBatchFileSystem9 Members

    /// <summary>
    /// Gets batch identifier for the specified path.
    /// </summary>
    /// <param name="anyPath">Any path.</param>
    /// <returns>
    /// A mailbox ID
    /// </returns>
    string IBatchFileSystem9.GetBatchID(AnyPath anyPath) => GetMailbox(GetEntryPath(anyPath));

    /// <summary>
    /// Loads the directories children.
    /// </summary>
    /// <param name="directories">The directories.</param>
    /// <param name="recursionDepth">The recursion depth; recursive loading will call
    /// this with recursionDepth - 1 if recursionDepth > 0, only recurse otherwise.</param>
    public IEnumerable<IGrouping<EntryPath, EntryPath>> TryLoadDirectoriesChildren(IEnumerable<EntryPath> directories,
        int recursionDepth, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        return Array.Empty<IGrouping<EntryPath, EntryPath>>();
    }

    #region IDriveFileSystem9 Members

    /// <summary>
    /// Gets the batch size for <see cref="M:TryPreload" />.
    /// </summary>
    /// <value>
    /// The size of the batch.
    /// </value>
    public int BatchSize => 4;

    /// <summary>
    /// From a list of paths, tries to preload all useful things.
    /// Important: input and output lists are not in the same order (input single path can generate several outputs); this must be used eventually with <see cref="M:IDriveFileSystem9.LoadDrivesBelow(EntryPath, string)" />, or some other function able to recombine inputs and outputs.
    /// </summary>
    /// <param name="paths">The paths.</param>
    public ImmutableArray<EntryPath> TryPreload(IEnumerable<AnyPath> paths, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        // A path that cannot be parsed is passed on as is. Preloading does not reject it.
        var entryPaths = ImmutableCollectionsMarshal.AsImmutableArray(paths.Select(ParsePath).ToArray());
        return Try(entryPaths, PreloadEntries);
    }

    private EntryPath ParsePath(AnyPath path) => TryParse(path);

    /// <summary>
    /// Resolves the entries and preloads them by batches.
    /// </summary>
    /// <param name="entryPaths">The entry paths.</param>
    private ImmutableArray<EntryPath> PreloadEntries(ImmutableArray<EntryPath> entryPaths)
    {
        var resolvedPaths = entryPaths.Select(ResolvePreloadEntry).Read();
        // Resolved entries are preloaded in chunks of BatchSize, 4 at a time. One chunk can yield
        // several outputs, so the output order does not follow the input.
        return ImmutableCollectionsMarshal.AsImmutableArray(resolvedPaths.Chunk(BatchSize).SelectMany(PreloadBatch).ToArray());
    }

    private EntryPath ResolvePreloadEntry(EntryPath entryPath)
    {
        // Root and protocol levels are kept as they are. Deeper paths are replaced by their
        // resolved entry, which throws when the entry is missing.
        if (entryPath.Length <= 2)
            return entryPath;
        return GetEntry((AnyPath)entryPath);
    }

    /// <summary>
    /// Runs the function, returning the input value when the entry is not found
    /// </summary>
    /// <typeparam name="T">The type of the value.</typeparam>
    /// <param name="o">The value.</param>
    /// <param name="tryBatch">The try batch.</param>
    private static T Try<T>(T o, Func<T, T> tryBatch)
    {
        // When any entry is not found, the whole result is replaced by the unchanged input. Other
        // exceptions still propagate.
        try
        {
            return tryBatch(o);
        }
        catch (FileNotFoundException)
        {
        }
        catch (FileSystem9EntryNotFoundException)
        {
        }

        return o;
    }

    #endregion

    #region Batch

    /// <summary>
    /// Tries the write.
    /// </summary>
    /// <param name="files">The files.</param>
    /// <param name="access">The access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns>Result</returns>
    public bool TryWrite(IEnumerable<(AnyPath, byte[])> files, EntryAccess access = EntryAccess.Reset, TransactionSource? transactionSource = null, IdentitySource? identitySource = null) => false;

    public bool TryDelete(IEnumerable<AnyPath> paths, EntryAccess access = EntryAccess.Reset, TransactionSource? transactionSource = null, IdentitySource? identitySource = null) => false;

    #endregion


    #endregion

    private IReadOnlyDictionary<string, OutlookEntry> GetUsers(EntryPath entryPath)
    {
        // The service gives users no date, so every user entry gets the minimum UTC time as its
        // version.
        return UserService((ServiceKey)entryPath).GetUsers().Select(o => new OutlookEntry(entryPath, o.EntryName!, DateTimeUtility.UtcMinValue)).ToSafeImmutableDictionary(o => o.Name);
    }

    #endregion

    #region ICopyFileSystem9

    bool ICopyFileSystem9.TryMoveTo(AnyPath sourcePath, IFileSystem9 anyFileSystem9, AnyPath targetPath, EntryMoveOptions options, TransactionSource? transactionSource, IdentitySource? identitySource)
        => base.TryMoveTo(sourcePath, anyFileSystem9, targetPath, options, transactionSource, identitySource);

    bool ICopyFileSystem9.TryMoveFrom(IFileSystem9 anyFileSystem9, AnyPath sourcePath, AnyPath targetPath, EntryMoveOptions options, TransactionSource? transactionSource, IdentitySource? identitySource)
        => base.TryMoveFrom(anyFileSystem9, sourcePath, targetPath, options, transactionSource, identitySource);

    bool ICopyFileSystem9.TryCopyTo(AnyPath sourcePath, DateTime?[] sourceVersions, IComponentSystem9 anyFileSystem9, AnyPath targetPath, EntryCopyOptions options, FileSystem9CopyCallback? callback, TransactionSource? transactionSource, IdentitySource? identitySource)
        => base.TryCopyTo(sourcePath, sourceVersions, anyFileSystem9, targetPath, options, callback, transactionSource, identitySource);

    bool ICopyFileSystem9.TryCopyFrom(IComponentSystem9 anyFileSystem9, AnyPath sourcePath, DateTime?[] sourceVersions, AnyPath targetPath, EntryCopyOptions options, FileSystem9CopyCallback? callback, TransactionSource? transactionSource, IdentitySource? identitySource)
        => base.TryCopyFrom(anyFileSystem9, sourcePath, sourceVersions, targetPath, options, callback, transactionSource, identitySource);

    #endregion

    #region IDriveFileSystem9

    /// <summary>
    /// Gets the drives below the reference path.
    /// </summary>
    /// <param name="referencePath">The reference path.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns>All mounted drive path under reference</returns>
    public IEnumerable<EntryPath> GetDrivesBelow(AnyPath referencePath, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var entryPath = TryParse(referencePath);
        return FindDrivesBelow(entryPath, transactionSource, identitySource);
    }

    /// <summary>
    /// Finds the drives below the entry path.
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    private IEnumerable<EntryPath> FindDrivesBelow(EntryPath entryPath, TransactionSource? transactionSource, IdentitySource? identitySource)
    {
        // Below length 3, every child is walked until user level. Each user folder of type Drive
        // is one drive.
        if (entryPath.Length < 3)
            return GetChildren((AnyPath)entryPath, EntryAccess.Read, transactionSource, identitySource)
                .SelectMany(o => FindDrivesBelow(o, transactionSource, identitySource));
        if (entryPath.Length == 3)
        {
            var entry = TryGetEntry((AnyPath)entryPath);
            if (entry is not null && entry.Type == EntryVersionType.Drive)
                return new SingleItemList<EntryPath>(entryPath);
        }
        return Array.Empty<EntryPath>();
    }

    /// <summary>
    /// Gets the volumes found on the system.
    /// </summary>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    public IEnumerable<DriveInformation> GetVolumes(TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        return Array.Empty<DriveInformation>();
    }

    /// <summary>
    /// Gets the owner path for a drive contains <paramref name="referencePath"/>
    /// </summary>
    /// <param name="referencePath">The reference path.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    public EntryPath GetOwnerDrive(AnyPath referencePath, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var entryPath = TryParse(referencePath);
        if (entryPath.Length < 3)
            return null!;
        // The first three segments, the user folder, are the drive owning any deeper path. Shorter
        // paths have no owning drive and give null.
        return entryPath[..3];
    }

    /// <summary>
    /// Gets the type and display information about a specified path.
    /// </summary>
    /// <param name="anyPath">The path.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    public DriveInformation? GetDriveInformation(AnyPath anyPath, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var outlookEntry = GetEntry(anyPath);
        // Only user-level entries typed as drives get drive information. The volume ID is the
        // user's ID.
        if (outlookEntry.Type != EntryVersionType.Drive)
            return null;
        return new DriveInformation(default, null, null, null, outlookEntry.Name, new VolumeID(outlookEntry.UserID, null), outlookEntry, null);
    }

    /// <summary>
    /// Mounts the specified volume.
    /// </summary>
    /// <param name="volumeID"></param>
    /// <param name="mountPath">mountPath will receive mount point. If mountPath is not empty string, it will be used as a hint. In such case, additional parameter indicates whether mountpoint will be restricted to the exact same path (if true) or if your driver can use the nearest available path in FS9 tree instead (if false)</param>
    /// <param name="access">Access rights for the mounted drive</param>
    /// <param name="temporary">Defines whether this drive is temporary (and not saved) or permanent (and remembered).</param>
    public EntryPath MountVolume(VolumeID volumeID, EntryPath? mountPath = null, EntryAccess access = EntryAccess.Lock, bool temporary = true) => null!;

    /// <summary>
    /// Unmounts the specified drive at mount path.
    /// </summary>
    /// <param name="mountPath">The mount path.</param>
    public void UnmountVolume(EntryPath mountPath)
    {
    }

    public string? LoadEncryptionKey(VolumeID volumeID) => null;

    public bool IsVolumeLocked(VolumeID volumeID) => false;

    public void LockVolume(VolumeID volumeID)
    {
    }

    public void UnlockVolume(VolumeID volumeID, string encryptionKey, bool temporary = true)
    {
    }

    public bool IsVolumePlugged(VolumeID volumeID) => true;

    public void PlugVolume(VolumeID volumeID, bool temporary = true)
    {
    }

    public void UnplugVolume(VolumeID volumeID)
    {
    }

    #endregion
}
