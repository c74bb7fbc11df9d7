namespace GalrozaOne.Server.Client.Unified;

/// <summary>
/// Type of replication
/// - optimistic<br/>
/// Server replies with <c>success</c> without waiting for replication<br/>
/// <i>Suitable for real-time processes</i>
/// - pessimistic<br/>
/// Works only for <c>PUT</c> (and <c>DELETE</c>) when a single resource worth replication is targeted<br/>
/// Server waits for replication to be completed before replying<br/>
/// <i>Suitable for code snippets like </i><c>Move</c>
/// </summary>
public enum PrilanixApi9ClientReplication
{
    /// <summary>
    /// No replication
    /// </summary>
    None,
    /// <summary>
    /// See <see cref="PrilanixApi9ClientReplication"/>
    /// </summary>
    Optimistic,
    /// <summary>
    /// See <see cref="PrilanixApi9ClientReplication"/>
    /// </summary>
    Pessimistic
}
