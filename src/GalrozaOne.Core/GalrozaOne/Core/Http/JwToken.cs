/*
 * Models a JWT that carries an account, an expiry, a description, an authorization id and a map of
 * interface names to ApiRight values. Tokens are built in memory and signed with ToJwt, or parsed
 * from a JWT string. Parsing reads the claims without checking the signature, so CheckSignature
 * has to be called separately on the same string before the parsed values are trusted. Both
 * signing and verification get their algorithm from CreateAlgorithm. Rights are stored as a
 * dictionary and exposed through RightsString as "name:number" strings, which travel in the
 * "entitlements" claim as a JSON-encoded array.
 */
using System.Runtime.Serialization;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Security;
using GalrozaOne.Security.Cryptography.Signature;
using GalrozaOne.Serialization;
using GalrozaOne.Utility;
using JWT;
using JWT.Algorithms;
using JWT.Builder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace GalrozaOne.Core.Http
{
    /// <summary>
    /// Token (JWT)
    /// </summary>
    [DataContract(Name = "JwToken")]
    public class JwToken
    {
        /// <summary>
        /// Gets or sets the account.
        /// </summary>
        /// <value>
        /// The account.
        /// </value>
        [DataMember(Name = "Account")]
        public AccountName Account { get; set; }
        /// <summary>
        /// Gets or sets the expiration date time.
        /// </summary>
        /// <value>
        /// The expiration date time.
        /// </value>
        [DataMember(Name = "ExpirationDateTime")]
        public DateTime ExpirationDateTime { get; set; }
        /// <summary>
        /// Gets or sets the token description.
        /// </summary>
        /// <value>
        /// The token description.
        /// </value>
        [DataMember(Name = "TokenDescription")]
        public string Description { get; set; }

        /// <summary>
        /// Unique id of this token, written as the "jti" claim.
        /// </summary>
        [DataMember(Name = "AuthorizationId")]
        public string AuthorizationId { get; set; }

        /// <summary>
        /// Backing map for rights. The RightsString setter and the private constructor replace it
        /// with a newly built dictionary. It is null when a parsed token has no "entitlements"
        /// claim.
        /// </summary>
        private Dictionary<string,ApiRight> _rights;

        [DataMember(Name= "RightsString")]
        public string[] RightsString
        {
            get => Rights();
            // Each entry is split at its first colon: "files:3" gives key "files" and (ApiRight)3.
            // An entry with no colon makes Substring throw, and a repeated key makes ToDictionary
            // throw.
            set => _rights = value.ToDictionary(e => e.Substring(0, e.IndexOf(":", StringComparison.Ordinal)),
                e => (ApiRight)int.Parse(e.Substring(e.IndexOf(":", StringComparison.Ordinal) + 1)));
        }
        
        private string[] Rights()
        {
            return _rights.Select(kv => $"{kv.Key}:{(int)kv.Value}").ToArray();
        }

        private JwToken(AccountName account, DateTime expirationDateTime, string tokenDescription, Dictionary<string,ApiRight> rights)
        {
            Account = account;
            ExpirationDateTime = expirationDateTime;
            Description = tokenDescription;
            _rights = rights;
            // Assigning through the setter re-parses the strings, so _rights becomes a new
            // dictionary rather than the caller's instance.
            RightsString = _rights.Select(kv => $"{kv.Key}:{(int)kv.Value}").ToArray();
            // The "N" format gives 32 hex digits with no hyphens.
            AuthorizationId = Guid.NewGuid().ToString("N");
        }

        protected JwToken(string token)
        {
            // The signature is not checked here. This only extracts claims, and any claim that is
            // absent leaves its property at the default value.
            var claims = JwtBuilder.Create()
                .DoNotVerifySignature()
                .Decode<IDictionary<string, object>>(token);
            if (claims.TryGetValue("iss", out var claim))
                Account = AccountName.FromQualified(ParseString(claim));

            if (claims.TryGetValue("exp", out claim))
            {
                // A missing or unparseable number yields 0 from ParseNumber, which is then cast to
                // seconds.
                var exp = (long)ParseNumber(claim);
                ExpirationDateTime = DateTimeUtility.ToDateTime(exp);
            }

            if (claims.TryGetValue("sub", out claim))
                Description = ParseString(claim);

            if (claims.TryGetValue("entitlements", out claim))
                RightsString = ParseString(claim).FromJsonString<string[]>();

            if (claims.TryGetValue("jti", out claim))
                AuthorizationId = ParseString(claim);
        }

        /// <summary>
        /// Claim values may arrive as JsonElement or as plain objects, depending on the decoder.
        /// This method normalises them to a string, and null stays null.
        /// </summary>
        private static string ParseString(object o)
        {
            string value;
            switch (o)
            {
                case JsonElement je:
                    return je.GetString();
                case string s:
                    value = s;
                    break;
                case null:
                    return null;
                default:
                    return o.ToString();
            }

            return value;
        }

        private static double ParseNumber(object o)
        {
            if (o is JsonElement je)
                return je.GetDouble();
            if (o is double d)
                return d;
            // If parsing fails, TryParse leaves d at 0, so unreadable input returns 0 instead of
            // throwing.
            double.TryParse(ParseString(o), out d);
            return d;
        }

        /// <summary>
        /// Prints token into a JWt
        /// </summary>
        /// <param name="signatureAlgorithm">The signature algorithm.</param>
        /// <returns></returns>
        public string ToJwt(SignatureAlgorithm signatureAlgorithm)
        {
            var jwtAlgorithm = CreateAlgorithm(signatureAlgorithm);
            return ToJwt(jwtAlgorithm);
        }

        private string ToJwt(IJwtAlgorithm algorithm)
        {
            // The issuer is taken from Account.Name and the rights go in as the custom
            // "entitlements" claim, matching what the string constructor reads back.
            var jwt = JwtBuilder.Create()
                .WithAlgorithm(algorithm)
                .Issuer(Account.Name)
                .Subject(Description)
                .ExpirationTime(ExpirationDateTime)
                .Id(AuthorizationId)
                .AddClaim("entitlements", RightsString.ToJsonString())
                .MustVerifySignature()
                .Encode();
            return jwt;
        }

        /// <summary>
        /// Gets the rights.
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, ApiRight> GetRights()
        {
            return _rights;
        }

        /// <summary>
        /// Tries to get the right for a given interface; ApiRight.None if none was found.
        /// </summary>
        /// <param name="interface">The interface.</param>
        /// <returns></returns>
        public ApiRight TryGetValue(string @interface)
        {
            // A token parsed without an "entitlements" claim has no map, so it reports None for
            // every interface.
            if (_rights == null)
                return ApiRight.None;
            return _rights.GetValueOrDefault(@interface, ApiRight.None);
        }

        /// <summary>
        /// Checks the signature of the token.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="signatureAlgorithm">The signature algorithm.</param>
        /// <param name="now"></param>
        /// <returns></returns>
        public static bool CheckSignature(string token, SignatureAlgorithm signatureAlgorithm, DateTimeOffset? now = null)
        {
            var jwtAlgorithm = CreateAlgorithm(signatureAlgorithm);

            return CheckSignature(token, jwtAlgorithm, now);
        }
        
        /// <summary>
        /// Returns one fixed instant, so that time-based claim validation runs against the supplied
        /// time instead of the clock.
        /// </summary>
        private sealed class FixedDateTimeProvider : IDateTimeProvider
        {
            private readonly DateTimeOffset _now;

            public FixedDateTimeProvider(DateTimeOffset now)
            {
                _now = now;
            }

            DateTimeOffset IDateTimeProvider.GetNow()
            {
                return _now;
            }
        }

        private static bool CheckSignature(string token, IJwtAlgorithm algorithm, DateTimeOffset? now)
        {
            // When now is null, the builder keeps its default time source.
            var builder = JwtBuilder.Create();
            if (now.HasValue)
                builder = builder.WithDateTimeProvider(new FixedDateTimeProvider(now.Value));
            var payload = builder
                .WithAlgorithm(algorithm)
                .MustVerifySignature()
                .Decode<IDictionary<string, object>>(token);
            // A failed signature or time check surfaces as an exception from Decode, so callers
            // must handle exceptions as well as the boolean result.
            return payload != null;
        }

        private static IJwtAlgorithm CreateAlgorithm(SignatureAlgorithm signatureAlgorithm)
        {
            // Signing and verification both go through this wrapper, so the same
            // SignatureAlgorithm type handles private-key signing and public-key checking.
            return new RsJwtAlgorithm(signatureAlgorithm);
        }

        #region Builders

        /// <summary>
        /// Creates the specified account name.
        /// </summary>
        /// <param name="account">The account.</param>
        /// <param name="expirationDateTime">The expiration date time.</param>
        /// <param name="tokenDescription">Description of the token.</param>
        /// <param name="rights">The rights.</param>
        /// <returns></returns>
        public static JwToken Create(AccountName account, DateTime expirationDateTime, string tokenDescription, Dictionary<string,ApiRight> rights)
        {
            // Rights are copied into a new dictionary by the constructor, so later changes to the
            // passed map do not affect the token.
            return new JwToken(account, expirationDateTime, tokenDescription, rights);
        }

        /// <summary>
        /// Creates the specified JWT.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <returns></returns>
        public static JwToken Create(string token)
        {
            // The result is unverified, so CheckSignature must be applied to the same string
            // before the token is relied on.
            return new JwToken(token);
        }

        #endregion
    }
}
