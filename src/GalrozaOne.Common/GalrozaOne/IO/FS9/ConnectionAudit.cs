namespace GalrozaOne.IO.FS9;

/// <summary>
/// Counts of the network operations a file system made, and of the retries among them.
/// </summary>
public class ConnectionAudit
{
    public static readonly ConnectionAudit Zero = new ConnectionAudit(0, 0);

    public ConnectionAudit(long operations, long retries)
    {
        Operations = operations;
        Retries = retries;
    }

    public long Operations { get; }

    public long Retries { get; }

    /// <summary>The sum of both audits (a null one counts as zero)</summary>
    public ConnectionAudit Add(ConnectionAudit? other)
        => other == null ? this : new ConnectionAudit(Operations + other.Operations, Retries + other.Retries);
}
