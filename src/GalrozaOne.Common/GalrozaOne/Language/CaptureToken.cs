namespace GalrozaOne.Language;

using System;

/// <summary>
/// Capture token
/// </summary>
public class CaptureToken<TCapture> : Token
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
    /// Gets the conversion.
    /// </summary>
    private readonly Func<string, TCapture?>? conversion;

    /// <summary>
    /// Initializes a new instance of the <see cref="CaptureToken{TCapture}"/> class.
    /// </summary>
    /// <param name="innerToken">The inner token.</param>
    /// <param name="captureName">Name of the capture.</param>
    /// <param name="conversion">.</param>
    public CaptureToken(Token innerToken, string captureName, Func<string, TCapture?>? conversion)
    {
        this.innerToken = innerToken;
        this.captureName = captureName;
        this.conversion = conversion;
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
        // Saved before the inner parse so the captured text can be sliced from this position and
        // the parse undone if conversion throws.
        ContextState state = context.SaveState();
        if (innerToken.Parse(context))
        {
            string capturedText = context.GetCapturedText(state);
            if (conversion != null)
            {
                try
                {
                    // Any exception from conversion turns into a parse failure rather than
                    // propagating.
                    context.SetValue(captureName, conversion(capturedText));
                    return true;
                }
                catch
                {
                    // Rewinds both the position and any values the inner token set, so a failed
                    // conversion leaves no partial state.
                    context.RestoreState(state);
                    return false;
                }
            }
            // Without a conversion the raw matched text is stored; an empty match stores an empty
            // string.
            context.SetValue(captureName, capturedText);
            return true;
        }

        return false;
    }
}

/// <summary>
/// Capture token, storing the matched text as is
/// </summary>
public class CaptureToken : CaptureToken<string>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CaptureToken"/> class.
    /// </summary>
    /// <param name="innerToken">The inner token.</param>
    /// <param name="captureName">Name of the capture.</param>
    public CaptureToken(Token innerToken, string captureName) : base(innerToken, captureName, null)
    {
    }
}
