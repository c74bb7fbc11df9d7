using GalrozaOne.Annotations;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.Server.Objects;

namespace GalrozaOne.Server;

/// <summary>
/// Every route below starts with this same prefix, so a change here has to be mirrored in each
/// UriTemplate.
/// </summary>
[WebNamespace("/s9/cloud-agent")]
[DynamicHandle]
public interface ICloud2CloudMaster
{
    /// <summary>
    /// Creates a new cloud agent from settings.
    /// </summary>
    /// <param name="body">The body.</param>
    /// <returns>Availability response</returns>
    [WebInvoke(UriTemplate = "/s9/cloud-agent", Method = "POST")]
    AvailabilityResult LaunchNewCloudAgent(LaunchData body);

    /// <summary>
    /// Deletes a runner by user ID.
    /// </summary>
    /// <param name="body">The body.</param>
    [WebInvoke(UriTemplate = "/s9/cloud-agent/delete", Method = "POST")]
    void DeleteCloudAgent(UserData body);

    /// <summary>
    /// Deletes the cloud agent.
    /// </summary>
    /// <param name="account">The account.</param>
    [WebInvoke(UriTemplate = "/s9/cloud-agent/delete", Method = "DELETE")]
    [WebAuthentication(AuthorizeAccountAncestors = true)]
    [ApiLevel(MinimumVersion = "10.12")]
    void DeleteCloudAgent([MessageParameter(Name = "account")] AccountName? account = null);

    /// <summary>
    /// Gets the cloud agents stats.
    /// </summary>
    /// <param name="clientIP">The client IP.</param>
    /// <returns>
    /// Runners stats
    /// </returns>
    [WebInvoke(UriTemplate = "/s9/cloud-agent/stats", Method = "GET")]
    AllRunnersStats GetAllRunnersStats([MessageParameter(Name = "http:clientip$")] string? clientIP = null);

    /// <summary>
    /// Gets the cloud agent stats.
    /// </summary>
    /// <param name="runnerId">The runner identifier.</param>
    /// <param name="clientIP">The client IP.</param>
    /// <returns>Runner stats</returns>
    [WebInvoke(UriTemplate = "/s9/cloud-agent/stats/{runnerId}", Method = "GET")]
    RunnerStats GetRunnerStats(string runnerId, [MessageParameter(Name = "http:clientip$")] string? clientIP = null);

    /// <summary>
    /// Checks the availability.
    /// </summary>
    /// <returns>Result of checking availability</returns>
    [WebInvoke(UriTemplate = "/s9/cloud-agent/check-availability", Method = "GET")]
    AvailabilityResult CheckAvailability();

    /// <summary>
    /// Shared by LaunchNewCloudAgent and CheckAvailability, so a caller reads RunnersFull the same
    /// way from either call.
    /// </summary>
    public enum AvailabilityResult
    {
        /// <summary>
        /// First member, so it is also the default value of an uninitialized AvailabilityResult.
        /// </summary>
        Success,
        /// <summary>
        /// Any new member added after this keeps the existing numeric values of Success and
        /// RunnersFull unchanged.
        /// </summary>
        RunnersFull
    }
}
