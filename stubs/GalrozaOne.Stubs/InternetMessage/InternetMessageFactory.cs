// Stand-in for the InternetMessage library's InternetMessageFactory (RFC 5322 / MIME message reader,
// not served by a package registry): how messages are parsed; "Full" parses every header and part.
// The parsing itself is handed on to MimeKit.
namespace InternetMessage.Reader;

public sealed class InternetMessageFactory
{
    /// <summary>Parses all headers and all MIME parts.</summary>
    public static readonly InternetMessageFactory Full = new(MimeKit.ParserOptions.Default);

    private InternetMessageFactory(MimeKit.ParserOptions options) => Options = options;

    internal MimeKit.ParserOptions Options { get; }
}
