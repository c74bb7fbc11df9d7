using System;
using System.IO;
using System.Security.Cryptography;

namespace GalrozaOne.Http.Security
{
    /// <summary>
    /// AWS4 authentication module.
    /// </summary>
    /// <seealso cref="GalrozaOne.Http.IHttpRequestClientModule"/>
    public class AWS4ClientAuthenticationModule : IHttpRequestClientModule, IHttpModule, GalrozaOne.Http.IO.ContentStream.IContentFinalizer
    {
        /// <summary>
        /// Defaults to AWS4Parameters.Default when none is given in the constructor.
        /// </summary>
        private readonly AWS4Parameters _parameters;
        /// <summary>
        /// Gets the authentication scheme.
        /// </summary>
        public const string AuthenticationType = "aws4";

        private readonly string _region;
        private readonly string _service;
        private readonly string _hashName;

        /// <summary>
        /// Gets the region.
        /// </summary>
        public string Region => _region;

        /// <summary>
        /// Gets the service.
        /// </summary>
        public string Service => _service;

        /// <summary>
        /// Gets the name of the hash
        /// (SHA256)
        /// </summary>
        public string HashName => _hashName;

        /// <summary>
        /// Initializes a new instance of the <see cref="AWS4ClientAuthenticationModule"/> class.
        /// </summary>
        /// <param name="region">The region.</param>
        /// <param name="service">The service.</param>
        /// <param name="hashName">Name of the hash.</param>
        /// <param name="parameters">.</param>
        public AWS4ClientAuthenticationModule(string region = "neutral", string service = "s3", string hashName = "SHA256", AWS4Parameters? parameters = null)
        {
            _region = region;
            _service = service;
            _hashName = hashName;
            // A null parameters argument falls back to the shared default set.
            _parameters = parameters ?? AWS4Parameters.Default;
        }

        #region Implementation of IHttpRequestClientModule

        /// <summary>
        /// Gets the authentication module identifier.
        /// </summary>
        /// <value>The authentication module identifier.</value>
        public string ID => nameof(AWS4ClientAuthenticationModule);

        /// <summary>
        /// Occurs before the request is committed (Write-Request); note that the content of the request is not committed yet,
        /// so everything must be set: content-length included.
        /// </summary>
        /// <param name="httpRequest">The HTTP request.</param>
        /// <param name="httpClient">The HTTP client.</param>
        /// <param name="httpEnvironment">The HTTP environment.</param>
        public virtual void OnBeforeWriteRequest(HttpRequest httpRequest, IHttpClient httpClient, HttpEnvironment httpEnvironment)
        {
            // Requests to hosts without stored aws4 credentials are sent unsigned.
            System.Net.NetworkCredential? credential = httpClient.CredentialsByHost.GetCredential(httpRequest.Host, httpRequest.Port, AuthenticationType);
            if (credential == null)
                return;

            // When no content finalizer supplied a hash, the body is treated as empty and the
            // cached empty hash is used.
            if (StringExtensions.IsEmpty(httpRequest.GetHeader(HeaderTag, false)))
                SetRequestContentHash(httpRequest, AWS4.GetNoDataHash(HashName));
            // Date and X-Amz-Date come from one clock reading so they never disagree; X-Amz-Date
            // is the one the signature uses.
            DateTime now = DateTime.UtcNow;
            httpRequest.SetHeader("Date", HttpDate.ToString(now));
            httpRequest.SetHeader("X-Amz-Date", now.ToString("yyyyMMdd\\THHmmss\\Z"));
            // The access key is the credential user name and the secret key its password.
            string authHeader = httpRequest.GetAWS4AuthorizationHeader(HashName, _parameters, _region, Service, credential.UserName, credential.Password);
            httpRequest.SetHeader("Authorization", authHeader);
        }

        /// <summary>
        /// Determines if authentication module supports another attempt of sending response.
        /// This module never asks for a resend.
        /// </summary>
        /// <param name="httpRequest">The HTTP request.</param>
        /// <param name="httpResponse">The HTTP response.</param>
        /// <param name="httpClient">The HTTP client.</param>
        /// <param name="httpEnvironment">The HTTP environment.</param>
        public virtual bool ResendRequest(HttpRequest httpRequest, HttpResponse httpResponse, IHttpClient httpClient, HttpEnvironment httpEnvironment)
        {
            // Never resends; a rejected signature is returned to the caller as is.
            return false;
        }

        #endregion

        #region IContentFinalizer implementation
        /// <summary>
        /// Tries to create a stream that needs to be finalized: the length will be known after finalization only.
        /// </summary>
        /// <param name="targetStream">The target stream.</param>
        /// <param name="httpContent">Content of the HTTP to be serialized in stream.</param>
        /// <param name="options">The options.</param>
        /// <param name="sourceLength">The source length, if known.</param>
        /// <returns>
        /// Stream if finalizable, null otherwise.
        /// </returns>
        public Stream TryCreateFinalizer(Stream targetStream, HttpContent httpContent, HttpProtocolOptions options, long? sourceLength)
        {
            // The body hash is computed while the content is written and stored through
            // SetRequestContentHash once finished. SHA256 is used here regardless of HashName.
            return new GalrozaOne.Http.IO.ContentStream.HashHttpContentWriterStream(targetStream, httpContent, SHA256.Create(), SetRequestContentHash, true);
        }

        /// <summary>
        /// Sets the request content hash.
        /// </summary>
        /// <param name="httpContent">HTTP content.</param>
        /// <param name="hash">The hash.</param>
        private void SetRequestContentHash(HttpContent httpContent, byte[] hash)
        {
            // Stores the hash as hex under the same header name the signer looks for.
            httpContent.SetHeader(HeaderTag, hash.ToHexString());
        }

        /// <summary>
        /// Gets the header tag for the content hash.
        /// </summary>
        public string HeaderTag { get => AWS4.GetContentHeader(HashName); }
        #endregion
    }
}
