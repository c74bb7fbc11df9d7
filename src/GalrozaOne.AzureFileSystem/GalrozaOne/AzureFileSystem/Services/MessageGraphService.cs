using GalrozaOne.AzureFileSystem.Common;
using GalrozaOne.AzureFileSystem.Models;
using GalrozaOne.AzureFileSystem.IO.FS9;
using System.Net.Http;
using System.Net.Http.Headers;
using GalrozaOne.AzureFileSystem.Http;
using Newtonsoft.Json;
using GalrozaOne.Utility;

namespace GalrozaOne.AzureFileSystem.Services;

/// <summary>
/// Message service over Graph
/// </summary>
/// <seealso cref="GraphService" />
/// <seealso cref="IMessageService" />
public class MessageGraphService : GraphService, IMessageService
{
    /// <summary>
    /// Initializes a new instance of the <see cref="MessageGraphService"/> class.
    /// </summary>
    /// <param name="client">The client.</param>
    public MessageGraphService(AzureHttpClient client)
        : base(client)
    {
    }

    /// <summary>
    /// Gets JSON message.
    /// </summary>
    /// <param name="entry">The entry.</param>
    /// <param name="client">The client.</param>
    /// <exception cref="ArgumentException">Not a message</exception>
    public Task<Message> GetJsonMessage(OutlookEntry entry, IAsyncHttpClient? client = null)
    {
        if (entry.MessageID == null)
            throw new ArgumentException("Not a message");
        string query = $"users/{entry.UserID}/messages/{entry.MessageID}";
        return (client ?? Client).Invoke<Message>(query, "GET");
    }

    /// <summary>
    /// Gets the mime message.
    /// </summary>
    /// <param name="entry">The entry.</param>
    /// <param name="client">The client.</param>
    /// <exception cref="ArgumentException">Not a message</exception>
    public Task<Stream> GetMimeMessage(OutlookEntry entry, IAsyncHttpClient? client = null)
    {
        if (entry.MessageID == null)
            throw new ArgumentException("Not a message");
        string query = $"users/{entry.UserID}/messages/{entry.MessageID}/$value";
        return (client ?? Client).Invoke<Stream>(query, "GET");
    }

    /// <summary>
    /// Puts the message based on JSON.
    /// </summary>
    /// <param name="parentEntry">The parent entry.</param>
    /// <param name="name">The name.</param>
    /// <param name="message">The message.</param>
    /// <exception cref="ArgumentException">Parent is not a folder</exception>
    public Message PutJsonMessage(OutlookEntry parentEntry, string name, Message message)
    {
        if (parentEntry.FolderID == null)
            throw new ArgumentException("Parent is not a folder");
        var resource = $"users/{parentEntry.UserID}/mailFolders/{parentEntry.FolderID}/messages";
        // The file name carries both the subject and the internet message ID; they overwrite any
        // subject and ID already present in the JSON so the stored message matches its path.
        var entryName = new OutlookEntryName(name);
        message.Subject = entryName.Subject;
        message.InternetMessageID = entryName.MessageID;

        // inject legacy extended properties into the message
        var sentDateTime = message.GetProperty<DateTimeOffset?>("sentDateTime");
        var receivedDateTime = message.GetProperty<DateTimeOffset?>("receivedDateTime");
        message.UpdateProperty<List<SingleValueLegacyExtendedProperty>>("singleValueExtendedProperties",
        singleValueExtendedProperties =>
        {
            // as SentDateTimeUtc cannot be overwritten after creation, we inject the original, using legacy extended properties
            // https://learn.microsoft.com/en-us/exchange/client-developer/sentdatetimeutc
            if (singleValueExtendedProperties == null)
                singleValueExtendedProperties = new List<SingleValueLegacyExtendedProperty>();
            // This property is always added, even when neither date is present, so every message
            // stored through this method carries it.
            singleValueExtendedProperties
                .Add(new SingleValueLegacyExtendedProperty { FullID = "Integer 0x0E07", Value = "4" });
            // Each date is injected only when the source JSON carries it; an absent date is left
            // for the server to fill in at creation.
            if (sentDateTime != null)
                singleValueExtendedProperties.Add(new SingleValueLegacyExtendedProperty { FullID = "SystemTime 0x0039", Value = sentDateTime.Value.ToString("o") });
            if (receivedDateTime != null)
                singleValueExtendedProperties.Add(new SingleValueLegacyExtendedProperty { FullID = "SystemTime 0x0E06", Value = receivedDateTime.Value.ToString("o") });
            return singleValueExtendedProperties;
        });
        // The whole property dictionary is posted, so fields not modelled on Message are kept as
        // long as they are in the dictionary.
        var (response, newMessage) = Client.Post<Message>(resource, message.Dictionary);
        CheckError(response);
        return newMessage;
    }

    /// <summary>
    /// Puts the mail folder.
    /// </summary>
    /// <param name="parentEntry">The parent entry.</param>
    /// <param name="name">The name.</param>
    public MailFolder PutMailFolder(OutlookEntry parentEntry, string name)
    {
        var resource = GetFolderResourceFromEntry(parentEntry);
        var (response, mailFolder) = Client.Post<MailFolder>(resource, new MailFolder { DisplayName = name, IsHidden = false });
        CheckError(response);
        return mailFolder;
    }

    private static string GetFolderResourceFromEntry(OutlookEntry parentEntry)
    {
        // A path of length 3 stands for the user's mailbox root, so new folders go to the
        // top-level collection rather than a child folder collection.
        if (parentEntry.Length == 3)
            return $"users/{parentEntry.UserID}/mailFolders";
        if (parentEntry.FolderID == null)
            throw new ArgumentException("Parent is not a folder");
        return $"users/{parentEntry.UserID}/mailFolders/{parentEntry.FolderID}/childFolders";
    }

    /// <summary>
    /// Deletes the mail folder.
    /// </summary>
    /// <param name="mailFolder">The mail folder.</param>
    /// <exception cref="ArgumentException">Entry is not a folder</exception>
    public void DeleteMailFolder(OutlookEntry mailFolder)
    {
        if (mailFolder.FolderID == null)
            throw new ArgumentException("Entry is not a folder");
        string query = $"users/{mailFolder.UserID}/mailFolders/{mailFolder.FolderID}";
        var response = Client.Delete(query);
        CheckError(response);
    }

    /// <summary>
    /// Deletes the message.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <exception cref="UnauthorizedAccessException">Path is too short for a message.</exception>
    public void DeleteMessage(OutlookEntry path)
    {
        // Fewer than four path components cannot name a message, so the request is refused before
        // any call is made.
        if (path.Length < 4)
            throw new UnauthorizedAccessException("Path is too short for a message.");
        string query = $"users/{path.UserID}/messages/{path.MessageID}";
        var response = Client.Delete(query);
        // CheckError is only reached on a failure status.
        if (!response.IsSuccessStatusCode)
            CheckError(response);
    }

    /// <summary>
    /// Gets the messages from JSON.
    /// </summary>
    /// <param name="entry">The entry.</param>
    /// <exception cref="ArgumentException">Parent is not a folder</exception>
    public IEnumerable<Message> GetJsonMessages(OutlookEntry entry, params string[] projections)
    {
        if (entry.FolderID == null)
            throw new ArgumentException("Parent is not a folder");
        string resource = $"users/{entry.UserID}/mailFolders/{entry.FolderID}/messages";
        // get folder messages
        var query = ApplyCustomProjections("", projections)
          // use max page size
          .SetUriQueryParameter("$top", "1000")
          // get MAPI property that contains sent date
          .SetUriQueryParameter("$expand", "singleValueExtendedProperties($filter=Id eq 'LONG 0x0E08')");
        // Results are returned lazily; the request runs only when the caller enumerates.
        return QueryValues<Message>($"{resource}?{query}", 2);
    }

    /// <summary>
    /// Gets the mail folders.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <exception cref="UnauthorizedAccessException">Path is too short for a folder.</exception>
    public IEnumerable<MailFolder> GetMailFolders(OutlookEntry path)
    {
        if (path.Length < 3)
            throw new UnauthorizedAccessException("Path is too short for a folder.");
        // Length 3 lists top-level folders; longer paths list the child folders of the folder
        // named by the path.
        string resource = path.Length == 3 ? $"users/{path.UserID}/mailFolders" : $"users/{path.UserID}/mailFolders/{path.FolderID}/childFolders";
        try
        {
            // Read() evaluates the query right away, so a FileNotFoundException from the request
            // surfaces inside this try and is turned into an empty list.
            var folders = QueryValues<MailFolder>(resource, 2).Read();
            return folders;
        }
        catch (FileNotFoundException)
        {
            return Array.Empty<MailFolder>();
        }
    }

    /// <summary>
    /// Puts the attachment without stream.
    /// </summary>
    /// <param name="userID">The user identifier.</param>
    /// <param name="messageID">The message identifier.</param>
    /// <param name="attachment">The attachment.</param>
    public Attachment PutAttachment(string userID, string messageID, Attachment attachment)
    {
        var resource = $"users/{userID}/messages/{messageID}/attachments";
        var (response, createdAttachment) = Client.Post<Attachment>(resource, attachment);
        CheckError(response);
        return createdAttachment;
    }

    /// <summary>
    /// Gets the attachment upload session HTTP client.
    /// </summary>
    /// <param name="userID">The user identifier.</param>
    /// <param name="messageID">The message identifier.</param>
    /// <param name="attachment">The attachment.</param>
    /// <param name="size">The size.</param>
    public HttpClient GetAttachmentUploadSessionHttpClient(string userID, string messageID, Attachment attachment, long size)
    {
        // https://learn.microsoft.com/en-us/graph/api/attachment-createuploadsession?view=graph-rest-1.0#example
        var resource = $"users/{userID}/messages/{messageID}/attachments/createUploadSession";
        var createUploadSessionRequest = new CreateAttachmentRequest()
        { AttachmentItem = new AttachmentItem { AttachmentType = "file", IsInline = attachment.IsInline, Name = attachment.Name, Size = size, ContentType = attachment.ContentType } };
        var (response, createUploadSessionResponse) = Client.Post<CreateUploadSessionsResponse>(resource, createUploadSessionRequest);
        CheckError(response);
        // The upload URL is pre-authorized, so chunks are sent from an anonymous client with the
        // upload URL as base address rather than through the authenticated client.
        var tempClient = Client.CreateAnonymousClient();
        tempClient.BaseAddress = new Uri(createUploadSessionResponse.UploadUrl);
        return tempClient;
    }

    /// <summary>
    /// Puts the chunk to session.
    /// </summary>
    /// <param name="data">The data.</param>
    /// <param name="uploadSessionHttpClient">The upload session HTTP client.</param>
    /// <param name="startRange">The start range.</param>
    /// <param name="endRange">The end range.</param>
    /// <param name="totalLength">The total length.</param>
    public void PutChunkToSession(byte[] data, HttpClient uploadSessionHttpClient, long startRange, long endRange, long totalLength)
    {
        // Ranges are inclusive on both ends, so bytes 0-327679 give a length of 327680; the data
        // buffer must hold at least that many bytes from index 0.
        var length = (int)(endRange - startRange + 1);
        CheckError(uploadSessionHttpClient
          .Invoke((c) =>
              c.PutAsync("", GetContentRange(data, startRange, endRange, totalLength, length))));
    }

    private static ByteArrayContent GetContentRange(byte[] data, long startRange, long endRange, long totalLength, int length)
    {
        // Only the first length bytes of data are sent, so a reused buffer larger than the chunk
        // is allowed. Content-Range follows the "bytes start-end/total" form, for example "bytes
        // 0-327679/1000000".
        return new ByteArrayContent(data, 0, length)
        { Headers = { { "Content-Length", length.ToString() }, { "Content-Range", $"bytes {startRange}-{endRange}/{totalLength}" } } };
    }

    /// <summary>
    /// Copies the message.
    /// </summary>
    /// <param name="sourceEntry">The source entry.</param>
    /// <param name="targetParentEntry">The target parent entry.</param>
    /// <param name="newName">The new name.</param>
    public void CopyMessage(OutlookEntry sourceEntry, OutlookEntry targetParentEntry, string newName)
    {
        RelocateMessage(sourceEntry, targetParentEntry, newName, true);
    }

    /// <summary>
    /// Moves the message.
    /// </summary>
    /// <param name="sourceEntry">The source entry.</param>
    /// <param name="targetParentEntry">The target parent entry.</param>
    /// <param name="newName">The new name.</param>
    public void MoveMessage(OutlookEntry sourceEntry, OutlookEntry targetParentEntry, string newName)
    {
        RelocateMessage(sourceEntry, targetParentEntry, newName, false);
    }

    /// <summary>
    /// Relocates a message (copy or move)
    /// </summary>
    private void RelocateMessage(OutlookEntry sourceEntry, OutlookEntry targetParentEntry, string newName, bool copy)
    {
        var messageId = sourceEntry.MessageID;
        // A move is skipped when the source already sits under the target parent, since the API
        // would only return the same message; a copy always goes through the API so a distinct new
        // message exists.
        if (copy || sourceEntry.GetParent() != targetParentEntry)
        {
            // https://learn.microsoft.com/fr-fr/graph/api/message-copy?view=graph-rest-1.0
            // https://learn.microsoft.com/fr-fr/graph/api/message-move?view=graph-rest-1.0
            var copyRequest = new Dictionary<string, object>
          {
            { "destinationId", targetParentEntry.FolderID! }
          };
            var (r, m) = Client.Post<Message>($"users/{sourceEntry.UserID}/messages/{messageId}/{(copy ? "copy" : "move")}", copyRequest);
            CheckError(r);
            // Copy and move both return the resulting message, whose ID can differ from the source
            // ID, so later steps must address the returned ID and not the original.
            messageId = m.ID;
        }

        // Renaming only patches the subject; the entry name also carries the internet message ID,
        // which is left as is because a stored message keeps the ID given at creation.
        if (newName != sourceEntry.Name)
        {
            var entryName = new OutlookEntryName(newName);
            var displacedMessage = new Message
            {
                Subject = entryName.Subject
            };
            CheckError(Client.Patch($"users/{sourceEntry.UserID}/messages/{messageId}", displacedMessage));
        }
    }

    /// <summary>
    /// Copies a mail folder.
    /// </summary>
    /// <param name="sourceEntry">The source entry.</param>
    /// <param name="targetParentEntry">The target parent entry.</param>
    /// <param name="newName">The new name.</param>
    public void CopyMailFolder(OutlookEntry sourceEntry, OutlookEntry targetParentEntry, string newName)
    {
        RelocateMailFolder(sourceEntry, targetParentEntry, newName, true);
    }

    /// <summary>
    /// Moves a mail folder.
    /// </summary>
    /// <param name="sourceEntry">The source entry.</param>
    /// <param name="targetParentEntry">The target parent entry.</param>
    /// <param name="newName">The new name.</param>
    public void MoveMailFolder(OutlookEntry sourceEntry, OutlookEntry targetParentEntry, string newName)
    {
        RelocateMailFolder(sourceEntry, targetParentEntry, newName, false);
    }

    /// <summary>
    /// Relocates a mail folder (copy or move)
    /// </summary>
    /// <param name="sourceEntry">The source entry.</param>
    /// <param name="targetParentEntry">The target parent entry.</param>
    /// <param name="newName">The new name.</param>
    private void RelocateMailFolder(OutlookEntry sourceEntry, OutlookEntry targetParentEntry, string newName, bool copy)
    {
        var folderId = sourceEntry.FolderID;
        // Same rule as for messages: a move inside the same parent is skipped, a copy always
        // creates a new folder.
        if (copy || sourceEntry.GetParent() != targetParentEntry)
        {
            // https://learn.microsoft.com/en-us/graph/api/mailfolder-copy?view=graph-rest-1.0
            // https://learn.microsoft.com/en-us/graph/api/mailfolder-move?view=graph-rest-1.0
            var copyRequest = new Dictionary<string, object>
          {
            { "destinationId", targetParentEntry.FolderID! }
          };
            var (r, m) = Client.Post<MailFolder>($"users/{sourceEntry.UserID}/mailFolders/{folderId}/{(copy ? "copy" : "move")}", copyRequest);
            CheckError(r);
            // The folder ID after a copy or move comes from the response, so the rename below
            // targets the folder that now exists in the target parent.
            folderId = m.ID;
        }

        if (newName != sourceEntry.Name)
        {
            var mailFolder = new MailFolder
            {
                DisplayName = newName
            };
            CheckError(Client.Patch($"users/{sourceEntry.UserID}/mailFolders/{folderId}", mailFolder));
        }
    }

    /// <summary>
    /// Applies the custom projections.
    /// </summary>
    /// <param name="query">The query.</param>
    /// <param name="projections">The projections.</param>
    private static string ApplyCustomProjections(string query, string[] projections)
    {
        // With no projections the query is returned unchanged, so the server default field set
        // applies.
        if (projections == null || projections.Length == 0) return query;
        return query.SetUriQueryParameter("$select", string.Join(",", projections));
    }
}
