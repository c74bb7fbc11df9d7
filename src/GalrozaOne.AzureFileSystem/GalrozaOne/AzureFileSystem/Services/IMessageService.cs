/*
 * Declares mail operations over OutlookEntry paths: reading a message as JSON or as a MIME stream
 * through a caller-supplied async client, creating, listing, copying, moving and deleting messages
 * and mail folders, and adding attachments directly or through an upload session. For chunked
 * uploads, the client returned by GetAttachmentUploadSessionHttpClient is the one that
 * PutChunkToSession takes for each chunk.
 */
using GalrozaOne.AzureFileSystem.Http;
using GalrozaOne.AzureFileSystem.IO.FS9;
using GalrozaOne.AzureFileSystem.Models;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace GalrozaOne.AzureFileSystem.Services
{
    public interface IMessageService
    {
        Task<Message> GetJsonMessage(OutlookEntry entry, IAsyncHttpClient client);
        Task<Stream> GetMimeMessage(OutlookEntry entry, IAsyncHttpClient client);
        Message PutJsonMessage(OutlookEntry parentEntry, string name, Message message);
        MailFolder PutMailFolder(OutlookEntry parentEntry, string name);
        void DeleteMailFolder(OutlookEntry mailFolder);
        void DeleteMessage(OutlookEntry path);
        IEnumerable<Message> GetJsonMessages(OutlookEntry entry, params string[] projections);
        IEnumerable<MailFolder> GetMailFolders(OutlookEntry path);
        Attachment PutAttachment(string userID, string messageID, Attachment attachment);
        void CopyMessage(OutlookEntry sourceEntry, OutlookEntry targetParentEntry, string newName);
        void CopyMailFolder(OutlookEntry sourceEntry, OutlookEntry targetParentEntry, string newName);
        void MoveMessage(OutlookEntry sourceEntry, OutlookEntry targetParentEntry, string newName);
        void MoveMailFolder(OutlookEntry sourceEntry, OutlookEntry targetParentEntry, string newName);
        HttpClient GetAttachmentUploadSessionHttpClient(string userID, string messageID, Attachment attachment, long size);
        /// <summary>
        /// The offsets and total length are long here, unlike the ulong ranges of the drive
        /// service's chunk method.
        /// </summary>
        void PutChunkToSession(byte[] data, HttpClient uploadSessionHttpClient, long startRange, long endRange, long totalLength);
    }
}
