namespace GalrozaOne.Server.Objects;

using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Objects.Strategy;

/// <summary>
/// All things related to the account itself, eg:
/// - strategy assigned
/// - account state
/// - account settings
/// </summary>
[DataContract(Name = "AccountRegulations")]
public class AccountRegulations
{
    private readonly AccountName _accountName;
    private bool _isSupervisor;
    private readonly List<AccountName> _disablesAccounts = [];
    private readonly List<AccountName> _deletesAccounts = [];
    private readonly List<StrategyData> _strategyDefinitions = [];
    /// <summary>
    /// Not readonly, because deserializing the flat list swaps in a new dictionary.
    /// </summary>
    private Dictionary<AccountName, HashSet<StrategyID>> _assignsStrategies = [];
    private StrategyData _agentConfiguration;
    private readonly List<string> _scramKeys = [];
    private string _commonName;

    /// <summary>
    /// Initializes a new instance of the <see cref="AccountRegulations"/> class.
    /// </summary>
    public AccountRegulations() { }

    /// <summary>
    /// Gets or initializes the account name associated with these regulations.
    /// </summary>
    [Description("Account full name")]
    [DataMember(Name = "AccountName")]
    public required AccountName AccountName
    {
        // Init-only, so the name is fixed once the object is built. The assigner on every
        // serialized assignment is taken from it.
        get => _accountName;
        init => _accountName = value;
    }

    /// <summary>
    /// Gets or sets whether or not the account is a supervisor.
    /// </summary>
    [Description("IsSupervisor")]
    [DataMember(Name = "IsSupervisor")]
    public bool IsSupervisor
    {
        get => _isSupervisor;
        set => _isSupervisor = value;
    }

    /// <summary>
    /// Gets the list of accounts that this account regulations disables.
    /// </summary>
    [DataMember(Name = "DisablesAccounts")]
    public List<AccountName> DisablesAccounts
    {
        // An init accessor can replace the whole list, including with null; the empty-list default
        // holds only when it is not set.
        get => _disablesAccounts;
        init => _disablesAccounts = value;
    }

    /// <summary>
    /// Gets the list of accounts that this account regulations deletes.
    /// </summary>
    [DataMember(Name = "DeletesAccounts")]
    public List<AccountName> DeletesAccounts
    {
        get => _deletesAccounts;
        init => _deletesAccounts = value;
    }

    /// <summary>
    /// Gets the list of strategy definitions associated with this account.
    /// </summary>
    [DataMember(Name = "StrategyDefinitions")]
    public List<StrategyData> StrategyDefinitions
    {
        get => _strategyDefinitions;
        init => _strategyDefinitions = value;
    }

    /// <summary>
    /// Gets or sets the strategy assignments as a flat list for serialization purposes.
    /// </summary>
    [DataMember(Name = "AssignsStrategies")]
    public ImmutableArray<StrategyAssignment> SerializableAssignsStrategies
    {
        // Flattens each (assignee, strategy set) pair into one entry per strategy ID, with this
        // account as the assigner. Example: {B: {s1, s2}, C: {s3}} gives three entries. An
        // assignee with an empty set yields no entries, so that key does not survive a round trip.
        get => ImmutableCollectionsMarshal.AsImmutableArray(AssignsStrategies
            .SelectMany(e => e.Value
                .Select(id => new StrategyAssignment(e.Key, AccountName, id)))
            .ToArray());
        // Groups entries by assignee and replaces the whole dictionary rather than merging into
        // it. Duplicate (assignee, ID) entries collapse into one because each group becomes a
        // HashSet. The assigner on each entry is not read, so entries are kept whatever account
        // they name as assigner.
        set => SetAssignsStrategies(
            value.GroupBy(e => e.Assignee)
                .ToDictionary(e => e.Key, e => new HashSet<StrategyID>(e.Select(by => by.StrategyID)))
        );
    }

    /// <summary>
    /// Gets the dictionary of strategy assignments where the key is the account name and the value is a set of strategy IDs.
    /// </summary>
    public Dictionary<AccountName, HashSet<StrategyID>> AssignsStrategies
    {
        get => _assignsStrategies;
    }

    /// <summary>
    /// This is the only way to replace the assignments dictionary; AssignsStrategies itself exposes
    /// no setter, so callers can only mutate the current instance.
    /// </summary>
    private void SetAssignsStrategies(Dictionary<AccountName, HashSet<StrategyID>> value)
    {
        _assignsStrategies = value;
    }

    /// <summary>
    /// Gets or sets the agent configuration for these account regulations.
    /// </summary>
    [DataMember(Name = "AgentConfiguration")]
    public StrategyData AgentConfiguration
    {
        get => _agentConfiguration;
        set => _agentConfiguration = value;
    }

    /// <summary>
    /// Gets the list of SCRAM keys for account security purposes.
    /// </summary>
    [DataMember(Name = "ScramKeys")]
    public List<string> ScramKeys
    {
        get => _scramKeys;
        init => _scramKeys = value;
    }

    /// <summary>
    /// Gets or sets the common name associated with these account regulations.
    /// </summary>
    [Description("CommonName")]
    [DataMember(Name = "CommonName")]
    public string CommonName
    {
        get => _commonName;
        set => _commonName = value;
    }
}
