using GalrozaOne.Annotations;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.Security;
using GalrozaOne.Server.Objects;
using System.ComponentModel;

namespace GalrozaOne.Server
{
    /// <summary>
    /// Security APIs (certificates, login)
    /// </summary>
    [WebNamespace("/s9/{account}/security")]
    [WebNamespace("/s9/security")]
    [ApiEntitlement("Security")]
    [DynamicHandle]
    public interface ISecurityPrilanixApi9
    {
        /// <summary>
        /// Gets a server specific certificate (self-signed)
        /// </summary>
        /// <returns>A certificate stored as a string</returns>
        [Description("Gets server authentication certificate")]
        [WebGet(UriTemplate = "/s9/security/certificate")]
        [WebAuthentication(RequiresAuthentication = false)]
        [ApiLevel(MinimumVersion = "10.1")]
        [PreferredMimeType("text/plain")]
        [HideFromDocumentation]
        [ClientCache]
        string GetCertificate();

        /// <summary>
        /// Gets server specific certificates (self-signed)
        /// </summary>
        /// <param name="requestID">A unique ID that is both used in calling process and returned server authentication process</param>
        /// <param name="accountName">Unused, can be safely ignored.</param>
        /// <param name="handshake">The handshake.</param>
        /// <param name="userAgent">The user agent.</param>
        /// <param name="host">The host.</param>
        /// <returns>
        /// This method returns server certificates with clear name: authentication and transport.
        /// In order to authenticate the server, the server authentication certificate is signed using a cross signature with
        /// requestID. The signer itself is the server authentication certificate.
        /// To verify the signature, just check the authentication certificate signature.
        /// </returns>
        /// <exception cref="System.Net.WebException">Missing host</exception>
        /// <exception cref="System.Net.WebException">Missing both authentication and transport certificates</exception>
        [Description("Gets server authentication and transport certificates, signed")]
        [WebGet(UriTemplate = "/s9/security/certificate/server?request-id={requestID}&account={accountName}")]
        [WebAuthentication(RequiresAuthentication = false)]
        [ApiLevel(MinimumVersion = "10.1")]
        ServerCertificates GetServerCertificates([Description("A unique ID used in returned value, to be checked")] string requestID, [MessageParameter(Name = "http:X-GalrozaOne-Handshake")] out string handshake, [Description("Unused, can be safely ignored")] string accountName = null, [MessageParameter(Name = "http:user-agent")] string userAgent = null, [MessageParameter(Name = "http:host")] string host = null);

        /// <summary>
        /// Gets the client address seen by the server.
        /// </summary>
        /// <param name="clientIP">The client IP.</param>
        /// <returns></returns>
        [Description("Returns client publi IP address")]
        [WebGet(UriTemplate = "/s9/security/clientip")]
        [WebAuthentication(RequiresAuthentication = false)]
        [ApiLevel(MinimumVersion = "10.1")]
        string GetClientAddress([MessageParameter(Name = "http:clientip$")] string clientIP = null);

        /// <summary>
        /// Gets the default affinity, i.e. workers.
        /// </summary>
        [WebGet(UriTemplate = "/s9/security/default-affinity")]
        [ApiLevel(MinimumVersion = "10.1")]
        [HideFromDocumentation]
        int GetDefaultAffinity();

        /// <summary>
        /// Returns the identity of server.
        /// </summary>
        [WebGet(UriTemplate = "/s9/security/identity")]
        [ApiLevel(MinimumVersion = "10.1")]
        [Description("Get server unique identity")]
        [WebAuthentication(RequiresAuthentication = false)]
        string GetIdentity();

        /// <summary>
        /// Logins the specified account.
        /// </summary>
        /// <param name="account">The account.</param>
        /// <param name="accountLogin">The account login.</param>
        [Description("Checks account for login. Optionally checks for certificate chain validity (method is not fully reliable but is used to hint the setup about certificates substitution)")]
        [WebInvoke(UriTemplate = "/s9/{account}/security/login", Method = "PUT")]
        [ApiLevel(MinimumVersion = "10.1")]
        [WebAuthentication(RequiresAuthentication = false)]
        void Login(string account, AccountLogin accountLogin);

        /// <summary>
        /// Checks two factor authentication code.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <param name="account"></param>
        /// <returns></returns>
        [WebInvoke(UriTemplate = "/s9/{account}/security/2fa/check?code={code}", Method = "GET")]
        [Description("Check two factor authentication code")]
        [ApiLevel(MinimumVersion = "10.6")]
        bool CheckSecondFactorAuthenticationCode(string code, [MessageParameter(Name = "account")] AccountName account = null);

        /// <summary>
        /// Gets two factor authentication type.
        /// </summary>
        [WebInvoke(UriTemplate = "/s9/{account}/security/2fa/type", Method = "GET")]
        [Description("Get two factor authentication type")]
        [ApiLevel(MinimumVersion = "10.6")]
        AuthenticationFactorType GetSecondFactorAuthenticationType([MessageParameter(Name = "account")] AccountName account = null);

        /// <summary>
        /// Checks the specified login type.
        /// </summary>
        /// <param name="authenticationFactor">The authentication factor.</param>
        /// <param name="account">The account.</param>
        /// <returns>An authentication knowing the secret</returns>
        /// <exception cref="System.Security.Cryptography.CryptographicException">Not enough random data</exception>
        [WebInvoke(UriTemplate = "/s9/{account}/security/2fa/init", Method = "POST")]
        [Description("Init two factor authentication")]
        [ApiLevel(MinimumVersion = "10.6")]
        AuthenticationFactor InitSecondFactorAuthentication(AuthenticationFactor authenticationFactor, [MessageParameter(Name = "account")] AccountName account = null);

        /// <summary>
        /// Check two factor authentication code.
        /// </summary>
        /// <param name="authenticationFactor">The auth factor to check.</param>
        /// <param name="code">The code.</param>
        /// <param name="account">The account.</param>
        /// <returns></returns>
        [WebInvoke(UriTemplate = "/s9/{account}/security/2fa/init/check?code={code}", Method = "POST")]
        [Description("Check two factor authentication code")]
        [ApiLevel(MinimumVersion = "10.6")]
        bool CheckInitSecondFactorAuthenticationCode(AuthenticationFactor authenticationFactor, string code, [MessageParameter(Name = "account")] AccountName account = null);

        /// <summary>
        /// Gets the second factor authentication.
        /// </summary>
        /// <param name="account">The account.</param>
        /// <returns></returns>
        [WebInvoke(UriTemplate = "/s9/{account}/security/2fa", Method = "GET")]
        [Description("Check two factor authentication code")]
        [ApiLevel(MinimumVersion = "10.6")]
        AuthenticationFactor GetSecondFactorAuthentication([MessageParameter(Name = "account")] AccountName account = null);

        /// <summary>
        /// Saves the second factor options.
        /// </summary>
        /// <param name="authenticationFactor">The authentication factor.</param>
        /// <param name="account">The account.</param>
        [WebInvoke(UriTemplate = "/s9/{account}/security/2fa", Method = "PUT")]
        [Description("Check two factor authentication code")]
        [ApiLevel(MinimumVersion = "10.6")]
        void SaveSecondFactorAuthentication(AuthenticationFactor authenticationFactor, [MessageParameter(Name = "account")] AccountName account = null);
    }
}
