using GalrozaOne.Http;

namespace GalrozaOne.Core.Http
{
    /// <summary>
    /// X-Auth-Token Authentication Module
    /// </summary>
    /// <seealso cref="GalrozaOne.Http.IHttpRequestClientModule" />
    public class XAuthTokenClientAuthenticationModule : IHttpRequestClientModule
    {
        /// <summary>
        /// The token
        ///</summary>
        private readonly string _token;
        /// <summary>
        /// Initializes a new instance of the <see cref="XAuthTokenClientAuthenticationModule" /> class.
        /// </summary>
        /// <param name="token">The token</param>
        public XAuthTokenClientAuthenticationModule(string token)
        {
            _token = token;
        }

        /// <summary>
        /// Gets the header name for authentication
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public string ID => "Bearer";

        /// <summary>
        /// Processes the sent web request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="client">The client.</param>
        /// <param name="environment">The environment.</param>
        void IHttpRequestClientModule.OnBeforeWriteRequest(HttpRequest request, IHttpClient client, HttpEnvironment? environment)
        {
            // SetHeader replaces any existing X-Auth-Token, so repeated sends carry exactly one
            // token header.
            request.SetHeader("X-Auth-Token", _token);
        }
        /// <summary>
        /// Processes the request after response.
        /// </summary>
        /// <param name="request">The web request.</param>
        /// <param name="response">The response.</param>
        /// <param name="client">The client.</param>
        /// <param name="environment">The environment.</param>
        /// <returns></returns>
        bool IHttpRequestClientModule.ResendRequest(HttpRequest request, HttpResponse response, IHttpClient client, HttpEnvironment? environment) => false;

    }
}
