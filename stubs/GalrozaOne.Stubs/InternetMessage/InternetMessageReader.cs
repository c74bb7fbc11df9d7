// Stand-in for the InternetMessage library's InternetMessageReader (RFC 5322 / MIME message reader,
// not served by a package registry): reads a message from text, handing the parsing on to MimeKit.
using System.Text;
using InternetMessage.Message;
using InternetMessage.Mime;

namespace InternetMessage.Reader;

public sealed class InternetMessageReader
{
    private readonly TextReader _reader;
    private readonly InternetMessageFactory _factory;
    private MimeKit.MimeMessage? _message;

    public InternetMessageReader(TextReader reader, InternetMessageFactory factory)
    {
        _reader = reader ?? throw new ArgumentNullException(nameof(reader));
        _factory = factory ?? throw new ArgumentNullException(nameof(factory));
    }

    private MimeKit.MimeMessage Message
    {
        get
        {
            if (_message != null)
                return _message;
            // The text is turned back into bytes for the MIME parser; 8-bit text keeps its UTF-8 form.
            using var stream = new MemoryStream(Encoding.UTF8.GetBytes(_reader.ReadToEnd()));
            return _message = MimeKit.MimeMessage.Load(_factory.Options, stream);
        }
    }

    /// <summary>Message headers, by name (case-insensitive), each name with its fields in order.</summary>
    public IReadOnlyDictionary<string, IReadOnlyList<InternetMessageHeaderField>> ReadAllHeaders()
        => InternetMessagePart.GroupHeaders(Message.Headers);

    /// <summary>Message body.</summary>
    public InternetMessageBody ReadBody()
        => new(Message.Body ?? new MimeKit.TextPart("plain") { Text = "" });
}
