using GalrozaOne.Core.Objects.Security;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace GalrozaOne.Backup.Api.Data;

/// <summary>
/// A storage space that can be assigned to an account
/// </summary>
[DataContract(Name = "AllowedSpace")]
public class AllowedSpace
{
    /// <summary>
    /// Only the three nullable sizes and the account name are serialized. Allowed and Origin are
    /// not data members, so a client gets them recomputed from these fields rather than sent.
    /// </summary>
    private AccountName _accountName;
    private long? _fromStrategy;
    private long? _fromParameter;
    private long? _fromAncestors;

    /// <summary>
    /// Gets the account name.
    /// </summary>
    /// <value>
    /// The account name.
    /// </value>
    [DataMember(Name = "Account")]
    public AccountName AccountName { get => _accountName; set => _accountName = value; }

    /// <summary>
    /// Gets the allowed space, from the first source that specifies it.
    /// </summary>
    public long? Allowed => FromStrategy ?? FromParameter ?? FromAncestors;

    /// <summary>
    /// Origin of the setting (specific account or strategy?)
    /// </summary>
    public AllowedSpaceOrigin Origin
    {
        // The checks must stay in the same order as the ?? chain in Allowed, so Origin always
        // names the source that Allowed used. Strategy beats account parameters, which beat
        // ancestors.
        get
        {
            if (FromStrategy.HasValue)
                return AllowedSpaceOrigin.Strategy;
            if (FromParameter.HasValue)
                return AllowedSpaceOrigin.Parameter;
            // Also reached when all three sources are null, so Origin reads InheritedStrategy even
            // while Allowed is null. Unknown is never returned here.
            return AllowedSpaceOrigin.InheritedStrategy;
        }
    }

    /// <summary>
    /// Gets the size in bytes from strategy parameters.
    /// </summary>
    /// <value>
    /// The size from parameters, or <c>null</c> if not specified.
    /// </value>
    [DataMember(Name = "FromStrategy")]
    public long? FromStrategy { get => _fromStrategy; set => _fromStrategy = value; }

    /// <summary>
    /// Gets the size in bytes from account parameters.
    /// </summary>
    /// <value>
    /// The size from account, or <c>null</c> if not specified.
    /// </value>
    [DataMember(Name = "FromParameter")]
    public long? FromParameter { get => _fromParameter; set => _fromParameter = value; }

    /// <summary>
    /// Gets the size in bytes from account ancestors.
    /// </summary>
    /// <value>
    /// The size from the ancestors account, or <c>null</c> if not specified.
    /// </value>
    [DataMember(Name = "FromAncestors")]
    public long? FromAncestors { get => _fromAncestors; set => _fromAncestors = value; }
}

/// <summary>
/// Origin of the allowed space
/// </summary>
[DefaultValue(AllowedSpaceOrigin.Unknown)]
public enum AllowedSpaceOrigin
{
    /// <summary>
    /// Unknown
    /// </summary>
    Unknown,
    /// <summary>
    /// The allowed space is specified in account parameters
    /// </summary>
    Parameter,
    /// <summary>
    /// The allowed space is in a parent account
    /// </summary>
    InheritedStrategy,
    /// <summary>
    /// The allowed space is in strategy
    /// </summary>
    Strategy,
}
