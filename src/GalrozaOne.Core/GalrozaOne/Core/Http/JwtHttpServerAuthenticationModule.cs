using GalrozaOne.Http;
using GalrozaOne.Http.Security;
using GalrozaOne.Log;
using GalrozaOne.Security.Cryptography.Asymmetric;
using GalrozaOne.Utility;
using System;
using System.Linq;

namespace GalrozaOne.Core.Http
{
    /// <summary>
    /// Http Authentication Module with JWT Bearer
    /// </summary>
    /// <seealso cref="GalrozaOne.Http.Security.HttpServerAuthenticationModule" />
    public class JwtHttpServerAuthenticationModule : HttpServerAuthenticationModule
    {
        private readonly IPublicKeyAuthentication _publicKey;

        /// <summary>
        /// Initializes a new instance of the <see cref="JwtHttpServerAuthenticationModule"/> class.
        /// </summary>
        /// <param name="pPublicKey">The public key to validate the JWT.</param>
        public JwtHttpServerAuthenticationModule(IPublicKeyAuthentication pPublicKey)
            : base(Array.Empty<string>())
        {
            _publicKey = pPublicKey;
        }

        /// <summary>
        /// Raised when a request has been received.
        /// It allows accessing <see cref="HttpRequest.RequestString">requested string</see> and <see cref="HttpRequest.Header(string)">headers</see>.
        /// It also makes possible to alter and shortcut those, by using <see cref="HttpRequestContext.SetRequestString(string)"/> or <see cref="HttpRequestContext.SetResponse"/>
        /// respectively.
        /// It also allows access to the client certificate.
        /// </summary>
        /// <param name="httpRequest"></param>
        /// <param name="httpRequestContext"></param>
        public override void OnRequestReceived(HttpRequest httpRequest, HttpRequestContext httpRequestContext)
        {
            JwToken jwToken = null;
            string[] header = null;
            string description = null;
            DateTime? expDateTime = null;
            try
            {
                header = GetAuthorizationHeader(httpRequest);
                // A missing or non-Bearer header leaves the request unauthenticated, for other
                // modules or anonymous handling.
                if (header == null)
                    return;
                // Contains checks every split element, and the token is assumed to be the second
                // element.
                if (!header.Contains("Bearer"))
                    return;
                jwToken = JwToken.Create(header[1]);
                var account = jwToken.Account;
                description = jwToken.Description;
                expDateTime = jwToken.ExpirationDateTime;
                // Revocation is checked before the signature, using the unverified account name
                // and the jti identifier.
                if (_publicKey.IsRevoked(jwToken.AuthorizationId, jwToken.Account.Name))
                {
                    Log9.WriteWarning($"Got a revoked token! {jwToken.AuthorizationId} " +
                                     $"(account={account}, subject={description}, expiration={expDateTime})");
                    return;
                }

                // The key is chosen by the issuer named in the token, so a token only passes with
                // that account's own key. The clock used here is the real current time.
                if (!JwToken.CheckSignature(header[1], _publicKey.GetPublicKey(jwToken.Account.Name).AsSignatureAlgorithm()))
                {
                    Log9.WriteWarning($"Got an invalid signature! {jwToken.AuthorizationId} " +
                                     $"(account={account}, subject={description}, expiration={expDateTime})");
                    return;
                }
                // An absent rights map becomes an empty dictionary, so the user is signed in with
                // no rights.
                var rightsData = jwToken.GetRights()?.ToDictionary(kv => (object)kv.Key, kv => (object)kv.Value) ??
                                 new System.Collections.Generic.Dictionary<object, object>();
                httpRequestContext.SetAuthenticatedUser(jwToken.Account.UserName, _publicKey.Domain, rightsData, null);
            }
            catch (Exception exception)
            {
                // Any failure, such as malformed input, an expired token or an unknown account, is
                // logged and swallowed, leaving the request unauthenticated.
                Log9.WriteWarning($"Invalid JWT (account={jwToken?.Account}, " +
                                 $"subject={description}, expiration={expDateTime}): {exception}");
            }
        }

        /// <summary>
        /// Raised this instance before writing the response.
        /// You cannot issue a response here.
        /// </summary>
        /// <param name="httpRequest"></param>
        /// <param name="httpResponse"></param>
        /// <param name="httpRequestContext"></param>
        public override void OnBeforeWriteResponse(HttpRequest httpRequest, HttpResponse httpResponse, HttpRequestContext httpRequestContext)
        {
        }
    }
}
