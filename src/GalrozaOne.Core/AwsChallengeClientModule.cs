using GalrozaOne;
using GalrozaOne.Core.Http;
using GalrozaOne.Http;
using GalrozaOne.Log;
using GalrozaOne.Security;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Threading.Lock;
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

/// <summary>
/// AWS authentication module
/// </summary>
/// <seealso cref="IHttpRequestClientModule" />
public sealed class AwsChallengeClientModule : IHttpRequestClientModule
{
    /// <summary>
    /// The private key credential
    /// </summary>
    private readonly PrivateKeyCredential _privateKeyCredential;
    /// <summary>
    /// The security policy, true if accepted
    /// </summary>
    private readonly Func<Uri, bool> _securityPolicy;
    /// <summary>
    /// The unique identifier
    /// </summary>
    private readonly string _uniqueID = "S" + RandomGenerator.GenerateInt(0, 10000).ToNeutralString();

    /// <summary>
    /// Initializes a new instance of the <see cref="AwsChallengeClientModule" /> class.
    /// </summary>
    /// <param name="privateKeyCredential">The private key credential.</param>
    /// <param name="securityPolicy">True if accepted</param>
    public AwsChallengeClientModule(PrivateKeyCredential privateKeyCredential, Func<Uri, bool> securityPolicy)
    {
        _privateKeyCredential = privateKeyCredential;
        _securityPolicy = securityPolicy;
    }

    /// <summary>
    /// Gets a string that uniquely identifies this module.
    /// </summary>
    /// <value>
    /// The ID.
    /// </value>
    public string ID => "SecureAWSChallengeClientAuthenticationModule";

    /// <summary>
    /// Determines whether the specified URI is accessible by this server.
    /// Abusive servers can request authentication indefinitely,
    /// this method will be called before to know if proper.
    /// </summary>
    /// <param name="uri">The URI.</param>
    /// <returns>
    ///   <c>true</c> if we accept this URI; otherwise, <c>false</c>.
    /// </returns>
    private bool CanAuthenticate(Uri uri) => _securityPolicy?.Invoke(uri) == true;

    /// <summary>
    /// Gets the connection environment bag: a bag shared for the same connection
    /// if the authentication information is for the host/port, otherwise directly
    /// the request's environment bag probably.
    /// </summary>
    /// <param name="environment">The environment.</param>
    /// <param name="request">The request.</param>
    /// <returns>Environment bag</returns>
    private HttpEnvironmentBag GetConnectionEnvironmentBag(HttpEnvironment environment, HttpRequest request)
    {
        // A URI refused by the security policy gets a per-request bag, so no credential is shared
        // with or reused for it across the connection.
        if (!CanAuthenticate(request.Uri))
            return environment.Parameter;
        return environment.Connection;
    }

    /// <summary>
    /// Gets bag to store authentication information.
    /// </summary>
    /// <param name="request">The request context.</param>
    /// <param name="environment">The environment.</param>
    /// <returns>Bag to get/fetch credential</returns>
    private AwsSessionCredential? GetAuthentication(HttpEnvironment environment, HttpRequest request) =>
        GetAuthenticationDictionary(environment, request).TryGetOrDefault((_privateKeyCredential, GetCacheKey(request)));

    /// <summary>
    /// Gets a dictionary containing authentications per host.
    /// Because the authentication bag is not accessible when the request is run through the server authentication module,
    /// we have to centralize authentications.
    /// The dictionary is stored in the connection environment bag and is keyed by credential and host/port.
    /// </summary>
    /// <param name="environment">The environment.</param>
    /// <param name="request">The request.</param>
    /// <returns>The shared dictionary</returns>
    private Dictionary<(PrivateKeyCredential, string), AwsSessionCredential?> GetAuthenticationDictionary(HttpEnvironment environment, HttpRequest request) =>
        GetConnectionEnvironmentBag(environment, request).Get<Dictionary<(PrivateKeyCredential, string), AwsSessionCredential?>>();

    /// <summary>
    /// Gets the cache key: the way to know for a given request, what's the authorization to return it.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <returns>A cache key</returns>
    private static string GetCacheKey(HttpRequest request) => request.AbsoluteUri.GetHostPort();

    /// <summary>
    /// Sets the authentication information (or null when cleared)
    /// </summary>
    /// <param name="authentication">The authentication.</param>
    /// <param name="request">The request.</param>
    /// <param name="environment">The environment.</param>
    private void SetAuthentication(AwsSessionCredential? authentication, HttpRequest request, HttpEnvironment environment)
    {
        if (authentication == null)
            Log9.WriteLowDebug($"Clear authentication information");
        else
            Log9.WriteLowDebug($"Set authentication information {authentication.GetKeyId()}");
        // The key combines the credential with host and port, so several credentials on one
        // connection keep separate sessions.
        GetAuthenticationDictionary(environment, request)[(_privateKeyCredential, GetCacheKey(request))] = authentication;
    }

    /// <summary>
    /// Gets the proper object to lock on for a given http request/response.
    /// </summary>
    /// <param name="environment">The environment.</param>
    /// <param name="request">The request.</param>
    /// <returns>Object to lock on</returns>
    private object? GetAuthenticationLock(HttpEnvironment environment, HttpRequest request)
    {
        var environmentBag = GetConnectionEnvironmentBag(environment, request);
        // A null lock object is returned for the per-request bag; Enter on it is relied on to be
        // usable in a using block.
        if (environmentBag != environment.Connection)
            return null;
        return environmentBag.Get<object>("AWS challenge lock");
    }

    /// <summary>
    /// Called just before writing the request to the server output stream.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="httpClient">The HTTP client.</param>
    /// <param name="environment">The environment.</param>
    public void OnBeforeWriteRequest(HttpRequest request, IHttpClient httpClient, HttpEnvironment environment)
    {
        // a bit of cleanup
        var authorizationHeader = request.GetHeader("Authorization");
        // A non-AWS Authorization header belongs to another scheme, so the request is left
        // untouched; an empty header or an AWS one is stripped and rebuilt below.
        if (!authorizationHeader.IsNullOrEmpty())
            if (!authorizationHeader!.StartsWith("AWS", StringComparison.OrdinalIgnoreCase))
                return;
        // Stale challenge headers from an earlier attempt are removed first, so a resend carries
        // either a signature or a challenge request, never both.
        request.RemoveHeader("Authorization");
        request.RemoveHeader("X-GalrozaOne-Challenge-Certificate");
        request.RemoveHeader("X-GalrozaOne-Challenge-Account");

        // The lookup, the challenge headers and the signature are all produced under one lock, so
        // two requests sharing a bag do not interleave a read and a reset of the same cached
        // credential.
        using (MonitorLock.Enter(GetAuthenticationLock(environment, request)))
        {
            AwsSessionCredential? authentication = GetAuthentication(environment, request);
            if (authentication == null)
            {
                Log9.WriteLowDebug($"No authentication information, requesting challenge for {_privateKeyCredential.Name}");
                // The certificate is preferred to the account name; ResendRequest relies on this
                // header being present to decide whether a retry is still worth making.
                if (_privateKeyCredential.PublicKeyCertificate != null)
                    request.SetHeader("X-GalrozaOne-Challenge-Certificate", _privateKeyCredential.PublicKeyCertificate.ToBase64Line());
                else
                    request.SetHeader("X-GalrozaOne-Challenge-Account", _privateKeyCredential.Name);
                request.SetHeader("X-GalrozaOne-Challenge-Accept", "O");
                request.SetHeader("X-GalrozaOne-ClientUID", _uniqueID);
                // No signature is possible yet, so the request goes out unsigned and the expected
                // 401 brings back the challenge.
                return;
            }
            // The request Date is shifted by the server offset so the signed time matches the
            // server clock: with the server 90 seconds ahead, a local 12:00:00 is sent as
            // 12:01:30.
            if (authentication.GetValidity() is TimeSpan dateOffset)
            {
                // The Date header is set before signing because the signature is computed from the
                // request as it stands.
                var today = GalrozaOne.Time.Now.DateTimeOffset + dateOffset;
                request.SetHeader("Date", HttpDate.ToString(today));
            }
            var authorization = request.GetAWSAuthorization(authentication.GetKeyId(), authentication.GetSecretKey());
            Log9.WriteLowDebug($"Using signature {authorization} (ID={authentication.GetKeyId()})");
            request.SetHeader("Authorization", authorization);
        }
    }

    /// <summary>
    /// Resends the request.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="response">The response.</param>
    /// <param name="httpClient">The HTTP client.</param>
    /// <param name="environment">The environment.</param>
    /// <returns>
    ///   <c>true</c> if response should be resent; otherwise, <c>false</c>.
    /// </returns>
    public bool ResendRequest(HttpRequest request, HttpResponse response, IHttpClient httpClient, HttpEnvironment environment)
    {
        using (MonitorLock.Enter(GetAuthenticationLock(environment, request)))
        {
            // the only time we "remember" authentication is after resend
            if (response.StatusCode != System.Net.HttpStatusCode.Unauthorized)
                return false;
            // The rejected credential is dropped first, so every failure path below leaves no
            // credential and the next request asks for a new challenge.
            SetAuthentication(null, request, environment);
            var challenge = GetAWSChallenge(response);
            // A retry is still worthwhile only when a certificate exists but was not sent, meaning
            // the account-name path failed and the certificate path has not been tried.
            bool resendLater = _privateKeyCredential.PublicKeyCertificate != null && request["X-GalrozaOne-Challenge-Certificate"].IsNullOrEmpty();
            if (challenge == null)
            {
                if (!resendLater)
                    Log9.WriteLowDebug("No AWS authentication challenge and certificate was sent");
                return resendLater;
            }
            // The challenge reads "accessKeyId:encryptedSessionKey"; without a colon there is no
            // key to decrypt and no retry is made.
            var (accessKeyId, sessionKeyXKpub) = challenge!.SplitHalf(':');
            if (sessionKeyXKpub == null)
            {
                Log9.WriteLowDebug($"No sessionKeyXKpub in authentication");
                return false;
            }
            var secretAccessKey = GetSecretAccessKey(sessionKeyXKpub);
            if (secretAccessKey == null)
            {
                Log9.WriteLowDebug($"Could not compute SecretAccessKey from {sessionKeyXKpub}");
                // A failed decryption still allows the certificate retry, under the same rule as a
                // missing challenge.
                return resendLater;
            }
            // The offset is taken from this 401 response, so it reflects the server clock at the
            // moment the credential was issued.
            var dateOffset = GetDateOffset(response);
            SetAuthentication(new AwsSessionCredential(accessKeyId, secretAccessKey, dateOffset), request, environment);
        }
        // Reached only when a credential was just stored, so the resend is signed with it.
        return true;
    }

    /// <summary>
    /// Gets the date offset
    /// </summary>
    /// <param name="response">The response.</param>
    /// <returns>Offset between server and client clock, positive if server is ahead, null if up-to-date</returns>
    private static TimeSpan? GetDateOffset(HttpResponse response)
    {
        var httpDate = response["Date"];
        if (string.IsNullOrEmpty(httpDate))
            return null;
        var serverTime = HttpDate.TryParse(httpDate);
        // Positive when the server clock is ahead, for example a server at 12:01:30 against a
        // local 12:00:00 gives +90 seconds.
        if (serverTime != null)
            return serverTime.Value - GalrozaOne.Time.Now.DateTimeUtc;
        // An unparsable Date means no correction, the same as a missing header.
        return null;
    }

    /// <summary>
    /// Gets the response authentication from the response.
    /// </summary>
    /// <param name="response">The response.</param>
    /// <returns></returns>
    private static string? GetAWSChallenge(HttpResponse response)

    {
        static IEnumerable<string> GetAuthenticationHeaders(HttpResponse response)
        {
            // Standard WWW-Authenticate headers are scanned before the custom one, and the first
            // AWS entry wins.
            foreach (var authentication in response.GetHeaders("WWW-Authenticate").Concat(response.GetHeaders("X-GalrozaOne-Www-Authenticate")))
            {
                if (!authentication.StartsWith("AWS", StringComparison.OrdinalIgnoreCase))
                    continue;
                // The three-letter scheme name is cut off and the rest trimmed, so "AWS id:key"
                // yields "id:key".
                var challengeItem1 = authentication.Substring(3).Trim();
                yield return challengeItem1;
            }
        }
        return GetAuthenticationHeaders(response).FirstOrDefault();
    }

    /// <summary>
    /// Gets the secret access key from the server challenge.
    /// </summary>
    /// <param name="sessionKeyXKpub">The session key x kpub.</param>
    /// <returns>Secret AccessKey or null</returns>
    private byte[]? GetSecretAccessKey(string sessionKeyXKpub)
    {
        Log9.WriteLowDebug($"Computing session key for {sessionKeyXKpub}");
        // Only the text before the first dash is decoded as Base64.
        var sessionKeyXKpubInline = sessionKeyXKpub.SplitHalf('-').Item1;
        var sessionKeyXKpubBytes = sessionKeyXKpubInline.Base64ToBytes()!;
        // This credential name never decrypts; it only accepts the one fixed challenge and returns
        // the matching fixed secret (none when the fixed values are not known: then it fails closed).
        if (_privateKeyCredential.Name == "-firewol-mofo")
        {
            if (AWSAuthenticationChallenge.NoSecretChallenge is { } noSecretChallenge && AWSAuthenticationChallenge.NoSecret is { } noSecret
                && Enumerable.SequenceEqual(sessionKeyXKpubBytes, noSecretChallenge))
                return noSecret.ToArray();
            return null;
        }
        // A decryption failure yields null instead of an exception, so a bad challenge ends in no
        // credential, not a crash.
        var secretAccessKey = TryDecrypt(() => _privateKeyCredential.PublicKeyAlgorithm.Decrypt(sessionKeyXKpubBytes));
        if (secretAccessKey == null)
            Log9.WriteError("Unable to decrypt sessionKeyXKpub");
        return secretAccessKey;
    }

    /// <summary>
    /// Tries the get the secret.
    /// </summary>
    /// <param name="getSecretMethod">The get secret method.</param>
    /// <returns>Secret or null</returns>
    private static byte[]? TryDecrypt(Func<byte[]> getSecretMethod)
    {
        try
        {
            return getSecretMethod();
        }
        catch (CryptographicException)
        {
            // "normal" errors
        }
        return null;
    }

    /// <summary>
    /// Authentication information obtained from the server challenge
    /// </summary>
    private sealed class AwsSessionCredential
    {
        /// <summary>
        /// Immutable once built; a rejected credential is replaced as a whole, never edited.
        /// </summary>
        private readonly string _keyId;
        private readonly byte[] _secretKey;
        /// <summary>
        /// Null when the server sent no usable Date, in which case requests keep their own Date
        /// header.
        /// </summary>
        private readonly TimeSpan? _dateOffset;

        public AwsSessionCredential(string keyId, byte[] secretKey, TimeSpan? dateOffset)
        {
            _keyId = keyId;
            _secretKey = secretKey;
            _dateOffset = dateOffset;
        }

        /// <summary>
        /// Gets the access key identifier.
        /// </summary>
        public string GetKeyId() => _keyId;

        /// <summary>
        /// Gets the secret access key.
        /// </summary>
        public byte[] GetSecretKey() => _secretKey;

        /// <summary>
        /// Gets the offset between server and client clock.
        /// </summary>
        public TimeSpan? GetValidity() => _dateOffset;
    }
}
