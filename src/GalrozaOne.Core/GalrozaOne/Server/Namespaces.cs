namespace GalrozaOne.Server;

/// <summary>
/// Namespaces
/// </summary>
public static class Namespaces
{
    /// <summary>
    /// These values are path segments composed into the routes in PrilanixObjects, so renaming one
    /// changes every URL built from it and breaks clients that still call the old path.
    /// </summary>
    public const string Keyrings = "keyrings";
    public const string Storage = "storage";
    public const string Strategy = "strategy";
    public const string Token = "token";
    public const string Supervision = "supervision";
    public const string Assessment = "assessment";
    /// <summary>
    /// The segment is the short form "ct", not the constant's name, so any route built from
    /// ChangeTracking ends in "/ct".
    /// </summary>
    public const string ChangeTracking = "ct";
    public const string Mail = "mail";
    public const string Sms = "sms";
    public const string Analytics = "analytics";
    public const string Time = "time";
    public const string Lock = "lock";
    /// <summary>
    /// Lock and Lock2 are separate segments, so a route built from one never matches a route built
    /// from the other.
    /// </summary>
    public const string Lock2 = "lock2";
    public const string Certificate = "cert";
    public const string Children = "children";
    public const string Administration = "administration";
    public const string ReverseProxy = "reverseproxy";
    public const string Remote = "remote";
    public const string Remote2 = "remote2";
    public const string ClientAPI = "clientapi";
    public const string Servers = "servers";
    public const string Master = "master";
    public const string Monitor = "monitor";
    /// <summary>
    /// See API V9: <c>StorageData.cs</c>
    /// </summary>
    public const string Data = "data";
    /// <summary>
    /// See API V9: <c>SessionData.cs</c>
    /// </summary>
    public const string SessionData = "session-data";
}
