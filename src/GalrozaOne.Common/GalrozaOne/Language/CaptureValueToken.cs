namespace GalrozaOne.Language;


/// <summary>
/// Capture value token
/// </summary>
public class CaptureValueToken: Token
{
    /// <summary>
    /// Gets the inner token.
    /// </summary>
    private readonly Token innerToken;

    /// <summary>
    /// Gets the name of the capture.
    /// </summary>
    private readonly string captureName;

    /// <summary>
    /// Gets the capture value.
    /// </summary>
    private readonly object? captureValue;

    /// <summary>
    /// Initializes a new instance of the <see cref="CaptureValueToken"/> class.
    /// </summary>
    /// <param name="innerToken">The inner token.</param>
    /// <param name="captureValue">The capture value.</param>
    /// <param name="captureName">Name of the capture.</param>
    public CaptureValueToken(Token innerToken, object? captureValue, string captureName = "")
    {
        this.innerToken = innerToken;
        this.captureName = captureName;
        this.captureValue = captureValue;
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
        // On failure nothing is set; rewinding is left to the caller.
        if (!innerToken.Parse(context)) 
            return false;
        // The fixed value replaces whatever was captured under this name; the default name is the
        // empty key that KeepDefaultCaptureToken reads.
        context.SetValue(captureName, captureValue);
        return true;
    }
}
