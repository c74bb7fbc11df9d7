using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Log;
using GalrozaOne.IO.FS9;
using GalrozaOne.Values;

/// <summary>
/// Records entries that were not processed because they have no version
/// </summary>
internal sealed class NotProcessedNoVersionWriter : BackupTaskProcessor
{
    protected override void LogNotProcessedUpToDate(EntryPath entryPath, TransferSessionContext context)
    {
        CoreEvent9.TransferEntryNotProcessedNoVersion.Write(new ProtectedPathValue(entryPath, context.EncryptionKey));
    }
}
