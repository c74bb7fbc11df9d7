using System.Diagnostics;
using System.Runtime.Serialization;
using GalrozaOne.Core.Objects.Report;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Information;
using GalrozaOne.Utility;

namespace GalrozaOne.Core.Objects.Supervision;

/// <summary>
/// Events deduced from report and/or other information
/// </summary>
[DataContract(Name = nameof(SupervisionEvents))]
[DebuggerDisplay("Events for {" + nameof(AccountName) + "}")]
public class SupervisionEvents
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SupervisionEvents"/> class.
    /// </summary>
    /// <param name="accountName">Name of the account.</param>
    /// <param name="isDisabled">if set to <c>true</c> [is disabled].</param>
    /// <param name="latestSessionReport">The latest session report.</param>
    /// <param name="events">The events.</param>
    /// <param name="isAgentBackingUp">if set to <c>true</c> [is agent backing up].</param>
    /// <param name="lastBackupStartTime">The last backup start time.</param>
    /// <param name="agentOS">The agent os.</param>
    /// <param name="agentVersion">The agent version.</param>
    /// <param name="agentHostName">Name of the agent host.</param>
    /// <param name="isAgentOnline">if set to <c>true</c> [is agent online].</param>
    /// <param name="hasBackups">if set to <c>true</c> [has backups].</param>
    /// <param name="quota">The quota.</param>
    public SupervisionEvents(AccountName accountName,
        bool isDisabled,
        ReportReference latestSessionReport,
        IEnumerable<SupervisionEvent> events,
        bool isAgentBackingUp,
        DateTimeOffset? lastBackupStartTime,
        SystemInformation agentOS,
        Version agentVersion,
        string agentHostName,
        bool isAgentOnline,
        bool hasBackups,
        SupervisionQuota quota)
    {
        // Each argument maps one-to-one onto an init property. MultipleAgentsHostNames is not
        // taken here and stays null unless it is set through an object initializer. The object
        // then omits that member on serialization, because EmitDefaultValue is false.
        IsDisabled = isDisabled;
        LatestSessionReport = latestSessionReport;
        AccountName = accountName;
        // Events is stored as a materialized list, so HighestPriority and GetPriorityCount
        // enumerate it each time without re-running a deferred query supplied by the caller. The
        // events sequence must not be null, since List() is called on it directly.
        Events = events.List();
        IsAgentBackingUp = isAgentBackingUp;
        // A null start time means no backup start is known. It is still written out, since this
        // member does not set EmitDefaultValue = false, unlike the agent OS, version and host
        // members below.
        LastBackupStartTime = lastBackupStartTime;
        AgentOS = agentOS;
        AgentVersion = agentVersion;
        // The agent host name is optional. A null value is left out of the serialized contract, so
        // readers must treat a missing member as unknown rather than as empty.
        AgentHostName = agentHostName;
        IsAgentOnline = isAgentOnline;
        HasBackups = hasBackups;
        // The quota is optional and is omitted when null. HasBackups also uses EmitDefaultValue =
        // false, so a false value is dropped from the output and reads back as false.
        Quota = quota;
    }

    /// <summary>
    /// Gets or inits the name of the account.
    /// </summary>
    /// <value>
    /// The name of the account.
    /// </value>
    [DataMember(Name = nameof(AccountName))]
    public AccountName AccountName { get; init; }

    /// <summary>
    /// Gets or inits a value indicating whether this instance is disabled.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is disabled; otherwise, <c>false</c>.
    /// </value>
    [DataMember(Name = nameof(IsDisabled))]
    public bool IsDisabled { get; init; }

    /// <summary>
    /// Gets or sets a list of the supervision events.
    /// </summary>
    [DataMember(Name = nameof(Events))]
    public IReadOnlyList<SupervisionEvent> Events { get; set; }

    /// <summary>
    /// Gets or inits if backup agent is backing up.
    /// </summary>
    [DataMember(Name = nameof(IsAgentBackingUp))]
    public bool IsAgentBackingUp { get; init; }

    /// <summary>
    /// Gets or inits the latest session report.
    /// </summary>
    [DataMember(Name = nameof(LatestSessionReport), EmitDefaultValue = false)]
    public ReportReference? LatestSessionReport { get; init; }

    /// <summary>
    /// Gets the highest priority found in the events.
    /// </summary>
    public PriorityLevel HighestPriority => Events.Aggregate(default(PriorityLevel), (a, b) => b.Priority > a ? b.Priority : a);

    /// <summary>
    /// Gets the last backup start time.
    /// </summary>
    [DataMember(Name = nameof(LastBackupStartTime))]
    public DateTimeOffset? LastBackupStartTime { get; init; }
    /// <summary>
    /// Gets the agent OS.
    /// </summary>
    [DataMember(Name = nameof(AgentOS), EmitDefaultValue = false)]
    public SystemInformation? AgentOS { get; init; }

    /// <summary>
    /// Gets the agent version.
    /// </summary>
    [DataMember(Name = nameof(AgentVersion), EmitDefaultValue = false)]
    public Version? AgentVersion { get; init; }

    /// <summary>
    /// Gets or inits the name of the agent host.
    /// </summary>
    [DataMember(Name = nameof(AgentHostName), EmitDefaultValue = false)]
    public string? AgentHostName { get; init; }

    /// <summary>
    /// Gets or inits a value indicating whether this instance is agent online (agent may not be backing up, just online).
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is agent online; otherwise, <c>false</c>.
    /// </value>
    [DataMember(Name = nameof(IsAgentOnline))]
    public bool IsAgentOnline { get; init; }

    /// <summary>
    /// List multiple Agents found, if not uniqueAgent
    /// </summary>
    [DataMember(Name = nameof(MultipleAgentsHostNames), EmitDefaultValue = false)]
    public string?[]? MultipleAgentsHostNames { get; init; }

    /// <summary>
    /// Does user have backup(s) on server? (problem for inactive ones)
    /// </summary>
    [DataMember(Name = nameof(HasBackups), EmitDefaultValue = false)]
    public bool HasBackups { get; init; }

    /// <summary>
    ///  Export usage and max quota for the event
    /// </summary>
    [DataMember(Name = nameof(Quota), EmitDefaultValue = false)]
    public SupervisionQuota? Quota { get; init; }

    /// <summary>
    /// Gets the number of entries for the specified priority.
    /// </summary>
    /// <param name="priorityLevel">The priority.</param>
    /// <returns></returns>
    public int GetPriorityCount(PriorityLevel priorityLevel) => Events.Where(a => a.Priority == priorityLevel).Sum(a => a.Entries ?? 1);
}
