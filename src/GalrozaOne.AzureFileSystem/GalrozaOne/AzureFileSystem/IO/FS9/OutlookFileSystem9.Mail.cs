using GalrozaOne.AzureFileSystem.Models;
using GalrozaOne.AzureFileSystem.Services;
using GalrozaOne.Cache;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Utility;
using System.Collections.Immutable;

namespace GalrozaOne.AzureFileSystem.IO.FS9;

/// <summary>
/// Outlook file system 9: mailboxes read, messages loaded and saved
/// </summary>
public partial class OutlookFileSystem9
{
    /// <summary>
    /// Graph takes at most 20 requests in one batch
    /// </summary>
    private const int GraphBatchSize = 20;

    /// <summary>
    /// Upload session chunks are multiples of 320 KiB, as Graph asks
    /// </summary>
    private static readonly int AttachmentChunkSize = (int)UnitsUtility.KiB(320) * 10;

    /// <summary>
    /// Initializes a new instance of the <see cref="OutlookFileSystem9"/> class, reaching Graph with the credentials it is given.
    /// </summary>
    public OutlookFileSystem9()
    {
        _supportedProtocols = new[] { "outlook" };
        _cacheContextKey = "OutlookFileSystem9.CacheContext." + Guid.NewGuid().ToString("N");
        _entryCaches = new MemoryCache<string, MailboxCacheHolder>().AsThreadSafe();
        _messageForkCache = CacheFactory.AsThreadSafe(new MemoryCache<OutlookEntry, ForkStreamSet>(UnitsUtility.mn(1), true));
        _servicesLimits = new MemoryCache<string, ImmutableArray<GalrozaOne.IO.Limit.ILimit>>().AsThreadSafe();
        _messageGraphServices = new MemoryCache<ServiceKey, MessageGraphService>().AsThreadSafe();
    }

    /// <summary>
    /// Loads the MIME and JSON forks of messages of one mailbox, in batches.
    /// </summary>
    /// <param name="outlookEntries">The outlook entries.</param>
    /// <param name="mailbox">The mailbox.</param>
    /// <returns>The forks by entry; a message that failed to load is left out</returns>
    private IDictionary<OutlookEntry, ForkStreamSet> LoadMessageForks(IEnumerable<OutlookEntry> outlookEntries, string mailbox)
    {
        var messageForks = new Dictionary<OutlookEntry, ForkStreamSet>();
        var (batchingHttpClient, httpClient, pendingActions) = LoadPendingMessageForks(outlookEntries, messageForks);
        // the requests were counted against the mailbox's limits as they were queued
        if (batchingHttpClient is not null && httpClient is not null)
            batchingHttpClient.SendChunked(httpClient, RetryTimeout, GraphBatchSize);
        foreach (var pendingAction in pendingActions)
            pendingAction();
        return messageForks;
    }

    /// <summary>
    /// Preloads the messages of a batch of entries; entries not found are passed on all the same.
    /// </summary>
    /// <param name="entryPaths">The entry paths.</param>
    private IEnumerable<EntryPath> PreloadBatch(EntryPath[] entryPaths)
    {
        try
        {
            GetMessageForks(entryPaths.OfType<OutlookEntry>());
        }
        catch (FileNotFoundException)
        {
        }
        catch (FileSystem9EntryNotFoundException)
        {
        }
        return entryPaths;
    }

    /// <summary>
    /// Gets the messages of a mail folder (a mailbox's root holds folders only).
    /// </summary>
    /// <param name="outlookEntry">The folder entry.</param>
    private IEnumerable<OutlookEntry> GetMessagesChildren(OutlookEntry outlookEntry)
    {
        if (outlookEntry.FolderID is null)
            return Array.Empty<OutlookEntry>();
        IReadOnlyCollection<Message> messages = Array.Empty<Message>();
        WithMessageService(outlookEntry, o => messages = o.GetJsonMessages(outlookEntry, "id", "subject", "internetMessageId", "lastModifiedDateTime").Read());
        return messages.Select(o => new OutlookEntry(outlookEntry, o.GetEntryName(".eml").EntryName, o.LastModifiedDateTime ?? DateTimeUtility.UtcMinValue,
            o.Length, outlookEntry.FolderID, o.ID));
    }

    /// <summary>
    /// Gets the sub-folders of a mailbox or of a mail folder.
    /// </summary>
    /// <param name="outlookEntry">The mailbox or folder entry.</param>
    /// <param name="access">The access.</param>
    private IEnumerable<OutlookEntry> GetDirectoryChildren(OutlookEntry outlookEntry, EntryAccess access)
    {
        IEnumerable<MailFolder> mailFolders = Array.Empty<MailFolder>();
        WithMessageService(outlookEntry, o => mailFolders = o.GetMailFolders(outlookEntry));
        // the service gives folders no date
        return mailFolders.Select(o => new OutlookEntry(outlookEntry, o.EntryName, DateTimeUtility.UtcMinValue, null, o.ID));
    }

    /// <summary>
    /// Gets the entry, creating the missing mail folders when asked to.
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <param name="create">if set to <c>true</c>, a missing folder (and its missing parents) is created.</param>
    private OutlookEntry GetEntry(EntryPath entryPath, bool create)
    {
        if (TryGetEntry((AnyPath)entryPath) is { } outlookEntry)
            return outlookEntry;
        // a mailbox is never created, only its folders
        if (!create || entryPath.Length <= 3)
            throw new FileSystem9EntryNotFoundException("Mail folder/user was not found", entryPath);
        var parent = GetEntry(entryPath.GetParent(), true);
        MailFolder? mailFolder = null;
        WithMessageService(parent, o => mailFolder = o.PutMailFolder(parent, entryPath.Name));
        ClearCache(entryPath);
        return new OutlookEntry(parent, mailFolder!.EntryName, DateTimeUtility.UtcMinValue, null, mailFolder.ID);
    }

    /// <summary>
    /// Gets the entry (creating it if missing) and runs the action on it.
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <param name="action">The action.</param>
    private void WithEntry(EntryPath entryPath, Action<OutlookEntry> action)
        => WithEntry(entryPath, outlookEntry =>
        {
            action(outlookEntry);
            return 0;
        });

    /// <summary>
    /// Saves a written message: creates it in its folder from its JSON fork, then uploads the attachments of its MIME fork.
    /// </summary>
    /// <param name="forkedEntryPath">The written entry, with its forks.</param>
    private void SaveMessageFork(ForkedEntryPath forkedEntryPath)
    {
        var parent = GetEntry(forkedEntryPath.GetParent(), true);
        var message = new Message();
        if (forkedEntryPath.Bundle.GetStream(JsonEntryForkID) is { } jsonStream)
            message.FromStream(jsonStream);
        Message? newMessage = null;
        WithMessageService(parent, o => newMessage = o.PutJsonMessage(parent, forkedEntryPath.Name, message));
        UpdateMime(parent, newMessage!, forkedEntryPath);
    }

    /// <summary>
    /// Uploads an attachment in one request.
    /// </summary>
    /// <param name="outlookEntry">An entry of the message's mailbox.</param>
    /// <param name="jsonMessage">The created message.</param>
    /// <param name="attachment">The attachment.</param>
    /// <param name="stream">The attachment's content.</param>
    private void SaveOneShotAttachment(OutlookEntry outlookEntry, Message jsonMessage, Attachment attachment, Stream stream)
    {
        stream.SeekToBegin();
        attachment.ContentBytes = stream.ReadAllBytes((int)stream.Length);
        WithMessageService(outlookEntry, o => o.PutAttachment(outlookEntry.UserID!, jsonMessage.ID!, attachment), 1, stream.Length);
    }

    /// <summary>
    /// Uploads an attachment through an upload session, chunk after chunk.
    /// </summary>
    /// <param name="outlookEntry">An entry of the message's mailbox.</param>
    /// <param name="jsonMessage">The created message.</param>
    /// <param name="attachment">The attachment.</param>
    /// <param name="stream">The attachment's content.</param>
    private void SaveChunkedAttachment(OutlookEntry outlookEntry, Message jsonMessage, Attachment attachment, Stream stream)
    {
        stream.SeekToBegin();
        var length = stream.Length;
        var requestsCount = (int)((length + AttachmentChunkSize - 1) / AttachmentChunkSize) + 1;
        WithMessageService(outlookEntry, o =>
        {
            using var uploadSessionHttpClient = o.GetAttachmentUploadSessionHttpClient(outlookEntry.UserID!, jsonMessage.ID!, attachment, length);
            var buffer = new byte[AttachmentChunkSize];
            for (long start = 0; start < length;)
            {
                var read = stream.ReadAll(buffer, 0, (int)Math.Min(buffer.Length, length - start));
                o.PutChunkToSession(buffer, uploadSessionHttpClient, start, start + read - 1, length);
                start += read;
            }
        }, requestsCount, length);
    }
}
