namespace GalrozaOne.Security.Password;

/// <summary>
/// Enables the legacy password rating to be used as an IPasswordRater
/// </summary>
/// <seealso cref="GalrozaOne.Security.Password.IPasswordRater" />
public class LegacyPasswordRater : IPasswordRater
{
    /// <summary>
    /// Gets a value indicating whether this rater always accepts any password.
    /// </summary>
    /// <value>
    ///   <c>true</c> if [always accept]; otherwise, <c>false</c>.
    /// </value>
    public bool AlwaysAccept => true;

    /// <summary>
    /// Gets a value indicating whether this rater provides bits.
    /// </summary>
    /// <value>
    ///   <c>true</c> if [provides bits]; otherwise, <c>false</c>.
    /// </value>
    public bool ProvidesBits => true;

    /// <summary>
    /// Gets the supported flags.
    /// </summary>
    /// <value>The supported flags.</value>
    public PasswordRatingFlags SupportedFlags => default;

    /// <summary>
    /// Requests no character categories, so callers enforce no category rules from this rater.
    /// </summary>
    PasswordCharCategory[] IPasswordRater.RequestedCategories => Array.Empty<PasswordCharCategory>();

    /// <summary>
    /// No minimum length is imposed; a default value means no limit here.
    /// </summary>
    int? IPasswordRater.MinimumLength => default;

    /// <summary>
    /// Always marks the password as acceptable, matching AlwaysAccept; strength and bits are only
    /// for information.
    /// </summary>
    PasswordRating IPasswordRater.GetRating(System.Security.SecureString password)
        => new(true, PasswordUtility.GetPasswordStrength(password), PasswordUtility.GetBits(password));
}
