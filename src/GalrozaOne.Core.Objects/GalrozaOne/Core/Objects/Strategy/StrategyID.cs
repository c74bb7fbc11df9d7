#region
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Utility;
#endregion
namespace GalrozaOne.Core.Objects.Strategy;

/// <summary>
/// Strategy ID
/// </summary>
[DebuggerDisplay("{Owner.Name}/{ID}")]
[DataContract(Name = "StrategyID")]
public partial class StrategyID : ILiteralParameter, ILiteralParameterFactory
{
    /// <summary>
    /// Default strategy ID
    /// </summary>
    public const string DefaultID = "(default)";
    /// <summary>
    /// Parameters strategy ID
    /// </summary>
    public const string ParametersID = "(parameters)";
    /// <summary>
    /// Agent configuration ID
    /// </summary>
    public const string AgentConfigurationID = "(backupagent)";

    /// <summary>
    /// Fields back init-only properties so that derived types and serialization can set them.
    /// </summary>
    private readonly string _id;
    private readonly AccountName _owner;

    /// <summary>
    /// Initializes a new instance of the <see cref="StrategyID" /> class.
    /// </summary>
    /// <param name="id">The id.</param>
    /// <param name="owner">The owner.</param>
    public StrategyID(string id, AccountName owner)
    {
        ID = id;
        Owner = owner;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="StrategyID"/> class.
    /// </summary>
    /// <param name="literal">The literal.</param>
    /// <exception cref="FormatException"></exception>
    /// <summary>
    /// Constructor for serialization
    /// </summary>
    protected StrategyID()
    {
    }

    public StrategyID(string? literal)
    {
        // A null literal leaves ID and Owner unset, which makes IsUser false.
        if (literal == null)
            return;
        // The literal is "owner:id", as written by ToLiteralParameter; any other count of colons,
        // including one inside the ID, raises FormatException.
        var l = literal.Split(':');
        if (l.Length != 2)
            throw new FormatException();
        // The owner part is read as a qualified name, which matches the "q" format used when
        // writing the literal.
        Owner = AccountName.FromQualified(l[0]);
        ID = l[1];
    }

    /// <summary>
    /// Gets the identifier.
    /// </summary>
    [DataMember(Name = "ID")]
    public string ID { get => _id; init => _id = value; }

    /// <summary>
    /// The account name owning strategy
    /// </summary>
    public AccountName Owner { get => _owner; init => _owner = value; }

    /// <summary>
    /// Account, as a fake string
    /// </summary>
    [DataMember(Name = "Owner")]
    public string? LiteralOwner { get => Owner.UserName; init => Owner = AccountName.FromLocalFullName(value); }

    /// <summary>
    /// Gets a value indicating whether this instance is default.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is default; otherwise, <c>false</c>.
    /// </value>
    public bool IsDefault => ID == DefaultID;
    /// <summary>
    /// Gets a value indicating whether this instance is parameters.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is parameters; otherwise, <c>false</c>.
    /// </value>
    public bool IsParameters => ID == ParametersID;
    /// <summary>
    /// Gets a value indicating whether this instance is agent configuration.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is agent configuration; otherwise, <c>false</c>.
    /// </value>
    public bool IsAgentConfiguration => ID == AgentConfigurationID;
    /// <summary>
    /// Gets a value indicating whether this instance is a user.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is a user; otherwise, <c>false</c>.
    /// </value>
    public bool IsUser => ID != null && !IsDefault && !IsParameters && !IsAgentConfiguration;

    /// <summary>
    /// Generates a default strategy ID
    /// </summary>
    /// <param name="accountName">Name of the account.</param>
    /// <returns></returns>
    public static StrategyID Default(AccountName accountName) => new(DefaultID, accountName);

    /// <summary>
    /// Generates a parameter strategy ID
    /// </summary>
    /// <param name="accountName">Name of the account.</param>
    /// <returns></returns>
    public static StrategyID Parameters(AccountName accountName) => new(ParametersID, accountName);

    /// <summary>
    /// Generates a agent configuration strategy ID
    /// </summary>
    /// <param name="accountName">Name of the account.</param>
    /// <returns></returns>
    public static StrategyID AgentConfiguration(AccountName accountName) => new(AgentConfigurationID, accountName);

    /// <summary>
    /// To a parseable literal parameter.
    /// </summary>
    /// <returns></returns>
    public string ToLiteralParameter() => $"{Owner:q}:{ID}";

    /// <summary>
    /// Clones this instance.
    /// </summary>
    /// <returns></returns>
    public StrategyID ShallowClone() => new(ID, Owner);

    /// <summary>
    /// Creates a new strategy ID from literal.
    /// </summary>
    /// <param name="literal">The literal.</param>
    /// <returns></returns>
    public static ILiteralParameter FromLiteral(string literal) => new StrategyID(literal);

    /// <summary>
    /// Determines whether the specified <see cref="object" />, is equal to this instance.
    /// </summary>
    /// <param name="other">The <see cref="object" /> to compare with this instance.</param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
    /// </returns>
    public virtual bool Equals(StrategyID? other)
        => other is not null && ID == other.ID && Owner == other.Owner;

    /// <summary>
    /// Determines whether the specified <see cref="object" />, is equal to this instance.
    /// </summary>
    /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
    /// </returns>
    public override bool Equals(object? obj) => Equals(obj as StrategyID);

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>
    /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
    /// </returns>
    public override int GetHashCode() => ID.GetSafeHashCode() ^ Owner.GetSafeHashCode();

    /// <summary>
    /// Implements the operator ==.
    /// </summary>
    /// <param name="a">A.</param>
    /// <param name="b">The b.</param>
    /// <returns>
    /// The result of the operator.
    /// </returns>
    public static bool operator ==(StrategyID? a, StrategyID? b) => a.SafeEquals(b);

    /// <summary>
    /// Implements the operator !=.
    /// </summary>
    /// <param name="a">A.</param>
    /// <param name="b">The b.</param>
    /// <returns>
    /// The result of the operator.
    /// </returns>
    public static bool operator !=(StrategyID? a, StrategyID? b) => !(a == b);
}
