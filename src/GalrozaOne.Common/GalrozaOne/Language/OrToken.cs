namespace GalrozaOne.Language;

using System.Collections.Generic;
using Utility;

/// <summary>
/// Or token
/// </summary>
public class OrToken: Token
{
    /// <summary>
    /// Gets the inner tokens.
    /// </summary>
    private readonly IReadOnlyCollection<Token> innerTokens;

    /// <summary>
    /// Initializes a new instance of the <see cref="OrToken"/> class.
    /// </summary>
    /// <param name="a">a.</param>
    /// <param name="b">The b.</param>
    public OrToken(Token a, Token b)
    {
        // Alternatives are tried in the order given, so a is preferred over b.
        innerTokens = new[] { a, b };
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="OrToken"/> class.
    /// </summary>
    /// <param name="innerTokens">The inner tokens.</param>
    private OrToken(IReadOnlyCollection<Token> innerTokens)
    {
        this.innerTokens = innerTokens;
    }

    /// <summary>
    /// parses in specified context
    /// </summary>
    /// <param name="context">The context.</param>
    /// <returns>true if parse was successful</returns>
    public override bool Parse(Context context) => Expect(context, ParseTokens);

    /// <summary>
    /// Parses the tokens.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <returns></returns>
    private bool ParseTokens(Context context)
    {
        // First match wins; later alternatives are never tried once one succeeds, even if they
        // would match more.
        foreach (var token in innerTokens)
            if (token.Parse(context))
                return true;
        return false;
    }

    /// <summary>
    /// Creates the Or token.
    /// </summary>
    /// <param name="b">The b.</param>
    /// <returns></returns>
    protected override Token CreateOrToken(Token b) =>
        new OrToken(innerTokens.ConcatSingle(b).Read());
}
