namespace GalrozaOne.Core.Http
{
    /// <summary>
    /// Header X tags
    /// </summary>
    public static class HttpHeaderXTag
    {
        /// <summary>
        /// The X-GalrozaOne-Challenge-Account naming constant.
        /// </summary>
        public const string ChallengeAccount = "X-GalrozaOne-Challenge-Account";
        /// <summary>
        /// The X-GalrozaOne-Challenge-Account2 naming constant (in case the server remote-index changes/relocates)
        /// </summary>
        public const string ChallengeAccount2 = "X-GalrozaOne-Challenge-Account2";
        /// <summary>
        /// The X-GalrozaOne-Challenge-Accept naming constant.
        /// </summary>
        public const string ChallengeAccept = "X-GalrozaOne-Challenge-Accept";
        /// <summary>
        /// The X-GalrozaOne-Challenge-Certificate naming constant.
        /// </summary>
        public const string ChallengeCertificate = "X-GalrozaOne-Challenge-Certificate";

        /// <summary>
        /// Comes with 401, exactly as HTTP standard. Makes possible several authentications.
        /// </summary>
        public const string WwwAuthenticate = "X-GalrozaOne-Www-Authenticate";
        /// <summary>
        /// The X-GalrozaOne-SFTD naming constant.
        /// </summary>
        public const string Authorization = "X-GalrozaOne-SFTD";
        /// <summary>
        /// In a response, contains the account that is granted for this call.
        /// </summary>
        public const string ServerGrantedAuthorization = "X-GalrozaOne-Authorized-Account";
        /// <summary>
        /// Transaction HTTP header.
        /// </summary>
        public const string Transaction = "X-GalrozaOne-Transaction";
        /// <summary>
        /// The X-GalrozaOne-On-Behalf-Of constant naming constant
        /// </summary>
        public const string OnBehalfOf = "X-GalrozaOne-On-Behalf-Of";
        /// <summary>
        /// The X-GalrozaOne-Minimum-Date constant naming constant
        /// </summary>
        public const string MinimumDate = "X-GalrozaOne-Minimum-Date";
        /// <summary>
        /// The X-GalrozaOne-Maximum-Date constant naming constant
        /// </summary>
        public const string MaximumDate = "X-GalrozaOne-Maximum-Date";
        /// <summary>
        /// The X-GalrozaOne-Return-Compatible-Dates constant naming constant
        /// </summary>
        public const string ReturnCompatibleDates = "X-GalrozaOne-Return-Compatible-Dates";
        /// <summary>
        /// The X-GalrozaOne-Do-Not-Track constant naming constant
        /// </summary>
        public const string DoNotTrack = "X-GalrozaOne-Do-Not-Track";
        /// <summary>
        /// The X-GalrozaOne-Raw-Length constant naming constant
        /// </summary>
        public const string RawLength = "X-GalrozaOne-Raw-Length";
        /// <summary>
        /// The X-GalrozaOne-Is-Directory constant naming constant
        /// </summary>
        public const string IsDirectory = "X-GalrozaOne-Is-Directory";
        /// <summary>
        /// The X-GalrozaOne-Content-Type naming constant
        /// </summary>
        public const string ContentType = "X-GalrozaOne-Content-Type";
        /// <summary>
        /// The X-GalrozaOne-LastWriteDate naming constant
        /// </summary>
        public const string LastWriteDate = "X-GalrozaOne-LastWriteDate";

        /// <summary>
        /// Request has salt for response content signature
        /// </summary>
        public const string RequestSignWithSalt = "X-GalrozaOne-Sign-With";
        /// <summary>
        /// Request wants the full certificate.
        /// </summary>
        public const string RequestFullCertificate = "X-GalrozaOne-Get-Certificate";
        /// <summary>
        /// Response has signed content
        /// </summary>
        public const string ResponseContentSignedHash = "X-GalrozaOne-Content-Signed-Hash";
        /// <summary>
        /// Response has certificate fingerprint
        /// </summary>
        public const string ResponseCertificateFingerprint = "X-GalrozaOne-Certificate-Fingerprint";
        /// <summary>
        /// Response has a certificate
        /// </summary>
        public const string ResponseCertificate = "X-GalrozaOne-Certificate";

        /// <summary>
        /// The error subcode.
        /// </summary>
        public const string ErrorSubcode = "X-GalrozaOne-Error-Code";
        /// <summary>
        /// The X-GalrozaOne-NS constant naming constant
        /// </summary>
        public const string ServerNamespace = "X-GalrozaOne-NS";
        /// <summary>
        /// The X-GalrozaOne-Remote-ID constant naming constant
        /// </summary>
        public const string RemoteID = "X-GalrozaOne-Remote-ID";
        /// <summary>
        /// The X-GalrozaOne-Except-Remote-ID constant naming constant
        /// </summary>
        public const string ExceptRemoteID = "X-GalrozaOne-Except-Remote-ID";
        /// <summary>
        /// The X-GalrozaOne-Allow-ReverseProxy-KeepAlive constant naming constant
        /// </summary>
        public const string AllowReverseProxyKeepAlive = "X-GalrozaOne-Allow-ReverseProxy-KeepAlive";
        /// <summary>
        /// The X-GalrozaOne-ReverseProxy-Quality constant naming constant
        /// </summary>
        public const string ReverseConnectionQuality = "X-GalrozaOne-ReverseProxy-Quality";
        /// <summary>
        /// The X-GalrozaOne-ClientUID constant naming constant
        /// </summary>
        public const string ClientUID = "X-GalrozaOne-ClientUID";
        /// <summary>
        /// The X-GalrozaOne-Main-Size constant naming constant
        /// </summary>
        public const string MainForkSize = "X-GalrozaOne-Main-Size";

        /// <summary>
        /// Used in federation to exchange handshake for encryption.
        /// </summary>
        public const string Handshake = "X-GalrozaOne-Handshake";

        /// <summary>
        /// Tells more data will be available.
        /// </summary>
        public const string MoreData = "X-GalrozaOne-MoreData";

        /// <summary>
        /// Token to be used to continue enumeration.
        /// </summary>
        public const string ContinuationToken = "X-GalrozaOne-ContinuationToken";
    }
}
