using GalrozaOne.Annotations;
using GalrozaOne.MrAdvice.Annotation;
using System;
using System.ComponentModel;
using System.IO;

namespace GalrozaOne.Server
{
    /// <summary>
    /// Master server API.
    /// </summary>
    [DynamicHandle]
    [WebNamespace("/s9/master")] // new official path
    [WebNamespace("master")] // backward compatible version
    [ApiEntitlement("Master")]
    public interface IMasterPrilanixApi9
    {
        /// <summary>
        /// Gets a configuration file for the calling server.
        /// Configuration file is server-level.
        /// </summary>
        /// <param name="uid">The server UID of the calling server.</param>
        /// <param name="contentType">The media type of the result file.</param>
        /// <returns>A stream containing the configuration file</returns>
        [Description("Gets server auto-configuration")]
        [WebGet(UriTemplate = "/s9/master/{uid}/configuration")]
        [WebAuthentication(RequiresAuthentication = false)]
        Stream GetAutoConfiguration([Description("Requesting server UID")] string uid, [MessageParameter(Name = "http:Content-Type")] out string contentType);

        /// <summary>
        /// Checks if given server is public.
        /// </summary>
        /// <param name="uid">The UID of the given server. It must match the authenticated caller.</param>
        /// <param name="clientIP">The client IP.</param>
        /// <returns>True if account exists</returns>
        [Description("Checks requesting server to see if it is public")]
        [WebGet(UriTemplate = "/s9/master/{uid}/public")]
        [WebAuthentication(RequiresAuthentication = false)]
        bool IsPublic(string uid, [MessageParameter(Name = "http:clientip$")] string clientIP = null);

        /// <summary>
        /// Gets a certificate that identifies the calling server.
        /// This call is authenticated with a special server key.
        /// </summary>
        /// <param name="uid">The UID of the caller .</param>
        [Description("Gets a certificate that identifies the client server")]
        [WebGet(UriTemplate = "/s9/master/{uid}/certificate")]
        [PreferredMimeType("text/plain")]
        [ApiEntitlement("OnBox")]
        [ApiLevel(MinimumVersion = "10.8")]
        string GetCertificate(string uid);
    }
}
