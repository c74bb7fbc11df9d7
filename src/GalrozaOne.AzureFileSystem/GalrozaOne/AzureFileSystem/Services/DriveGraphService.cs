namespace GalrozaOne.AzureFileSystem.Services;

using System.Net;
using Cache;
using Common;
using Exceptions;
using Http;
using Log;
using Models;
using Threading;
using System.Net.Http;
using System.Net.Http.Headers;
using Utility;

/// <summary>
/// DriveGraphService
/// </summary>
public partial class DriveGraphService : GraphService, IDriveService
{
    /// <summary>
    /// The redirects
    /// </summary>
    private static readonly HttpStatusCode[] Redirects = [HttpStatusCode.Found, HttpStatusCode.Moved, HttpStatusCode.Redirect];

    /// <summary>
    /// The drives cache
    /// </summary>
    private readonly ICache<string, IReadOnlyCollection<Drive>> drivesCache = new MemoryCache<string, IReadOnlyCollection<Drive>>();

    /// <summary>
    /// Initializes a new instance of the <see cref="DriveGraphService"/> class.
    /// </summary>
    /// <param name="client">The client.</param>
    public DriveGraphService(AzureHttpClient client)
        : base(client)
    {
    }

    public DriveItemContent GetFileFromEntry(IAzurePath path)
    {
        // Caps redirect following so a redirect loop cannot run forever.
        const int maxRedirectCount = 20;
        var result = new DriveItemContent();

        // This throws FileNotFoundException unless the server answers Found, so the null check
        // below only guards a Found response without a Location.
        var driveItemDownloadLink = GetDriveItemDownloadLink(path);
        if (driveItemDownloadLink is null)
            return result;

        // The download link points outside the API, so it is fetched with a client that sends no
        // credentials.
        using var httpClient = Client.CreateAnonymousClient();
        var response = httpClient.Invoke(client => client.GetAsync(driveItemDownloadLink));
        CheckError(response);

        // processing possibly *several* redirects
        for (var redirectCount = 0; Redirects.Contains(response.StatusCode) && redirectCount < maxRedirectCount; redirectCount++)
        {
            var nextLocation = response.Headers.Location;
            // A redirect without Location keeps the same response, so the loop just spends its
            // count and ends.
            if (nextLocation is not null)
            {
                response = httpClient.Invoke(client => client.GetAsync(nextLocation));
                CheckError(response);
            }
        }

        // After 20 redirects the last redirect response is returned as content.
        result.Content = response.Content;
        return result;

    }

    /// <summary>
    /// Puts the file provided by the entry.
    /// </summary>
    /// <param name="entry">The entry.</param>
    /// <param name="stream">The stream.</param>
    public void PutFileFromEntry(IAzurePath entry, Stream stream)
    {
        var response = TryCreateFolderIfNeeded(entry, () =>
        {
            // Rewinds the stream because the delegate may run twice when the parent folder has to
            // be created first.
            stream.Seek(0, SeekOrigin.Begin);
            // not quite as the documentation says
            var requestContent = new StreamContent(stream);
            requestContent.Headers.ContentType = new MediaTypeHeaderValue("application/x-binary");

            string url = entry.GetDriveItemPath("content");
            return Client.Put(url, requestContent);
        });

        CheckError(response);
    }

    public void PutChunkToSession(byte[] data, HttpClient uploadSessionHttpClient, ulong startRange, ulong endRange, ulong totalLength)
    {
        var content = new ByteArrayContent(data);
        // Range ends are inclusive, so bytes 0-9 give a length of 10.
        content.Headers.Add("Content-Length", (endRange - startRange + 1).ToString());
        content.Headers.Add("Content-Range", $"bytes {startRange}-{endRange}/{totalLength}");

        var response = uploadSessionHttpClient.Invoke(client => client.PutAsync("", content));
        if (!response.IsSuccessStatusCode)
            throw new ConnectionException(new ExceptionCode(response.StatusCode.ToString()), response.RequestMessage.RequestUri, new WebException(response.Content.ReadAsStringAsync().Result));
    }

    /// <summary>
    /// Gets the item children.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    public IEnumerable<DriveItem> GetItemChildren(IAzurePath path)
    {
        var children = path.GetDriveItemPath("children");
        Log9.Write($"Uri for {path} is {children}");
        return GetDriveItemChildren(children);
    }

    public IEnumerable<DriveItem> GetDriveItemChildren(IAzurePath path)
    {
        var children = path.GetDriveItemPath("children");
        return GetDriveItemChildren(children);
    }

    private IEnumerable<DriveItem> GetDriveItemChildren(string uriPath)
    {
        return QueryValues<DriveItem>(uriPath);
    }

    /// <summary>
    /// Deletes the item.
    /// </summary>
    /// <param name="path">The path.</param>
    public void DeleteItem(IAzurePath path)
    {
        CheckError(Client.Delete(path.GetDriveItemPath()));
    }

    /// <summary>
    /// Will retry the operation if a not found error comes.
    /// This case means that in fact, the folder does not yet exist, so it creates it!
    /// </summary>
    private (HttpResponseMessage httpResponseMessage, TResult result) TryCreateFolderIfNeeded<TResult>(IAzurePath entry, Func<(HttpResponseMessage httpResponseMessage, TResult result)> func)
    {
        // A NotFound answer is taken to mean a missing parent folder; the parent is created once
        // and the call repeated once, with no further retry.
        var (httpResponseMessage, result) = func();
        if (httpResponseMessage.StatusCode != HttpStatusCode.NotFound)
            return (httpResponseMessage, result);

        // creates parent as a folder
        CreateFolder(entry.GetParentItemOrDrive());

        // retries the operation
        return func();
    }

    /// <summary>
    /// Will retry the operation if a not found error comes.
    /// This case means that in fact, the folder does not yet exist, so it creates it!
    /// </summary>
    private HttpResponseMessage TryCreateFolderIfNeeded(IAzurePath entry, Func<HttpResponseMessage> func)
    {
        // Same rule as above: one parent creation and exactly one retry; a second NotFound is
        // returned as is.
        var httpResponseMessage = func();
        if (httpResponseMessage.StatusCode != HttpStatusCode.NotFound)
            return httpResponseMessage;

        // creates parent as a folder
        CreateFolder(entry.GetParentItemOrDrive());

        // retries the operation
        return func();
    }

    /// <summary>
    /// Creates the folder.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="ignoreConflict">if set to <c>true</c> [ignore conflict].</param>
    /// <param name="packageType">Type of the package (currently: "oneNote" only).</param>
    /// <returns>The created folder's ID</returns>
    public string CreateFolder(IAzurePath path, bool ignoreConflict = false, string packageType = null)
    {
        // A path with no name, such as the drive root, needs no folder and yields null.
        if (path.Name is null)
            return null;
        return CreateFolderCore(path, ignoreConflict);
    }

    /// <summary>
    /// Tries to get a driveItem specified by a path
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>drive item if found, null if not found</returns>
    public DriveItem TryGetDriveItem(IAzurePath path)
    {
        return TryGetDriveItem(path, Client, false);
    }

    /// <summary>
    /// Performs a POST.
    /// </summary>
    /// <param name="entry">The entry.</param>
    /// <param name="patchContent">Content of the patch.</param>
    /// <param name="spec">Operation specification</param>
    /// <returns></returns>
    // ReSharper disable once UnusedMember.Global
    public Uri PostItem(IAzurePath entry, object patchContent, string spec = null)
    {
        var httpResponseMessage = Client.Post(entry.GetDriveItemPath(spec), patchContent);
        CheckError(httpResponseMessage);

        // Only Accepted means a long-running job; any other success returns null so Await does
        // nothing.
        if (httpResponseMessage.StatusCode != HttpStatusCode.Accepted)
            return null;
        // asynchronous status
        // https://learn.microsoft.com/en-us/onedrive/developer/rest-api/concepts/long-running-actions?view=odsp-graph-online
        return httpResponseMessage.Headers.GetValues(@"Location").SingleOrDefault() is { } asyncJobStatusLocation
            ? new Uri(asyncJobStatusLocation)
            : null;
    }

    /// <summary>
    /// Performs a PATCH
    /// </summary>
    /// <param name="entry">The entry.</param>
    /// <param name="patchContent">Content of the patch.</param>
    /// <param name="spec">Operation specification</param>
    /// <returns></returns>
    public Uri PatchItem(IAzurePath entry, object patchContent, string spec = null)
    {
        string uri = entry.GetDriveItemPath(spec);
        var httpResponseMessage = Client.Patch(uri, patchContent);
        CheckError(httpResponseMessage);

        // Same rule as PostItem: a job location is returned only for Accepted.
        if (httpResponseMessage.StatusCode != HttpStatusCode.Accepted)
            return null;
        // asynchronous status
        return httpResponseMessage.Headers.GetValues(@"Location").SingleOrDefault() is { } asyncJobStatusLocation
            ? new Uri(asyncJobStatusLocation)
            : null;
    }

    /// <summary>
    /// Tries to get a driveItem specified by a path
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="client">The client.</param>
    /// <param name="dontThrowOnMissingParent">if set to <c>true</c> [this means that request is from system things].</param>
    /// <returns>drive item if found, null if not found</returns>
    private static DriveItem TryGetDriveItem(IAzurePath path, AzureHttpClient client, bool dontThrowOnMissingParent)
    {
        var uri = path.GetDriveItemPath();
        var (httpResponseMessage, item) = client.Get<DriveItem>(uri);
        // When missing parents are not to throw, BadRequest and NotFound both read as "not found"
        // and return null before the error check.
        if (!dontThrowOnMissingParent && httpResponseMessage.StatusCode is HttpStatusCode.BadRequest or HttpStatusCode.NotFound) // not sure it is actually mandatory
            return null;
        CheckError(httpResponseMessage);
        return item;
    }

    /// <summary>
    /// Gets the drive item download link.
    /// </summary>
    /// <param name="entry">The entry.</param>
    /// <returns></returns>
    public Uri GetDriveItemDownloadLink(IAzurePath entry)
    {
        string uri = entry.GetDriveItemPath("content");
        var httpResponseMessage = Client.Get(uri);
        // The content endpoint answers with a redirect to the download URL; any other status is
        // reported as a missing file.
        if (httpResponseMessage.StatusCode == HttpStatusCode.Found)
            return httpResponseMessage.Headers.Location;
        throw new FileNotFoundException(httpResponseMessage.ReasonPhrase);
    }

    /// <summary>
    /// Gets the drives.
    /// </summary>
    public IEnumerable<Drive> GetDrives(IAzurePath path)
    {
        // DriveItem could be root drive
        return drivesCache.Get(path.GetResourcePath("drives"), GetDrives);
    }
    
    /// <summary>
    /// Drive lists are cached per resource path; a missing resource is cached as an empty list
    /// rather than an error.
    /// </summary>
    private IReadOnlyCollection<Drive> GetDrives(string path)
    {
        try
        {
            return QueryValues<Drive>(path).Read();
        }
        catch (FileNotFoundException)
        {
            return [];
        }
    }

    /// <summary>
    /// Gets the permissions.
    /// </summary>
    public Permissions GetPermissions(IAzurePath path)
    {
        var (httpResponseMessage, item) = Client.Get<Permissions>(path.GetDriveItemPath("permissions"));
        CheckError(httpResponseMessage);
        return item;
    }

    /// <summary>
    /// Awaits the specified asynchronous job status URL.
    /// </summary>
    /// <param name="asyncJobStatusUri">The asynchronous job status URL.</param>
    public void Await(Uri asyncJobStatusUri)
    {
        if (asyncJobStatusUri is null)
            return;

        var nextLocation = asyncJobStatusUri.ToString();
        do
        {
            var (httpResponseMessage, asyncJobStatus) = Client.Get<AsyncJobStatus>(nextLocation);
            CheckError(httpResponseMessage);
            // A Location header means the job moved on, so polling continues there at once without
            // waiting.
            var location = httpResponseMessage.Headers.TryGetValues(@"Location", out var locations) ? locations.SingleOrDefault() : null;
            if (location is not null)
            {
                nextLocation = location;
                continue;
            }

            var jobStatus = asyncJobStatus.Status;
            // Only these states keep polling, every 100 ms; any other status, including failure,
            // ends the wait without raising.
            if (jobStatus is AsyncJobStatusCode.inProgress or AsyncJobStatusCode.running or AsyncJobStatusCode.waiting)
            {
                // wait and retry
                Fiber.Sleep(100.ms());
                continue;
            }

            // nothing, then stop here
            break;
        } while (true);
    }
}
