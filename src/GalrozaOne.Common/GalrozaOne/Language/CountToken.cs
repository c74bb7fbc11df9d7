namespace GalrozaOne.Language;


/// <summary>
/// Count token
/// </summary>
public class CountToken : Token
{
    /// <summary>
    /// Gets the inner token.
    /// </summary>
    private readonly Token innerToken;
    /// <summary>
    /// Gets the minimum count.
    /// </summary>
    private readonly int minCount;

    /// <summary>
    /// Gets the maximum count.
    /// </summary>
    private readonly int maxCount;

    /// <summary>
    /// Initializes a new instance of the <see cref="CountToken" /> class.
    /// </summary>
    /// <param name="innerToken">The inner token.</param>
    /// <param name="minCount">The minimum count.</param>
    /// <param name="maxCount">The maximum count.</param>
    public CountToken(Token innerToken, int minCount = 0, int maxCount = int.MaxValue)
    {
        this.innerToken = innerToken;
        this.minCount = minCount;
        this.maxCount = maxCount;
    }

    /// <summary>
    /// parses in specified context
    /// </summary>
    /// <param name="context">The context.</param>
    /// <returns>true if parse was successful</returns>
    public override bool Parse(Context context) => Expect(context, ParseCount);

    /// <summary>
    /// Parses the count.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <returns></returns>
    private bool ParseCount(Context context)
    {
        // The loop only ends when the inner token fails, so an inner token that succeeds without
        // consuming input never stops.
        int count = 0;
        while (innerToken.Parse(context))
            count++;
        // Greedy: it matches as many as possible and then checks the bounds, so with maxCount 2
        // and three matches it fails instead of stopping at two.
        return count >= minCount && count <= maxCount;
    }
}
