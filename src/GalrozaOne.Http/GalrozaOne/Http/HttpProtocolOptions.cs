namespace GalrozaOne.Http;

/// <summary>
/// Protocol features a peer may use.
/// </summary>
[Flags]
public enum HttpProtocolOptions
{
    None = 0,
    /// <summary>Requests may be compressed by a content encoder.</summary>
    SupportContentEncoderForRequest = 0x01,
    /// <summary>Responses may be compressed by a content encoder.</summary>
    SupportContentEncoderForResponse = 0x02,
    /// <summary>Requests with a body first ask for "100 Continue".</summary>
    Expect100Continue = 0x04,
    /// <summary>Compression is also used over TLS.</summary>
    OpportunisticTlsCompression = 0x08,
    /// <summary>A response written for a HTTP/1.0 peer confirms its protocol.</summary>
    WriteProtocol10Confirmation = 0x10,

    /// <summary>Plain HTTP/1.1, no content encoding.</summary>
    Standard = None,
    /// <summary>HTTP/1.1 over a secure channel.</summary>
    Http11Secure = OpportunisticTlsCompression,
    /// <summary>
    /// No content encoding: an encoder does not know what the peer accepts (a browser does not read "lz4"),
    /// so encoding is only used where a caller asks for it.
    /// </summary>
    Default = None,
}
