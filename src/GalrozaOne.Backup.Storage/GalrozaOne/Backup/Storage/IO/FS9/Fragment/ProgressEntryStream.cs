using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;

namespace GalrozaOne.Backup.Storage.IO.FS9.Fragment;

/// <summary>
/// The stream of a version being written in a <see cref="FragmentFileSystem9"/>: its main data goes to a fork of the
/// version; other forks are added through <see cref="FragmentFileSystem9.CreateFork"/>. When it is disposed, the
/// version is written (version file with the references of its forks' fragments, .info and folder).
/// </summary>
internal sealed class ProgressEntryStream : EntryStream
{
    private readonly FragmentFileSystem9 fileSystem;
    private readonly TransactionSource? transactionSource;
    private readonly IdentitySource? identitySource;

    /// <summary>
    /// The version being written.
    /// </summary>
    public FragmentVersionEntry VersionEntry { get; }

    public ProgressEntryStream(FragmentFileSystem9 fileSystem, FragmentVersionEntry versionEntry, Stream mainFork,
        TransactionSource? transactionSource, IdentitySource? identitySource)
        : base(mainFork, versionEntry.GetPath(), versionEntry.GetCreationTime(), EntryForkID.MainData)
    {
        this.fileSystem = fileSystem;
        VersionEntry = versionEntry;
        this.transactionSource = transactionSource;
        this.identitySource = identitySource;
    }

    /// <inheritdoc />
    protected override void FinalizeDispose()
    {
        base.FinalizeDispose();
        fileSystem.WriteVersion(VersionEntry, transactionSource, identitySource);
    }
}

/// <summary>
/// Holds the stream of a version being written, whose attributes are changed.
/// </summary>
internal struct StorageSlot
{
    public ProgressEntryStream? Handle;
}
