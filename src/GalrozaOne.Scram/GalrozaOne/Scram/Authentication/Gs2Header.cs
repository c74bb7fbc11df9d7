/*
 * Holds a GS2 header's text as given, unparsed, and exposes it through Literal.
 */
namespace GalrozaOne.Scram.Authentication;

/// <summary>
/// GS2 header
/// </summary>
public class Gs2Header
{
    private readonly string _headerLiteral;

    public Gs2Header(string literal)
    {
        _headerLiteral = literal;
    }

    public string Literal => _headerLiteral;
}
