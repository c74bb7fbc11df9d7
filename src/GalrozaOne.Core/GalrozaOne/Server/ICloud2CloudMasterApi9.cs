/*
 * Declares the HTTP contract for cloud agents, all under /s9/cloud-agent: launching, deleting,
 * reading runner statistics and checking availability. Unlike the administration and data
 * interfaces, it declares no ApiEntitlement.
 */
using GalrozaOne.Annotations;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.Server.Objects;

namespace GalrozaOne.Server;

[WebNamespace("/s9")]
[WebNamespace("/s9/cloud-agent")]
[DynamicHandle]
public interface ICloud2CloudMasterApi9
{
    [WebInvoke(UriTemplate = "/s9/cloud-agent", Method = "POST")]
    AvailabilityResult LaunchNewCloudAgent(LaunchData body);

    /// <summary>
    /// This overload and the next share one path and differ by verb. POST takes a UserData body,
    /// while DELETE takes an optional account and sets ancestor authorization.
    /// </summary>
    [WebInvoke(UriTemplate = "/s9/cloud-agent/delete", Method = "POST")]
    void DeleteCloudAgent(UserData body);

    [WebInvoke(UriTemplate = "/s9/cloud-agent/delete", Method = "DELETE")]
    [WebAuthentication(AuthorizeAccountAncestors = true)]
    [ApiLevel(MinimumVersion = "10.12")]
    void DeleteCloudAgent([MessageParameter(Name = "account")] AccountName? account = null);

    /// <summary>
    /// clientIP is not in the route. It is bound through an http: prefixed name, like the other
    /// header-bound values, and GetRunnerStats does the same.
    /// </summary>
    [WebInvoke(UriTemplate = "/s9/cloud-agent/stats", Method = "GET")]
    AllRunnersStats GetAllRunnersStats([MessageParameter(Name = "http:clientip$")] string? clientIP = null);

    [WebInvoke(UriTemplate = "/s9/cloud-agent/stats/{runnerId}", Method = "GET")]
    RunnerStats GetRunnerStats(string runnerId, [MessageParameter(Name = "http:clientip$")] string? clientIP = null);

    [WebInvoke(UriTemplate = "/s9/cloud-agent/check-availability", Method = "GET")]
    AvailabilityResult CheckAvailability();
}
