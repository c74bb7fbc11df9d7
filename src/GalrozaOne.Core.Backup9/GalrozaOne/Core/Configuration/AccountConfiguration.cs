#region using

using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Values;

#endregion

namespace GalrozaOne.Core.Configuration;

/// <summary>
/// The settings of the account itself: the storage space it is allowed, the brand name its agent shows.
/// </summary>
public class AccountConfiguration
{
    protected readonly ConfigurationStack ConfigurationStack;

    public AccountConfiguration(ConfigurationStack configurationStack)
    {
        ConfigurationStack = configurationStack;
    }

    /// <summary>
    /// The storage space allowed to the account (null: no limit of its own).
    /// </summary>
    public ConfigurationSourcedValue<SizeValue?> GetAllowedSpace(ConfigurationGetFlags flags = default) => ConfigurationStack.Get<SizeValue?>("Account.AllowedSpace", null, flags);

    /// <inheritdoc cref="GetAllowedSpace" />
    public SizeValue? AllowedSpace { get => GetAllowedSpace().Value; set => ConfigurationStack.Set("Account.AllowedSpace", value); }

    /// <summary>
    /// The brand name the agent of the account shows (null: the brand's own).
    /// </summary>
    public ConfigurationSourcedValue<string?> GetAgentBrandName(ConfigurationGetFlags flags = default) => ConfigurationStack.Get<string?>("Account.AgentBrandName", null, flags);

    /// <inheritdoc cref="GetAgentBrandName" />
    public string? AgentBrandName { get => GetAgentBrandName().Value; set => ConfigurationStack.Set("Account.AgentBrandName", value); }
}
