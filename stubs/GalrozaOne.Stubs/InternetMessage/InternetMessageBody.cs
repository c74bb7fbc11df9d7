// Stand-in for the InternetMessage library's message body (RFC 5322 / MIME message reader, not served by
// a package registry): the parts of a multipart body, or the decoded content of a single part; the
// decoding is handed on to MimeKit.
using InternetMessage.Message;

namespace InternetMessage.Mime;

public sealed class InternetMessageBody
{
    private readonly MimeKit.MimeEntity _entity;

    internal InternetMessageBody(MimeKit.MimeEntity entity) => _entity = entity;

    /// <summary>
    /// Parts of the body: the children of a multipart body, or the body itself when it is a single part.
    /// </summary>
    public IEnumerable<InternetMessagePart> ReadParts()
    {
        if (_entity is MimeKit.Multipart multipart)
            return multipart.Select(child => new InternetMessagePart(child)).ToArray();
        return new[] { new InternetMessagePart(_entity) };
    }

    /// <summary>Content with its transfer encoding (base64, quoted-printable…) removed.</summary>
    public Stream ReadDecodedBody()
    {
        var stream = new MemoryStream();
        switch (_entity)
        {
            case MimeKit.MimePart part:
                part.Content?.DecodeTo(stream);
                break;
            case MimeKit.MessagePart messagePart:
                messagePart.Message?.WriteTo(stream);
                break;
            case MimeKit.Multipart multipart:
                multipart.WriteTo(stream, true);
                break;
        }
        stream.Position = 0;
        return stream;
    }
}
