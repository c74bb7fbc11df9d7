namespace GalrozaOne.Http.Audit;

/// <summary>
/// Use of the network by an HTTP client: connections opened, bytes of content sent and received.
/// </summary>
public class HttpAudit
{
    private long _connections;
    private long _bytesSent;
    private long _bytesReceived;

    public long Connections => Interlocked.Read(ref _connections);
    public long BytesSent => Interlocked.Read(ref _bytesSent);
    public long BytesReceived => Interlocked.Read(ref _bytesReceived);

    public void AddConnection() => Interlocked.Increment(ref _connections);
    public void AddSent(long count) => Interlocked.Add(ref _bytesSent, count);
    public void AddReceived(long count) => Interlocked.Add(ref _bytesReceived, count);
}
