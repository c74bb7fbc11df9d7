using GalrozaOne.AzureFileSystem.Models;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;

namespace GalrozaOne.AzureFileSystem.Services
{
    /// <summary>
    /// Includes all drive-related services.
    /// </summary>
    public interface IDriveService
    {
        /// <summary>
        /// Gets the file from entry.
        /// </summary>
        /// <param name="path">The entry.</param>
        DriveItemContent GetFileFromEntry(IAzurePath path);

        /// <summary>
        /// Writes the stream as the content of the file at the entry.
        /// </summary>
        void PutFileFromEntry(IAzurePath entry, Stream stream);
        /// <summary>
        /// Opens an upload session for the path; the returned client is then handed to
        /// PutChunkToSession for each chunk.
        /// </summary>
        HttpClient GetUploadSessionHttpClient(IAzurePath path);
        /// <summary>
        /// Sends one chunk of a session upload. Ranges are unsigned byte offsets within
        /// totalLength, so a chunk can never start at a negative offset.
        /// </summary>
        void PutChunkToSession(byte[] data, HttpClient uploadSessionHttpClient, ulong startRange, ulong endRange, ulong totalLength);
        IEnumerable<DriveItem> GetItemChildren(IAzurePath path);
        IEnumerable<DriveItem> GetDriveItemChildren(IAzurePath path);
        void DeleteItem(IAzurePath path);
        /// <summary>
        /// Returns the item at the path; the Try prefix suggests a miss does not throw.
        /// </summary>
        DriveItem TryGetDriveItem(IAzurePath path);
        /// <summary>
        /// Patches the specified entry.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <param name="patchContent">Content of the patch.</param>
        /// <param name="spec">Optional. The comma-separated list of specified properties. For example: $select=createdBy,description</param>
        /// <returns></returns>
        System.Uri PatchItem(IAzurePath entry, object patchContent, string spec = null);
        /// <summary>
        /// Creates a folder at the path and returns a string result; ignoreConflict and packageType
        /// are optional.
        /// </summary>
        string CreateFolder(IAzurePath path, bool ignoreConflict = false, string packageType = null);
        System.Uri GetDriveItemDownloadLink(IAzurePath entry);
        IEnumerable<Drive> GetDrives(IAzurePath path);
        System.Uri PostItem(IAzurePath entry, object patchContent, string spec = null);
        Permissions GetPermissions(IAzurePath path);
        void SetPermissions(IAzurePath path, ICollection<Permission> permissions);
        /// <summary>
        /// Waits on a long-running job given its status URI, such as one returned by PatchItem or
        /// PostItem.
        /// </summary>
        void Await(System.Uri asyncJobStatusUri);
    }
}
