using GalrozaOne.Backup;
using GalrozaOne.Log;

/// <summary>
/// Only the minimum level, flush and dispose are shown; the agent factory is stored but not called
/// in the members shown.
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
