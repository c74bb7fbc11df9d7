/*
 * Builds the route templates for the version-9 web endpoints as compile-time constant strings, so
 * they can be used in attribute arguments such as UriTemplate. Account-scoped routes start from a
 * prefix that holds an {account} placeholder. That placeholder's name is the same constant used as
 * the MessageParameter name on interface methods, so the route segment binds to the account
 * argument. Other routes hang directly off /s9.
 */
namespace GalrozaOne.Server;

public static class PrilanixObjects
{
    /// <summary>
    /// The route placeholder and the MessageParameter names on interface methods both use this
    /// value, so changing it changes both together.
    /// </summary>
    public const string AccountParameterName = "account";
    public const string AccountOrDelegateParameterName = "accountOrDelegate";

    public const string S9Prefix = "/s9";

    /// <summary>
    /// The triple braces emit literal braces around the interpolated name, giving "/s9/{account}/".
    /// Because it ends with a slash, account-scoped constants append their segment without one.
    /// </summary>
    public const string S9AccountPrefix = $"{S9Prefix}/{{{AccountParameterName}}}/";

    public const string S9AccountOrDelegatePrefix = $"{S9Prefix}/{{{AccountOrDelegateParameterName}}}/";

    /// <summary>
    /// Routes not scoped to an account add their own slash after S9Prefix, e.g.
    /// "/s9/administration".
    /// </summary>
    public const string S9Administration = $"{S9Prefix}/{Namespaces.Administration}";

    public const string S9AccountAdministration = $"{S9AccountPrefix}{Namespaces.Administration}";

    public const string S9AccountOrDelegateAdministration = $"{S9AccountOrDelegatePrefix}{Namespaces.Administration}";

    public const string S9AccountChangeTrack = $"{S9AccountPrefix}{Namespaces.ChangeTracking}";

    public const string S9Configuration = $"{S9Prefix}/configuration";

    public const string S9AccountData = $"{S9AccountPrefix}{Namespaces.Data}";

    public const string S9AccountSessionData = $"{S9AccountPrefix}{Namespaces.SessionData}";

    public const string S9Email = $"{S9Prefix}/{Namespaces.Mail}";

    public const string S9AccountKeyrings = $"{S9AccountPrefix}{Namespaces.Keyrings}";
    /// <summary>
    /// Suffixes the whole keyrings route, giving "/s9/{account}/keyrings-operations".
    /// </summary>
    public const string S9AccountKeyringsOperations = $"{S9AccountKeyrings}-operations";

    public const string S9AccountLock = $"{S9AccountPrefix}{Namespaces.Lock}";

    public const string S9Master = $"{S9Prefix}/{Namespaces.Master}";

    public const string S9Remote = $"{S9Prefix}/{Namespaces.Remote}";

    public const string S9Report = $"{S9Prefix}/report";

    /// <summary>
    /// Like its neighbours this appends "report" after a prefix that already ends with a slash,
    /// giving "/s9/{account}/report/configuration".
    /// </summary>
    public const string S9ReportConfiguration = $"{S9AccountPrefix}report/configuration";

    public const string S9AccountSecurity = $"{S9AccountPrefix}security";

    public const string S9Security = $"{S9Prefix}/security";
    public const string S9AccountServers = $"{S9AccountPrefix}{Namespaces.Servers}";

    public const string S9Servers = $"{S9Prefix}/{Namespaces.Servers}";

    public const string S9Share = $"{S9Prefix}/share";

    public const string S9AccountShare = $"{S9AccountPrefix}share";

    public const string S9Sms = $"{S9Prefix}/{Namespaces.Sms}";

    public const string S9AccountStorage = $"{S9AccountPrefix}{Namespaces.Storage}";
    /// <summary>
    /// Gives "/s9/{account}/storage-operations", which is a sibling of S9AccountStorage, not a path
    /// beneath it.
    /// </summary>
    public const string S9AccountStorageOperations = $"{S9AccountPrefix}{Namespaces.Storage}-operations";

    /// <summary>
    /// Strategy
    /// </summary>
    public const string S9AccountStrategy = $"{S9AccountPrefix}{Namespaces.Strategy}";
    public const string S9Strategy = $"{S9Prefix}/{Namespaces.Strategy}";

    public const string S9AccountSupervision = $"{S9AccountPrefix}{Namespaces.Supervision}";

    public const string S9AccountToken = $"{S9AccountPrefix}{Namespaces.Token}";

    public const string S9CloudAgent = $"{S9Prefix}/cloud-agent";
}
