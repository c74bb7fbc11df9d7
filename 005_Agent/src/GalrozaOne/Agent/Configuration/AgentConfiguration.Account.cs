using GalrozaOne.Core.Configuration.Stack;

namespace GalrozaOne.Agent.Configuration;

/// <summary>
/// Agent configuration: what the account setup stores besides the account and its key
/// </summary>
public partial class AgentConfiguration
{
    /// <summary>
    /// The access key the agent was configured with (cleared when an account is configured with its own key)
    /// </summary>
    public string? AccessKey
    {
        get => ConfigurationStack.Get<string?>("AccessKey", null).Value;
        set => ConfigurationStack.Set("AccessKey", value);
    }

    /// <summary>
    /// The access key of the agent's account entry on the backup server, as the setup received it
    /// </summary>
    public string? CoreAccountOnServer
    {
        get => ConfigurationStack.Get<string?>("CoreAccountOnServer", null).Value;
        set => ConfigurationStack.Set("CoreAccountOnServer", value);
    }
}
