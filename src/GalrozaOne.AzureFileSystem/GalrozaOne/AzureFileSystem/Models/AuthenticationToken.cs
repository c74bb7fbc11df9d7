/*
 * Holds a token response deserialized by Newtonsoft from snake_case JSON keys and works out an
 * absolute Expiry from whichever lifetime field was supplied.
 */
using System;
using GalrozaOne.Utility;
using Newtonsoft.Json;

namespace GalrozaOne.AzureFileSystem.Models
{
    [global::System.Serializable]
    public class AuthenticationToken
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        [JsonProperty("expires_in")]
        public int? ExpiresIn { get; set; }

        [JsonProperty("expires_on")]
        public long? ExpiresOn { get; set; }

        [JsonProperty("resource")]
        public string Resource { get; set; }

        [JsonProperty("scope")]
        public string Scope { get; set; }

        [JsonProperty("id_token")]
        public string IdToken { get; set; }

        // Moment the token was received, used as the base for the relative lifetime.
        private readonly DateTime _receivedUtc = Time.Now.DateTimeUtc;

        /// <summary>
        /// ExpiresOn, an absolute value, takes precedence over ExpiresIn, a relative one; if
        /// neither is set, the token is treated as never expiring.
        /// </summary>
        public DateTime Expiry
        {
            get
            {
                if (ExpiresOn.HasValue)
                    return DateTimeUtility.ToDateTime(ExpiresOn.Value);

                // ExpiresIn is in seconds and is added to the construction time; for example, 3600
                // gives _receivedUtc plus one hour.
                if (ExpiresIn.HasValue)
                    return _receivedUtc.AddSeconds(ExpiresIn.Value);

                return DateTimeUtility.UtcMaxValue;
            }
        }
    }
}
