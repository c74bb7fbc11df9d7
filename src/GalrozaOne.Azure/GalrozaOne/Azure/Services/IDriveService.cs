using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using GalrozaOne.Azure.Models;

namespace GalrozaOne.Azure.Services;

/// <summary>
/// Azure Graph service
/// </summary>
public interface IDriveService
{
    /// <summary>
    /// Get a file from Azure as a HTTP stream
    /// </summary>
    DriveItemContent GetFileFromEntry(IAzurePath path);

    /// <summary>
    /// Upload a file to OneDrive
    /// </summary>
    void PutFileFromEntry(IAzurePath entry, Stream stream);

    /// <summary>
    /// Gets the upload session HTTP client.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    HttpClient GetUploadSessionHttpClient(IAzurePath path);

    /// <summary>
    /// Puts the chunk to session.
    /// </summary>
    /// <param name="data">The data.</param>
    /// <param name="uploadSessionHttpClient">The upload session HTTP client.</param>
    /// <param name="startRange">The start range.</param>
    /// <param name="endRange">The end range.</param>
    /// <param name="totalLength">Total length.</param>
    void PutChunkToSession(byte[] data, HttpClient uploadSessionHttpClient, ulong startRange, ulong endRange, ulong totalLength);

    /// <summary>
    /// Gets the drive item children.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    IEnumerable<DriveItem> GetItemChildren(IAzurePath path);

    /// <summary>
    /// Gets the drive item children.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    IEnumerable<DriveItem> GetDriveItemChildren(IAzurePath path);

    /// <summary>
    /// Deletes the item.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    void DeleteItem(IAzurePath path);

    /// <summary>
    /// Gets the drive item.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    public DriveItem TryGetDriveItem(IAzurePath path);

    /// <summary>
    /// Patches the specified resource,
    /// PATCH to the drive/https://learn.microsoft.com/en-us/onedrive/developer/rest-api/api/driveitem_update?view=odsp-graph-online.
    /// </summary>
    /// <param name="entry">The entry.</param>
    /// <param name="patchContent">Content of the patch.</param>
    /// <param name="spec">The spec.</param>
    /// <returns>Uri of an <see cref="AsyncJobStatus"/> if response is "Accepted", or <c>null</c> if response is "No Content".</returns>
    Uri? PatchItem(IAzurePath entry, object patchContent, string? spec = null);

    /// <summary>
    /// Creates the folder.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="ignoreConflict">If <c>true</c>, do not throw an exception if folder already exists, else silently overwrite it.</param>
    /// <param name="packageType">Type of the package. <c>"bundle"</c> makes it appear as a folder, any other value or <c>null</c> makes it appear as "??mail??" on share point</param>
    /// <returns>Drive item ID</returns>
    string CreateFolder(IAzurePath path, bool ignoreConflict = false, string? packageType = null);

    /// <summary>
    /// Gets the (temporary) file content download link.
    /// </summary>
    /// <param name="entry">The entry.</param>
    /// <returns></returns>
    Uri? GetDriveItemDownloadLink(IAzurePath entry);

    /// <summary>
    /// Gets all drives from the particular path.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    IEnumerable<Drive> GetDrives(IAzurePath path);

    /// <summary>
    /// Posts the item.
    /// </summary>
    /// <param name="entry">The entry.</param>
    /// <param name="patchContent">Content of the patch.</param>
    /// <param name="spec">The spec.</param>
    /// <returns>Uri of an <see cref="AsyncJobStatus"/> if response is "Accepted", or <c>null</c> if response is "No Content".</returns>
    Uri? PostItem(IAzurePath entry, object patchContent, string? spec = null);

    /// <summary>
    /// Gets the permissions.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    Permissions GetPermissions(IAzurePath path);

    /// <summary>
    /// Sets the permissions.
    /// See also https://learn.microsoft.com/en-us/graph/api/driveitem-post-invite?view=graph-rest-1.0&amp;tabs=http
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="permissions">The permissions.</param>
    void SetPermissions(IAzurePath path, ICollection<Permission> permissions);

    /// <summary>
    /// Awaits the specified URI until the job is complete.
    /// </summary>
    /// <param name="asyncJobStatusUri">The asynchronous job status URI.</param>
    void Await(Uri asyncJobStatusUri);
}
