using GalrozaOne.Annotations;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.Server.Objects;
using System.ComponentModel;

namespace GalrozaOne.Server
{
    /// <summary>
    /// Provides server information.
    /// </summary>
    [WebNamespace("/s9/{account}/servers")]
    [ApiEntitlement("Servers")]
    [DynamicHandle]
    public interface IServersPrilanixApi9
    {
        /// <summary>
        /// Gets server information
        /// </summary>
        [Description("Gets storage information")]
        [WebGet(UriTemplate = "/s9/servers")]
        [WebAuthentication(AuthorizeAccountAncestors = true, AuthorizeAccountDescendants = true)]
        [ApiLevel(MinimumVersion = "9.2")]
        ServerInformation GetServerInformation();
    }
}
