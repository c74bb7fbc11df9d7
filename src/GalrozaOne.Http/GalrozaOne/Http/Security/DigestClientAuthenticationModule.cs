/*
 * Adds HTTP Digest authentication to outgoing requests. When a response is 401, ResendRequest
 * parses the Digest WWW-Authenticate header into a challenge kept in the environment for each host
 * and port, and asks for a resend. Before each request is written, OnBeforeWriteRequest builds an
 * Authorization header from that challenge and from the credentials found for the URI's host and
 * port. The challenge's nonce count is shared state that grows with each header built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using GalrozaOne.Http.Utility;

namespace GalrozaOne.Http.Security;

public class DigestClientAuthenticationModule : IHttpRequestClientModule
{
	private readonly ICredentialsByHost _credentialsByHost;
	public DigestClientAuthenticationModule(ICredentialsByHost credentialsByHost)
	{
		_credentialsByHost = credentialsByHost;
	}

	public string ID => nameof(DigestClientAuthenticationModule);

	public void OnBeforeWriteRequest(HttpRequest httpRequest, IHttpClient httpClient, HttpEnvironment httpEnvironment)
	{
		var digest = GetDigest(httpRequest, httpEnvironment);
		var authorization = GetAuthorization(httpRequest,
			GetNetworkCredential(httpRequest.Uri), digest, null
		);
		if (authorization != null)
			httpRequest.SetHeader("Authorization", authorization);
	}

	private static string GetHost(HttpRequest httpRequest)
		=> httpRequest.HostPort;

	private static DigestChallenge GetDigest(HttpRequest httpRequest, HttpEnvironment httpEnvironment)
	{
		return httpEnvironment.Parameter.Get(() => new DigestChallenge(), GetHost(httpRequest), null);
	}

	private static string? GetAuthorization(HttpRequest httpRequest, NetworkCredential? networkCredential,
		DigestChallenge? digestValue, Encoding? encoding
	)
	{
		if (digestValue?.Parameters == null || networkCredential == null)
			return null;
		// A challenge without an algorithm parameter yields no header; "MD5-sess" splits into
		// "MD5" with the session flag set.
		var (hashAlgorithm, sess) = GetHashAlgorithm(digestValue);
		if (hashAlgorithm == null)
			return null;
		encoding ??= Encoding.UTF8;
		var realm = digestValue.Parameters["realm"];
		var opaque = digestValue.Parameters.GetValueOrDefault("opaque");
		var nonce = digestValue.Parameters["nonce"];
		// Each header built under the same challenge increments the count, formatted as eight hex
		// digits: the first gives 00000001, the 26th gives 0000001a.
		var nc = $"{++digestValue.NonceCount:x8}";
		var cnonce = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
		var qop = digestValue.Parameters.GetValueOrDefault("qop");
		// The request target as the request line sends it is used both in HA2 and in the uri field.
		var uriPath = UriUtility.GetEncodedPathAndQuery(httpRequest.Uri);
		var hash = GetHash(hashAlgorithm);
		var ha1 = hash($"{networkCredential.UserName}:{realm}:{networkCredential.Password}", encoding);
		// Session variants rehash HA1 with the server nonce and this request's client nonce.
		if (sess)
			ha1 = hash($"{ha1}:{nonce}:{cnonce}", encoding);
		string ha2;
		// Only qop "auth" is handled; any other value, or none, throws NotSupportedException.
		if (qop == "auth")
			ha2 = hash(httpRequest.Method + ":" + uriPath, encoding);
		else
			throw new NotSupportedException();
		var response = hash($"{ha1}:{nonce}:{nc}:{cnonce}:{qop}:{ha2}", encoding);
		// Opaque is echoed back only when the server sent a non-empty one.
		var opaqueText = string.IsNullOrEmpty(opaque) ? "" : ", opaque=\"" + opaque + "\"";
		var authorization =
			$"Digest username=\"{networkCredential.UserName}\", realm=\"{realm}\", uri=\"{uriPath}\", algorithm={hashAlgorithm}, nonce=\"{nonce}\", nc={nc}, cnonce=\"{cnonce}\", qop={qop}, response=\"{response}\" {opaqueText}";
		return authorization;
	}

	private static (string? hashAlgorithm, bool isSess) GetHashAlgorithm(DigestChallenge digestValue)
	{
		var algorithm = digestValue.Parameters!.GetValueOrDefault("algorithm");
		if (algorithm == null)
			return (null, false);
		if (algorithm.EndsWith("-sess"))
			return (algorithm[..^5], true);
		return (algorithm, false);
	}

	private static Func<string, Encoding, string> GetHash(string hashAlgorithmName)
	{
		var hash = GetHashFunction(hashAlgorithmName);
		return (data, encoding)
			=> hash(encoding.GetBytes(data)).ToHexString();
	}

	/// <summary>
	/// Names match case-sensitively; "SHA-256" and "SHA2-256" both select SHA-256, and anything
	/// else throws.
	/// </summary>
	private static Func<byte[], byte[]> GetHashFunction(string hashAlgorithmName)
		=> hashAlgorithmName switch
		{
			"MD5" => MD5.HashData,
			"SHA2-256" or "SHA-256" => SHA256.HashData,
			_ => throw new NotSupportedException()
		};

	private NetworkCredential? GetNetworkCredential(Uri uri)
		=> _credentialsByHost.GetCredential(uri.Host, uri.Port, "digest");

	public static string GetCredential(NetworkCredential networkCredential)
	{
		var encoding = Encoding.UTF8;
		return Convert.ToBase64String(encoding.GetBytes(networkCredential.UserName + ":" + networkCredential.Password));
	}

	public bool ResendRequest(HttpRequest httpRequest, HttpResponse httpResponse, IHttpClient httpClient, HttpEnvironment httpEnvironment)
	{
		if (httpResponse.StatusCode != HttpStatusCode.Unauthorized)
			return false;
		var digest = GetDigest(httpRequest, httpEnvironment);
		// if no realm hash, we're not gonna ask again
		if (digest.Parameters is not null)
			if (!digest.Parameters.ContainsKey("Realm"))
				return false;
		var wwwAuthenticateHeaders = httpResponse.GetHeaders("WWW-Authenticate", false);
		var digestWwwAuthenticate = wwwAuthenticateHeaders.FirstOrDefault(e => e.StartsWith("Digest", StringComparison.InvariantCultureIgnoreCase));
		if (digestWwwAuthenticate == null)
		{
			// An empty parameter set means later requests get no Authorization header, since no
			// algorithm is found, and later 401s are not retried because the Realm check fails.
			digest.Parameters = new Dictionary<string, string>();
			return false;
		}
		// Skips the six-character "Digest" scheme name; the remaining comma-separated pairs
		// replace the earlier parameters, while the nonce count carries over.
		digest.Parameters = DigestAuthentication.GetAuthorizationValues(digestWwwAuthenticate[6..]);
		return true;
	}

	/// <summary>
	/// Per-host challenge state: the parsed header parameters, which stay null until a first 401,
	/// and the count of requests signed under them.
	/// </summary>
	private class DigestChallenge
	{
		public Dictionary<string, string>? Parameters;
		public long NonceCount;
	}
}
