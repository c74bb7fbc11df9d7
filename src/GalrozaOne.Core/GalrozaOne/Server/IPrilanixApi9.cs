using GalrozaOne.Annotations;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.Server.Objects;
using System;
using System.ComponentModel;

namespace GalrozaOne.Server
{
    /// <summary>
    /// Miscellaneous API.
    /// </summary>
    [WebNamespace("/s9")]
    [ApiEntitlement("Miscellaneous")]
    [DynamicHandle]
    public interface IPrilanixApi9
    {
        /// <summary>
        /// INTERNAL USE
        /// </summary>
        /// <returns>This methods returns the list of features available for the running server</returns>
        [Description("Gets all server features (mostly for internal use)")]
        [WebGet(UriTemplate = "/s9/api/features")]
        [WebAuthentication(RequiresAuthentication = false)]
        Features GetFeatures();

        /// <summary>
        /// This method does not do anything!
        /// </summary>
        [Description("Does exactly what it says: nothing 🤪 (internal use)")]
        [WebInvoke(UriTemplate = "/s9/nop", Method = "POST")]
        void Nop();

        /// <summary>
        /// Gets the API version.
        /// </summary>
        /// <param name="handshake">The handshake.</param>
        /// <returns></returns>
        [Description("Get the API version")]
        [WebGet(UriTemplate = "/s9/api/level")]
        [WebAuthentication(RequiresAuthentication = false)]
        Version GetApiLevel([MessageParameter(Name = "http:X-GalrozaOne-Handshake")] out string handshake);
    }
}
