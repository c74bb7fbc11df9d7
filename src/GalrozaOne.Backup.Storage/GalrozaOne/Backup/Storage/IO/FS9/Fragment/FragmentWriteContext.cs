using GalrozaOne.IO;

namespace GalrozaOne.Backup.Storage.IO.FS9.Fragment;

/// <summary>
/// Counts the bytes written for one fragment (after compression and encryption).
/// </summary>
internal sealed class FragmentWriteContext
{
    /// <summary>
    /// The bytes written so far.
    /// </summary>
    public int TotalBytes { get; private set; }

    /// <summary>
    /// Handler of <see cref="EventStream.WriteData"/>.
    /// </summary>
    public void OnTransfer(object? sender, EventStreamTransferEventArgs e) => TotalBytes += (int)e.BytesTransferred;
}
