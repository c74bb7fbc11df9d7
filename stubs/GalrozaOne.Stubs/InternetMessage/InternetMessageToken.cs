// Stand-in for the InternetMessage library's token (RFC 5322 / MIME message reader, not served by a
// package registry): a field value or a named parameter, with its decoded text.
namespace InternetMessage.Tokens;

public sealed class InternetMessageToken
{
    public InternetMessageToken(string? name, string? text)
    {
        Name = name;
        Text = text;
    }

    /// <summary>Parameter name, or null for the field's own value.</summary>
    public string? Name { get; }

    /// <summary>Decoded text.</summary>
    public string? Text { get; }

    public override string ToString() => Name == null ? Text ?? "" : $"{Name}={Text}";
}
