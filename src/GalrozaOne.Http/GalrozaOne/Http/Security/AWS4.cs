using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using GalrozaOne.Http.Utility;

namespace GalrozaOne.Http.Security
{
    /// <summary>
    /// https://docs.aws.amazon.com/IAM/latest/UserGuide/create-signed-request.html <br />
    /// https://docs.aws.amazon.com/general/latest/gr/sigv4-signed-request-examples.html <br />
    /// https://docs.aws.amazon.com/AmazonS3/latest/API/sigv4-auth-using-authorization-header.html
    /// .
    /// </summary>
    public static class AWS4
    {
        /// <summary>
        /// These headers are always signed.
        /// </summary>
        private static readonly string[] SignedRequestHeaders = new string[] { "date", "host", "content-length", "content-md5", "content-type" };

        /// <summary>
        /// Hashed 0-length data.
        /// </summary>
        private static readonly IDictionary<string, byte[]> NoDataHashes =
            new ConcurrentDictionary<string, byte[]>();

        #region CanonicalRequest
        /// <summary>
        /// Gets the AWS4 hashed canonical request.
        /// A canonical request is the version of a webpage request represented in a fixed format.
        /// When you send signed requests to AWS, you first create a canonical request and then use
        /// the canonical request and other information to create a string that you then sign.
        /// For more information, see Sigv4 task 1: Create a canonical request, https://docs.aws.amazon.com/AmazonS3/latest/API/sig-v4-header-based-auth.html.
        /// </summary>
        /// <param name="httpRequest">The HTTP request.</param>
        /// <param name="hashName">Hash algorithm name.</param>
        /// <param name="parameters">The AWS4 parameters.</param>
        /// <returns>Request hashed in hexadecimal.</returns>
        public static string GetAWS4HashedCanonicalRequest(this HttpRequest httpRequest, string hashName, AWS4Parameters parameters)
        {
            using HashAlgorithm hashAlgorithm = GetHashAlgorithmByName(hashName);
            string requestHash = httpRequest.GetAWS4RequestHash(hashName);
            // The blank line after the headers is required: the canonical headers block ends with
            // a newline of its own, then the signed header list follows. Header order and signed
            // header list both come from GetSortedCanonicalHeaders, so they always agree. Raw
            // string literal lines are joined with "\n" only, never "\r\n" from the source file.
            string canonicalRequestString = $"""
                                             {httpRequest.Method.ToUpper()}
                                             {httpRequest.GetCanonicalUri(parameters)}
                                             {httpRequest.GetCanonicalQueryString(parameters)}
                                             {httpRequest.GetCanonicalHeaders()}

                                             {httpRequest.GetAWS4SignedHeaders()}
                                             {requestHash}
                                             """;
            // The hex string is lowercase or uppercase as ToHexString produces it; the service
            // compares this value inside the string to sign, so the casing must match what the
            // server computes.
            return hashAlgorithm.ComputeHash(parameters.SigningEncoding.GetBytes(canonicalRequestString)).ToHexString();
        }
        #endregion

        #region StringToSign
        /// <summary>
        /// Gets the AWS4 string to sign.
        /// Use this method to create the string to sign as step 2 of signature calculation.
        /// It creates the string to sign by concatenating the algorithm and some other fields.
        /// </summary>
        /// <param name="httpRequest">The HTTP request.</param>
        /// <param name="hashName">Hash algorithm name.</param>
        /// <param name="parameters">The AWS4 parameters.</param>
        /// <param name="region">The region.</param>
        /// <param name="service">The service.</param>
        /// <returns>Request to sign.</returns>
        public static string GetAWS4StringToSign(this HttpRequest httpRequest, string hashName, AWS4Parameters parameters, string region, string service)
        {
            // Four lines: algorithm, full timestamp, credential scope, hashed canonical request.
            // The hashed canonical request call also stamps the content hash header when it is
            // missing, so this has a side effect on the request.
            return $"""
                    {GetAWS4Hash(hashName)}
                    {httpRequest.GetAWS4RequestDateTime()}
                    {httpRequest.GetAWS4CredentialScope(region, service)}
                    {httpRequest.GetAWS4HashedCanonicalRequest(hashName, parameters)}
                    """;
        }
        #endregion

        /// <summary>
        /// Gets the AWS4 authorization header.
        /// </summary>
        /// <param name="httpRequest">The HTTP request.</param>
        /// <param name="hashName">Hash algorithm name</param>
        /// <param name="parameters">AWS4 parameters</param>
        /// <param name="region">The region.</param>
        /// <param name="service">The service.</param>
        /// <param name="accessKeyID">The access key identifier.</param>
        /// <param name="secretAccessKey">The secret access key.</param>
        /// <returns></returns>
        public static string GetAWS4AuthorizationHeader(this HttpRequest httpRequest, string hashName, AWS4Parameters parameters, string region, string service, string accessKeyID, string secretAccessKey)
        {
            // The credential scope here and the one inside the string to sign are computed
            // separately from the same date header, so both must read the same request state.
            string hash = GetAWS4Hash(hashName);
            string credentialScope = httpRequest.GetAWS4CredentialScope(region, service);
            string aws4Signature = httpRequest.GetAWS4Signature(hashName, parameters, region, service, secretAccessKey);
            return $"{hash} Credential={accessKeyID}/{credentialScope}, SignedHeaders={httpRequest.GetAWS4SignedHeaders()}, Signature={aws4Signature}";
        }

        /// <summary>
        /// Gets the AWS request date/time.
        /// </summary>
        /// <param name="httpRequest">The HTTP request.</param>
        /// <returns></returns>
        public static string GetAWS4RequestDateTime(this HttpRequest httpRequest)
        {
            // x-amz-date takes precedence over Date; the short date used for the signing key and
            // scope is the first eight characters of whichever is returned.
            string awsDate = httpRequest.GetHeader("x-amz-date", false);
            if (!StringExtensions.IsEmpty(awsDate))
                return awsDate;
            // Throws when neither x-amz-date nor a parseable Date header exists, because the
            // null-forgiving Value dereferences an empty result.
            DateTime date = HttpDate.TryParse(httpRequest.GetHeader("Date", false))!.Value.ToUniversalTime();
            // Example: 1 December 2012, 08:05:09 UTC gives "20121201T080509Z".
            return date.ToString("yyyyMMdd\\THHmmss\\Z");
        }

        /// <summary>
        /// Gets the AWS4 signature.
        /// </summary>
        /// <param name="httpRequest">The HTTP request.</param>
        /// <param name="hashName">Name of the hash.</param>
        /// <param name="parameters">AWS4 parameters.</param>
        /// <param name="region">The region.</param>
        /// <param name="service">The service.</param>
        /// <param name="secretAccessKey">The secret access key.</param>
        /// <returns></returns>
        public static string GetAWS4Signature(this HttpRequest httpRequest, string hashName, AWS4Parameters parameters, string region, string service, string secretAccessKey)
        {
            using KeyedHashAlgorithm keyedHashAlgorithm = GetKeyedHashAlgorithmByName(hashName);
            // The same keyed hash instance is reused for every step; each ComputeHash call
            // replaces its Key before hashing.
            byte[] key = keyedHashAlgorithm.GetAWS4SigningKeyBytes(parameters, region, service, secretAccessKey, httpRequest.GetAWS4ShortRequestDate());
            string stringToSign = httpRequest.GetAWS4StringToSign(hashName, parameters, region, service);
            // Final step: HMAC of the string to sign, keyed with the derived signing key.
            byte[] signature = ComputeHash(keyedHashAlgorithm, key, parameters.SigningEncoding.GetBytes(stringToSign));
            return signature.ToHexString();
        }

        /// <summary>
        /// Gets the AWS4 signing key.
        /// .
        /// </summary>
        /// <param name="httpRequest"></param>
        /// <param name="hashName">Name of the hash algorithm.</param>
        /// <param name="parameters">AWS4 parameters.</param>
        /// <param name="region">The region.</param>
        /// <param name="service">The service.</param>
        /// <param name="secretAccessKey">The secret access key.</param>
        /// <returns></returns>
        public static string GetAWS4SigningKey(this HttpRequest httpRequest, string hashName, AWS4Parameters parameters, string region, string service, string secretAccessKey)
        {
            // Exposes the derived signing key as hex, computed with the same date as the
            // signature.
            return hashName.GetAWS4SigningKeyBytes(parameters, region, service, secretAccessKey, httpRequest.GetAWS4ShortRequestDate()).ToHexString();
        }

        /// <summary>
        /// Gets the AWS4 signing key.
        /// </summary>
        /// <param name="hashName">Name of the hash algorithm.</param>
        /// <param name="parameters">AWS4 parameters.</param>
        /// <param name="region">The region.</param>
        /// <param name="service">The service.</param>
        /// <param name="secretAccessKey">The secret access key.</param>
        /// <param name="dateStamp">The date stamp.</param>
        /// <returns></returns>
        private static byte[] GetAWS4SigningKeyBytes(this string hashName, AWS4Parameters parameters, string region, string service, string secretAccessKey, string dateStamp)
        {
            using KeyedHashAlgorithm keyedHashAlgorithm = GetKeyedHashAlgorithmByName(hashName);
            return keyedHashAlgorithm.GetAWS4SigningKeyBytes(parameters, region, service, secretAccessKey, dateStamp);
        }

        /// <summary>
        /// Gets the AWS4 signing key bytes.
        /// </summary>
        /// <param name="keyedHashAlgorithm">The keyed hash algorithm.</param>
        /// <param name="parameters">AWS4 parameters.</param>
        /// <param name="region">The region.</param>
        /// <param name="service">The service.</param>
        /// <param name="secretAccessKey">The secret access key.</param>
        /// <param name="dateStamp">The date stamp.</param>
        /// <returns></returns>
        private static byte[] GetAWS4SigningKeyBytes(this KeyedHashAlgorithm keyedHashAlgorithm, AWS4Parameters parameters, string region, string service, string secretAccessKey, string dateStamp)
        {
            // Chain order is fixed: date, region, service, then the literal "aws4_request"; each
            // result keys the next HMAC. Changing the order or the "AWS4" prefix yields a
            // different key.
            byte[] dateKey = ComputeHash(keyedHashAlgorithm, parameters.SigningEncoding.GetBytes("AWS4" + secretAccessKey), dateStamp, parameters);
            byte[] regionKey = ComputeHash(keyedHashAlgorithm, dateKey, region, parameters);
            byte[] serviceKey = ComputeHash(keyedHashAlgorithm, regionKey, service, parameters);
            return ComputeHash(keyedHashAlgorithm, serviceKey, "aws4_request", parameters);
        }

        /// <summary>
        /// Gets the keyed hash algorithm by name.
        /// </summary>
        /// <param name="hashName">Name of the hash.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException"></exception>
        private static KeyedHashAlgorithm GetKeyedHashAlgorithmByName(string hashName)
        {
            // Only SHA256 is accepted; any other name throws ArgumentException before anything is
            // signed.
            return hashName switch
            {
                "SHA256" => new HMACSHA256(),
                _ => throw new ArgumentException("Unknown hash " + hashName, nameof(hashName))
            };
        }

        /// <summary>
        /// Computes the hash of the message, with the key.
        /// </summary>
        /// <param name="keyedHashAlgorithm">The keyed hash algorithm.</param>
        /// <param name="key">The key.</param>
        /// <param name="message">The message.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns></returns>
        private static byte[] ComputeHash(this KeyedHashAlgorithm keyedHashAlgorithm, byte[] key, string message, AWS4Parameters parameters)
        {
            return ComputeHash(keyedHashAlgorithm, key, parameters.SigningEncoding.GetBytes(message));
        }

        /// <summary>
        /// Computes the hash of the message, with the key.
        /// </summary>
        /// <param name="keyedHashAlgorithm">The keyed hash algorithm.</param>
        /// <param name="key">The key.</param>
        /// <param name="message">The message.</param>
        /// <returns></returns>
        private static byte[] ComputeHash(this KeyedHashAlgorithm keyedHashAlgorithm, byte[] key, byte[] message)
        {
            // Setting Key before each hash is what lets one HMAC instance serve the whole key
            // derivation chain.
            keyedHashAlgorithm.Key = key;
            return keyedHashAlgorithm.ComputeHash(message);
        }

        /// <summary>
        /// Gets the date-only (no time part) starting date for the signature data (such as <c>20121201</c>).
        /// </summary>
        /// <param name="httpRequest">The HTTP request.</param>
        /// <returns></returns>
        private static string GetAWS4ShortRequestDate(this HttpRequest httpRequest)
        {
            // Assumes the date-time string is at least eight characters; a shorter x-amz-date
            // value throws here.
            return httpRequest.GetAWS4RequestDateTime().Substring(0, 8);
        }

        /// <summary>
        /// Gets the AWS4 credential scope.
        /// </summary>
        /// <param name="httpRequest">The HTTP request.</param>
        /// <param name="region">The region.</param>
        /// <param name="service">The service.</param>
        /// <returns></returns>
        public static string GetAWS4CredentialScope(this HttpRequest httpRequest, string region, string service)
        {
            // Example: "20121201/us-east-1/s3/aws4_request".
            return $"""
                    {httpRequest.GetAWS4ShortRequestDate()}/{region}/{service}/aws4_request
                    """;
        }

        private static string GetAWS4Hash(string hashName)
        {
            // With "SHA256" this gives "AWS4-HMAC-SHA256".
            return "AWS4-HMAC-" + hashName;
        }

        /// <summary>
        /// Gets the hash algorithm by name.
        /// </summary>
        /// <param name="hashName">Name of the hash.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException"></exception>
        private static HashAlgorithm GetHashAlgorithmByName(string hashName)
        {
            return hashName switch
            {
                "SHA256" => SHA256.Create(),
                _ => throw new ArgumentException("Unknown hash " + hashName, nameof(hashName))
            };
        }

        /// <summary>
        /// Gets the AWS4 request content hash in hexadecimal.
        /// </summary>
        /// <param name="httpRequest">The HTTP request.</param>
        /// <param name="hashName">Name of the hash.</param>
        /// <returns></returns>
        private static string GetAWS4RequestHash(this HttpRequest httpRequest, string hashName)
        {
            // An existing content hash header is trusted as is; otherwise the hash is computed and
            // written back so it is also sent and signed.
            string contentHeader = GetContentHeader(hashName);
            string? requestHash = httpRequest.GetHeader(contentHeader, false);

            if (!StringExtensions.IsEmpty(requestHash))
                return requestHash;

            // No content stream means an empty body, hashed as zero bytes.
            byte[] hash = httpRequest.ContentStream is null
                ? ComputeNoDataHash(hashName)
                : httpRequest.GetRequestHash(hashName);
            requestHash = hash.ToHexString();
            // Writing the header here mutates the request while building the canonical request,
            // before the header list for this canonical request is read.
            httpRequest.SetHeader(contentHeader, requestHash);
            return requestHash;
        }

        /// <summary>
        /// Gets the content header name, prefixed by <c>X-Amz-Content-</c>.
        /// </summary>
        /// <param name="hashName">Name of the hash.</param>
        /// <returns></returns>
        public static string GetContentHeader(string hashName)
        {
            return "X-Amz-Content-" + hashName;
        }

        /// <summary>
        /// Gets the hash for the request content.
        /// </summary>
        /// <param name="httpRequest">The HTTP request.</param>
        /// <param name="hashName">Name of the hash.</param>
        /// <returns></returns>
        private static byte[] GetRequestHash(this HttpRequest httpRequest, string hashName)
        {
            // Hashing reads the transfer stream to its end; the stream position is left wherever
            // ComputeHash leaves it.
            ArgumentNullException.ThrowIfNull(httpRequest.ContentStream.TransferStream);
            using HashAlgorithm hashAlgorithm = GetHashAlgorithmByName(hashName);
            return hashAlgorithm.ComputeHash(httpRequest.ContentStream.TransferStream);
        }

        /// <summary>
        /// Computes the hash for nothing.
        /// </summary>
        /// <param name="hashName">Name of the hash.</param>
        /// <returns></returns>
        private static byte[] ComputeNoDataHash(string hashName)
        {
            using HashAlgorithm hashAlgorithm = GetHashAlgorithmByName(hashName);
            // Same result as GetNoDataHash but recomputed each call rather than cached.
            return hashAlgorithm.ComputeHash(Stream.Null);
        }

        /// <summary>
        /// Gets the hash for nothing, cached by hash name.
        /// </summary>
        /// <param name="hashName">Name of the hash.</param>
        /// <returns></returns>
        public static byte[] GetNoDataHash(string hashName)
        {
            // Concurrent callers may both compute and store the value; the result is identical, so
            // the overwrite is harmless.
            if (!NoDataHashes.TryGetValue(hashName, out byte[]? hash))
            {
                using HashAlgorithm hashAlgorithm = GetHashAlgorithmByName(hashName);
                hash = hashAlgorithm.ComputeHash(Array.Empty<byte>());
                NoDataHashes[hashName] = hash;
            }
            return hash;
        }

        /// <summary>
        /// Gets the canonical URI: the encoded raw absolute path, or <c>/</c> when the path is empty.
        /// </summary>
        /// <param name="httpRequest">The HTTP request.</param>
        /// <param name="parameters">The AWS4 parameters.</param>
        /// <returns></returns>
        private static string GetCanonicalUri(this HttpRequest httpRequest, AWS4Parameters parameters)
        {
            // An empty path is signed as "/".
            if (StringExtensions.IsEmpty(httpRequest.AbsolutePath))
                return "/";
            string rawAbsolutePath = httpRequest.Uri.GetRawAbsolutePath();
            string encodedPath = rawAbsolutePath.GetEncodedAbsolutePath(parameters.UriEncoding);
            return encodedPath;
        }

        /// <summary>
        /// Gets the canonical query string.
        /// </summary>
        /// <param name="httpRequest">The HTTP request.</param>
        /// <param name="parameters">The AWS4 parameters.</param>
        /// <returns></returns>
        private static string GetCanonicalQueryString(this HttpRequest httpRequest, AWS4Parameters parameters)
        {
            // A null result means no query at all, which canonicalizes to an empty line.
            IEnumerable<QueryParameter>? queryParameters = StringExtensions.ParseQueryParameters(httpRequest.Query);
            // no parameters for sure.
            if (queryParameters == null)
                return "";
            // Parameters are sorted by name, then value, before encoding, so duplicate names keep
            // a stable order.
            return string.Join("&", queryParameters.OrderBy(qp => qp.Name, StringComparer.Ordinal).ThenBy(qp => qp.Value, StringComparer.Ordinal).Select(qp => qp.GetEncoded(parameters.QueryEncoding)));
        }

        /// <summary>
        /// Gets the canonical headers.
        /// </summary>
        /// <param name="httpRequest">The HTTP request.</param>
        /// <returns></returns>
        private static string GetCanonicalHeaders(this HttpRequest httpRequest)
        {
            // Each header becomes one "name:value" line; several values are joined with commas.
            return string.Join("\n", httpRequest.GetSortedCanonicalHeaders().Select(h => h.Key + ":" + h.Value));
        }

        /// <summary>
        /// Gets a sorted collection of canonical headers.
        /// </summary>
        /// <param name="httpRequest">The HTTP request.</param>
        private static IEnumerable<KeyValuePair<string, string>> GetSortedCanonicalHeaders(this HttpRequest httpRequest)
        {
            // The fixed list is merged with every x-amz- header, lowercased and sorted ordinally
            // by default string order; names with no value on the request yield nothing and are
            // left out of the signed header list.
            foreach (string name in SignedRequestHeaders.Concat(httpRequest.Tags.Where(h => h.StartsWith("x-amz-", StringComparison.OrdinalIgnoreCase)).Select(h => h.ToLower())).Distinct().OrderBy(h => h, StringComparer.Ordinal))
            {
                string[] values = httpRequest.GetHeaders(name, false).ToArray();
                if (values.Length > 0)
                    yield return new KeyValuePair<string, string>(name, string.Join(",", values));
            }
        }

        /// <summary>
        /// Gets the signed header names.
        /// </summary>
        /// <param name="httpRequest">The HTTP request.</param>
        /// <returns></returns>
        public static string GetAWS4SignedHeaders(this HttpRequest httpRequest)
        {
            // Each name appears once, even if a header has several values.
            return string.Join(";", httpRequest.GetSortedCanonicalHeaders().Select(h => h.Key));
        }
    }
}
