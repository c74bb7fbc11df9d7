/*
 * Declares the administration contract as an interface only. Each method is one HTTP endpoint, and
 * its attributes give the route, verb, authentication flags, entitlement and minimum API level.
 * The endpoints cover the account tree (listing, creating, enabling and deleting descendants and
 * delegates), strategy definitions and assignments, quotas, tokens, supervisor roles, common names
 * and tags. The methods share no state. Optional account arguments are bound to the {account}
 * route segment through MessageParameter, so the C# parameter can carry a different name, as
 * GetHierarchy does with accountName.
 */
using System.Collections.Immutable;
using System.ComponentModel;
using GalrozaOne.Annotations;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.Server.Objects;

namespace GalrozaOne.Server;

/// <summary>
/// The four WebNamespace prefixes together cover the administration and strategy routes below. The
/// Administration entitlement is declared once for the whole interface, and GetServers and
/// CreateDescendant3 add the narrower Administration.CreateAccount on top of it.
/// </summary>
[WebNamespace("/s9")]
[WebNamespace("/s9/{account}/administration")]
[WebNamespace("/s9/{account}/strategy")]
[WebNamespace("/s9/strategy")]
[ApiEntitlement("Administration")]
[DynamicHandle]
public interface IAdministrationPrilanixApi9
{
    /// <summary>
    /// Takes no account argument because the route is the bare /s9/ root. The result is a flat
    /// array of names, served as plain text by preference.
    /// </summary>
    [WebGet(UriTemplate = "/s9/")]
    [WebAuthentication(AuthorizeAccountAncestors = true)]
    [PreferredMimeType("text/plain")]
    [Description("Gets all accounts hosted on the server")]
    ImmutableArray<AccountName> GetLocalAccounts();

    /// <summary>
    /// requestedAccountRelation is read from the hierarchy query value, and a C# caller that omits
    /// it passes Descendants. Both the ancestor and the descendant authorization flags are set
    /// here, unlike most administration endpoints.
    /// </summary>
    [WebGet(UriTemplate = "/s9/{account}/administration/servers?hierarchy={requestedAccountRelation}")]
    [WebAuthentication(AuthorizeAccountAncestors = true, AuthorizeAccountDescendants = true)]
    [ApiEntitlement("Administration.CreateAccount")]
    ImmutableArray<AccountNodes> GetServers([MessageParameter(Name = "account")] AccountName? account = null, RequestedAccountRelation requestedAccountRelation = RequestedAccountRelation.Descendants);

    /// <summary>
    /// Unlike its siblings, requestedAccountRelation has no default and comes first, so every
    /// caller must pick a direction. The C# parameter is named accountName but is still bound to
    /// the {account} segment.
    /// </summary>
    [WebGet(UriTemplate = "/s9/{account}/administration/hierarchy?hierarchy={requestedAccountRelation}")]
    [WebAuthentication(AuthorizeAccountAncestors = true)]
    [PreferredMimeType("text/plain")]
    ImmutableArray<AccountName> GetHierarchy(RequestedAccountRelation requestedAccountRelation, [MessageParameter(Name = "account")] AccountName? accountName = null);

    /// <summary>
    /// AccountCreation is not named in the template, so it is the request body. The /v3 suffix
    /// keeps this POST route apart from the other descendant routes.
    /// </summary>
    [WebInvoke(UriTemplate = "/s9/{account}/administration/descendant/v3", Method = "POST")]
    [WebAuthentication(AuthorizeAccountAncestors = true)]
    [Description("Creates a new account. Use this method preferably to previous versions")]
    [ApiEntitlement("Administration.CreateAccount")]
    [ApiLevel(MinimumVersion = "9.5")]
    void CreateDescendant3(AccountCreation accountCreation, [MessageParameter(Name = "account")] AccountName? account = null);

    /// <summary>
    /// now comes from the query string and defaults to false, which selects the propagating path
    /// described above.
    /// </summary>
    [Description("Deletes the descendant. When now is false, propagates on all mirrors, otherwise fully deletes account on this server only")]
    [WebInvoke(UriTemplate = "/s9/{account}/administration/descendant?now={now}", Method = "DELETE")]
    [WebAuthentication(AuthorizeAccountAncestors = true)]
    void DeleteDescendant([MessageParameter(Name = "account")] AccountName? account = null, bool now = false);

    // local!
    void DeleteDescendantLocal(AccountName account);

    /// <summary>
    /// enable travels in the query string of a PUT, so a single route serves both enabling and
    /// disabling. The account segment selects the target.
    /// </summary>
    [WebInvoke(UriTemplate = "/s9/{account}/administration/descendant/enabled?enable={enable}", Method = "PUT")]
    [WebAuthentication(AuthorizeAccountAncestors = true)]
    void EnableDescendant(bool enable, [MessageParameter(Name = "account")] AccountName? account = null);

    /// <summary>
    /// The template placeholder is {accountOrDelegate}, and MessageParameter maps it onto the
    /// account parameter. AccountCreation is again the body, as in CreateDescendant3.
    /// </summary>
    [WebInvoke(UriTemplate = "/s9/{accountOrDelegate}/administration/delegate/v3", Method = "POST")]
    [WebAuthentication(AuthorizeAccountAncestors = true)]
    [ApiLevel(MinimumVersion = "9.5")]
    void CreateDelegate3(AccountCreation accountCreation, [MessageParameter(Name = "accountOrDelegate")] AccountName? account = null);

    /// <summary>
    /// Binds {accountOrDelegate} to account. now defaults to false, the propagating path given in
    /// the description.
    /// </summary>
    [Description("Deletes the delegate. When now is false, propagates on all mirrors, otherwise fully deletes account on this server only")]
    [WebInvoke(UriTemplate = "/s9/{accountOrDelegate}/administration/descendant?now={now}", Method = "DELETE")]
    [WebAuthentication(AuthorizeAccountAncestors = true)]
    void DeleteDelegate([MessageParameter(Name = "accountOrDelegate")] AccountName? account = null, bool now = false);

    /// <summary>
    /// Hidden from generated documentation but still routed. A C# caller that omits
    /// includeStrategies passes true, and the relation defaults to Descendants.
    /// </summary>
    [WebGet(UriTemplate = "/s9/{account}/administration/regulation?hierarchy={requestedAccountRelation}&includeStrategies={includeStrategies}")]
    [WebAuthentication(AuthorizeAccountAncestors = true, AuthorizeAccountDescendants = true)]
    [HideFromDocumentation]
    ImmutableArray<AccountRegulations> GetRegulations(RequestedAccountRelation requestedAccountRelation = RequestedAccountRelation.Descendants, bool includeStrategies = true, [MessageParameter(Name = "account")] AccountName? account = null);

    /// <summary>
    /// noCache is not part of the URI template. It is bound through an http: prefixed name, the
    /// prefix used elsewhere for header values, and defaults to false.
    /// </summary>
    [WebGet(UriTemplate = "/s9/{account}/administration/status?hierarchy={requestedAccountRelation}")]
    [WebAuthentication(AuthorizeAccountAncestors = true)]
    ImmutableArray<AccountState> GetStatus(RequestedAccountRelation requestedAccountRelation = RequestedAccountRelation.Descendants, [MessageParameter(Name = "account")] AccountName? account = null, [MessageParameter(Name = "http:nocache$")] bool noCache = false);

    /// <summary>
    /// Returns definitions across the requested hierarchy, whereas GetStrategyDefinition below
    /// fetches a single one by id.
    /// </summary>
    [WebGet(UriTemplate = "/s9/{account}/strategy/definitions?hierarchy={requestedAccountRelation}")]
    [WebAuthentication(AuthorizeAccountAncestors = true, AuthorizeAccountDescendants = true)]
    [Description("Returns strategies definitions owned")]
    ImmutableArray<Core.Objects.Strategy.StrategyData> GetStrategyDefinitions(RequestedAccountRelation requestedAccountRelation = RequestedAccountRelation.Descendants, [MessageParameter(Name = "account")] AccountName? account = null);

    /// <summary>
    /// The only endpoint in this interface that sets RequiresAuthentication = false. id is a plain
    /// string route segment.
    /// </summary>
    [WebGet(UriTemplate = "/s9/{account}/strategy/definition/{id}")]
    [WebAuthentication(RequiresAuthentication = false, AuthorizeAccountAncestors = true, AuthorizeAccountDescendants = true)]
    [Description("Returns strategy definition for a given id")]
    Core.Objects.Strategy.StrategyData GetStrategyDefinition(string id, [MessageParameter(Name = "account")] AccountName? account = null);

    /// <summary>
    /// No id appears in the route, so the StrategyData body is the only input that can identify the
    /// definition. The matching DELETE takes the id in its route.
    /// </summary>
    [WebInvoke(UriTemplate = "/s9/{account}/strategy/definition", Method = "PUT")]
    [WebAuthentication(AuthorizeAccountAncestors = true)]
    void SetStrategyDefinition(Core.Objects.Strategy.StrategyData strategy, [MessageParameter(Name = "account")] AccountName? account = null);

    /// <summary>
    /// Deletes by the same string id that GetStrategyDefinition reads.
    /// </summary>
    [WebInvoke(UriTemplate = "/s9/{account}/strategy/definition/{id}", Method = "DELETE")]
    [WebAuthentication(AuthorizeAccountAncestors = true)]
    void DeleteStrategyDefinition(string id, [MessageParameter(Name = "account")] AccountName? account = null);

    /// <summary>
    /// The route has no account segment, so both parties of the assignment can only come from the
    /// StrategyAssignment body.
    /// </summary>
    [WebInvoke(UriTemplate = "/s9/strategy/assignment", Method = "PUT")]
    [WebAuthentication(AuthorizeAccountAncestors = true)]
    [Description("Assigns a strategy to a given account")]
    void AssignStrategy(Core.Objects.Strategy.StrategyAssignment strategyAssignment);

    /// <summary>
    /// Both accounts come from route segments whose names match the parameters, so no
    /// MessageParameter renaming is needed. Neither account is optional here.
    /// </summary>
    [WebInvoke(UriTemplate = "/s9/strategy/{assigner}/assignment/{assignee}", Method = "DELETE")]
    [WebAuthentication(AuthorizeAccountAncestors = true)]
    void UnassignStrategy(AccountName assigner, AccountName assignee);

    /// <summary>
    /// Reports quota per account over the chosen hierarchy, defaulting to descendants.
    /// </summary>
    [WebGet(UriTemplate = "/s9/{account}/strategy/space?hierarchy={requestedAccountRelation}")]
    [WebAuthentication(AuthorizeAccountAncestors = true, AuthorizeAccountDescendants = true)]
    [Description("Returns quota")]
    [ApiLevel(MinimumVersion = "10.4")]
    ImmutableArray<AccountSpace> GetSpaces(RequestedAccountRelation requestedAccountRelation = RequestedAccountRelation.Descendants, [MessageParameter(Name = "account")] AccountName? account = null);

    /// <summary>
    /// allowedSpace is nullable and is the body, since it is absent from the template. Both the
    /// ancestor and the descendant authorization flags are set.
    /// </summary>
    [WebInvoke(UriTemplate = "/s9/{account}/strategy/space/allowed", Method = "PUT")]
    [WebAuthentication(AuthorizeAccountAncestors = true, AuthorizeAccountDescendants = true)]
    [Description("Sets quota")]
    [ApiLevel(MinimumVersion = "10.4")]
    void SetAllowedSpace(long? allowedSpace, [MessageParameter(Name = "account")] AccountName? account = null);

    /// <summary>
    /// Neither this method nor RevokeToken carries a WebAuthentication attribute, unlike the
    /// administration endpoints above.
    /// </summary>
    [WebGet(UriTemplate = "/s9/{account}/token")]
    [ApiLevel(MinimumVersion = "10.5")]
    [Description("Get tokens")]
    ImmutableArray<Core.Http.JwToken> GetTokens([MessageParameter(Name = "account")] AccountName? account = null);

    /// <summary>
    /// authorizationId is a route segment. account stays optional, as in GetTokens.
    /// </summary>
    [WebInvoke(UriTemplate = "/s9/{account}/token/{authorizationId}", Method = "DELETE")]
    [Description("Revoke authentication token")]
    void RevokeToken(string authorizationId, [MessageParameter(Name = "account")] AccountName? account = null);

    /// <summary>
    /// Assigning and revoking share one route and differ only by PUT versus DELETE. account is
    /// required and binds by its own name.
    /// </summary>
    [WebInvoke(UriTemplate = "/s9/{account}/administration/supervisor", Method = "PUT")]
    [WebAuthentication(AuthorizeAccountAncestors = true)]
    [ApiLevel(MinimumVersion = "10.8")]
    [Description("Assign account as supervisor")]
    void AssignSupervisorRole(AccountName account);

    /// <summary>
    /// The DELETE counterpart of AssignSupervisorRole on the same route.
    /// </summary>
    [WebInvoke(UriTemplate = "/s9/{account}/administration/supervisor", Method = "DELETE")]
    [WebAuthentication(AuthorizeAccountAncestors = true)]
    [ApiLevel(MinimumVersion = "10.8")]
    [Description("Revoke account as supervisor")]
    void RevokeSupervisorRole(AccountName account);

    /// <summary>
    /// account comes from the route, which leaves commonName as the remaining, non-route input.
    /// </summary>
    [WebInvoke(UriTemplate = "/s9/{account}/administration/common-name", Method = "PUT")]
    [WebAuthentication(AuthorizeAccountAncestors = true)]
    [ApiLevel(MinimumVersion = "10.14")]
    [Description("Set account common name")]
    void SetCommonName(AccountName account, string commonName);

    /// <summary>
    /// Declared with WebInvoke and Method GET rather than WebGet. It has no account segment and no
    /// WebAuthentication attribute, and it returns a plain array rather than an ImmutableArray.
    /// </summary>
    [WebInvoke(UriTemplate = "/s9/administration/api-entitlement", Method = "GET")]
    [ApiLevel(MinimumVersion = "2026.4.8.1")]
    [Description("Get api entitlement")]
    Core.Objects.ApiEntitlement[] GetApiEntitlement();

    /// <summary>
    /// Sends the whole tag array for one account in a single PUT.
    /// </summary>
    [WebInvoke(UriTemplate = "/s9/{account}/administration/tags", Method = "PUT")]
    [WebAuthentication(AuthorizeAccountAncestors = true)]
    [ApiLevel(MinimumVersion = "2026.4.17.1")]
    [Description("Set tags")]
    void SetAccountTags(AccountName account, AccountTag[] tags);

    [WebInvoke(UriTemplate = "/s9/{account}/administration/tags/{account}", Method = "GET")]
    [WebAuthentication(AuthorizeAccountAncestors = true)]
    [ApiLevel(MinimumVersion = "2026.4.17.1")]
    [Description("Get account tags")]
    AccountTag[] GetAccountTags(AccountName account);

    /// <summary>
    /// Takes no account argument, unlike GetAccountTags.
    /// </summary>
    [WebInvoke(UriTemplate = "/s9/all-tags", Method = "GET")]
    [WebAuthentication(AuthorizeAccountAncestors = true)]
    [ApiLevel(MinimumVersion = "2026.4.17.1")]
    [Description("Get all tags")]
    AccountTag[] GetAvailableTags();

    /// <summary>
    /// Keyed only by the label route segment, with no account segment.
    /// </summary>
    [WebInvoke(UriTemplate = "/s9/tags/{label}", Method = "DELETE")]
    [WebAuthentication(AuthorizeAccountAncestors = true)]
    [ApiLevel(MinimumVersion = "2026.4.17.1")]
    [Description("Remove a tag globally")]
    void RemoveTag(string label);
}
