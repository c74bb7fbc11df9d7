using GalrozaOne.Annotations;
using GalrozaOne.IO.FS9;
using GalrozaOne.MrAdvice.Annotation;
using System.Collections.Generic;
using System.IO;

namespace GalrozaOne.Server
{
    /// <summary>
    /// Local storage API.
    /// </summary>
    [WebNamespace("/s9")]
    [DynamicHandle]
    public interface ILocalPrilanixApi9
    {
        /// <summary>
        /// Gets OpenAPI document.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="contentType">The content type.</param>
        /// <param name="newLocation">The new location.</param>
        /// <param name="host">The host.</param>
        /// <returns>Stream of the OpenAPI document.</returns>
        /// <exception cref="GalrozaOne.Server.Api.Exceptions.ApiRedirectionException">Missing or wrong format.</exception>
        [WebGet(UriTemplate = "/openapi?{format}")]
        [WebAuthentication(RequiresAuthentication = false)]
        Stream GetOpenApiRoot(
            [MessageParameter(Name = "http:Content-Type")] out string contentType,
            [MessageParameter(Name = "http:Location")] out string newLocation,
            [MessageParameter(Name = "http:Host")] string host,
            string format = null);

        /// <summary>
        /// Gets the OpenAPI document.
        /// </summary>
        /// <param name="resourcePath">The resource path.</param>
        /// <param name="contentType">The content type.</param>
        /// <param name="newLocation">The new location.</param>
        /// <param name="host">The host.</param>
        /// <returns>Stream of the OpenAPI document.</returns>
        /// <exception cref="GalrozaOne.Server.Api.Exceptions.ApiRedirectionException">Missing .json or .html extension.</exception>
        [WebGet(UriTemplate = "/openapi/{resourcePath}")]
        [WebAuthentication(RequiresAuthentication = false)]
        Stream GetOpenApi(
            [MessageParameter(Name = "http:Content-Type")] out string contentType,
            [MessageParameter(Name = "http:Location")] out string newLocation,
            [MessageParameter(Name = "http:Host")] string host,
            EntryPath resourcePath);

        /// <summary>
        /// Gets the diagnostic repport.
        /// </summary>
        /// <returns>Internal state of server.</returns>
        [WebGet(UriTemplate = "/s9/diagnostic")]
        [PreferredMimeType("application/json")]
        Dictionary<string, object> GetDiagnostic();
    }
}
