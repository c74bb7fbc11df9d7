namespace GalrozaOne.AzureFileSystem.Services;

using Http;
using Models;
using Newtonsoft.Json.Linq;
using System.Net.Http;

/// <summary>
/// DriveGraphService: folders, upload sessions and permissions
/// </summary>
public partial class DriveGraphService
{
    /// <summary>
    /// Creates the folder under its parent item (or drive root).
    /// </summary>
    /// <returns>The created folder's ID</returns>
    private string CreateFolderCore(IAzurePath path, bool ignoreConflict)
    {
        var createFolder = new CreateFolder
        {
            Name = path.Name,
            Folder = new JObject(),
            ConflictBehavior = ignoreConflict ? ConflictBehavior.Replace : ConflictBehavior.Fail,
        };
        var (httpResponseMessage, driveItem) = TryCreateFolderIfNeeded(path.GetParentItemOrDrive(),
            () => Client.Post<DriveItem>(path.GetParentItemOrDrive().GetDriveItemPath("children"), createFolder));
        CheckError(httpResponseMessage);
        return driveItem.ID;
    }

    /// <summary>
    /// Gets the upload session HTTP client: its base address is the session's pre-authorized upload URL.
    /// </summary>
    public HttpClient GetUploadSessionHttpClient(IAzurePath path)
    {
        var (response, createUploadSessionResponse) = TryCreateFolderIfNeeded(path,
            () => Client.Post<CreateUploadSessionsResponse>(path.GetDriveItemPath("createUploadSession"),
                new CreateUploadSessionsRequestMessage { Item = new ItemProperty { ConflictBehavior = ConflictBehavior.Replace } }));
        CheckError(response);
        var sessionClient = Client.CreateAnonymousClient();
        sessionClient.BaseAddress = new Uri(createUploadSessionResponse.UploadUrl);
        return sessionClient;
    }

    /// <summary>
    /// Sets the roles of the item's permissions.
    /// </summary>
    public void SetPermissions(IAzurePath path, ICollection<Permission> permissions)
    {
        foreach (var permission in permissions)
            CheckError(Client.Patch(path.GetDriveItemPath($"permissions/{permission.Id}"), new JObject { ["roles"] = new JArray(permission.Roles ?? []) }));
    }
}
