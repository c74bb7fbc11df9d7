using System.Collections.Immutable;
using System.ComponentModel;
using GalrozaOne.Annotations;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Objects.Supervision;
using GalrozaOne.Log;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.Server.Attributes;

namespace GalrozaOne.Server;

/// <summary>
/// Requires the <c>Supervision</c> entitlement.<br/>
/// Mainly handles the retrieval of the supervision events ('logs')
/// </summary>
[DynamicHandle]
[ApiEntitlement("Supervision")]
[DataWrapper]
[WebNamespace($"{PrilanixObjects.S9AccountSupervision}")]
public interface ISupervisionPrilanixApi9 
{
    /// <summary>
    /// Returns supervision events according to the request context and filters.<br/>
    /// 
    /// <h3>Supervision request context</h3>
    /// The authenticated user relationship with the target account defines what data can be accessed. The hierarchy is as follows (highest to lowest access):<br/>
    /// • <b>Self</b> — owner of the account's own supervision data (the authenticated user and target account are the same)<br/>
    /// • <b>Delegate</b> — user delegated to act on behalf of the account<br/>
    /// • <b>Parent</b> — user whose account is a descendant of the target account<br/>
    /// • <b>Other</b> — authenticated user without any relationship to the target account<br/>
    /// 
    /// <h3>Requesting mode</h3>
    /// <b>Normal request</b> (specific account): The requested account must be the authenticated user itself, one of its delegated accounts, or a child account (no deeper nesting beyond one level).<br/>
    /// <b>Hierarchical request</b> (<c>hierarchy</c> parameter): All descendant accounts of the authenticated user are recursively included. This could be convenient for `personal supervisors' to obtain the event of several accounts in a single request. Only supervisors can request hierarchically.<br/>
    /// 
    /// <h3>Supervision event context</h3>
    /// Each supervision event is mandatorily binded to a specific context defined by:<br/>
    /// • Which account it is attached to<br/>
    /// • Whether it is attached to a reporting group<br/>
    /// • Whether it is a special event (e.g. `assessment' or `report' events)<br/>
    /// 
    /// The context determines what events can be included in the request, based on whether <c>hierarchy</c> is present or not, and whether the requested account matches the authenticated user (self), an account belonging to a group or nested accounts.<br/> 
    /// As mentioned earlier, hierarchical requests are only possible for supervisors.<br/>
    /// 
    /// <h3>Events visibility rules</h3>
    /// Event priority levels (<c>High > Medium > Low</c>) determine access rights:<br/>
    /// • In a hierarchical request, only events with matching priorities are returned.<br/>
    /// 
    /// <h2>Self (higher at the highest priority (<c>High</c>)): a same-group supervisor view</h2>
    /// The account's own supervision data, accessible by its owner. This includes report events and the special events that make up the `supervision' gauge: levels <c>High</c>, <c>Medium</c>, <c>Low</c> or <c>None</c> when no supervision events are found.<br/>
    /// Owners can also see their account assessment events.<br/>
    /// 
    /// <h2>Delegate (lower at the highest priority (<c>High</c>)): a same-group supervisor view</h2>
    /// A delegated user acting on behalf of the account. Sees the account's own supervision data depending on authorization settings — visibility is typically more restrictive than for direct owners, depending on <c>AuthorizeSelfEvents</c> configuration. When authorization is allowed, the same events as self are returned.<br/>
    /// 
    /// <h2>Parent (lowest at the highest priority (<c>High</c>)): a another group's supervisor view</h2>
    /// A parent account viewing their child's or ancestor's supervision data. Sees events from all three levels: special events (levels <c>High</c>, <c>Medium</c>, <c>Low</c> or <c>None</c> when no supervision events are found), report events (severity-assessed based on whether the owner's attention is engaged), and assessment summaries. Access is the broadest of the normal request types.<br/>
    /// 
    /// <h2>Other (lowest priority (<c>Low</c>))</h2>
    /// An authenticated user with no relationship to the target account. Sees only low-level supervision events — typically all882 <c>Low</c>-priority events inside of which <c>Medium</c> and <c>High</c> events are 'hidden'.<br/>
    /// </summary>
    /// <param name="hierarchy">Specifies whether supervision events are hierarchically retrieved (so multiple groups)</param>
    /// <param name="accountName">The name of the account owning (?) the supervision events</param>
    /// <param name="group">If only for the specified group, null otherwise</param>
    [Description("Gets supervision events for given account")]
    [WebGet(UriTemplate = $"{PrilanixObjects.S9AccountSupervision}/events" + "?hierarchy={hierarchy}&group={group}")]
    [WebAuthentication(AuthorizeAccountAncestors = true)]
    ImmutableArray<SupervisionEvents> GetEvents(RequestedAccountRelation hierarchy = RequestedAccountRelation.None,
        [MessageParameter(Name = PrilanixObjects.AccountParameterName)] AccountName? accountName = null,
        Log9Group? group = null
        );

    /// <summary>
    /// Returns configuration which tells:
    /// - what events priorities should be raised or lowered
    /// - specific events thresholds
    /// </summary>
    [Description("Returns configuration which tells:" +
        "\r\n- what events priorities should be raised or lowered" +
        "\r\n- specific events thresholds")]
    [WebGet(UriTemplate = $"{PrilanixObjects.S9AccountSupervision}/configuration")]
    [ApiLevel(MinimumVersion = "9.7")]
    SupervisionConfiguration GetConfiguration(
        [MessageParameter(Name = PrilanixObjects.AccountParameterName)] AccountName? accountName = null);

    /// <summary>
    /// Replaces the whole configuration at once; the account and event variants below change a
    /// single part.
    /// </summary>
    [WebInvoke(UriTemplate = $"{PrilanixObjects.S9AccountSupervision}/configuration", Method = "PUT")]
    [ApiLevel(MinimumVersion = "9.7")]
    void SetConfiguration(SupervisionConfiguration supervisionConfiguration,
        [MessageParameter(Name = PrilanixObjects.AccountParameterName)] AccountName? accountName = null);


    /// <summary>
    /// Stores one part per account inside the configuration of the account named in the route.
    /// </summary>
    [Description("Sets specific configuration part for a given account")]
    [WebInvoke(UriTemplate = $"{PrilanixObjects.S9AccountSupervision}/configuration/account", Method = "PUT")]
    [ApiLevel(MinimumVersion = "9.7")]
    void SetAccountConfiguration(SupervisionAccountConfiguration accountConfiguration,
        [MessageParameter(Name = PrilanixObjects.AccountParameterName)] AccountName? accountName = null);

    /// <summary>
    /// targetAccount is taken from the path and is distinct from the route's {account}, which names
    /// whose configuration is being edited.
    /// </summary>
    [Description("Removes specific account configuration part")]
    [WebInvoke(UriTemplate = $"{PrilanixObjects.S9AccountSupervision}/configuration/account/{{targetAccount}}", Method = "DELETE")]
    [ApiLevel(MinimumVersion = "9.7")]
    void RemoveAccountConfiguration(AccountName targetAccount,
        [MessageParameter(Name = PrilanixObjects.AccountParameterName)] AccountName? accountName = null);


    /// <summary>
    /// Event configuration is addressed by target account and event ID, the same pair the removal
    /// route below takes.
    /// </summary>
    [Description("Sets single event configuration")]
    [WebInvoke(UriTemplate = $"{PrilanixObjects.S9AccountSupervision}/configuration/event", Method = "PUT")]
    [ApiLevel(MinimumVersion = "9.7")]
    void SetEventConfiguration(SupervisionEventConfiguration eventConfiguration,
        [MessageParameter(Name = PrilanixObjects.AccountParameterName)] AccountName? accountName = null);

    /// <summary>
    /// Removal needs both targetAccount and eventID in the path, so an event entry is keyed by that
    /// pair and not by eventID alone.
    /// </summary>
    [Description("Removes event specific configuration")]
    [WebInvoke(UriTemplate = $"{PrilanixObjects.S9AccountSupervision}/configuration/event/{{targetAccount}}/{{eventID}}", Method = "DELETE")]
    [ApiLevel(MinimumVersion = "9.7")]
    void RemoveEventConfiguration(AccountName targetAccount, string eventID,
        [MessageParameter(Name = PrilanixObjects.AccountParameterName)] AccountName? accountName = null);
}
