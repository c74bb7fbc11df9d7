using GalrozaOne.IO.FS9;

namespace GalrozaOne.Log;

/// <summary>
/// Extension helpers that wrap an ILog9Writer in a filtering or disk-queued writer; the wrapped
/// writer receives whatever passes through.
/// </summary>
public static class Log9WriterExtensions
{
    /// <summary>
    /// Returns a writer that excludes raw log root events
    /// </summary>
    /// <param name="writer"></param>
    /// <returns></returns>
    public static ILog9Writer WithoutLogRootRaw(this ILog9Writer writer) =>
        new FilterLog9Writer(writer, new SingleItemList<Log9EventID>(Event9.LogRootRaw), null);

    /// <summary>
    /// With a queue.
    /// </summary>
    /// <param name="writer">The writer.</param>
    /// <param name="fileSystem">The file system.</param>
    /// <param name="subDirectory">The sub directory.</param>
    /// <param name="sendSliceSize">Size of the send slice.</param>
    /// <returns></returns>
    public static ILog9Writer WithQueue(this ILog9Writer writer,
        IFileSystem9? fileSystem = default,
        EntryPath? subDirectory = default,
        int sendSliceSize = 100000)
    {
        // A null file system falls back to the local one, so callers can queue to disk without
        // supplying any file system.
        fileSystem ??= UnifiedFileSystem9.Local;
        return new DiskQueueLog9Writer(fileSystem, writer, subDirectory, sendSliceSize);
    }

    /// <summary>
    /// With a queue on the local disk, holding up to <paramref name="diskQueueSize"/> entries per send.
    /// </summary>
    /// <param name="writer">The writer.</param>
    /// <param name="diskQueueSize">The number of queued entries sent at once (the agent's disk queue size setting).</param>
    /// <returns></returns>
    public static ILog9Writer WithQueue(this ILog9Writer writer, int diskQueueSize)
        => writer.WithQueue(sendSliceSize: diskQueueSize);
}
