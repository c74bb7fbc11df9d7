using GalrozaOne.IO;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;

namespace GalrozaOne.Server.IO.FS9;

public partial class PrilanixFileSystem9
{
    /// <summary>
    /// What a file being written needs to be sent: the buffered content goes to the server when the writer disposes
    /// the stream (see <see cref="OpenEntryStream"/>).
    /// </summary>
    private sealed class EntryStreamContext
    {
        public required PrilanixFileSystem9 FileSystem { get; init; }
        public DateTime? Timestamp { get; init; }
        public EntryAccess Access { get; init; }
        public TransactionSource Transaction { get; set; } = TransactionSource.None;
        public IdentitySource? Identity { get; init; }
        public EntryStream? Stream { get; set; }

        /// <summary>
        /// Sends the buffered content (the stream being disposed) as the file's content.
        /// </summary>
        public void OnStreamDisposing(object? sender, EventStreamDisposingEventArgs<Tuple<EntryPath, string>> e)
        {
            var (entryPath, mimeType) = e.UserData;
            var content = new EntryStream(e.Stream, entryPath, Stream?.Version ?? GalrozaOne.Time.Now.DateTimeUtc, EntryForkID.MainData, mimeType);
            FileSystem.ApplyWriteHeaders(content, Timestamp, Access, Transaction, Identity!);
        }
    }
}
