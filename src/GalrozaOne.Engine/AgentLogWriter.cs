using GalrozaOne.Backup;
using GalrozaOne.Log;

/// <summary>
/// Writes log entries to the agent that the factory gives, through its agent API.
/// </summary>
internal sealed class AgentLogWriter : ILog9Writer
{
    private readonly Func<IAgentApi> _agentFactory;

    public AgentLogWriter(Func<IAgentApi> agentFactory)
    {
        _agentFactory = agentFactory;
    }

    /// <inheritdoc />
    public Log9Level MinimumLevel => Log9Level.Debug;

    public void Dispose()
    {
    }

    /// <inheritdoc />
    public void Write(IEnumerable<Log9Entry> entries)
    {
        _agentFactory().Log(entries.ToArray());
    }

    /// <inheritdoc />
    public void Flush()
    {
    }
}
