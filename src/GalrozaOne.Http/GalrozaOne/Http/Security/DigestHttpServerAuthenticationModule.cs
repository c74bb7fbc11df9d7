using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace GalrozaOne.Http.Security;

/// <summary>
/// Digest authentication module
/// </summary>
/// <seealso cref="HttpServerAuthenticationModule" />
public class DigestHttpServerAuthenticationModule : HttpServerAuthenticationModule
{
    /// <summary>
    /// The digest
    /// </summary>
    public const string Digest = "digest";

    /// <summary>
    /// The key used to sign issued nonces
    /// </summary>
    private static readonly byte[] NonceKey = RandomNumberGenerator.GetBytes(32);

    /// <summary>
    /// The authentication
    /// </summary>
    private readonly IAccountGetPasswordAuthentication _authentication;

    /// <summary>
    /// The realm
    /// </summary>
    private readonly string _realm;

    /// <summary>
    /// The EncodingIso8859
    /// </summary>
    private Encoding? _encodingIso8859;

    /// <summary>
    /// The encoding iso8859 initialized
    /// </summary>
    private bool _encodingIso8859Initialized;

    /// <summary>
    /// Initializes a new instance of the <see cref="DigestHttpServerAuthenticationModule"/> class.
    /// </summary>
    /// <param name="authentication">The user password provider.</param>
    /// <param name="realm">The realm.</param>
    public DigestHttpServerAuthenticationModule(IAccountGetPasswordAuthentication authentication, string realm) :
        base(Array.Empty<string>())
    {
        _authentication = authentication;
        _realm = realm;
    }

    /// <summary>
    /// Gets the ISO8859 encoding.
    /// </summary>
    /// <returns>The ISO8859 encoding, if applicable; <c>null</c> otherwise.</returns>
    private Encoding? GetEncodingIso8859()
    {
        // Caches the lookup, including a null result, so the encoding is resolved only once per
        // instance.
        if (!_encodingIso8859Initialized)
        {
            _encodingIso8859Initialized = true;
            _encodingIso8859 = EncodingHelper.GetEncodingOrNull("iso-8859-1");
        }

        return _encodingIso8859;
    }

    #region implemented abstracts

    /// <inheritdoc />
    public override void OnRequestReceived(HttpRequest httpRequest, HttpRequestContext httpRequestContext)
    {
        var userName = GetUserName(httpRequest, out _);
        if (userName != null)
            httpRequestContext.SetAuthenticatedUser(userName, null, null, null);
    }

    /// <summary>
    /// Gets the user name.
    /// </summary>
    /// <param name="httpRequest">The HTTP request.</param>
    /// <param name="staleNonce">if set to <c>true</c> [stale nonce].</param>
    /// <returns></returns>
    private string? GetUserName(HttpRequest httpRequest, out bool staleNonce)
    {
        staleNonce = false;
        var value = GetAuthorizationHeader(httpRequest);
        if (value == null)
            return null;
        // value[0] is the scheme and value[1] the parameters; other schemes are left for other
        // modules.
        if (!StringExtensions.EqualsIgnoreCase(value[0], Digest)) return null;
        return Authorize(value[1], httpRequest.Method, httpRequest.AbsolutePathAndQuery, out staleNonce);
    }

    /// <summary>
    /// Authorize the specified authorization string.
    /// </summary>
    /// <param name="authorizationString">The authorization string.</param>
    /// <param name="httpVerb">The HTTP verb.</param>
    /// <param name="requestPathAndQuery">The request's own path and query (unescaped), which the uri field must name.</param>
    /// <param name="staleNonce">if set to <c>true</c> [stale nonce].</param>
    /// <returns></returns>
    public string? Authorize(string authorizationString, string httpVerb, string requestPathAndQuery, out bool staleNonce)
    {
        staleNonce = false;
        // first try with UTF-8, and retry with ISO-8859-1 (cf 3.2.2.5)
        return Authorize(authorizationString, httpVerb, requestPathAndQuery, ref staleNonce, Encoding.UTF8) ??
            Authorize(authorizationString, httpVerb, requestPathAndQuery, ref staleNonce, GetEncodingIso8859());
    }

    /// <summary>
    /// Authorize the specified authorization string.
    /// </summary>
    /// <param name="authorizationString">The authorization string.</param>
    /// <param name="httpVerb">The HTTP verb.</param>
    /// <param name="requestPathAndQuery">The request's own path and query (unescaped).</param>
    /// <param name="staleNonce">if set to <c>true</c> [stale nonce].</param>
    /// <param name="encoding">The encoding.</param>
    /// <returns></returns>
    private string? Authorize(string? authorizationString, string? httpVerb, string requestPathAndQuery, ref bool staleNonce,
        Encoding? encoding)
    {
        // When no ISO-8859-1 encoding is available, the fallback attempt quietly yields null.
        if (encoding == null)
            return null;
        if (string.IsNullOrEmpty(authorizationString))
            return null;
        var authorizationDictionary = DigestAuthentication.GetAuthorizationValues(authorizationString);
        var userName = authorizationDictionary["username"];
        var passwordHash = _authentication.GetPassword(userName);
        if (passwordHash == null)
            return null;

        var accessRealm = authorizationDictionary["realm"];
        // The realm is compared exactly and case-sensitively; a reply aimed at another realm never
        // authenticates here.
        if (accessRealm != _realm)
            return null;
        // The stored password is combined with "user:realm:" to form the MD5 hash of user, realm
        // and password that digest responses are built on.
        var passwordHashMd5Bytes = DigestAuthentication.GetPasswordMD5Hash(passwordHash, encoding,
            encoding.GetBytes(userName + ":" + _realm + ":"), null);
        if (passwordHashMd5Bytes == null)
            return null;
        var passwordHashMd5 = DigestAuthentication.ToHexString(passwordHashMd5Bytes);
        // The uri field must name this request's own target (cf 3.2.2.5), so a header made for
        // one resource authenticates no other.
        if (Uri.UnescapeDataString(authorizationDictionary["uri"]) != requestPathAndQuery)
            return null;
        var uriHashMd5 = DigestAuthentication.GetHexMD5Hash(httpVerb + ":" + authorizationDictionary["uri"], encoding);
        var nonce = authorizationDictionary["nonce"];
        string responseData;
        // With qop present, the response covers nc and cnonce as well; without it, the older form
        // that omits them is used.
        if (authorizationDictionary.TryGetValue("qop", out var qop))
        {
            var nonceCountValue = authorizationDictionary["nc"];
            var cnonce = authorizationDictionary["cnonce"];
            responseData = $"{passwordHashMd5}:{nonce}:{nonceCountValue}:{cnonce}:{qop}:{uriHashMd5}";
        }
        else
        {
            responseData = $"{passwordHashMd5}:{nonce}:{uriHashMd5}";
        }

        var expectedResponse = DigestAuthentication.GetHexMD5Hash(responseData, encoding);
        // if the response code as sent by the client is different to ours, the user is not properly authenticated
        var clientResponse = authorizationDictionary["response"];
        // Staleness is checked only after the response matches, so the stale flag is set only for
        // clients that know the password and just need a new nonce.
        if (clientResponse != expectedResponse) return null;

        // not checking for replays so far, but we might
        var staleNonceTest = IsStaleNonce(nonce);
        staleNonce = staleNonceTest;
        return staleNonceTest ? null : userName;
    }

    /// <summary>
    /// Determines whether the specified nonce has been stale.
    /// </summary>
    /// <param name="nonce">The nonce.</param>
    /// <returns></returns>
    private static bool IsStaleNonce(string nonce)
    {
        DateTime nonceDateTime;
        try
        {
            // yes, doing '.' to '=' replacement *before* -- here.
            // If nonce was prepared with ToString('.'), '=' won't properly restore
            // http://stackoverflow.com/questions/21173329/valid-base64-unittest-failing
            var separatorIndex = nonce.LastIndexOf('-');
            if (separatorIndex < 0)
                return true;
            // The '.'-to-'=' swap must run on the Base64 part only, after splitting at the last
            // '-'; the hex MAC after the separator never contains '.' or '='.
            var nonceData = Convert.FromBase64String(nonce.Substring(0, separatorIndex).Replace('.', '='));
            var nonceMac = Convert.FromHexString(nonce.Substring(separatorIndex + 1));
            // A nonce whose MAC does not match the per-process key counts as stale, so nonces
            // issued before a restart are rejected and the client gets a fresh challenge.
            if (!CryptographicOperations.FixedTimeEquals(nonceMac, HMACSHA256.HashData(NonceKey, nonceData)))
                return true;

            var nonceTicks = Encoding.ASCII.GetString(nonceData);
            nonceDateTime = new DateTime(long.Parse(nonceTicks), DateTimeKind.Utc);
        }
        catch (FormatException)
        {
            return true;
        }

        // The nonce carries its expiry time, not its issue time, so it stays valid only while the
        // current UTC time has not passed that value.
        return DateTime.UtcNow > nonceDateTime;
    }

    /// <summary>
    /// Creates an encoded nonce.
    /// Invert this operation in IsStaleNonce.
    /// </summary>
    /// <returns></returns>
    private static string CreateEncodedNonce()
    {
        // Expiry is two minutes after issue; the ticks are written with the invariant culture so
        // that long.Parse in IsStaleNonce reads them back.
        var nonceTime = DateTime.UtcNow + TimeSpan.FromMinutes(2);
        var nonceTicksString = nonceTime.Ticks.ToString(CultureInfo.InvariantCulture);
        var nonceData = Encoding.ASCII.GetBytes(nonceTicksString);
        // Base64 padding '=' becomes '.' and a '-' separates the data from the hex HMAC; Base64
        // text has no '-', so LastIndexOf('-') finds this separator. For example, ticks "638..."
        // become "NjM4...." + "-" + 64 hex digits.
        return Convert.ToBase64String(nonceData).Replace('=', '.') + "-" +
            Convert.ToHexString(HMACSHA256.HashData(NonceKey, nonceData));
    }

    /// <summary>
    /// Gets the authentication challenge string.
    /// </summary>
    /// <param name="staleNonce">if set to <c>true</c> [stale nonce].</param>
    /// <returns></returns>
    public string GetAuthenticationChallenge(bool staleNonce)
    {
        var nonce = CreateEncodedNonce();
        var challengeBuilder = new StringBuilder("Digest");
        challengeBuilder.AppendFormat(" realm=\"{0}\"", _realm);
        challengeBuilder.AppendFormat(", nonce=\"{0}\"", nonce);
        // The opaque value is fixed and is never checked when authorizing.
        challengeBuilder.Append(", opaque=\"0000000000000000\"");
        challengeBuilder.AppendFormat(", stale=\"{0}\"", staleNonce ? "true" : "false");
        challengeBuilder.Append(", algorithm=\"MD5\"");
        challengeBuilder.Append(", qop=\"auth\"");
        return challengeBuilder.ToString();
    }

    /// <inheritdoc />
    public override void OnBeforeWriteResponse(HttpRequest httpRequest, HttpResponse httpResponse,
        HttpRequestContext httpRequestContext)
    {
        if (httpResponse.StatusCode != System.Net.HttpStatusCode.Unauthorized)
            return;
        // The header is parsed again only to learn whether the nonce was stale, so a client with
        // valid credentials but an expired nonce gets stale="true" and can retry without asking
        // the user again.
        GetUserName(httpRequest, out var staleNonce);
        var challenge = GetAuthenticationChallenge(staleNonce);
        httpResponse.AddHeader("WWW-Authenticate", challenge);
    }

    #endregion
}
