namespace GalrozaOne.Language;

/// <summary>
/// Keep default capture token
/// </summary>
public class KeepDefaultCaptureToken : Token
{
    /// <summary>
    /// Gets the inner token.
    /// </summary>
    private readonly Token innerToken;
    /// <summary>
    /// Gets the name.
    /// </summary>
    private readonly string name;

    /// <summary>
    /// Initializes a new instance of the <see cref="KeepDefaultCaptureToken" /> class.
    /// </summary>
    /// <param name="innerToken">The inner token.</param>
    /// <param name="name">Name of the capture.</param>
    public KeepDefaultCaptureToken(Token innerToken, string name)
    {
        this.innerToken = innerToken;
        this.name = name;
    }

    /// <summary>
    /// parses in specified context
    /// </summary>
    /// <param name="context">The context.</param>
    /// <returns>
    /// true if parse was successful
    /// </returns>
    public override bool Parse(Context context)
    {
        // Copies the value stored under the empty key (the default capture) to a named key after
        // the inner token succeeds.
        if (!innerToken.Parse(context))
            return false;
        // If nothing was captured under the empty key, the indexer returns null and null is
        // stored.
        object value = context.Values[""];
        context.SetValue(name, value);
        return true;
    }
}
