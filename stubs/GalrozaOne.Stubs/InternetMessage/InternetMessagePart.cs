// Stand-in for the InternetMessage library's message part (RFC 5322 / MIME message reader, not served by
// a package registry): one MIME part, its headers and body, read through MimeKit.
using System.Text;
using InternetMessage.Mime;

namespace InternetMessage.Message;

public sealed class InternetMessagePart
{
    private readonly MimeKit.MimeEntity _entity;

    internal InternetMessagePart(MimeKit.MimeEntity entity) => _entity = entity;

    /// <summary>Headers, by name (case-insensitive), each name with its fields in order.</summary>
    public IReadOnlyDictionary<string, IReadOnlyList<InternetMessageHeaderField>> ReadAllHeaders() => GroupHeaders(_entity.Headers);

    /// <summary>Body of the part.</summary>
    public InternetMessageBody ReadBody() => new(_entity);

    internal static IReadOnlyDictionary<string, IReadOnlyList<InternetMessageHeaderField>> GroupHeaders(MimeKit.HeaderList headers)
    {
        var result = new Dictionary<string, IReadOnlyList<InternetMessageHeaderField>>(StringComparer.OrdinalIgnoreCase);
        foreach (var group in headers.GroupBy(h => h.Field, StringComparer.OrdinalIgnoreCase))
            result[group.Key.ToLowerInvariant()] = group
                .Select(h => new InternetMessageHeaderField(h.Field, Encoding.UTF8.GetString(h.RawValue).Trim()))
                .ToArray();
        return result;
    }
}
