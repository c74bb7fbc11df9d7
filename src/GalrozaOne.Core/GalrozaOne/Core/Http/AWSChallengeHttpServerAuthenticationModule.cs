using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using GalrozaOne.Http;
using GalrozaOne.Http.Security;
using GalrozaOne.Log;
using GalrozaOne.Security.Cryptography.Certificate;

namespace GalrozaOne.Core.Http;

/// <summary>
/// Server side of <see cref="AwsChallengeClientModule"/>: a client that asks for a challenge (account name or
/// certificate header) gets, with the 401, a session ID and a session secret encrypted with the account's public
/// key; the following requests are signed ("AWS id:signature") with the decrypted secret and checked here.
/// </summary>
/// <seealso cref="ChallengeHttpServerAuthenticationModule{TAuthenticationChallenge}" />
public class AWSChallengeHttpServerAuthenticationModule : ChallengeHttpServerAuthenticationModule<AWSAuthenticationChallenge>
{
    /// <summary>
    /// The authentication scheme
    /// </summary>
    public const string AWS = "AWS";

    /// <summary>
    /// The per-process key the session secrets are derived from; sessions issued before a restart no longer verify
    /// and their clients get a new challenge.
    /// </summary>
    private static readonly byte[] SessionKey = RandomNumberGenerator.GetBytes(32);

    /// <summary>
    /// The account challenge provider
    /// </summary>
    private readonly IAccountChallengeAuthentication _authentication;

    /// <summary>
    /// Initializes a new instance of the <see cref="AWSChallengeHttpServerAuthenticationModule"/> class.
    /// </summary>
    /// <param name="authentication">The account challenge provider.</param>
    public AWSChallengeHttpServerAuthenticationModule(IAccountChallengeAuthentication authentication)
        : base(true)
    {
        _authentication = authentication;
    }

    /// <inheritdoc />
    protected override string SessionsID => "AWSChallengeSessions";

    /// <inheritdoc />
    protected override string SessionsPath => Path.GetTempPath();

    /// <inheritdoc />
    protected override AWSAuthenticationChallenge CreateAuthenticationChallenge(string account, string sessionID, string? domain) =>
        new AWSAuthenticationChallenge(account, sessionID, domain);

    /// <summary>
    /// Gets the session secret of a session ID.
    /// </summary>
    private static byte[] GetSessionSecret(string sessionID) =>
        HMACSHA256.HashData(SessionKey, Encoding.UTF8.GetBytes(sessionID));

    /// <inheritdoc />
    public override void OnRequestReceived(HttpRequest httpRequest, HttpRequestContext httpRequestContext)
    {
        var value = GetAuthorizationHeader(httpRequest);
        if (value == null || !string.Equals(value[0], AWS, StringComparison.OrdinalIgnoreCase))
            return;
        var separatorIndex = value[1].LastIndexOf(':');
        if (separatorIndex <= 0)
            return;
        var sessionID = value[1].Substring(0, separatorIndex);
        var signature = value[1].Substring(separatorIndex + 1);
        // Only a session this server issued is looked up; an unknown ID creates nothing
        var session = GetOrCreateAuthenticationChallenge(null, sessionID, null);
        if (session == null)
            return;
        var expectedSignature = httpRequest.GetAWSSignature(GetSessionSecret(sessionID));
        if (!CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(signature), Encoding.ASCII.GetBytes(expectedSignature)))
        {
            Log9.WriteLowDebug($"Invalid AWS signature for session {sessionID}");
            return;
        }
        var (account, domain) = GetAuthenticatedSessionAccountAndDomain(session);
        httpRequestContext.SetAuthenticatedUser(account, domain);
    }

    /// <inheritdoc />
    public override void OnBeforeWriteResponse(HttpRequest httpRequest, HttpResponse httpResponse, HttpRequestContext httpRequestContext)
    {
        if (httpResponse.StatusCode != System.Net.HttpStatusCode.Unauthorized)
            return;
        var certificate = PublicKeyCertificate.FromBase64Line(httpRequest.GetHeader("X-GalrozaOne-Challenge-Certificate"));
        var account = httpRequest.GetHeader("X-GalrozaOne-Challenge-Account");
        if (string.IsNullOrEmpty(account))
            account = certificate?.Certificate.GetNameInfo(X509NameType.SimpleName, false);
        // No challenge was asked for
        if (string.IsNullOrEmpty(account))
            return;
        var sessionID = System.Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        var secret = GetSessionSecret(sessionID);
        // The secret goes out only encrypted for the account; an account without a public key gets no challenge
        var encryptedSecret = _authentication.ComputeChallenge(account!, secret, certificate!);
        if (encryptedSecret == null || encryptedSecret.Length == 0)
        {
            Log9.WriteLowDebug($"No AWS challenge for account {account}");
            return;
        }
        var session = GetOrCreateAuthenticationChallenge(account, sessionID, _authentication.Domain);
        if (session == null)
            return;
        httpResponse.AddHeader("WWW-Authenticate", $"{AWS} {sessionID}:{System.Convert.ToBase64String(encryptedSecret)}");
    }
}
