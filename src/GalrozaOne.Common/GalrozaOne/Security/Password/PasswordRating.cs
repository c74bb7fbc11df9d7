namespace GalrozaOne.Security.Password;

/// <summary>
/// Encapsulates a password rating
/// </summary>
public class PasswordRating
{
    /// <summary>
    /// Gets the strength.
    /// </summary>
    /// <value>The strength.</value>
    public PasswordStrength? Strength { get; }

    /// <summary>
    /// Gets the bits, if any.
    /// </summary>
    /// <value>The bits.</value>
    public int? Bits { get; }

    /// <summary>
    /// Gets additional flags, according to the enhanced checker.
    /// </summary>
    /// <value>The flags.</value>
    public PasswordRatingFlags Flags { get; }

    /// <summary>
    /// Indicates whether this password is deemed acceptable.
    /// </summary>
    public bool Acceptable { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="PasswordRating" /> class.
    /// </summary>
    /// <param name="acceptable">If set to <c>true</c> [acceptable].</param>
    /// <param name="strength">The strength.</param>
    /// <param name="bits">The bits.</param>
    /// <param name="flags">The flags.</param>
    public PasswordRating(bool acceptable, PasswordStrength? strength = default, int? bits = default, PasswordRatingFlags flags = default)
    {
        // All parts are stored as given without checks; a rating can be acceptable with a null
        // strength or null bits.
        Acceptable = acceptable;
        Strength = strength;
        Bits = bits;
        Flags = flags;
    }
}
