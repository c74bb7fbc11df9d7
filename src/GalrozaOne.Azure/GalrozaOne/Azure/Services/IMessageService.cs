using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using GalrozaOne.Azure.Http;
using GalrozaOne.Azure.IO.FS9;
using GalrozaOne.Azure.Models;

namespace GalrozaOne.Azure.Services;

/// <summary>
/// Messages service
/// </summary>
public interface IMessageService
{
    /// <summary>
    /// Gets the message details as JSON.
    /// </summary>
    /// <param name="entry">The message path.</param>
    /// <param name="client"></param>
    /// <returns></returns>
    Task<Message> GetJsonMessage(OutlookEntry entry, IAsyncHttpClient client);

    /// <summary>
    /// Gets the message.
    /// </summary>
    /// <param name="entry">The entry.</param>
    /// <param name="client"></param>
    /// <returns></returns>
    Task<Stream?> GetMimeMessage(OutlookEntry entry, IAsyncHttpClient client);

    /// <summary>
    /// Puts the message.
    /// </summary>
    /// <param name="parentEntry">The entry.</param>
    /// <param name="name">The name.</param>
    /// <param name="message">The message.</param>
    /// <returns></returns>
    Message PutJsonMessage(OutlookEntry parentEntry, string name, Message message);

    /// <summary>
    /// Puts the mail folder.
    /// </summary>
    /// <param name="parentEntry">The entry.</param>
    /// <param name="name">The name.</param>
    /// <returns></returns>
    MailFolder? PutMailFolder(OutlookEntry parentEntry, string name);

    /// <summary>
    /// Deletes the mail folder designated by the entry.
    /// </summary>
    void DeleteMailFolder(OutlookEntry mailFolder);

    /// <summary>
    /// Deletes the message designated by the path.
    /// </summary>
    void DeleteMessage(OutlookEntry path);

    /// <summary>
    /// Gets the message.
    /// </summary>
    /// <param name="entry">The entry.</param>
    /// <param name="projections">The projections.</param>
    IEnumerable<Message?> GetJsonMessages(OutlookEntry entry, params string?[] projections);

    /// <summary>
    /// Gets the mail folders.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    IEnumerable<MailFolder> GetMailFolders(OutlookEntry? path);

    /// <summary>
    /// Adds an attachment to the given message of the given user; the attachment may be null and so
    /// may the result.
    /// </summary>
    public Attachment? PutAttachment(string userID, string messageID, Attachment? attachment);

    /// <summary>
    /// Copies the message to another folder
    /// </summary>
    /// <param name="sourceEntry"></param>
    /// <param name="targetParentEntry"></param>
    /// <param name="newName"></param>
    void CopyMessage(OutlookEntry sourceEntry, OutlookEntry? targetParentEntry, string? newName);

    /// <summary>
    /// Copies a mail folder to another folder, but the mail folder needs to be already created,
    /// otherwise it will be a message!
    /// </summary>
    /// <param name="sourceEntry"></param>
    /// <param name="targetParentEntry"></param>
    /// <param name="newName"></param>
    void CopyMailFolder(OutlookEntry sourceEntry, OutlookEntry? targetParentEntry, string? newName);

    /// <summary>
    /// Moves a message from one place to another
    /// </summary>
    /// <param name="sourceEntry"></param>
    /// <param name="targetParentEntry"></param>
    /// <param name="newName"></param>
    void MoveMessage(OutlookEntry sourceEntry, OutlookEntry? targetParentEntry, string? newName);

    /// <summary>
    /// Moves a mail folder to another folder, but the mail folder needs to be already created,
    /// otherwise it will be a message!
    /// </summary>
    /// <param name="sourceEntry"></param>
    /// <param name="targetParentEntry"></param>
    /// <param name="newName"></param>
    void MoveMailFolder(OutlookEntry sourceEntry, OutlookEntry? targetParentEntry, string? newName);

    /// <summary>
    /// Opens an upload session for an attachment of the given size on a message, for content sent
    /// in chunks through PutChunkToSession; returns null when no session client is available.
    /// </summary>
    HttpClient? GetAttachmentUploadSessionHttpClient(string userID, string messageID, Attachment? attachment, long size);

    /// <summary>
    /// Sends one chunk through an upload session client. Start and end give the byte range of this
    /// chunk within the whole attachment, and totalLength is its full size; for example a first
    /// chunk of 4 bytes out of 10 has start 0 and end 3 when the end is inclusive. Unlike the drive
    /// version these ranges are signed longs.
    /// </summary>
    void PutChunkToSession(byte[] data, HttpClient uploadSessionHttpClient, long startRange, long endRange, long totalLength);
}
