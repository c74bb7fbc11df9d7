namespace GalrozaOne.Language;

using System.Collections.Generic;
using System.Linq;
using Utility;

/// <summary>
/// operator token
/// </summary>
public class AndToken : Token
{
    /// <summary>
    /// Gets the tokens.
    /// </summary>
    private readonly IReadOnlyCollection<Token> tokens;

    /// <summary>
    /// Initializes a new instance of the <see cref="AndToken"/> class.
    /// </summary>
    /// <param name="a">a.</param>
    /// <param name="b">The b.</param>
    public AndToken(Token a, Token b)
    {
        // Nested AndTokens are flattened, so (x & y) & z becomes one sequence of three rather than
        // a tree.
        tokens = GetTokens(a).Concat(GetTokens(b)).Read();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AndToken"/> class.
    /// </summary>
    /// <param name="tokens">The tokens.</param>
    private AndToken(IReadOnlyCollection<Token> tokens)
    {
        // Takes the collection as is; callers pass an already materialized list from Read.
        this.tokens = tokens;
    }

    /// <summary>
    /// Gets the tokens.
    /// </summary>
    /// <param name="a">a.</param>
    /// <returns></returns>
    private static IEnumerable<Token> GetTokens(Token a) =>
        a is AndToken andToken ? andToken.tokens : new SingleItemList<Token>(a);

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
        // Tokens run in order and stop at the first failure; Expect is relied on to rewind
        // whatever earlier tokens consumed.
        foreach (Token token in tokens)
            if (!token.Parse(context))
                return false;
        return true;
    }

    /// <summary>
    /// And-s the token.
    /// </summary>
    /// <param name="b">The b.</param>
    /// <returns></returns>
    protected override Token CreateAndToken(Token b) =>
        new AndToken(tokens.Concat(GetTokens(b)).Read());
}
