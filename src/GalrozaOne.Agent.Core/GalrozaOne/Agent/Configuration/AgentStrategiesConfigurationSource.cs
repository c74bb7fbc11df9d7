using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Strategy;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.Server.Objects;
using GalrozaOne.Server.Strategy;

namespace GalrozaOne.Agent.Configuration;

/// <summary>
/// The agent's layer of the strategies assigned to its account on the backup server (none while no account is
/// configured)
/// </summary>
public class AgentStrategiesConfigurationSource : StrategiesConfigurationSource, IStrategiesConfigurationSources
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AgentStrategiesConfigurationSource"/> class.
    /// </summary>
    /// <param name="coreAccountConfiguration">The configuration holding the agent's account.</param>
    /// <param name="prilanixClientParameters">The backup server client parameters.</param>
    /// <param name="accountName">The account whose strategies are read (the agent's own when null).</param>
    public AgentStrategiesConfigurationSource(ICoreAccountConfiguration coreAccountConfiguration, PrilanixClientParameters prilanixClientParameters,
        AccountName? accountName = null)
        : base(coreAccountConfiguration, prilanixClientParameters, accountName)
    {
    }

    /// <summary>
    /// The strategies layer of another account, read through the agent's account
    /// </summary>
    public IConfigurationSource GetSource(AccountName accountName, AccountState accountState = null)
        => new AgentStrategiesConfigurationSource(CoreAccountConfiguration, PrilanixClientParameters, accountName);
}
