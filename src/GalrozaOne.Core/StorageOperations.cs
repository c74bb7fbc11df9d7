using System.IO;
using GalrozaOne.IO.FS9;
using GalrozaOne.Server;

/// <summary>
/// Adapts the storage handler to the Prilanix API contract; every operation is passed through
/// unchanged, so behaviour and errors come from the handler.
/// </summary>
internal sealed class StorageOperations : OperationsPrilanixApi
{
    private readonly IStorageOperationsPrilanixApi9 _operationsPrilanixApi;

    public StorageOperations(IStorageOperationsPrilanixApi9 operationsPrilanixApi)
    {
        _operationsPrilanixApi = operationsPrilanixApi;
    }

    /// <summary>
    /// Namespace under which these operations are exposed; must differ from the keyrings one
    /// ("keyrings").
    /// </summary>
    public override string Namespace => "storage";

    public override Stream GetFilesContent(EntryPath[] paths, GalrozaOne.Core.Objects.Security.AccountName accountName) => _operationsPrilanixApi.GetFilesContent(paths, accountName);

    /// <summary>
    /// Second content variant, forwarded as is to the handler's own GetFilesContent2.
    /// </summary>
    public override Stream GetFilesContent2(EntryPath[] paths, GalrozaOne.Core.Objects.Security.AccountName accountName) => _operationsPrilanixApi.GetFilesContent2(paths, accountName);

    public override void SetFilesContent(Stream data, bool force, GalrozaOne.Core.Objects.Security.AccountName accountName) => _operationsPrilanixApi.SetFilesContent(data, force, accountName);

    public override void DeleteFiles(EntryPath[] paths, bool recurse, GalrozaOne.Core.Objects.Security.AccountName accountName) => _operationsPrilanixApi.DeleteFiles(paths, recurse, accountName);
}
