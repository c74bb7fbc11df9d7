// Stand-in for the InternetMessage library's HTTP-style header field (RFC 5322 / MIME message reader,
// not served by a package registry): a "value; name=value; …" field (Content-Type, Content-Disposition…),
// whose parameters (quoted, RFC 2231 encoded or continued) MimeKit decodes.
using InternetMessage.Tokens;

namespace InternetMessage.Message;

public class InternetMessageHttpHeaderField : InternetMessageHeaderField
{
    public InternetMessageHttpHeaderField(string name, string value) : base(name, value)
        => Tokens = Parse(name, Value);

    /// <summary>The field's value and its parameters.</summary>
    public InternetMessageTokens Tokens { get; }

    private static InternetMessageTokens Parse(string name, string value)
    {
        var options = MimeKit.ParserOptions.Default;
        if (name.Equals("content-type", StringComparison.OrdinalIgnoreCase)
            && MimeKit.ContentType.TryParse(options, value, out var contentType))
            return new InternetMessageTokens(new[] { new InternetMessageToken(null, contentType.MimeType) },
                contentType.Parameters.Select(p => new InternetMessageToken(p.Name, p.Value)));
        // Any other field of this form parses as a disposition does: a token, then parameters.
        if (MimeKit.ContentDisposition.TryParse(options, value, out var disposition))
            return new InternetMessageTokens(new[] { new InternetMessageToken(null, disposition.Disposition) },
                disposition.Parameters.Select(p => new InternetMessageToken(p.Name, p.Value)));
        var main = value.Split(';', 2)[0].Trim();
        return new InternetMessageTokens(new[] { new InternetMessageToken(null, main) }, Array.Empty<InternetMessageToken>());
    }
}
