#pragma warning disable CS1591

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Security.Principal;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Objects.Strategy;
using GalrozaOne.Utility;
using JetBrains.Annotations;

namespace GalrozaOne.Server.Objects
{
    /// <summary>
    /// Account state
    /// </summary>
    [DataContract(Name = "AccountState")]
    [DebuggerDisplay("{AccountName}")]
    public sealed class AccountState : IEquatable<AccountState>
    {
        /// <summary>
        /// Every field is readonly and is set only through the init accessors, the serializer or
        /// the copy constructor, so an instance does not change after construction apart from the
        /// contents of the Tags array.
        /// </summary>
        private readonly AccountName accountName;
        private readonly string commonName;
        private readonly AccountTag[] tags;
        private readonly bool isSupervisor;
        private readonly ImmutableArray<AccountName>? provisionedBy;
        private readonly ImmutableArray<AccountName>? disabledBy;
        private readonly ImmutableArray<AccountName>? deletedBy;
        private readonly ImmutableArray<string>? scramRealms;
        private readonly ImmutableArray<StrategyAssignment>? strategyAssignments;
        private readonly StrategyData? agentConfiguration;
        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="source">The source.</param>
        private AccountState(AccountState source)
        {
            // This is a shallow copy. The Tags array reference is shared with the source, so
            // changing an element through one instance shows through the other. The ImmutableArray
            // and StrategyData values are copied as they stand.
            accountName = source.accountName;
            commonName = source.commonName;
            tags = source.tags;
            isSupervisor = source.isSupervisor;
            provisionedBy = source.provisionedBy;
            disabledBy = source.disabledBy;
            deletedBy = source.deletedBy;
            scramRealms = source.scramRealms;
            strategyAssignments = source.strategyAssignments;
            agentConfiguration = source.agentConfiguration;
        }

        #pragma warning disable CS8618
        /// <summary>
        /// Prevents a default instance of the <see cref="AccountState"/> class from being created.
        /// </summary>
        [Obsolete("For DataContractSerializer", true)]
        public AccountState()
        {
        }

        #pragma warning restore CS8618

        /// <summary>
        /// The class is sealed, so this always yields AccountState and ToString always starts with
        /// that name.
        /// </summary>
        private Type RuntimeType => typeof(AccountState);

        /// <summary>
        /// Gets the account full name or reference
        /// </summary>
        /// <value>The account full name or reference.</value>
        [Description("Account full name or reference")]
        [DataMember(Name = "AccountName")]
        public AccountName AccountName { get => accountName; init => accountName = value; }

        /// <summary>
        /// Gets the account's common name
        /// </summary>
        /// <value>The common name.</value>
        [Description("Account common name")]
        [DataMember(Name = "CommonName")]
        [CanBeNull]
        public string CommonName { get => commonName; init => commonName = value; }

        /// <summary>
        /// Gets tags
        /// </summary>
        /// <value>The tags.</value>
        [Description("Tags")]
        [DataMember(Name = "Tags")]
        [CanBeNull]
        public AccountTag[] Tags { get => tags; init => tags = value; }

        /// <summary>
        /// Gets a value indicating whether this instance is supervisor.
        /// </summary>
        /// <value><c>true</c> if this instance is supervisor; otherwise, <c>false</c>.</value>
        [Description("IsSupervisor")]
        [DataMember(Name = "IsSupervisor")]
        public bool IsSupervisor { get => isSupervisor; init => isSupervisor = value; }

        /// <summary>
        /// Gets the account that provisioned this account.
        /// </summary>
        /// <value>The agent account.</value>
        [DataMember(Name = "ProvisionedBy")]
        public ImmutableArray<AccountName>? ProvisionedBy { get => provisionedBy; init => provisionedBy = value; }

        /// <summary>
        /// Gets if the account has been provisioned.
        /// </summary>
        /// <value><c>true</c> if provisioned; otherwise, <c>false</c>.</value>
        public bool IsProvisioned => IsAccount(ProvisionedBy);

        /// <summary>
        /// Gets the account that disabled this account.
        /// </summary>
        /// <value>The account.</value>
        [DataMember(Name = "DisabledBy")]
        public ImmutableArray<AccountName>? DisabledBy { get => disabledBy; init => disabledBy = value; }

        /// <summary>
        /// Gets if the account has been administratively disabled.
        /// </summary>
        /// <value><c>true</c> if disabled; otherwise, <c>false</c>.</value>
        public bool IsDisabled => IsAccount(DisabledBy);

        /// <summary>
        /// Gets the account that deleted this account.
        /// </summary>
        /// <value>The account.</value>
        [DataMember(Name = "DeletedBy")]
        public ImmutableArray<AccountName>? DeletedBy { get => deletedBy; init => deletedBy = value; }

        /// <summary>
        /// Gets if the account has been deleted.
        /// </summary>
        /// <value><c>true</c> if deleted; otherwise, <c>false</c>.</value>
        public bool IsDeleted => IsAccount(DeletedBy);

        /// <summary>
        /// Gets forced SCRAM realms.
        /// </summary>
        /// <value>The SCRAM realms.</value>
        [DataMember(Name = "ScramRealms", EmitDefaultValue = false)]
        public ImmutableArray<string>? ScramRealms { get => scramRealms; init => scramRealms = value; }

        /// <summary>
        /// Gets strategy assignments.
        /// </summary>
        /// <value>The strategy assignments.</value>
        [DataMember(Name = "StrategyAssignments")]
        public ImmutableArray<StrategyAssignment>? StrategyAssignments { get => strategyAssignments; init => strategyAssignments = value; }

        /// <summary>
        /// Gets the agent configuration.
        /// </summary>
        /// <value>The agent configuration.</value>
        [DataMember(Name = "AgentConfiguration")]
        public StrategyData? AgentConfiguration { get => agentConfiguration; init => agentConfiguration = value; }

        /// <summary>
        /// True only when ProvisionedBy, DisabledBy or DeletedBy holds at least one name for which
        /// IsAncestor(AccountName) holds. A null list and an empty list both give false, so a state
        /// with no such lists reads as neither provisioned, disabled nor deleted.
        /// </summary>
        private bool IsAccount(IEnumerable<AccountName>? accountNames)
            => accountNames?.Any(_ => _.IsAncestor(AccountName)) == true;

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        ///   <c>true</c> if the current object is equal to the <paramref name="other" /> parameter; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(AccountState? other)
        {
            // A null argument, or a non-AccountState passed through Equals(object), is never
            // equal.
            if (other == null)
                return false;
            // CommonName, Tags and IsSupervisor take no part in equality, so two states that
            // differ only in those compare equal. The same seven members feed GetHashCode, which
            // keeps equal states hashing alike. Any member added here must also be added there.
            return
                AccountName == other.AccountName &&
                ProvisionedBy.SafeSequenceEqual<AccountName>(other.ProvisionedBy) &&
                DisabledBy.SafeSequenceEqual<AccountName>(other.DisabledBy) &&
                DeletedBy.SafeSequenceEqual<AccountName>(other.DeletedBy) &&
                ScramRealms.SafeSequenceEqual<string>(other.ScramRealms) &&
                StrategyAssignments.SafeSequenceEqual<StrategyAssignment>(other.StrategyAssignments) &&
                AgentConfiguration.SafeEquals(other.AgentConfiguration);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
            => HashCode.Combine(AccountName, SequenceHash(ProvisionedBy), SequenceHash(DisabledBy), SequenceHash(DeletedBy), SequenceHash(ScramRealms), SequenceHash(StrategyAssignments), AgentConfiguration);

        private static int SequenceHash<T>(ImmutableArray<T>? items)
        {
            if (items is not { IsDefaultOrEmpty: false } array)
                return 0;
            var hash = new HashCode();
            foreach (var item in array)
                hash.Add(item);
            return hash.ToHashCode();
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder(RuntimeType.Name);
            sb.Append(" { ");
            // PrintMembers always returns true, so the separating space is always added. The
            // output reads "AccountState { AccountName = ..., AgentConfiguration = ... }".
            if (PrintMembers(sb))
                sb.Append(' ');
            sb.Append('}');
            return sb.ToString();
        }

        private bool PrintMembers(System.Text.StringBuilder builder)
        {
            // Formatting members can call ToString on nested objects. This throws
            // InsufficientExecutionStackException when the stack is nearly exhausted, instead of
            // letting the process die with a stack overflow.
            RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append(nameof(AccountName));
            builder.Append(" = ");
            // Append(object) writes the value's ToString; a null value writes nothing after "= ".
            builder.Append(AccountName);
            builder.Append(", ");
            builder.Append(nameof(CommonName));
            builder.Append(" = ");
            builder.Append(CommonName);
            builder.Append(", ");
            builder.Append(nameof(Tags));
            builder.Append(" = ");
            // An array's ToString gives its type name, so this prints the array type rather than
            // the individual tags. A null Tags writes nothing.
            builder.Append(Tags);
            builder.Append(", ");
            builder.Append(nameof(IsSupervisor));
            builder.Append(" = ");
            builder.Append(IsSupervisor);
            builder.Append(", ");
            builder.Append(nameof(ProvisionedBy));
            builder.Append(" = ");
            // The nullable ImmutableArray is boxed through Append(object). A null list writes
            // nothing, which is different from an empty list.
            builder.Append(ProvisionedBy);
            builder.Append(", ");
            builder.Append(nameof(IsProvisioned));
            builder.Append(" = ");
            builder.Append(IsProvisioned);
            builder.Append(", ");
            builder.Append(nameof(DisabledBy));
            builder.Append(" = ");
            builder.Append(DisabledBy);
            builder.Append(", ");
            builder.Append(nameof(IsDisabled));
            builder.Append(" = ");
            builder.Append(IsDisabled);
            builder.Append(", ");
            builder.Append(nameof(DeletedBy));
            builder.Append(" = ");
            builder.Append(DeletedBy);
            builder.Append(", ");
            builder.Append(nameof(IsDeleted));
            builder.Append(" = ");
            builder.Append(IsDeleted);
            builder.Append(", ");
            builder.Append(nameof(ScramRealms));
            builder.Append(" = ");
            builder.Append(ScramRealms);
            builder.Append(", ");
            builder.Append(nameof(StrategyAssignments));
            builder.Append(" = ");
            builder.Append(StrategyAssignments);
            builder.Append(", ");
            builder.Append(nameof(AgentConfiguration));
            builder.Append(" = ");
            // A null agent configuration leaves the entry empty after "= ", and the text ends here
            // with no trailing comma.
            builder.Append(AgentConfiguration);
            return true;
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(AccountState? left, AccountState? right)
            => !(left == right);

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(AccountState? left, AccountState? right)
        {
            // Same reference, including both null, is equal without calling Equals.
            if (ReferenceEquals(left, right)) return true;
            // This check stops Equals being called on a null left operand. A null left with a
            // non-null right is unequal.
            if (left is null) return false;
            return left.Equals(right);
        }

        /// <summary>
        /// Returns a value that indicates whether this instance is equal to a specified object.
        /// </summary>
        /// <param name="obj">The object to compare with this instance.</param>
        /// <returns>
        /// true if <paramref name="obj"/> is equal to this instance; otherwise, false.
        /// </returns>
        public override bool Equals(object? obj)
            => Equals(obj as AccountState);

        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        /// <returns>A new instance of this instance.</returns>
        public AccountState Clone()
            => new(this);

    }
}
