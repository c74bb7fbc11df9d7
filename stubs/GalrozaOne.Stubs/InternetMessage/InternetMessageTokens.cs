// Stand-in for the InternetMessage library's token list (RFC 5322 / MIME message reader, not served by
// a package registry): a field's value tokens and its parameters by name.
namespace InternetMessage.Tokens;

public sealed class InternetMessageTokens
{
    private readonly IReadOnlyList<InternetMessageToken> _values;
    private readonly IReadOnlyList<InternetMessageToken> _parameters;

    public InternetMessageTokens(IEnumerable<InternetMessageToken> values, IEnumerable<InternetMessageToken> parameters)
    {
        _values = values.ToArray();
        _parameters = parameters.ToArray();
    }

    /// <summary>The field's own value tokens (before the first ';').</summary>
    public IReadOnlyList<InternetMessageToken> Values => _values;

    /// <summary>The parameters with that name (case-insensitive); empty when there is none.</summary>
    public IEnumerable<InternetMessageToken> Get(string name)
        => _parameters.Where(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>The field's one value token; throws when there isn't exactly one.</summary>
    public InternetMessageToken SingleValue() => _values.Single();
}
