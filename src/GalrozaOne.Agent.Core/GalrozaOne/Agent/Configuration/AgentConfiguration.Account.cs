using System.Security.Authentication;
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.MetaAssembly.One;
using GalrozaOne.Transactions;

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

    /// <summary>
    /// Whether the agent's configuration already names an account (the command line setup keeps it unless overridden).
    /// </summary>
    public static bool HasAccount()
    {
        using var factory = new OneFactory();
        return factory.Get<AgentConfiguration>().UnconfirmedAccount != null;
    }

    /// <summary>
    /// Sets the agent up with an account and its password, as <see cref="AgentBootConfiguration.TrySetupAccountWithPassword"/>
    /// does; a host given with the account becomes the servers override first, so the account is loaded from it.
    /// An account the server refuses leaves the configuration as it was.
    /// </summary>
    /// <exception cref="AuthenticationException">The server refused the account.</exception>
    public static void SetupAccountWithPassword(string userName, string password, string? host)
    {
        // Only the first parser that yields a name is used.
        var accountName = AccountNameFormatter.FindParsers(userName).Select(p => p.TryParse(userName)).FirstOrDefault(n => n != null)
            ?? throw new ArgumentException($"Can’t parse {userName}", nameof(userName));
        using var factory = new OneFactory();
        using var aggregate = Aggregate.New();
        var agent = factory.Get<AgentConfiguration>();
        if (!string.IsNullOrEmpty(host))
            agent.ServersOverride = new HashSet<string>(agent.ServersOverride ?? Enumerable.Empty<string>()) { host };
        if (!agent.TrySetupAccountWithPassword(accountName, password))
            throw new AuthenticationException($"Account {accountName} refused");
        aggregate.Commit();
    }
}
