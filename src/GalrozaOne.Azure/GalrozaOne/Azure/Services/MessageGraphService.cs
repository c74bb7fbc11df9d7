/*
 * Wraps Microsoft Graph mail endpoints so that Outlook entries (user, folder and message
 * identifiers) can be read, created, copied, moved, renamed and deleted as messages and mail
 * folders. Most operations build a relative "users/{id}/..." URL from the entry and send it
 * through the inherited Client. They then pass the HTTP response to CheckError, which is expected
 * to turn failures into exceptions. Large attachments use a two-step flow:
 * GetAttachmentUploadSessionHttpClient opens an upload session and returns a client bound to its
 * URL, and PutChunkToSession is then called once per byte range with that client.
 */
using System.Net.Http;
using GalrozaOne.Azure.Common;
using GalrozaOne.Azure.Http;
using GalrozaOne.Azure.IO.FS9;
using GalrozaOne.Azure.Models;
using GalrozaOne.Utility;
using Newtonsoft.Json.Linq;

namespace GalrozaOne.Azure.Services;

/// <summary>
/// Service that uses Graph to obtain messages information.
/// </summary>
public class MessageGraphService : GraphService, IMessageService
{
    /// <summary>
    /// Gets a message as Graph content.
    /// </summary>
    public Task<Message> GetJsonMessage(OutlookEntry entry, IAsyncHttpClient? client)
    {
        // A null MessageID means the entry does not point at a message, so no request is sent. A
        // caller-supplied client takes priority over the default Client.
        if (entry.MessageID == null)
            throw new ArgumentException($"Not a message");
        return (client ?? Client).Invoke<Message>($"users/{entry.UserID}/messages/{entry.MessageID}",
            "GET");
    }

    /// <summary>
    /// Gets the message as MIME.
    /// </summary>
    public Task<Stream> GetMimeMessage(OutlookEntry entry, IAsyncHttpClient? client)
    {
        if (entry.MessageID == null)
            throw new ArgumentException($"Not a message");
        // The "$value" segment asks Graph for the raw MIME content instead of the JSON
        // representation.
        return (client ?? Client).Invoke<Stream>($"users/{entry.UserID}/messages/{entry.MessageID}/$value",
            "GET");
    }

    /// <summary>
    /// Puts the JSON message.
    /// </summary>
    public Message PutJsonMessage(OutlookEntry parentEntry, string name, Message message)
    {
        if (parentEntry.FolderID == null)
            throw new ArgumentException($"Parent is not a folder");
        var url = $"users/{parentEntry.UserID}/mailFolders/{parentEntry.FolderID}/messages";
        // The entry name is parsed into a subject and an internet message ID, and these overwrite
        // whatever the passed message already holds.
        var entryName = new OutlookEntryName(name);
        message.Subject = entryName.Subject;
        message.InternetMessageID = entryName.MessageID;
        // If the message has no extended property list yet, one is created; otherwise the property
        // is appended to the existing list. The message is then posted as its raw dictionary.
        message.UpdateProperty<List<SingleValueLegacyExtendedProperty>>("singleValueExtendedProperties", o =>
        {
            o ??= [];
            o.Add(new SingleValueLegacyExtendedProperty { FullID = "Integer 0x0E07", Value = "4" });
            return o;
        });
        var (response, newMessage) = Client.Post<Message>(url, message.Dictionary);
        CheckError(response);
        return newMessage;
    }

    /// <summary>
    /// Puts the mail folder, and returns the new entry
    /// </summary>
    public MailFolder PutMailFolder(OutlookEntry parentEntry, string name)
    {
        // Parent entries of length 3 create a top-level folder, and deeper entries create a child
        // folder under their FolderID.
        var relativePath = GetMailFolderUrl(parentEntry);
        var (response, newMailFolder) =
            Client.Post<MailFolder>(relativePath, new MailFolder { DisplayName = name, IsHidden = false });
        CheckError(response);
        return newMailFolder;
    }

    private static string GetMailFolderUrl(OutlookEntry entry)
    {
        // Length 3 maps to the user's root folder collection. Any other length must carry a
        // FolderID or the call throws.
        if (entry.Length == 3)
            return $"users/{entry.UserID}/mailFolders";
        if (entry.FolderID == null)
            throw new ArgumentException($"Parent is not a folder");
        return $"users/{entry.UserID}/mailFolders/{entry.FolderID}/childFolders";
    }

    /// <summary>
    /// Deletes a folder
    /// </summary>
    public void DeleteMailFolder(OutlookEntry mailFolder)
    {
        if (mailFolder.FolderID == null)
            throw new ArgumentException($"Entry is not a folder");
        var url = $"users/{mailFolder.UserID}/mailFolders/{mailFolder.FolderID}";
        var response = Client.Delete(url);
        CheckError(response);
    }

    /// <summary>
    /// Deletes the message.
    /// </summary>
    public void DeleteMessage(OutlookEntry path)
    {
        // Entries shorter than 4 cannot hold a message ID, so the call is rejected with
        // UnauthorizedAccessException rather than ArgumentException.
        if (path.Length < 4)
            throw new UnauthorizedAccessException($"Path is too short for a message.");
        var messageUrl = $"users/{path.UserID}/messages/{path.MessageID}";
        var response = Client.Delete(messageUrl);
        // http://graph.microsoft.com/en-us/docs/overview/errors
        if (response.IsSuccessStatusCode)
            return;
        CheckError(response);
    }

    /// <summary>
    /// Gets messages as Graph entries
    /// </summary>
    public IEnumerable<Message> GetJsonMessages(OutlookEntry entry, params string[] projections)
    {
        if (entry.FolderID == null)
            throw new ArgumentException($"Parent is not a folder");
        var relativePath = $"users/{entry.UserID}/mailFolders/{entry.FolderID}/messages";
        // The query string starts empty. "$select" is added only when projections are given; for
        // example, ["subject","from"] gives "$select=subject,from". "$top" and the single extended
        // property "$expand" are always added.
        var url = GetUriQueryParameterSelect("", projections)
            .SetUriQueryParameter("$top", "1000")
            .SetUriQueryParameter("$expand", "singleValueExtendedProperties($filter=Id eq 'LONG 0x0E08')");
        return QueryValues<Message>($"{relativePath}?{url}");
    }

    /// <summary>
    /// Gets the mail folders.
    /// </summary>
    public IEnumerable<MailFolder> GetMailFolders(OutlookEntry path)
    {
        if (path.Length < 3)
            throw new UnauthorizedAccessException($"Path is too short for a folder.");
        // Length 3 lists the user's top-level folders; deeper paths list the children of FolderID.
        // Lengths below 3 were rejected just above.
        var relativeUrl = path.Length == 3
            ? $"users/{path.UserID}/mailFolders"
            : $"users/{path.UserID}/mailFolders/{path.FolderID}/childFolders";
        try
        {
            // A FileNotFoundException from the query is treated as "no folders" and yields an
            // empty collection instead of propagating.
            return QueryValues<MailFolder>(relativeUrl).Read();
        }
        catch (FileNotFoundException)
        {
            return [];
        }
    }

    /// <summary>
    /// Puts the attachment on the server.
    /// </summary>
    public Attachment PutAttachment(string userID, string messageID, Attachment attachment)
    {
        var url = $"users/{userID}/messages/{messageID}/attachments";
        var (response, newAttachment) = Client.Post<Attachment>(url, attachment);
        CheckError(response);
        return newAttachment;
    }

    /// <summary>
    /// Starts an upload session for an attachment
    /// </summary>
    /// <returns>HTTP client targeting the upload session</returns>
    public HttpClient GetAttachmentUploadSessionHttpClient(string userID, string messageID, Attachment attachment, long size)
    {
        var url = $"users/{userID}/messages/{messageID}/attachments/createUploadSession";
        // The session request describes the attachment as a file, and its declared size is taken
        // from the size argument rather than from the attachment object.
        var postObject = new CreateAttachmentRequest
        {
           AttachmentItem = new AttachmentItem
                            {
                                AttachmentType = "file",
                                IsInline = attachment.IsInline,
                                Name = attachment.Name,
                                Size = size,
                                ContentType = attachment.ContentType
                            }
        };
        var (response, uploadSessionResponse) = Client.Post<CreateUploadSessionsResponse>(url, postObject);
        CheckError(response);
        // The upload URL returned by Graph becomes the base address of an anonymous client, so
        // later chunk PUTs go to that URL with an empty relative path.
        var httpClient = Client.CreateAnonymousClient();
        httpClient.BaseAddress = new(uploadSessionResponse.UploadUrl);
        return httpClient;
    }

    /// <summary>
    /// Puts a data block on the attachment
    /// </summary>
    public void PutChunkToSession(byte[] data, HttpClient uploadSessionHttpClient, long startRange, long endRange, long totalLength)
    {
        // The range is inclusive. For example, start 0 and end 4095 give 4096 bytes, and data must
        // hold at least that many bytes from index 0. The result is cast to int, so one chunk must
        // fit in an int.
        var length = (int)(endRange - startRange + 1);
        var response = uploadSessionHttpClient.Invoke(c => c.PutAsync("", CreatePutChunkContent(data, startRange, endRange, totalLength, length)));
        CheckError(response);
    }

    private static ByteArrayContent CreatePutChunkContent(byte[] data, long startRange, long endRange, long totalLength, int length)
    {
        var content = new ByteArrayContent(data, 0, length);
        content.Headers.Add("Content-Length", $"{length}");
        // For the chunk above with a 10000-byte total, the header reads "bytes 0-4095/10000".
        content.Headers.Add("Content-Range", $"bytes {startRange}-{endRange}/{totalLength}");
        return content;
    }

    /// <summary>
    /// Copies a message to another folder
    /// </summary>
    public void CopyMessage(OutlookEntry sourceEntry, OutlookEntry targetParentEntry, string newName)
    {
        CopyOrMoveMessage(sourceEntry, targetParentEntry, newName, true);
    }

    /// <summary>
    /// Moves a message to another folder
    /// </summary>
    public void MoveMessage(OutlookEntry sourceEntry, OutlookEntry targetParentEntry, string newName)
    {
        CopyOrMoveMessage(sourceEntry, targetParentEntry, newName, false);
    }

    /// <summary>
    /// copyOrMove true means copy and false means move. A move into the entry's current parent
    /// skips the Graph call and can only rename.
    /// </summary>
    private void CopyOrMoveMessage(OutlookEntry sourceEntry, OutlookEntry targetParentEntry, string newName, bool copyOrMove)
    {
        var messageID = sourceEntry.MessageID!;
        // Is not really a move
        if (copyOrMove || sourceEntry.GetParent() != targetParentEntry)
        {
            var folderParameters = new Dictionary<string, object> { { "destinationId", targetParentEntry.FolderID! } };
            var response = Client.Post<Message>($"users/{sourceEntry.UserID}/messages/{messageID}/{(copyOrMove ? "copy" : "move")}", folderParameters);
            CheckError(response.Response);
            // Later steps use the ID returned by the copy or move, so a rename patches the new
            // message, not the source.
            messageID = response.Result.ID;
        }
        // message renaming
        if (newName != sourceEntry.Name)
        {
            var entryName = new OutlookEntryName(newName);
            var response = Client.Patch($"users/{sourceEntry.UserID}/messages/{messageID}", new Message { Subject = entryName.Subject });
            CheckError(response);
        }
    }

    /// <summary>
    /// Copies a mail folder to another folder
    /// </summary>
    public void CopyMailFolder(OutlookEntry sourceEntry, OutlookEntry targetParentEntry, string newName)
    {
        CopyOrMoveMailFolder(sourceEntry, targetParentEntry, newName, true);
    }

    /// <summary>
    /// Moves a mail folder to another folder
    /// </summary>
    public void MoveMailFolder(OutlookEntry sourceEntry, OutlookEntry targetParentEntry, string newName)
    {
        CopyOrMoveMailFolder(sourceEntry, targetParentEntry, newName, false);
    }

    private void CopyOrMoveMailFolder(OutlookEntry sourceEntry, OutlookEntry targetParentEntry, string newName, bool copyOrMove)
    {
        var folderID = sourceEntry.FolderID!;
        // Is not really a move
        if (copyOrMove || sourceEntry.GetParent() != targetParentEntry)
        {
            var folderParameters = new Dictionary<string, object> { { "destinationId", targetParentEntry.FolderID! } };
            var response = Client.Post<MailFolder>($"users/{sourceEntry.UserID}/mailFolders/{folderID}/{(copyOrMove ? "copy" : "move")}", folderParameters);
            CheckError(response.Response);
            // The returned folder ID replaces the source ID, so a copied folder is the one that
            // gets renamed.
            folderID = response.Result.ID;
        }
        // mail folder renaming
        if (newName != sourceEntry.Name)
        {
            // Folders are renamed by sending the new name unparsed as DisplayName, unlike
            // messages, whose subject is taken from the parsed name.
            var response = Client.Patch($"users/{sourceEntry.UserID}/mailFolders/{folderID}", new MailFolder { DisplayName = newName });
            CheckError(response);
        }
    }

    // Adds a select to a URL
    private static string GetUriQueryParameterSelect(string url, string[] select)
    {
        // A null or empty selection returns the URL unchanged, so no empty "$select" parameter is
        // emitted.
        if (select?.Length is null or 0) return url;
        return url.SetUriQueryParameter("$select", string.Join(",", select));
    }
}
