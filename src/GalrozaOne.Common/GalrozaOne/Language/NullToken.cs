namespace GalrozaOne.Language;

/// <summary>
/// Always matches without consuming input; as a neutral element, combining with it returns the
/// other token unchanged.
/// </summary>
public class NullToken: Token
{
    /// <summary>
    /// parses in specified context
    /// </summary>
    /// <param name="context">The context.</param>
    /// <returns>
    /// true if parse was successful
    /// </returns>
    public override bool Parse(Context context) => true;

    /// <summary>
    /// And-s the token.
    /// </summary>
    /// <param name="b">The b.</param>
    /// <returns></returns>
    protected override Token CreateAndToken(Token b) => b;

    /// <summary>
    /// Creates the Or token.
    /// </summary>
    /// <param name="b">The b.</param>
    /// <returns></returns>
    protected override Token CreateOrToken(Token b) => b;
}
