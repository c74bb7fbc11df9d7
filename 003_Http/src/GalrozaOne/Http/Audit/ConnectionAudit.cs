namespace GalrozaOne.Http.Audit;

/// <summary>
/// Counts of a network connection use: connections made, bytes sent and received.
/// </summary>
public record ConnectionAudit(long Connections, long BytesSent, long BytesReceived)
{
    public static readonly ConnectionAudit Zero = new(0, 0, 0);

    public ConnectionAudit Add(ConnectionAudit? other) =>
        other == null ? this : new(Connections + other.Connections, BytesSent + other.BytesSent, BytesReceived + other.BytesReceived);
}
